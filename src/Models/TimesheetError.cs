/*
 * A timesheet row that carries an error type, text, optional date and hours, built by copying
 * another timesheet's fields.
 */
using Veltebex.AddIn.Utils;

namespace Veltebex.AddIn.Models
{
    public class TimesheetError : TimesheetBase
    {
        public ErrorType Type { get; set; }
        public string ErrorText { get; set; }
        public System.DateTime? Date { get; set; }
        public string Hours { get; set; }

        /// <summary>
        /// Copies ten members from BaseTimesheet, which must not be null, after the implicit
        /// parameterless base constructor runs. Any other base members keep what that constructor
        /// sets. Date defaults to null and Hours to an empty string.
        /// </summary>
        public TimesheetError(TimesheetBase BaseTimesheet, ErrorType Type, string ErrorText, System.DateTime? Date = null, string Hours = "")
        {
            this.Key = BaseTimesheet.Key;
            this.TaskId = BaseTimesheet.TaskId;
            this.TaskName = BaseTimesheet.TaskName;
            this.BookableResourceName = BaseTimesheet.BookableResourceName;
            this.BookableResourceId = BaseTimesheet.BookableResourceId;
            this.Total = BaseTimesheet.Total;
            this.Completed = BaseTimesheet.Completed;
            this.Remaining = BaseTimesheet.Remaining;
            this.Period = BaseTimesheet.Period;
            this.ProjectName = BaseTimesheet.ProjectName;
            this.ErrorText = ErrorText;
            this.Type = Type;
            this.Date = Date;
            this.Hours = Hours;
        }
    }
}

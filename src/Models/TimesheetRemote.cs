/*
 * A remote timesheet row holding its list of TimesheetData entries; both constructors leave that
 * list non-null.
 */
using Veltebex.AddIn.Utils;
using System.Collections.Generic;

namespace Veltebex.AddIn.Models
{
    public class TimesheetRemote : TimesheetBase
    {
        public List<TimesheetData> TimesheetData { get; set; }

        public TimesheetRemote()
        {
            TimesheetData = new List<TimesheetData>();
        }

        /// <summary>
        /// Forwards fourteen values to the base constructor. A null timesheetData becomes a new
        /// empty list; otherwise the given list itself is stored, so later changes to it show here.
        /// </summary>
        public TimesheetRemote(string key, string taskId, string taskName, string bookableResourceName, string bookableResourceId, decimal total, decimal completed, decimal remaining, string period, string periodId, 
            string projectName, System.DateTime taskStart, System.DateTime taskFinish, bool overrun, List<TimesheetData> timesheetData) : base(key, taskId, taskName, bookableResourceName, bookableResourceId, total, completed, remaining, period, periodId, projectName, taskStart, taskFinish, overrun)
        {
            TimesheetData = timesheetData ?? new List<TimesheetData>();
        }
    }
}

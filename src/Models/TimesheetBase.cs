using Microsoft.Office.Interop.MSProject;
using System;
using System.Collections.Generic;

namespace Veltebex.AddIn.Models
{
    /// <summary>
    /// Fields shared by timesheet rows. Nothing here checks that Completed plus Remaining equals
    /// Total. Both constructors copy the values exactly as given.
    /// </summary>
    public class TimesheetBase
    {
        /// <summary>
        /// Composite field of AssignmentId and Period
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// The identifier of the task
        /// </summary>
        public string TaskId { get; set; }
        /// <summary>
        /// The name of the task
        /// </summary>
        public string TaskName { get; set; }
        /// <summary>
        /// Name of the resource for this task
        /// </summary>
        public string BookableResourceName { get; set; }
        /// <summary>
        /// Identifier of the resource for this task
        /// </summary>
        public string BookableResourceId { get; set; }
        /// <summary>
        /// Total of the work for the task/assignment/period mix
        /// </summary>
        public decimal Total { get; set; }
        /// <summary>
        /// Actual/Complete of the work for the task/assignment/period mix
        /// </summary>
        public decimal Completed { get; set; }
        /// <summary>
        /// Remaining and Complete sum should equal total
        /// </summary>
        public decimal Remaining { get; set; }
        /// <summary>
        /// Derived timescale name
        /// </summary>
        public string Period { get; set; }
        /// <summary>
        /// Derived timescale identifier 
        /// </summary>
        public string PeriodId { get; set; }
        /// <summary>
        /// PSA Assignment identifier for the resource relationship
        /// </summary>
        public string AssignmentId { get; set; }
        /// <summary>
        /// PSA Project name
        /// </summary>
        public string ProjectName { get; set; }

        /// <summary>
        /// Task start date
        /// </summary>
        public DateTime TaskStart { get; set; }
        /// <summary>
        /// Task finish date
        /// </summary>
        public DateTime TaskFinish { get; set; }

        /// <summary>
        /// Defines whether a task has an overrun
        /// </summary>
        public bool Overrun { get; set; }

        /// <summary>
        /// Leaves strings null, decimals zero, dates at DateTime.MinValue and Overrun false.
        /// </summary>
        public TimesheetBase() { }

        /// <summary>
        /// Sets every field except AssignmentId, which stays null unless it is assigned separately,
        /// even though Key is described as built from it.
        /// </summary>
        public TimesheetBase(string key, string taskId, string taskName, string bookableResourceName, string bookableResourceId, decimal total, decimal completed, decimal remaining, string period, string periodId, string projectName, DateTime taskStart, DateTime taskFinish, bool overrun)
        {
            Key = key;
            TaskId = taskId;
            TaskName = taskName;
            BookableResourceName = bookableResourceName;
            BookableResourceId = bookableResourceId;
            Total = total;
            Completed = completed;
            Remaining = remaining;
            Period = period;
            PeriodId = periodId;
            ProjectName = projectName;
            TaskStart = taskStart;
            TaskFinish = taskFinish;
            Overrun = overrun;
        }
    }

    /// <summary>
    /// Instance of a Project Timesheet Entry
    /// </summary>
    /// <example>
    /// AssignmentId: 123
    /// Period: 01-May-2023
    /// 
    /// Total: 10
    /// Actual: 8
    /// Remaing: 2
    /// 
    /// TimeScale Value Key: 456
    /// Time Scale Value: 01-05-2023
    /// 
    /// TimeScale Values: Daily
    /// </example>
    public class TimesheetLocal : TimesheetBase
    {
        public TimeScaleValues TimeScaleValues { get; set; }
        /// <summary>
        /// Keyed by date, so it holds at most one TimeScaleValue per date. Calling Add with a date
        /// already present throws.
        /// </summary>
        public Dictionary<DateTime, TimeScaleValue> TimeScaleDictionary { get; set; }

        /// <summary>
        /// Both constructors create an empty TimeScaleDictionary, so it is never null after
        /// construction. TimeScaleValues and Task start null.
        /// </summary>
        public TimesheetLocal() : base()
        {
            this.TimeScaleDictionary = new Dictionary<DateTime, TimeScaleValue>();
        }

        /// <summary>
        /// Task resolves to the MS Project interop Task, because that namespace is imported and
        /// System.Threading.Tasks is not.
        /// </summary>
        public Task Task { get; set; }


        public TimesheetLocal(string key, string taskId, string taskName, string bookableResourceName, string bookableResourceId, decimal total, decimal completed, decimal remaining, string period, string periodId, string projectName, DateTime taskStart, DateTime taskFinish, bool overrun) : base(key, taskId, taskName, bookableResourceName, bookableResourceId, total, completed, remaining, period, periodId, projectName, taskStart, taskFinish, overrun)
        {
            this.TimeScaleDictionary = new Dictionary<DateTime, TimeScaleValue>();
        }
    }

}

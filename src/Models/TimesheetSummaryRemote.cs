/*
 * Summarizes completed work for one task and resource, with a string-keyed dictionary of remote
 * timesheets. It does not derive from TimesheetBase and repeats only some of its fields.
 */
using System;
using System.Collections.Generic;

namespace Veltebex.AddIn.Models
{
    public class TimesheetSummaryRemote
    {
        public string Key { get; set; }
        public string TaskId { get; set; }
        public string TaskName { get; set; }
        public string BookableResourceName { get; set; }
        public string BookableResourceId { get; set; }
        public decimal Completed { get; set; }
        public string AssignmentId { get; set; }
        public string ProjectName { get; set; }
        public DateTime Start { get; set; }
        public DateTime Finish { get; set; }
        public bool IsDelta { get; set; }

        public Dictionary<string, TimesheetRemote> Timesheets { get; set; }

        public TimesheetSummaryRemote()
        {
            Timesheets = new Dictionary<string, TimesheetRemote>();
        }

        /// <summary>
        /// Sets seven values and the dictionary, replacing a null dictionary with an empty one.
        /// AssignmentId stays null, and Start and Finish stay at default(DateTime). IsDelta is set
        /// to false explicitly, which matches its default.
        /// </summary>
        public TimesheetSummaryRemote(string key, string taskId, string taskName, string bookableResourceName, string bookableResourceId, decimal completed, string projectName,
            
            Dictionary<string, TimesheetRemote> timesheets)
        {
            this.Key = key;
            this.TaskId = taskId;
            this.TaskName = taskName;
            this.BookableResourceName = bookableResourceName;
            this.BookableResourceId = bookableResourceId;
            this.Completed = completed;
            this.ProjectName = projectName;
            this.Timesheets = timesheets ?? new Dictionary<string, TimesheetRemote>();
            this.IsDelta = false;
        }
    }
}

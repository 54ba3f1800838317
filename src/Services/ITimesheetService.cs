/*
 * Declares the timesheet workflow. ProcessTimesheets reads the active project and yields a
 * TimesheetComparisonResult, which UpdateLocalTimesheetData takes together with the list items;
 * both report through the progress callback.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using Microsoft.Office.Interop.MSProject;

namespace Veltebex.AddIn.Services
{
    public interface ITimesheetService
    {
        Task<TimesheetComparisonResult> ProcessTimesheets(Project ActiveProject, IProjectController ProjectController, IProgress<LoadingInput> progressBarUpdate, CancellationToken cancellationToken);
        /// <summary>
        /// Task is fully qualified here because the imported Project interop namespace also defines
        /// a Task type; the generic Task&lt;T&gt; above has no such clash.
        /// </summary>
        System.Threading.Tasks.Task UpdateLocalTimesheetData(System.Collections.Generic.List<TimesheetListItem> listItems, TimesheetComparisonResult result, IProgress<LoadingInput> progressBarUpdate);
        void Initialise(Control Control);
    }
}

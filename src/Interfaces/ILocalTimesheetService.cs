/*
 * Builds local timesheet data from the active project into a dictionary keyed by string, and takes
 * the remote summaries dictionary as an input.
 */
using Veltebex.AddIn.Models;
using Microsoft.Office.Interop.MSProject;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Veltebex.AddIn.Interfaces
{
    public interface ILocalTimesheetService
    {
        Task<Dictionary<string, TimesheetLocal>> GetLocalTimesheetDataAsync(Project activeProject, Dictionary<string, TimesheetSummaryRemote> remoteTimesheets);
    }
}

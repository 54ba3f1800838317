/*
 * Fetches remote timesheet summaries into a dictionary keyed by string, reading the connection
 * from an IProjectController, reporting LoadingInput progress and honouring cancellation.
 */
using Veltebex.AddIn.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Veltebex.AddIn.Interfaces
{
    public interface IRemoteTimesheetService
    {
        Task<Dictionary<string, TimesheetSummaryRemote>> GetRemoteTimesheetDataAsync(IProjectController projectController, IProgress<LoadingInput> progressBarUpdate, CancellationToken cancellationToken);
    }
}

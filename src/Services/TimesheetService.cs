using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Utils;
using Microsoft.Office.Interop.MSProject;
using Exception = System.Exception;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Forms;
using Task = System.Threading.Tasks.Task;
using Application = Microsoft.Office.Interop.MSProject.Application;

namespace Veltebex.AddIn.Services
{
    public class TimesheetService : ITimesheetService
    {
        public IResourceMappingService ResourceMappingService;
        private readonly ILocalTimesheetService _localTimesheetService;
        private readonly IRemoteTimesheetService _remoteTimesheetService;
        public Control _control;

        public TimesheetService(IResourceMappingService resourceMappingService,
            ILocalTimesheetService LocalTimesheetService,
            IRemoteTimesheetService RemoteTimesheetService)
        {
            ResourceMappingService = resourceMappingService;
            _localTimesheetService = LocalTimesheetService;
            _remoteTimesheetService = RemoteTimesheetService;
            EnsureProtectedActualsFieldIsNamed();
        }

        public void Initialise(Control Control)
        {
            _control = Control;
        }

        /// <summary>
        /// Protected Actuals Before uses pjCustomTaskDate10. The field is renamed
        /// when it has no name yet or still carries its default name.
        /// </summary>
        private void EnsureProtectedActualsFieldIsNamed()
        {
            try
            {
                var app = Globals.VeltebexAddIn.Application;
                // With no project open there is nothing to rename. This method runs only from the
                // constructor, so the rename is not retried later.
                if (app.ActiveProject == null)
                    return;

                string existingName = app.CustomFieldGetName(PjCustomField.pjCustomTaskDate10);

                // The field is renamed only while it is blank or still contains "Date10", so a
                // name already chosen is kept.
                if (string.IsNullOrWhiteSpace(existingName) || existingName.Contains("Date10"))
                {
                    app.CustomFieldRename(PjCustomField.pjCustomTaskDate10, "Protected Actuals Before");
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed so that construction still succeeds.
                ApplicationInsights.TrackException(nameof(TimesheetService), nameof(EnsureProtectedActualsFieldIsNamed), ex);
            }
        }

        private System.Drawing.Bitmap GetListItemIcon(decimal DeltaChange)
        {
            // A positive delta shows Increase, zero shows NoChange, and a negative delta shows
            // Decrease.
            return DeltaChange > 0 ? Properties.Resources.Increase_16 :
                DeltaChange == 0 ? Properties.Resources.NoChange_16 :
                Properties.Resources.Decrease_16;
        }

        // Helper to handle missing local timesheet
        private void HandleMissingLocalTimesheet(
            Dictionary<string, TimesheetLocal> LocalTimesheetData,
            TimesheetRemote RemoteTimesheet,
            List<TimesheetError> ErrorList)
        {
            // A local timesheet with the same TaskId means the task exists in the plan, so the
            // problem is reported as a resource problem rather than a task problem.
            var localTimesheetsForTask = LocalTimesheetData.Values
                .Where(timesheet => timesheet.TaskId == RemoteTimesheet.TaskId)
                .ToList();

            if (localTimesheetsForTask.Count > 0)
            {
                var error = new TimesheetError(
                    RemoteTimesheet,
                    ErrorType.Resource,
                    "Resource " + RemoteTimesheet.BookableResourceName + "-" + RemoteTimesheet.BookableResourceId + " is missing from the MPP"
                );

                // If any local timesheet for the task has a resource id, the remote resource is
                // reported as not matching, rather than as missing.
                if (localTimesheetsForTask.Any(timesheet => timesheet.BookableResourceId != null))
                {
                    error.ErrorText = "Resource " + RemoteTimesheet.BookableResourceName + "-" + RemoteTimesheet.BookableResourceId + " does not match resources found on the MPP";
                }

                ErrorList.Add(error);
            }
            else
            {
                ErrorList.Add(
                    new TimesheetError(
                        RemoteTimesheet,
                        ErrorType.Task,
                        "Task " + RemoteTimesheet.TaskName + "-" + RemoteTimesheet.TaskId + " is missing from the MPP"
                    )
                );
            }
        }


        // Helper to compare timesheet data
        public bool CompareTimesheetData(TimesheetLocal Local, TimesheetRemote Remote)
        {
            var LocalTimesheetDataList = new List<TimesheetData>();
            // Remote entries on the same date are merged first. For example, two 4 h entries on
            // one day become one 8 h entry.
            var RemoteTimesheetDataList = Remote.TimesheetData.GroupBy(data => data.Date).Select(day => new TimesheetData { Date = day.Key, Hours = day.Sum(data => data.Hours) }).ToList();

            foreach (var timesheet in RemoteTimesheetDataList)
            {
                TimesheetData localTimesheetData = new TimesheetData { Date = timesheet.Date };

                Local.TimeScaleDictionary.TryGetValue(timesheet.Date, out var value);

                if (value != null && value.Value is double)
                {
                    // Project stores timephased work in minutes, so the value is converted to
                    // hours before comparing. For example, 450 minutes becomes 7.5 hours. Only
                    // double values are converted; any other value leaves Hours unset for that
                    // date.
                    localTimesheetData.Hours = Convert.ToDecimal(value.Value) / 60;
                }

                LocalTimesheetDataList.Add(localTimesheetData);
            }


            // The local list is built in the same date order as the remote one, so only the values
            // can differ. Dates present only locally never cause a mismatch. Equality is whatever
            // TimesheetData defines.
            return RemoteTimesheetDataList.SequenceEqual(LocalTimesheetDataList);
        }

        /// <summary>
        /// Processes and compares local and remote timesheet data to identify discrepancies and generate a result object.
        /// </summary>
        /// <remarks>This method retrieves timesheet data from both remote and local sources, compares
        /// them, and builds a comprehensive result object. It handles three scenarios: 1. Records present in
        /// remote data whose local completed total is zero, which are all changes. 2. Remote records that differ
        /// from the local data. 3. Remote records without a local timesheet, which are reported as errors.</remarks>
        /// <param name="ActiveProject">The active project for which timesheet data is to be processed.</param>
        /// <param name="ProjectController">Provides additional project operations.</param>
        /// <param name="progressBarUpdate">Reports progress updates during processing.</param>
        /// <param name="cancellationToken">Cancels the retrieval of remote timesheet data.</param>
        /// <returns>A <see cref="TimesheetComparisonResult"/> object containing the processed local and remote timesheet data,
        /// list items, and any discrepancies or errors encountered during processing.</returns>
        public async Task<TimesheetComparisonResult> ProcessTimesheets(
    Project ActiveProject,
    IProjectController ProjectController,
    IProgress<LoadingInput> progressBarUpdate,
    CancellationToken cancellationToken)
        {
            try
            {
                // --- Get timesheets from the remote server and local file ---
                Dictionary<string, TimesheetSummaryRemote> RemoteTimesheetData =
                    await _remoteTimesheetService.GetRemoteTimesheetDataAsync(ProjectController, progressBarUpdate, cancellationToken);

                Dictionary<string, TimesheetLocal> LocalTimesheetData =
                    await _localTimesheetService.GetLocalTimesheetDataAsync(ActiveProject, RemoteTimesheetData);

                var formattedListItems = new Dictionary<string, TimesheetListItem>();
                var errorList = new List<TimesheetError>();

                // This flattens all resource sections into one dictionary. ToDictionary throws if
                // two summaries share a section key.
                var RemoteTimesheetDataFlat = RemoteTimesheetData.Values
                    .SelectMany(x => x.Timesheets)
                    .ToDictionary(pair => pair.Key, pair => pair.Value);

                foreach (var RemoteTimesheet in RemoteTimesheetData)
                {
                    //Find all the timesheets that are in the Remote dictionary in the Local dictionary
                    LocalTimesheetData.TryGetValue(RemoteTimesheet.Key, out var LocalTimesheet);

                    if (LocalTimesheet != null)
                    {
                        // The running completed total restarts for each summary.
                        decimal AddedCompleted = 0;

                        // 1st scenario: All local relevant timesheets equate 0. All records from remote data (at the relevant one) will be added, they are changes
                        if (LocalTimesheet.Completed == 0)
                        {
                            foreach (var Timesheet in RemoteTimesheet.Value.Timesheets) //Foreach resource section
                            {
                                // AddedCompleted is a running sum across resource sections, so
                                // each item's delta and Remaining include the sections before it.
                                // For example, with sections of 3 h and 5 h and a Total of 6, the
                                // deltas are 3 and 8, the remainings are 3 and -2, and only the
                                // second section is flagged Overrun.
                                AddedCompleted += Timesheet.Value.Completed;

                                // Sort TimesheetData
                                Timesheet.Value.TimesheetData.Sort();

                                decimal totalCompletedDelta = AddedCompleted - LocalTimesheet.Completed;

                                // If the completed total for all the resource is larger than the total, flag, set up all to the same as the local ones.
                                if (AddedCompleted > LocalTimesheet.Total)
                                {
                                    Timesheet.Value.Overrun = true;
                                }

                                Timesheet.Value.Total = LocalTimesheet.Total;
                                Timesheet.Value.Remaining = Timesheet.Value.Total - AddedCompleted;


                                TimesheetListItem listItem = new TimesheetListItem()
                                {
                                    Key = Timesheet.Key,
                                    TaskId = LocalTimesheet.TaskId,
                                    TaskName = LocalTimesheet.TaskName,
                                    BookableResourceName = Timesheet.Value.BookableResourceName,
                                    BookableResourceId = Timesheet.Value.BookableResourceId,
                                    Total = Timesheet.Value.Total,
                                    Completed = Timesheet.Value.Completed,
                                    CompletedDelta = totalCompletedDelta,
                                    CompletedDeltaIcon = GetListItemIcon(totalCompletedDelta),
                                    Remaining = Timesheet.Value.Remaining,
                                    Period = Timesheet.Value.Period,
                                    PeriodId = Timesheet.Value.PeriodId,
                                    Overrun = Timesheet.Value.Overrun
                                };

                                // Add throws on a duplicate key, so section keys must be unique
                                // across all summaries.
                                formattedListItems.Add(Timesheet.Key, listItem);
                            }
                        }
                        else
                        {
                            //Remote dictionary is a delta dictionary, lets mark it up as such
                            RemoteTimesheet.Value.IsDelta = true;

                            //Foreach resource inside the model
                            foreach (var RemoteTimesheetItem in RemoteTimesheet.Value.Timesheets)
                            {
                                // 2nd Scenario, find discrepancies in timesheets. 
                                if (!CompareTimesheetData(LocalTimesheet, RemoteTimesheetItem.Value)) // Add or Update
                                {
                                    // The delta and the overrun test use the summary-level
                                    // Completed, not this resource section's own figure. Only
                                    // sections whose daily hours differ get a list item.
                                    decimal totalCompletedDelta = RemoteTimesheet.Value.Completed - LocalTimesheet.Completed;

                                    if (RemoteTimesheet.Value.Completed > LocalTimesheet.Total)
                                    {
                                        RemoteTimesheetItem.Value.Overrun = true;
                                    }

                                    RemoteTimesheetItem.Value.Total = LocalTimesheet.Total;
                                    RemoteTimesheetItem.Value.Remaining = LocalTimesheet.Total - RemoteTimesheet.Value.Completed;

                                    TimesheetListItem listItem = new TimesheetListItem()
                                    {
                                        Key = RemoteTimesheetItem.Key,
                                        TaskId = LocalTimesheet.TaskId,
                                        TaskName = LocalTimesheet.TaskName,
                                        BookableResourceName = RemoteTimesheetItem.Value.BookableResourceName,
                                        BookableResourceId = RemoteTimesheetItem.Value.BookableResourceId,
                                        Total = RemoteTimesheetItem.Value.Total,
                                        Completed = RemoteTimesheetItem.Value.Completed,
                                        CompletedDelta = totalCompletedDelta,
                                        CompletedDeltaIcon = GetListItemIcon(totalCompletedDelta),
                                        Remaining = RemoteTimesheetItem.Value.Remaining,
                                        Period = RemoteTimesheetItem.Value.Period,
                                        PeriodId = RemoteTimesheetItem.Value.PeriodId,
                                        Overrun = RemoteTimesheetItem.Value.Overrun,
                                    };

                                    formattedListItems.Add(RemoteTimesheetItem.Key, listItem);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The error model is built from summary-level fields, so the error carries
                        // the task and resource names even though no local timesheet exists.
                        TimesheetRemote remoteModel = new TimesheetRemote(
                            RemoteTimesheet.Key,
                            RemoteTimesheet.Value.TaskId,
                            RemoteTimesheet.Value.TaskName,
                            RemoteTimesheet.Value.BookableResourceName,
                            RemoteTimesheet.Value.BookableResourceId,
                            0,
                            RemoteTimesheet.Value.Completed,
                            0,
                            "N/A",
                            "PeriodId",
                            RemoteTimesheet.Value.ProjectName,
                            RemoteTimesheet.Value.Start,
                            RemoteTimesheet.Value.Finish,
                            false,
                            null
                        );

                        // Use the helper method to handle missing local timesheets
                        HandleMissingLocalTimesheet(LocalTimesheetData, remoteModel, errorList);
                    }
                }

                return new TimesheetComparisonResult()
                {
                    Local = LocalTimesheetData,
                    Remote = RemoteTimesheetDataFlat,
                    SummaryRemote = RemoteTimesheetData,
                    ListItems = formattedListItems,
                    Errors = errorList,
                };
            }
            catch (Exception ex)
            {
                // The exception is logged here and then rethrown with its original stack.
                ExceptionHandlerService.HandleException(ex, nameof(TimesheetService), nameof(ProcessTimesheets));
                throw;
            }
        }


        /// <summary>
        /// Processes timesheet task data and creates a dictionary of project timesheets based on selected list items and comparison results.
        /// </summary>
        /// <remarks>This method processes timesheet data for tasks, comparing remote and local updates,
        /// and organizes the data into a dictionary.</remarks>
        /// <param name="listItems">A list of selected timesheet list items that represent the tasks to process.</param>
        /// <param name="result">The comparison result containing remote and local timesheet data for the processing operation.</param>
        /// <param name="progressBarUpdate">A progress object used to report progress updates during the processing operation.</param>
        /// <returns>A dictionary where the keys are project identifiers and the values are lists of timesheet data associated
        /// with those projects.</returns>
        public Dictionary<string, List<TimesheetData>> ProcessSelectedTimesheetItems(
            List<TimesheetListItem> listItems,
            TimesheetComparisonResult result,
            IProgress<LoadingInput> progressBarUpdate)
        {
            int progress = 0;
            int totalItems = listItems.Count;
            var projectTimesheets = new Dictionary<string, List<TimesheetData>>();

            //Processing tasks
            foreach (var listItem in listItems)
            {
                progress++;
                progressBarUpdate.Report(new LoadingInput(true, $"{Properties.Resources.TimesheetService_Processing} - {progress}/{totalItems}"));


                // Find the related remote resource within the task
                result.Remote.TryGetValue(listItem.Key, out var remoteTimesheetTask);

                // Find the related Dictionary<string, TimesheetRemote> Timesheets within it
                result.SummaryRemote.TryGetValue(remoteTimesheetTask.Key, out var remoteTimesheet);

                // Find overall task
                projectTimesheets.TryGetValue(remoteTimesheetTask.Key, out var TimesheetDataList);

                // Deal with Remote timesheets.
                // This is a delta list of changes.
                if (remoteTimesheet.IsDelta)
                {
                    // For delta summaries, the data of every resource section is taken at once.
                    // Later list items for the same summary add nothing more.
                    var updatedTimesheetData = remoteTimesheet.Timesheets
                        .SelectMany(x => x.Value.TimesheetData)
                        .ToList();

                    if (TimesheetDataList == null)
                    {
                        projectTimesheets.Add(remoteTimesheetTask.Key, updatedTimesheetData);
                    }

                }
                //ELSE -Local timesheets.
                else
                {
                    if (TimesheetDataList != null)
                    {
                        // For non-delta summaries, only the selected section's data is appended,
                        // once per list item.
                        TimesheetDataList.AddRange(remoteTimesheetTask.TimesheetData);
                    }
                    else
                    {
                        var TimesheetDataRange = new List<TimesheetData>();
                        TimesheetDataRange.AddRange(remoteTimesheetTask.TimesheetData);
                        projectTimesheets.Add(remoteTimesheetTask.Key, TimesheetDataRange);
                    }
                }
            }
            return projectTimesheets;
        }

        /// <summary>
        /// Updates the local timesheet data based on the selected list items and synchronization results.
        /// </summary>
        /// <remarks>This method processes selected timesheet list items and updates the corresponding
        /// local timesheet data  by adding or deleting time scale values as needed. Time scale values before the freeze
        /// epoch are preserved,  while all other time scale values are aligned with the allowed timesheet data.  The
        /// operation is performed asynchronously, and progress updates are reported via the <paramref name="progressBarUpdate"/> parameter.
        /// Ensure that the <paramref name="result"/> parameter contains valid local and remote  timesheet data before
        /// calling this method.</remarks>
        /// <param name="listItems">A list of selected <see cref="TimesheetListItem"/> objects representing the timesheet items to be updated.</param>
        /// <param name="result">A <see cref="TimesheetComparisonResult"/> object containing the remote and local timesheet data used for synchronization.</param>
        /// <param name="progressBarUpdate">An <see cref="IProgress{T}"/> implementation used to report progress updates.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public async Task UpdateLocalTimesheetData(
            List<TimesheetListItem> listItems,
            TimesheetComparisonResult result,
            IProgress<LoadingInput> progressBarUpdate)
        {
            // -- set changes not to refresh until the import is finished in MS project .
            Application application = Globals.VeltebexAddIn.Application;
            // Calculation is switched to manual for the bulk edit. It is restored to automatic in
            // the finally block, even when the import fails.
            application.Calculation = PjCalculation.pjManual;

            try
            {
                // Create a separate task for the blocking update
                await Task.Run(() =>
                {
                    var projectTimesheets = this.ProcessSelectedTimesheetItems(listItems, result, progressBarUpdate);

                    int progress = 0;
                    int totalItems = projectTimesheets.Count;
                    foreach (var timesheet in projectTimesheets)
                    {
                        DateTime finalEpoch;

                        progress++;
                        progressBarUpdate?.Report(new LoadingInput(true, $"Importing actuals - {progress}/{totalItems}"));

                        result.Local.TryGetValue(timesheet.Key, out var localItem);
                        // Keys without a local task are skipped.
                        if (localItem?.Task == null) continue;

                        var task = localItem.Task;
                        var remoteTimesheets = timesheet.Value;
                        // Empty lists are skipped, because Min would throw on them.
                        if (!remoteTimesheets.Any()) continue;

                        DateTime earliestRemoteDay = remoteTimesheets.Min(d => d.Date.Date);
                        DateTime? protectedStart = null;
                        try
                        {
                            var raw = task.Date10;
                            // Date10 may come back as a DateTime or as a string, and strings are
                            // parsed with the current culture. Dates in 1900 or earlier count as
                            // no protected date. If the read throws, protectedStart stays null and
                            // the epoch falls back to the earliest remote day.
                            if (raw is DateTime d && d.Year > 1900)
                                protectedStart = d.Date;
                            else if (raw is string s && DateTime.TryParse(s, out var parsed) && parsed.Year > 1900)
                                protectedStart = parsed.Date;
                        }
                        catch { }

                        // The epoch is the later of the earliest remote day and the stored
                        // protected date. For example, protected 3 March and earliest remote 1
                        // March give 3 March, so the remote days before it are ignored.
                        finalEpoch = protectedStart.HasValue
                            ? (earliestRemoteDay > protectedStart.Value ? earliestRemoteDay : protectedStart.Value)
                            : earliestRemoteDay;

                        // The epoch is written back to Date10, so a later import cannot reach
                        // before it. If the write fails, the epoch is still used for this run.
                        try { task.Date10 = finalEpoch; } catch { }

                        var allowedRemoteDays = remoteTimesheets
                            .Where(d => d.Date.Date >= finalEpoch)
                            .GroupBy(d => d.Date.Date)
                            .ToDictionary(g => g.Key, g => (int)(g.Sum(d => d.Hours) * 60));

                        // Time-scale edits run on the UI thread of _control. Initialise must have
                        // been called before this method.
                        _control.Invoke((MethodInvoker)(() =>
                        {
                            var localScale = localItem.TimeScaleDictionary;
                            var localValues = localItem.TimeScaleValues;

                            // Days before the epoch are left untouched. From the epoch on, any
                            // local day with no remote hours is deleted.
                            foreach (TimeScaleValue tsv in localScale.Values.ToList())
                            {
                                DateTime tsvDate = ((DateTime)tsv.StartDate).Date;
                                if (tsvDate < finalEpoch) continue;
                                if (!allowedRemoteDays.ContainsKey(tsvDate)) tsv.Delete();
                            }

                            foreach (var kv in allowedRemoteDays)
                            {
                                DateTime day = kv.Key;
                                int minutes = kv.Value;
                                if (localScale.TryGetValue(day, out var existing))
                                {
                                    // The value is written only when it differs from the target
                                    // minutes.
                                    if (existing.Value as int? != minutes) existing.Value = minutes;
                                }
                                else
                                {
                                    // Passing Type.Missing as the end date creates a new value for
                                    // that start day.
                                    localValues.Add(day, Type.Missing).Value = minutes;
                                }
                            }
                        }));
                    }
                });
            }
            finally
            {
                // This always sets automatic, whatever mode was active before.
                application.Calculation = PjCalculation.pjAutomatic;
            }
        }
    }
}

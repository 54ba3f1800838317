/*
 * Builds, for one connected project, a dictionary of approved remote timesheet hours. The hours
 * are grouped by task, assignment and bookable resource, with a per-period breakdown inside each
 * group. GetRemoteTimesheetDataAsync fetches the project name, then fetches the approved timesheet
 * rows and the resource assignments in parallel, and hands them to ProcessRemoteTimesheets. That
 * method walks the rows in date order on a worker thread and reports progress for each row. It
 * uses the small Create helpers to read aliased columns into TimesheetSummaryRemote,
 * TimesheetRemote and TimesheetData objects while summing hours. Each helper logs any exception to
 * ApplicationInsights and rethrows it.
 */
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using Veltebex.Properties;
using Microsoft.Xrm.Sdk;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Veltebex.AddIn.Services
{
    public class RemoteTimesheetService : IRemoteTimesheetService
    {
        /// <summary>
        /// Mapping service whose Service property runs the project, timesheet and resource
        /// assignment queries used by GetRemoteTimesheetDataAsync.
        /// </summary>
        private readonly IResourceMappingService _resourceMappingService;

        public RemoteTimesheetService(IResourceMappingService resourceMappingService)
        {
            _resourceMappingService = resourceMappingService;
        }

        /// <summary>
        /// Helper method to retrieve the alias field of the desired attribute name for the entity collection results.
        /// </summary>
        /// <param name="entity">Entity to retrieve from</param>
        /// <param name="attributeName">EntityReference attribute name</param>
        /// <returns></returns>
        private string GetEntityReferenceId(Entity entity, string attributeName)
        {
            try
            {
                // Reads an aliased lookup column from a joined query. A value that is not an
                // EntityReference gives null, while a missing alias throws on .Value. GUIDs are
                // upper-cased so they match the other upper-cased IDs used in keys and in the
                // assignment lookup.
                return (entity.GetAttributeValue<AliasedValue>(attributeName).Value as EntityReference)?.Id.ToString().ToUpper();
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(RemoteTimesheetService), nameof(GetEntityReferenceId), ex);
                throw;
            }
        }

        /// <summary>
        /// Helper method to retrieve the alias field of the desired attribute name for the entity collection results.
        /// </summary>
        /// <param name="entity">Entity to retrieve from</param>
        /// <param name="attributeName">Decimal attribute name</param>
        /// <returns></returns>
        private decimal GetDecimalValue(Entity entity, string attributeName)
        {
            try
            {
                // Unboxes the aliased value, so it must be a boxed decimal. A missing alias, a
                // null value or another numeric type throws, and the exception is logged before it
                // is rethrown.
                return (decimal)entity.GetAttributeValue<AliasedValue>(attributeName).Value;
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(RemoteTimesheetService), nameof(GetDecimalValue), ex);
                throw;
            }
        }

        private string CreateTimesheetKey(string taskId, string bookableResourceId, string assignmentId, string periodId)
        {
            try
            {
                // Per-period key. For task A, assignment X, resource R and period P it gives
                // "A-X-R-P". With no matched assignment the assignment part is dropped, giving
                // "A-R-P".
                return assignmentId != null ? $"{taskId}-{assignmentId}-{bookableResourceId}-{periodId}".ToUpper() : $"{taskId}-{bookableResourceId}-{periodId}".ToUpper();
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(RemoteTimesheetService), nameof(CreateTimesheetKey), ex);
                throw;
            }
        }

        /// <summary>
        /// Helper method to construct the TimesheetData object.
        /// </summary>
        /// <param name="timesheet">Entity to populate from</param>
        /// <returns>TimesheetData object</returns>
        private TimesheetData CreateTimesheetData(Entity timesheet)
        {
            try
            {
                // One row's hours and date, both read from the aliased timesheet detail (tsd)
                // columns. Date is cast directly, so a missing date throws.
                return new TimesheetData()
                {
                    Hours = GetDecimalValue(timesheet, "tsd.sensei_hours"),
                    Date = (DateTime)timesheet.GetAttributeValue<AliasedValue>("tsd.sensei_date").Value
                };
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(RemoteTimesheetService), nameof(CreateTimesheetData), ex);
                throw;
            }
        }

        /// <summary>
        /// Helper method to construct the TimesheetRemote object from the supplied arguments.
        /// </summary>
        /// <param name="timesheet">Timesheet object to retrieve from</param>
        /// <param name="projectName">Constructed project name</param>
        /// <param name="taskId">Constructed task ID from the task record</param>
        /// <param name="bookableResourceId">Constructed bookable resource ID from the timesheet record</param>
        /// <param name="assignmentId">External assignment ID from the resource assignment</param>
        /// <param name="key">Constructed merge key for the object</param>
        /// <returns>TimesheetRemote object</returns>
        private TimesheetRemote CreateTimesheetRemote(Entity timesheet, string projectName, string taskId, string bookableResourceId, string assignmentId, string key)
        {
            try
            {
                // Task name comes from the row's own sensei_task lookup, while resource and period
                // names come from the joined timesheet (ts) aliases. Completed starts at this
                // row's hours and TimesheetData starts empty. ProcessRemoteTimesheets adds the
                // first entry and accumulates later rows.
                return new TimesheetRemote()
                {
                    TaskId = taskId,
                    TaskName = timesheet.GetAttributeValue<EntityReference>("sensei_task").Name,
                    BookableResourceId = bookableResourceId,
                    BookableResourceName = ((EntityReference)timesheet.GetAttributeValue<AliasedValue>("ts.sensei_bookableresource").Value).Name,
                    Completed = GetDecimalValue(timesheet, "tsd.sensei_hours"),
                    AssignmentId = assignmentId,
                    Period = ((EntityReference)timesheet.GetAttributeValue<AliasedValue>("ts.sensei_timesheetperiod").Value).Name,
                    PeriodId = GetEntityReferenceId(timesheet, "ts.sensei_timesheetperiod"),
                    ProjectName = projectName,
                    Key = key,
                    TimesheetData = new List<TimesheetData>()
                };
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(RemoteTimesheetService), nameof(CreateTimesheetRemote), ex);
                throw;
            }
        }

        /// <summary>
        /// Helper method to construct the TimeshhetSummaryRemote object from the supplied arguments.
        /// </summary>
        /// <param name="timesheet">Timesheet object to retrieve from</param>
        /// <param name="projectName">Constructed project name</param>
        /// <param name="taskId">Constructed task ID from the task record</param>
        /// <param name="bookableResourceId">Constructed bookable resource ID from the timesheet record</param>
        /// <param name="assignmentId">External assignment ID from the resource assignment</param>
        /// <param name="key">Constructed merge key for the object</param>
        /// <returns>TimesheetSummaryRemote object</returns>
        private TimesheetSummaryRemote CreateTimesheetSummaryRemote(Entity timesheet, string projectName, string taskId, string bookableResourceId, string assignmentId, string key)
        {
            try
            {
                // Same fields as CreateTimesheetRemote without the period fields or the detail
                // list. Start and Finish are left for ProcessRemoteTimesheets to fill after all
                // rows are grouped.
                return new TimesheetSummaryRemote()
                {
                    TaskId = taskId,
                    TaskName = timesheet.GetAttributeValue<EntityReference>("sensei_task").Name,
                    BookableResourceId = bookableResourceId,
                    BookableResourceName = ((EntityReference)timesheet.GetAttributeValue<AliasedValue>("ts.sensei_bookableresource").Value).Name,
                    Completed = GetDecimalValue(timesheet, "tsd.sensei_hours"),
                    AssignmentId = assignmentId,
                    ProjectName = projectName,
                    Key = key
                };
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(RemoteTimesheetService), nameof(CreateTimesheetSummaryRemote), ex);
                throw;
            }
        }

        /// <summary>
        /// Conversion method that groups the timesheet data as per specific requirements.
        /// </summary>
        /// <param name="timesheets">EntityCollection of Timesheet entities</param>
        /// <param name="resourceAssignments">EntityCollecction of ResourceAssignment entities</param>
        /// <param name="projectName">Name of the project</param>
        /// <param name="progressBarUpdate">Reference to the UpdateProgress task</param>
        /// <returns>Dictionary of grouped data</returns>
        private async Task<Dictionary<string, TimesheetSummaryRemote>> ProcessRemoteTimesheets(EntityCollection timesheets, EntityCollection resourceAssignments, string projectName, IProgress<LoadingInput> progressBarUpdate, CancellationToken cancellationToken)
        {
            // Outer dictionary keyed by bundleKey (task, assignment, resource). Each summary's
            // Timesheets dictionary splits that group further by the per-period key.
            Dictionary<string, TimesheetSummaryRemote> timesheetDict = new Dictionary<string, TimesheetSummaryRemote>();

            // Sorts on the boxed date values so rows are visited oldest first and each period's
            // TimesheetData list fills in date order. The ordering is deferred and runs only when
            // the loop inside Task.Run enumerates it.
            var sortedTimesheets = timesheets.Entities.ToList().OrderBy(t => t.GetAttributeValue<AliasedValue>("tsd.sensei_date").Value);

            // Grouping runs on a thread-pool thread so the caller is not blocked. The token is
            // checked before the work starts and again before each row.
            await Task.Run(() =>
            {
                int counter = 0;

                foreach (Entity timesheet in sortedTimesheets)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    counter++;

                    // Progress text shows the one-based row number against the total row count,
                    // for example "- 3/40".
                    progressBarUpdate.Report(new LoadingInput(true, $"{Resources.RemoteTimesheetService_Processing} - {counter}/{timesheets.Entities.Count}"));

                    string taskId = timesheet.GetAttributeValue<EntityReference>("sensei_task").Id.ToString().ToUpper();
                    string periodId = GetEntityReferenceId(timesheet, "ts.sensei_timesheetperiod");
                    string bookableResourceId = GetEntityReferenceId(timesheet, "ts.sensei_bookableresource");
                    // Takes the external assignment ID of the first resource assignment with the
                    // same task and bookable resource. With no match, assignmentId is null and
                    // both keys are built without it.
                    string assignmentId = resourceAssignments.Entities.FirstOrDefault(resource => resource.GetAttributeValue<EntityReference>("sensei_task").Id.ToString().ToUpper() == taskId && resource.GetAttributeValue<EntityReference>("sensei_resource").Id.ToString().ToUpper() == bookableResourceId)?.GetAttributeValue<string>("sensei_externalassignmentid");
                    string key = CreateTimesheetKey(taskId, bookableResourceId, assignmentId, periodId);
                    // Group key without the period, so all periods of one task, assignment and
                    // resource share one summary. A null assignmentId leaves an empty segment, as
                    // in "A--R".
                    string bundleKey = $"{taskId}-{assignmentId}-{bookableResourceId}".ToUpper();

                    // Three cases: a new group creates a summary and its first period entry; an
                    // existing group with a new period adds a period entry; an existing period
                    // appends the row and adds its hours.
                    if (timesheetDict.TryGetValue(bundleKey, out TimesheetSummaryRemote summary))
                    {
                        if (summary.Timesheets.TryGetValue(key, out TimesheetRemote existingTimesheetRemote))
                        {
                            existingTimesheetRemote.TimesheetData.Add(CreateTimesheetData(timesheet));
                            existingTimesheetRemote.Completed = existingTimesheetRemote.Completed + GetDecimalValue(timesheet, "tsd.sensei_hours");
                        }
                        else
                        {
                            // This period entry's Key property is set to bundleKey, while the
                            // Timesheets dictionary stores it under the per-period key.
                            var timesheetRemote = CreateTimesheetRemote(timesheet, projectName, taskId, bookableResourceId, assignmentId, bundleKey);

                            timesheetRemote.TimesheetData.Add(CreateTimesheetData(timesheet));

                            summary.Timesheets.Add(key, timesheetRemote);
                        }

                        // The group total grows for every later row in either inner branch. For
                        // example, rows of 2, 3 and 1.5 hours in one group end with Completed 6.5.
                        summary.Completed = summary.Completed + GetDecimalValue(timesheet, "tsd.sensei_hours");
                    }
                    else
                    {
                        // The new summary's Completed starts at this row's hours, and its Key is
                        // this first row's per-period key.
                        var timesheetSummaryRemote = CreateTimesheetSummaryRemote(timesheet, projectName, taskId, bookableResourceId, assignmentId, key);
                        var timesheetRemote = CreateTimesheetRemote(timesheet, projectName, taskId, bookableResourceId, assignmentId, bundleKey);

                        timesheetRemote.TimesheetData.Add(CreateTimesheetData(timesheet));

                        timesheetSummaryRemote.Timesheets.Add(key, timesheetRemote);

                        timesheetDict.Add(bundleKey, timesheetSummaryRemote);
                    }
                }

                // Start and Finish span every TimesheetData entry across all periods of the group.
                // The flattened list is never empty because each summary is created with one
                // entry.
                foreach (string tsKey in timesheetDict.Keys)
                {
                    var orderedTimesheetData = timesheetDict[tsKey].Timesheets.SelectMany(x => x.Value.TimesheetData).ToList();

                    // Sorts with TimesheetData's default comparer. Start and Finish then take the
                    // dates of the first and last items in that order.
                    orderedTimesheetData.Sort();

                    timesheetDict[tsKey].Start = orderedTimesheetData.FirstOrDefault().Date;

                    timesheetDict[tsKey].Finish = orderedTimesheetData.LastOrDefault().Date;
                }
            }, cancellationToken).ContinueWith(t =>
            {
                // This continuation runs whatever the outcome, and it is the task being awaited.
                // Any failure in the work surfaces as VeltebexCustomException, and cancellation
                // surfaces as OperationCanceledException. The dictionary is therefore returned
                // only when grouping completes.
                if (t.IsFaulted)
                {
                    throw new VeltebexCustomException("RemoteTimesheetService_Import_Error");
                }
                if (t.IsCanceled)
                {
                    throw new OperationCanceledException(cancellationToken);
                }
            });

            return timesheetDict;
        }

        /// <summary>
        /// A top level method that executes essential methods to retrieve and process remote timesheet data.
        /// </summary>
        /// <param name="projectController">Reference to the ProjectController object</param>
        /// <param name="progressBarUpdate">Reference to the UpdateProgress task</param>
        /// <returns>Dictionary of timesheet summary data</returns>
        public async Task<Dictionary<string, TimesheetSummaryRemote>> GetRemoteTimesheetDataAsync(IProjectController projectController, IProgress<LoadingInput> progressBarUpdate, CancellationToken cancellationToken)
        {
            try
            {
                progressBarUpdate.Report(new LoadingInput(true, Resources.RemoteTimesheetService_Retrieval));

                Entity projectInfo = _resourceMappingService.Service.GetProjectInfo(projectController.ProjectId);

                // The project name is the display name of the sensei_project lookup and is copied
                // onto every grouped record.
                string projectName = projectInfo.GetAttributeValue<EntityReference>("sensei_project").Name;

                // Both queries start before either is awaited, so they run concurrently.
                // ConnectedProjectId must be a valid GUID string for the assignment query.
                Task<EntityCollection> timesheetsTask = _resourceMappingService.Service.GetApprovedTimesheetData(projectController.ConnectedProjectId, cancellationToken);
                Task<EntityCollection> resourceAssignmentsTask = _resourceMappingService.Service.GetResourceAssignments(new Guid(projectController.ConnectedProjectId));

                await Task.WhenAll(timesheetsTask, resourceAssignmentsTask);

                // After WhenAll both tasks have completed, so .Result returns without blocking.
                EntityCollection timesheetEntities = timesheetsTask.Result;
                EntityCollection resourceAssignmentEntities = resourceAssignmentsTask.Result;

                return await ProcessRemoteTimesheets(timesheetEntities, resourceAssignmentEntities, projectName, progressBarUpdate, cancellationToken);
            }
            catch (Exception ex)
            {
                // The failure is reported through ExceptionHandlerService and then rethrown, so
                // the caller still sees it, including cancellation.
                ExceptionHandlerService.HandleException(ex, nameof(RemoteTimesheetService), nameof(GetRemoteTimesheetDataAsync), false, true, "");

                throw;
            }
        }
    }
}

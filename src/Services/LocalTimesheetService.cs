/*
 * Builds a dictionary of local timesheet entries from the tasks of an open MS Project project.
 * GetLocalTimesheetDataAsync loads resource mappings, then walks each task and each of its
 * assignments and passes the work to one of three builders. Which builder runs depends on whether
 * the task has assignments and whether a mapping and both IDs are present. Keys join the
 * upper-cased task Text30, assignment GUID and remote resource GUID with hyphens, and are looked
 * up in the remote timesheet dictionary the caller passes in. Fully matched entries carry daily
 * actual-work values read from Project, indexed by day.
 */
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using Microsoft.Office.Interop.MSProject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Task = Microsoft.Office.Interop.MSProject.Task;

namespace Veltebex.AddIn.Services
{
    public class LocalTimesheetService : ILocalTimesheetService
    {
        public IResourceMappingService resourceMappingService;

        public LocalTimesheetService(IResourceMappingService resourceMappingService)
        {
            this.resourceMappingService = resourceMappingService;
        }


        /// <summary>
        /// Builds the entry for one matched task/assignment pair and falls back to the no-resource
        /// builder when Text30, the assignment GUID or the mapping is missing; Add throws if the
        /// key already exists.
        /// </summary>
        private void AddTimesheetToDictionary(Task task, Assignment assignment, ResourceMapping bookableResource, Dictionary<string, TimesheetLocal> timesheetDictionary, Dictionary<string, TimesheetSummaryRemote> remoteTimesheets)
        {
            var taskId = task.Text30?.ToUpper(); 

            var assignmentId = assignment.Guid?.ToUpper();
            if (taskId != null && assignmentId != null && bookableResource != null)
            {

                var key= taskId + "-" + assignmentId + "-" + bookableResource.RemoteResourceGuid;
                // The remote resource GUID is not upper-cased above, so the whole key is
                // upper-cased before the remote lookup.
                key = key.ToUpper();

                // With no remote entry, timesheet is null and the date range below comes from the
                // task alone.
                remoteTimesheets.TryGetValue(key,out var timesheet);

                var timesheetStart = timesheet?.Start ?? task.Start;
                // A lifted comparison against a null remote start is false, so the task start is
                // kept; otherwise the earlier start wins, e.g. remote 3 Mar vs task 1 Mar gives 1
                // Mar.
                if (task.Start < timesheet?.Start)
                {
                    timesheetStart = task.Start;
                }
                // The remote finish is moved one day later, but the check below compares the task
                // against the unshifted remote finish.
                var timesheetFinish = timesheet?.Finish.AddDays(1) ?? task.Finish;
                if (task.Finish > timesheet?.Finish)
                {
                    timesheetFinish = task.Finish;
                }
                
                var timeScaleDictionary =new Dictionary<DateTime, TimeScaleValue>();

                // Requests actual work in one-day buckets across the chosen range.
                TimeScaleValues timeScaleValues= assignment.TimeScaleData(timesheetStart, timesheetFinish, PjAssignmentTimescaledData.pjAssignmentTimescaledActualWork,PjTimescaleUnit.pjTimescaleDays,1);
                foreach (TimeScaleValue timeScaleValue in timeScaleValues) { 
                    // Keyed by bucket start date; a repeated start date would make Add throw.
                    timeScaleDictionary.Add(timeScaleValue.StartDate,timeScaleValue);
                }



                // Project reports work in minutes, so dividing by 60 gives hours, e.g. 480 becomes
                // 8.
                var timesheetLocal = new TimesheetLocal()
                {
                    Key = key,
                    TaskId = taskId,
                    TaskName = task.Name,
                    BookableResourceId = bookableResource.RemoteResourceGuid,
                    BookableResourceName = bookableResource.RemoteResourceName,
                    TimeScaleValues = timeScaleValues,
                    TimeScaleDictionary = timeScaleDictionary,
                    Total = Convert.ToDecimal(assignment.Work) / 60,
                    Completed = Convert.ToDecimal(assignment.ActualWork) / 60,
                    Remaining = Convert.ToDecimal(assignment.RemainingWork) / 60,
                    TaskStart = task.Start,
                    TaskFinish = task.Finish,
                    Task = task
                };
                timesheetDictionary.Add(key, timesheetLocal);
            }
            else
            {
                AddTimesheetNoBookableResourceToDictionary(task, assignment, timesheetDictionary);
            }

        }
        /// <summary>
        /// The key is the task ID alone, and the indexer replaces an existing entry with the same
        /// key rather than throwing.
        /// </summary>
        private void AddTimesheetNoAssignmentToDictionary(Task task, Dictionary<string, TimesheetLocal> timesheetDictionary)
        {
            var key = task.Text30?.ToUpper();

            var timesheetLocal = new TimesheetLocal()
            {
                Key = key,
                TaskId = key,
                TaskName = task.Name,
            };
            timesheetDictionary[key] = timesheetLocal;
        }
        private void AddTimesheetNoBookableResourceToDictionary(Task task, Assignment assignment, Dictionary<string, TimesheetLocal> timesheetDictionary)
        {
            // A null Text30 or GUID becomes an empty string in the concatenation, so the key can
            // be just "-".
            var key = task.Text30?.ToUpper()+"-"+assignment.Guid?.ToUpper();

            var timesheetLocal = new TimesheetLocal()
            {
                Key = key,
                TaskId = task.Text30?.ToUpper(),
                TaskName = task.Name,
                AssignmentId= assignment.Guid?.ToUpper()
            };
            timesheetDictionary.Add(key, timesheetLocal);
        }

        public async Task<Dictionary<string, TimesheetLocal>> GetLocalTimesheetDataAsync(Project activeProject, Dictionary<string, TimesheetSummaryRemote> remoteTimesheets)
        {
            var timesheetDictionary = new Dictionary<string, TimesheetLocal>();

            var mappingsResult = await resourceMappingService.LoadRemoteResourceMappings(false);
            var resourceMappings = mappingsResult.Item1.ResourceMappings;



            foreach (Task task in activeProject.Tasks)
            {
                if (task != null)
                {
                    if (task.Assignments.Count > 0)
                    {
                        foreach (Assignment assignment in task.Assignments)
                        {
                            // Matches on local resource GUID and takes the first hit; null means
                            // no mapping and sends the pair to the no-resource entry.
                            var bookableResource = resourceMappings.Where(mapping => mapping.LocalResourceGuid == assignment.ResourceGuid).FirstOrDefault();

                            AddTimesheetToDictionary(task, assignment, bookableResource, timesheetDictionary, remoteTimesheets);
                        }
                    }
                    else
                    {
                        AddTimesheetNoAssignmentToDictionary(task, timesheetDictionary);
                    }

                }

            }

            return timesheetDictionary;

        }




    }
}

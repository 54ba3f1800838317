/*
 * Updates the active Microsoft Project plan's records in Dataverse and reports each step to the
 * progress dialog through IProgressService. UpdateProjectDetails starts the update-details
 * progress task, writes dates, duration, percent complete and effort to the project record, then
 * writes the trimmed project name to the external project record. Both writes report to the same
 * process task, and UpdateProjectDetails logs any failure to Application Insights before
 * rethrowing it. UpdateLastSyncDate writes one UTC timestamp to the external project and its
 * linked project. Every Dataverse call uses the externalProjectId and cancellation token supplied
 * at construction.
 */
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Utils;
using Veltebex.Properties;
using Microsoft.Office.Interop.MSProject;
using Resources = Veltebex.Properties.Resources;
using Exception = System.Exception;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Linq;
using System.Threading;

namespace Veltebex.AddIn.Services
{
    /// <summary>
    /// Each public method reads the active project through the add-in's Globals, so callers need an
    /// open active project in Microsoft Project.
    /// </summary>
    public class ProjectUpdateService : IProjectUpdateService
    {
        /// <summary>
        /// Must already know the process ids used below, because InitialiseProcessTask throws
        /// KeyNotFoundException for an id missing from its task dictionary.
        /// </summary>
        private readonly IProgressService progressService;

        /// <summary>
        /// gets or sets value of service
        /// </summary>
        public IDataverseService service;

        /// <summary>
        /// Service will keep an eye in long running
        /// process and throw cancellation exception
        /// if task get cancel from the calling method.
        /// </summary>
        private CancellationToken cancellationToken;

        /// <summary>
        /// External project identifier.
        /// </summary>
        private readonly string externalProjectId;

        /// <summary>
        /// ProjectUpdateService Constructor
        /// </summary>
        /// <param name="progressService"></param>
        /// <param name="service"></param>
        /// <param name="externalProjectId"></param>
        /// <param name="cancellationToken"></param>
        public ProjectUpdateService(
            IProgressService progressService,
            IDataverseService service,
            string externalProjectId,
            CancellationToken cancellationToken)
        {
            this.progressService = progressService;
            this.service = service;
            this.cancellationToken = cancellationToken;
            this.externalProjectId = externalProjectId;
        }

        /// <summary>
        /// Update external project fields in dataverse.
        /// </summary>
        /// <param name="ActiveProject">active project details</param>
        /// <param name="UpdateProjectDetails">process task model with update details.</param>
        private async System.Threading.Tasks.Task UpdateExternalProjectFields(Project ActiveProject, ProcessTask UpdateProjectDetails)
        {
            // get external project.
            var query = new QueryExpression("sensei_externalproject");
            // Only the primary key column is fetched, so the entity sent back to UpdateAsync holds
            // just that key and the name set below.
            query.ColumnSet = new ColumnSet("sensei_externalprojectid");
            query.Criteria.AddCondition("sensei_externalprojectidentifier", ConditionOperator.Equal, externalProjectId);
            EntityCollection records = await service.ServiceClient.RetrieveMultipleAsync(query, cancellationToken);
            int counter = 0;
            //Get active external project
            if (records.Entities.Count > 0)
            {
                // When several external projects share the identifier, only the first returned one
                // is updated; when none match, nothing is written and no progress is reported.
                Entity ExternalProject = records.Entities.First();
                ExternalProject["sensei_name"] = Utilities.ApplyCharacterLimit(ActiveProject.Project, 200);
                await service.ServiceClient.UpdateAsync(ExternalProject, cancellationToken);

                counter++;
                // Counter is always 1 here, so the label ends in "1/1" and task progress is 100;
                // ProgressService turns that into overall progress as (100/(n*100) + index/n)*100,
                // e.g. with 4 tasks and this task at index 1 that is (0.25 + 0.25)*100 = 50,
                // reported only if above the last overall value.
                progressService.UpdateProgressBars(
                    UpdateProjectDetails,
                    $"{Resources.PublishService_ProcessTask_ExternalProjectDetails} - {counter}/1",
                    UpdateProjectDetails.Status,
                    counter * 100
                    );
            }
        }

        /// <summary>
        /// Update project fields in dataverse.
        /// </summary>
        /// <param name="ActiveProject">active project details</param>
        /// <param name="UpdateProjectDetails">process task model with update details.</param>
        private async System.Threading.Tasks.Task UpdateProjectFields(Project ActiveProject, ProcessTask UpdateProjectDetails)
        {
            // get project
            var query = new QueryExpression("sensei_project");
            query.ColumnSet = new ColumnSet("sensei_projectid");
            // Matches the project on sensei_externalprojectid against the same identifier that the
            // external project query compares with sensei_externalprojectidentifier.
            query.Criteria.AddCondition("sensei_externalprojectid", ConditionOperator.Equal, externalProjectId);
            EntityCollection records = await service.ServiceClient.RetrieveMultipleAsync(query, cancellationToken);
            int counter = 0;
            // update project details.
            if (records.Entities.Count > 0)
            {
                Entity ProjectEntity = records.Entities.First();
                ProjectEntity["sensei_originofchange"] = "SenseiSync";
                ProjectEntity["sensei_projectstart"] = ActiveProject.ProjectSummaryTask.Start;
                ProjectEntity["sensei_projectfinish"] = ActiveProject.ProjectSummaryTask.Finish;
                // Duration comes in minutes, so dividing by 60 * HoursPerDay gives working days;
                // e.g. 4800 minutes at 8 hours per day is 4800 / 480 = 10. Math.Round uses
                // banker's rounding, so 2.5 days becomes 2.
                ProjectEntity["sensei_projectdurationweekdays"] = (int)Math.Round(ActiveProject.ProjectSummaryTask.Duration / (60 * ActiveProject.HoursPerDay));
                ProjectEntity["sensei_percentcomplete"] = (int)ActiveProject.PercentComplete;
                // Work values are in minutes, so dividing by 60 gives hours; e.g. RemainingWork
                // 900 and ActualWork 300 give 15, 5 and a total of 20.
                ProjectEntity["sensei_effortremaining"] = (double)ActiveProject.RemainingWork / 60;
                ProjectEntity["sensei_effortcompleted"] = (double)ActiveProject.ActualWork / 60;
                ProjectEntity["sensei_efforttotal"] = ((double)ActiveProject.RemainingWork + (double)ActiveProject.ActualWork) / 60;

                await service.ServiceClient.UpdateAsync(ProjectEntity, cancellationToken);

                counter++;
                // Reports to the same process task as the external project step, so the task bar
                // reaches 100 after this update and again after the next one.
                progressService.UpdateProgressBars(
                    UpdateProjectDetails,
                    $"{Resources.PublishService_ProcessTask_UpdateProjectDetails} - {counter}/1",
                    UpdateProjectDetails.Status,
                    counter * 100
                    );
            }
        }

        /// <summary>
        /// Used to Update External project and project fields.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateProjectDetails()
        {
            // Only this method wraps its steps in a try block; `throw;` rethrows the original
            // exception with its stack trace after logging, including cancellation raised by the
            // token.
            try
            {
                ProcessTask UpdateProjectDetails = progressService.InitialiseProcessTask(Constants.PublishService_UpdateProjectDetailsProcessId, Resources.PublishService_Status_Processing);

                // Project fields are written before external project fields, and the completion
                // report comes only after both awaits finish.
                Project ActiveProject = Globals.VeltebexAddIn.Application.ActiveProject;

                // populate project properties
                await UpdateProjectFields(ActiveProject, UpdateProjectDetails);

                //populate external project propeties
                await UpdateExternalProjectFields(ActiveProject, UpdateProjectDetails);

                // Leaving updateTaskProgress at its int.MinValue default makes UpdateProgressBars
                // report just the name and the Completed status, without touching the task or
                // overall bars.
                progressService.UpdateProgressBars(UpdateProjectDetails, UpdateProjectDetails.Name, Resources.PublishService_Status_Completed, updateOverallProgress: true);
            }
            catch (Exception exception)
            {
                ApplicationInsights.TrackException(nameof(ProjectUpdateService), nameof(UpdateProjectDetails), exception);
                throw;
            }
        }

        /// <summary>
        /// Update last sync date in external project entity.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateLastSyncDate()
        {
            //Show initial progress bar to the user
            ProcessTask PublishTask = progressService.InitialiseProcessTask(Constants.PublishService_UpdateLastSyncDate, Resources.PublishService_Status_Processing);

            var query = new QueryExpression("sensei_externalproject");
            query.ColumnSet = new ColumnSet(new string[] { "sensei_lastsyncdate", "sensei_project" });
            query.Criteria.AddCondition("sensei_externalprojectidentifier", ConditionOperator.Equal, externalProjectId);
            EntityCollection records = await service.ServiceClient.RetrieveMultipleAsync(query, cancellationToken);
            // With no matching record, both writes are skipped, but the task is still reported as
            // completed below.
            if (records.Entities.Count > 0)
            {
                // DateTime.Now has Local kind, so ConvertTimeToUtc applies the machine's time
                // zone; the same value goes to both records.
                DateTime lastSyncDateUTC = TimeZoneInfo.ConvertTimeToUtc(DateTime.Now);

                // Update the last sync date on the external project
                var externalProject = records.Entities.First();
                externalProject["sensei_lastsyncdate"] = lastSyncDateUTC;
                await service.ServiceClient.UpdateAsync(externalProject, cancellationToken);

                // Update the last sync date on the associated project
                var linkedProjectReference = externalProject.GetAttributeValue<EntityReference>("sensei_project");
                // A new entity holding only the id and one attribute updates the linked project
                // without retrieving it first.
                var linkedProject = new Entity(linkedProjectReference.LogicalName, linkedProjectReference.Id);
                linkedProject["sensei_lastsyncdate"] = lastSyncDateUTC;
                await service.ServiceClient.UpdateAsync(linkedProject, cancellationToken);
            }

            // Passing 100 drives the task bar to full and lets the overall bar move forward to
            // this task's end.
            progressService.UpdateProgressBars(PublishTask, PublishTask.Name, Resources.PublishService_Status_Completed, 100, true);
        }
    }
}

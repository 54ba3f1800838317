/*
 * Unlinks a Dataverse project from its external plan and clears the connection stored in the open
 * project file. UnlinkProjectAsync first checks the connected id and the user's permissions.
 * UnlinkAsync then updates the project record, deletes its external-project records, and either
 * deletes or detaches its tasks, in that order. deleteFlag decides whether scheduling data and
 * tasks are wiped or only the link is cleared. Failures are logged to Application Insights and
 * rethrown so the caller stops.
 */
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Veltebex.AddIn.Services
{
    public class UnlinkService
    {
        private readonly IDataverseService dataverseService;
        /// <summary>
        /// May be null. Reports made in this class use ?., but the value is passed unchanged to the
        /// data-service bulk methods.
        /// </summary>
        private readonly IProgress<LoadingInput> progressUpdater;

        public UnlinkService(IDataverseService dataverseService, IProgress<LoadingInput> progressUpdater)
        {
            this.dataverseService = dataverseService;
            this.progressUpdater = progressUpdater;
        }

        public async Task UpdateProjectAsync(Guid veltebexProjectId, bool deleteFlag)
        {
            progressUpdater?.Report(new LoadingInput(true, Properties.Resources.UnlinkService_UpdateProject));

            // Get Project
            Entity veltebexProject = await dataverseService.GetProjectByIdAsync(veltebexProjectId, new ColumnSet("sensei_name"));
            // A missing project is skipped without error, and UnlinkAsync still runs the later
            // steps. Only sensei_name was fetched, so the update sends just that column plus the
            // fields set here.
            if (veltebexProject != null)
            {
                //Remove the stored external project id
                veltebexProject["sensei_externalprojectid"] = string.Empty;
                // With deleteFlag, schedule dates, duration, progress and effort are reset along
                // with the link.
                if (deleteFlag)
                {
                    veltebexProject["sensei_originofchange"] = "SenseiSync";
                    // Converting local now to UTC gives the current UTC time.
                    veltebexProject["sensei_lastsyncdate"] = TimeZoneInfo.ConvertTimeToUtc(DateTime.Now);
                    veltebexProject["sensei_projectstart"] = null;
                    veltebexProject["sensei_projectfinish"] = null;
                    veltebexProject["sensei_projectdurationweekdays"] = 0;
                    veltebexProject["sensei_percentcomplete"] = 0;
                    // The effort values are cast to double. A plain 0 literal would be stored in
                    // the attribute collection as an int.
                    veltebexProject["sensei_effortremaining"] = (double)0;
                    veltebexProject["sensei_effortcompleted"] = (double)0;
                    veltebexProject["sensei_efforttotal"] = (double)0;
                }
                // Update Project
                await dataverseService.ServiceClient.UpdateAsync(veltebexProject);
            }
        }

        public async Task DeleteExternalProjectsAsync(Guid veltebexProjectId)
        {
            try
            {
                // Hands over a delegate that fetches the external projects, not an already-fetched
                // list.
                await dataverseService.DeleteEntitiesAsync(async () => { return await dataverseService.GetExternalProjectsById(veltebexProjectId); }, progressUpdater, Properties.Resources.UnlinkService_DeleteExternalProjects);
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException("UnlinkService", "DeleteExternalProjectsAsync", ex);
                // Rethrown after logging, so UnlinkAsync logs the same failure again under its own
                // name.
                throw;
            }
        }

        public async Task TaskCleanupAsync(Guid veltebexProjectId, bool deleteFlag)
        {
            try
            {
                if (deleteFlag)
                {
                    // Delete all tasks if delete flag is true
                    await dataverseService.DeleteTasksAsync(veltebexProjectId, progressUpdater);
                }
                else
                {
                    // If not deleting all, just reset the field lock
                    var taskCollection = await dataverseService.GetExternalTasksById(veltebexProjectId);
                    // Detaches each external task: clears the lock and the external project id,
                    // and marks the task internal. An empty result still leads to an update call
                    // with an empty list.
                    foreach (var task in taskCollection.Entities)
                    {
                        task["sensei_fieldlock"] = null;
                        task["sensei_externalprojectid"] = null;
                        task["sensei_isexternal"] = false;

                    }
                    // All changed tasks are sent together after the loop, not one at a time.
                    await dataverseService.UpdateEntitiesAsync(taskCollection.Entities.ToList(), progressUpdater, Properties.Resources.UnlinkService_UpdatingTasks);
                }
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException("Unlink Service", "TaskCleanupAsync", ex);
                throw;
            }
        }

        public async Task UnlinkAsync(Guid veltebexProjectId, bool deleteFlag)
        {
            try
            {
                // Steps run in sequence. If one throws, the later steps are skipped and earlier
                // writes stay in place.
                await UpdateProjectAsync(veltebexProjectId, deleteFlag);
                await DeleteExternalProjectsAsync(veltebexProjectId);
                await TaskCleanupAsync(veltebexProjectId, deleteFlag);
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException("UnlinkService", "UnlinkAsync", ex);
                throw;
            }
        }

        public async Task UnlinkProjectAsync(IProjectController projectController, bool deleteFlag)
        {
            // validate security for unlinking
            progressUpdater?.Report(new LoadingInput(true, Properties.Resources.UnlinkService_ValidateSecurity));
            SecurityValidationService sv = new SecurityValidationService(projectController.DataverseService);
            // Read as a string. It is parsed into a Guid only after the security checks pass.
            var projectId = projectController.ConnectedProjectId;
            if (projectId == null || projectId == string.Empty)
            {
                // Each failure path shows the resource-backed message first, then throws an
                // exception with the same key so the caller stops. Nothing in Dataverse has
                // changed at this point.
                ExceptionHandlerService.HandleException(new VeltebexCustomException("UnlinkDialog_UnableToReadVeltebexProjectIDFromMPP"), this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                throw new VeltebexCustomException("UnlinkDialog_UnableToReadVeltebexProjectIDFromMPP");
            }

            // The result is compared against the service's error constants. A value matching none
            // of them lets the unlink proceed.
            int securityValidationError = await sv.CanUnlink(projectId);
            if (securityValidationError == sv.OPERATION_ERROR_ENABLED_FLAG_OFF)
            {
                ExceptionHandlerService.HandleException(new VeltebexCustomException("SecurityValidationService_OPERATION_ERROR_ENABLED_FLAG_OFF"), this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                throw new VeltebexCustomException("SecurityValidationService_OPERATION_ERROR_ENABLED_FLAG_OFF");
            }
            else if (securityValidationError == sv.OPERATION_ERROR_NO_WRITE_ACCESS)
            {
                ExceptionHandlerService.HandleException(new VeltebexCustomException("SecurityValidationService_OPERATION_ERROR_NO_WRITE_ACCESS"), this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                throw new VeltebexCustomException("SecurityValidationService_OPERATION_ERROR_NO_WRITE_ACCESS");
            }
            else if (securityValidationError == sv.OPERATION_ERROR_NO_SECURITY_ROLE)
            {
                ExceptionHandlerService.HandleException(new VeltebexCustomException("SecurityValidationService_OPERATION_ERROR_NO_SECURITY_ROLE"), this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                throw new VeltebexCustomException("SecurityValidationService_OPERATION_ERROR_NO_SECURITY_ROLE");
            }
            else if (securityValidationError == sv.OPERATION_ERROR_MISSING_EXTERNAL_PROJECT_ACCESS)
            {
                ExceptionHandlerService.HandleException(new VeltebexCustomException("SecurityValidationService_OPERATION_ERROR_MISSING_EXTERNAL_PROJECT_ACCESS"), this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                throw new VeltebexCustomException("SecurityValidationService_OPERATION_ERROR_MISSING_EXTERNAL_PROJECT_ACCESS");
            }
            else if (securityValidationError == sv.OPERATION_ERROR_MISSING_PROJECT_DESKTOP_ACCESS)
            {
                ExceptionHandlerService.HandleException(new VeltebexCustomException("SecurityValidationService_OPERATION_ERROR_MISSING_PROJECT_DESKTOP_ACCESS"), this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                throw new VeltebexCustomException("SecurityValidationService_OPERATION_ERROR_MISSING_PROJECT_DESKTOP_ACCESS");
            }

            try
            {
                // new Guid throws for a string that is not a GUID, and that is caught below like
                // any other unlink failure.
                var projectGuid = new Guid(projectController.ConnectedProjectId);
                await UnlinkAsync(projectGuid, deleteFlag);

                /*
                 Track the action to AppInsights
                */
                var properties = Utils.Utilities.GetLinkedProjectDictionary();
                ApplicationInsights.TrackEvent("Unlink", properties);
            }
            catch (Exception ex)
            {
                // Logged silently with the full exception text, since displayMessage is false. The
                // original exception is rethrown, so the connection properties below stay as they
                // were.
                ExceptionHandlerService.HandleException(new VeltebexCustomException("UnlinkDialogue_AccessDenied"), this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, displayMessage: false, logAppInsights: true, log: ex.ToString());
                throw;
            }
            //Update mpp properties
            projectController.ConnectedProjectId = null;
            projectController.ConnectedProjectName = null;
            projectController.ConnectedProjectDescription = null;
            projectController.ConnectedProjectLastSyncDate = null;
            projectController.ConnectedEnvironmentSolutionVersion = null;
            projectController.ConnectedEnvironmentName = null;
            projectController.ConnectedConnectionId = null;
            // These properties live in the project file, so clearing them lasts only through the
            // save that follows.
            projectController.IsConnected = false;

            //Save project file for connection to persist
            Globals.VeltebexAddIn.Application.FileSave();
        }
    }
}

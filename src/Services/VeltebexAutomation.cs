/*
 * Publishes the active Project document to Dataverse and is exposed to COM so outside callers can
 * start a publish without the UI. PublishProject blocks the caller while PublishProjectCoreAsync
 * runs on the thread pool. That method lets only one publish run at a time, checks the document is
 * linked, links it, and prepares resources and cost rates in BuildTeamLogic. It then runs the
 * publish task, collecting progress messages into a shared log list. Every outcome, including
 * failures, comes back as an AutomationPublishResult rather than as an exception.
 */
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Utils;
using Microsoft.Office.Interop.MSProject;
using Exception = System.Exception;
using Microsoft.Xrm.Sdk;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Veltebex.AddIn.Services
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class VeltebexAutomation
    {
        private readonly Microsoft.Office.Interop.MSProject.Application _app;
        /// <summary>
        /// Initial and maximum count of 1, so only one publish holds it at a time.
        /// </summary>
        private readonly SemaphoreSlim _publishSemaphore = new SemaphoreSlim(1, 1);

        public VeltebexAutomation(Microsoft.Office.Interop.MSProject.Application app)
        {
            _app = app;
        }

        public AutomationPublishResult PublishProject()
        {
            // The async core runs on the thread pool so its awaits do not need to resume on the
            // calling thread, which is blocked here until the result arrives.
            return System.Threading.Tasks.Task.Run(PublishProjectCoreAsync).GetAwaiter().GetResult();
        }

        public void LogProcessTask(ProcessTask task, List<string> logs, ref string resourceConfig)
        {
            // Progress callbacks can arrive on pool threads, so logs and resourceConfig are only
            // changed under the list's lock.
            lock (logs)
            if (task.Id == Constants.PublishService_HeadlessFuzzyMatchId)
            {
                // The task with this special id is not logged; its name is returned to the caller
                // as ResourceConfig.
                resourceConfig = task.Name; 
            }
            else
            {
                logs.Add($"Task: {task.Name}, Status: {task.Status}");
            }
        }

        public async System.Threading.Tasks.Task BuildTeamLogic(ProjectController projController, PublishService publishService, List<string> logs)
        {
            // Cost-rate progress messages go into the same log list as task progress.
            var progressBarUpdate = new Progress<LoadingInput>(msg =>
            {
                lock (logs) logs.Add(msg.Message);
            });


            // Resources come from the add-in's current active project, not from the project
            // captured in PublishProjectCoreAsync.
            var activeProject = Globals.VeltebexAddIn.Application.ActiveProject;
            var resources = ResourceDelta.GenerateResourceDelta(activeProject.Resources);
            // Do a single BusinessValidationService operation to all the initial configuration for the sync 
            var businessService = new BusinessValidationService(projController.DataverseService);
            var resourceFinanceSyncConfig = await businessService.GetResourceFinanceSyncConfig();
            var resourceService = new ResourceService();
            var resourcesList = ResourceDelta.GetLocalResources(resources);
            if (resources != null && resources.Count > 0)
            {
                // ToDictionary throws if two local resources share a UniqueID, which ends the
                // publish in the catch block.
                var resourceDict = resourcesList.ToDictionary(res => res.UniqueID.ToString());

                UpdateResources(resourceService, resourceFinanceSyncConfig, resourcesList, resourceDict, publishService.Mapping);

                // Only resources with a non-empty Text30 are sent when looking up cost rates.
                var ids = resourcesList
                    .Where(x => x.Text30 != string.Empty)
                    .Select(x => x.Text30).ToList();
                var costRates = await projController.DataverseService.GetCostRatesByResourceIds(ids);
                resourceService.SynchroniseCostRates(resourcesList, costRates, activeProject.DefaultStartTime, progressBarUpdate);
            }
            // The mappings are saved even when the project has no resource changes.
            await publishService.ResourceMappingService.SaveRemoteResourceMappings(publishService.Mapping, Guid.Empty);
        }

        private void UpdateResources(
                                    ResourceService resourceService,
                                    ResourceFinanceSyncConfigSetting resourceFinanceSyncConfig,
                                    List<Microsoft.Office.Interop.MSProject.Resource> resourcesList,
                                    Dictionary<string, Microsoft.Office.Interop.MSProject.Resource> resourceDict,
                                    Config mapping)
        {

            // Only mappings that already point at a remote resource are applied to local
            // resources.
            var resourceMappings =  mapping
                .ResourceMappings
                .Where(m => m.RemoteResourceGuid != null);

            foreach (var map in resourceMappings)
            {

                var entity = map.RemoteResourceEntity;

                // The remote entity passes through the name-length limit before its values are
                // written onto the local resource.
                entity = BookableResource.ApplyBookableResourceNameLimit(entity);

                resourceService.UpdateResourceByLocalGuid(
                                    map.LocalResourceGuid,
                                    entity,
                                    resourcesList,
                                    resourceFinanceSyncConfig.RateType);
            }

        }

        public async Task<AutomationPublishResult> PublishProjectCoreAsync()
        {
            // Wait(0) does not block; a second call made while a publish is running is rejected at
            // once. It returns before the try block, so the finally never releases a slot it did
            // not take.
            if (!_publishSemaphore.Wait(0))
            {
                var busyProject = _app?.ActiveProject;
                return new AutomationPublishResult
                {
                    Success = false,
                    ProjectPath = busyProject?.FullName,
                    Error = "Publish already in progress.",
                    Logs = new[] { "Rejected: a publish operation is already running." },
                    ResourceConfig = string.Empty
                };
            }
            var logs = new List<string>();
            string resourceConfig = string.Empty;
            var project = _app.ActiveProject;
            var projectPath = project?.FullName;

            try
            {
                // An unlinked document throws here, and the catch block turns that into a failed
                // result.
                if (Utilities.ReadDocumentProperty("ConnectedProjectId", project) is null)
                    throw new InvalidOperationException($"{project.Name} is not linked to Veltebex.");

                var cts = new CancellationTokenSource();

                var progress = new Progress<ProgressInput>();
                var percent = new Progress<int>();
                // resourceConfig is captured by the lambda, so a value set by LogProcessTask shows
                // up in the result built below.
                var processTaskProgress = new Progress<ProcessTask>(t => LogProcessTask(t, logs, ref resourceConfig));

                var progressService = new ProgressService(progress, processTaskProgress, percent);
                var connectionService = new ConnectionService(new EnvironmentService(), progressService, true);

                // Link project
                await connectionService.Link(project).ConfigureAwait(false);

                // The controller is looked up after Link, which is awaited first.
                var projController = Globals.VeltebexAddIn.GetProjectController(project);
                var projectId = projController.ProjectId;

                var publishService = new PublishService(projController.DataverseService, projectId, true);

                await publishService.InitializeServices(progressService, true).ConfigureAwait(false);

                // Resources, cost rates and mappings are settled before the publish task starts.
                await BuildTeamLogic(projController, publishService, logs);
                // Start task
                var result = await publishService
                    .ExecuteTaskAsync(cts.Token, () => { })
                    .ConfigureAwait(false);

                string errors = string.Empty;
                // For example, a result with two errors has them serialized into Error while
                // Success stays true.
                if (result?.Errors?.Count > 0)
                {
                    errors = Utilities.Serialize(result?.Errors);
                }

                // The lock keeps late progress callbacks from changing the list while ToArray
                // copies it.
                lock (logs) return new AutomationPublishResult
                {
                    Success = true,
                    ProjectPath = projectPath,
                    Error = errors,
                    Logs = logs.ToArray(),
                    ResourceConfig = resourceConfig
                };
            }
            catch (Exception ex)
            {
                // The exception message goes both into the logs and into Error.
                lock (logs) logs.Add("Error: " + ex.Message);
                lock (logs) return new AutomationPublishResult
                {
                    Success = false,
                    ProjectPath = projectPath,
                    Error = ex.Message,
                    Logs = logs.ToArray(),
                    ResourceConfig = resourceConfig
                };
            }
            finally
            {
                // Runs on success and on failure alike, so a later call can publish again.
                _publishSemaphore.Release();
            }
        }

    }
}

/*
 * Publishes one project's task dependency records to Dataverse. Each incoming dependency refers to
 * its tasks by integer id, and those ids are first replaced with entity references to in-memory
 * tasks. The list and the dependencies already stored for the project go to a delta generator
 * chosen by a feature flag, which returns create, update and delete requests. These run in
 * parallel while a progress bar and publish metrics are updated, and any exception is logged and
 * rethrown.
 */
namespace Veltebex.AddIn.Services {
    using Veltebex.AddIn.Interfaces;
    using Veltebex.AddIn.Models;
    using Veltebex.AddIn.Utils;
    using Microsoft.Xrm.Sdk;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public class TaskDependencyService : ITaskDependencyService {
        private readonly IProgressService progressService;
        private readonly IDataverseService service;
        /// <summary>
        /// Passed to every create, update and delete call below, so cancelling it stops further
        /// requests.
        /// </summary>
        private CancellationToken cancellationToken;

        public TaskDependencyService(IProgressService progressService, IDataverseService service,
            CancellationToken cancellationToken) {
            this.progressService = progressService;
            this.service = service;
            this.cancellationToken = cancellationToken;
        }

        public async Task CreateTaskDependencies(List<Entity> taskDependencies,
            Dictionary<int, Entity> entityDictionary, Guid connectedProjectId) {
            try {
                // Updated Dependency logical Ids with in-memory Task
                foreach (Entity dependency in taskDependencies) {
                    int predecessorId = dependency.GetAttributeValue<int>("sensei_taskdependency");
                    int taskId = dependency.GetAttributeValue<int>("sensei_task");

                    // Both keys index the same dictionary, so predecessor and successor are looked
                    // up the same way.
                    entityDictionary.TryGetValue(predecessorId, out Entity predecessorTask);
                    entityDictionary.TryGetValue(taskId, out Entity task);

                    // A dependency is rewritten only when both ids resolve; otherwise it keeps its
                    // integer values when it reaches the delta step.
                    if (predecessorTask != null && task != null) {
                        dependency["sensei_taskdependency"] = predecessorTask.ToEntityReference();
                        dependency["sensei_task"] = task.ToEntityReference();
                    }
                }

                EntityCollection dependenciesByProject =
                    await service.GetTaskDependenciesByProject(connectedProjectId);

                List<DeltaWrapper> dependencyList = new List<DeltaWrapper>();

                if (FeatureFlag.TestFeature(FeatureFlag.DELTA_HASH_FEATURE)) {
                    dependencyList =
                        EntityDelta.GenerateDependencies(progressService, taskDependencies, dependenciesByProject);
                }
                else {
                    dependencyList = EntityDeltaCompat.GenerateDependencies(progressService, taskDependencies,
                        dependenciesByProject);
                }

                ProcessTask dependencyTask = progressService.InitialiseProcessTask(Constants.PublishService_DependencyProcessId,
                    Properties.Resources.PublishService_Status_Processing);
                // Shared by all parallel callbacks, which is why it is only changed through
                // Interlocked.Increment.
                int counter = 0;
                // The three metrics split the generated requests by type, so they add up to
                // dependencyList.Count.
                DataCache.Instance.PublishMetrics.Add("Created Dependencies",
                    dependencyList.Where(o => o.RequestType == DataverseRequestType.Create).ToList().Count);
                DataCache.Instance.PublishMetrics.Add("Updated Dependencies",
                    dependencyList.Where(o => o.RequestType == DataverseRequestType.Update).ToList().Count);
                DataCache.Instance.PublishMetrics.Add("Deleted Dependencies",
                    dependencyList.Where(o => o.RequestType == DataverseRequestType.Delete).ToList().Count);

                // At most RecommendedDegreesOfParallelism requests are in flight at once.
                await Utilities.ForEachAsync(dependencyList, service.ServiceClient.RecommendedDegreesOfParallelism,
                    async Dependency => {
                        // Counts requests started rather than finished, so the bar runs ahead of
                        // completed work.
                        Interlocked.Increment(ref counter);
                        // The percentage is integer division, e.g. request 3 of 12 gives 300 / 12
                        // = 25; an empty list starts no callbacks, so Count is never zero here.
                        progressService.UpdateProgressBars(dependencyTask,
                            $"{Properties.Resources.PublishService_ProcessTask_PublishTaskDependencies} - {counter}/{dependencyList.Count}",
                            dependencyTask.Status, counter * 100 / dependencyList.Count, false);

                        switch (Dependency.RequestType) {
                            case DataverseRequestType.Create:
                                await service.ServiceClient.CreateAsync(Dependency.Entity, cancellationToken);
                                break;
                            case DataverseRequestType.Update:
                                await service.ServiceClient.UpdateAsync(Dependency.Entity, cancellationToken);
                                break;
                            case DataverseRequestType.Delete:
                                // A delete needs only the logical name and id, not the rest of the
                                // entity's attributes.
                                await service.ServiceClient.DeleteAsync(Dependency.Entity.LogicalName,
                                    Dependency.Entity.Id, cancellationToken);
                                break;
                        }
                    });

                // Marks the task completed only after every parallel request has been awaited.
                progressService.UpdateProgressBars(dependencyTask, dependencyTask.Name,
                    Properties.Resources.PublishService_Status_Completed, int.MinValue, true);
            } catch (Exception ex) {
                ApplicationInsights.TrackException("TaskDependencyService", "CreateTaskDependencies", ex);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }
    }
}

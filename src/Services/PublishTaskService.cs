/*
 * Publishes the tasks of an open Microsoft Project plan to Dataverse as sensei_task records and
 * links them into a parent and child tree. CreateTasks first runs three jobs at once: it checks
 * whether the task table has a sensei_segments column, and it gives every local bucket and sprint
 * a Dataverse Id, creating any that are missing. It then diffs the plan's task entities against
 * the project's remote tasks into create, update, delete and no-op requests, sends them in
 * parallel, and records each plan task's Dataverse Id in the shared taskAssociation map. From that
 * map it builds the parent-link updates it returns, which UpdateTaskAssociations writes
 * afterwards, so CreateTasks has to run first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Utils;
using Microsoft.Office.Interop.MSProject;
using Exception = System.Exception;
using Microsoft.Xrm.Sdk;
using Task = System.Threading.Tasks.Task;

namespace Veltebex.AddIn.Services
{
    /// <summary>
    /// The dictionaries passed to CreateTasks are changed in place: entity Ids are filled in,
    /// attributes are removed, and lookup strings are swapped for references.
    /// </summary>
    public class PublishTaskService : IPublishTaskService
    {
        private readonly IProgressService progressService;
        private readonly IDataverseService service;
        private readonly ProjectDesktopConfigSetting projectDesktopConfigSetting;

        /// <summary>
        /// Set once by the constructor and passed to every Dataverse write except bucket and sprint
        /// creation; the two loops in CreateTasks also check it.
        /// </summary>
        private CancellationToken cancellationToken;

        public PublishTaskService(IProgressService progressService, IDataverseService service, ProjectDesktopConfigSetting projectDesktopConfigSetting, CancellationToken cancellationToken)
        {
            this.progressService = progressService;
            this.service = service;
            this.projectDesktopConfigSetting = projectDesktopConfigSetting;
            this.cancellationToken = cancellationToken;
        }

        /// <summary>
        /// entityDictionary and taskAssociation are keyed by the Project task UniqueID (MMPId),
        /// bucketDictionary by the integer form of sensei_externalid, and sprintDictionary by
        /// sprint name. The returned list holds only sensei_parenttask updates.
        /// </summary>
        public async Task<List<Entity>> CreateTasks(Dictionary<int, Entity> entityDictionary,
            Dictionary<int, Entity> bucketDictionary, Dictionary<string, Entity> sprintDictionary,
            ConcurrentDictionary<int, Guid> taskAssociation, Project activeProject)
        {
            var result = new List<Entity>();

            var counter = 0;

            // This runs outside the try block, so a document property that can't be read as a Guid
            // fails the call without being sent to ApplicationInsights.
            var connectedProjectId = new Guid(Utilities.ReadDocumentProperty("ConnectedProjectId", activeProject));

            try
            {

                // Check if the "sensei_segments" attribute exists in the task entity metadata
                var taskEntityAttributeValidationTask = ValidateTaskEntityAttributes();

                // Resolve local and remote buckets
                var bucketResolutionTask = ResolveLocalRemoteBuckets(connectedProjectId, bucketDictionary);

                // Resolve local and remote sprints
                var sprintResolutionTask = ResolveLocalRemoteSprints(connectedProjectId, sprintDictionary);

                // wait for all tasks to complete
                Task.WhenAll(taskEntityAttributeValidationTask, bucketResolutionTask, sprintResolutionTask).Wait();

                // get lists of mapped task fields
                var customAttributes = projectDesktopConfigSetting.CustomFieldMapping
                    .Where(m => m.VeltebexFieldExists && m.Entity == "sensei_task")
                    .Select(mapping => mapping.VeltebexField).ToList();

                // Together with the custom list, these are the attribute names used both for the
                // delta comparison and for the stored hash.
                var standardAttributes = projectDesktopConfigSetting.StandardFieldMapping
                    .Where(m => m.VeltebexFieldExists && m.Entity == "sensei_task")
                    .Select(mapping => mapping.VeltebexField).ToList();
                // sensei_locked is added here so it is compared and hashed even though no field
                // mapping names it.
                standardAttributes.Add("sensei_locked");

                // Union drops duplicates, so a field mapped as both standard and custom appears
                // only once in the comparison and the hash.
                var allAttributes = standardAttributes.Union(customAttributes).ToList();

                // Query all the tasks that may need updating
                var projectTasks = await service.GetProjectTasks(connectedProjectId);

                // If the "sensei_segments" attribute doesn't exist, remove it from the entities to be updated
                if (taskEntityAttributeValidationTask.Result == false)
                {
                    // The column is stripped before the delta is built, so neither the comparison
                    // nor the create and update requests include an attribute the table lacks.
                    foreach (var entity in entityDictionary.Values)
                    {
                        entity.Attributes.Remove("sensei_segments");
                    }
                }

                // This empty list is replaced straight away by the result of the delta generator.
                var taskList = new List<DeltaWrapper>();

                // Generate the list of tasks to be created, updated, and deleted
                taskList = FeatureFlag.TestFeature(FeatureFlag.DELTA_HASH_FEATURE) ? EntityDelta.GenerateTasks(
                    service.OrgService,
                    progressService,
                    entityDictionary,
                    projectTasks,
                    allAttributes)
                    :
                    EntityDeltaCompat.GenerateTasks(
                    service.OrgService,
                    progressService,
                    entityDictionary,
                    projectTasks,
                    allAttributes);

                // initialise progress bars
                var createTask =
                    progressService.InitialiseProcessTask(Constants.PublishService_TaskProcessId, Properties.Resources.PublishService_Status_Processing);

                // Process the list of tasks
                if (taskList.Count > 0)
                {

                    // log publish metrics
                    DataCache.Instance.PublishMetrics.Add("Created Tasks", taskList.Where(o => o.RequestType == DataverseRequestType.Create).ToList().Count());
                    // All three counts come from the delta list; NoOp entries are counted in none
                    // of them.
                    DataCache.Instance.PublishMetrics.Add("Updated Tasks", taskList.Where(o => o.RequestType == DataverseRequestType.Update).ToList().Count());
                    DataCache.Instance.PublishMetrics.Add("Deleted Tasks", taskList.Where(o => o.RequestType == DataverseRequestType.Delete).ToList().Count());

                    // go through each entity, and resolve the lookup reference to the saved version
                    foreach (var task in taskList)
                    {
                        // check if cancellation was requested
                        if (cancellationToken.IsCancellationRequested)
                        {
                            // The OperationCanceledException thrown here reaches the catch below,
                            // where it is logged and rethrown like any other failure.
                            cancellationToken.ThrowIfCancellationRequested();
                        }

                        // At this point sensei_bucket holds the local bucket key as text, for
                        // example "3". It is replaced by a reference to bucketDictionary[3], whose
                        // Id was set by ResolveLocalRemoteBuckets. A value that isn't an integer,
                        // or has no entry, is left as text.
                        if (int.TryParse(task.Entity.GetAttributeValue<string>("sensei_bucket"), out var bucketKey))
                        {
                            bucketDictionary.TryGetValue(bucketKey, out var bucket);
                            if (bucket != null)
                            {
                                task.Entity["sensei_bucket"] = bucket.ToEntityReference();
                            }
                        }

                        // A sprint is matched by its name, and that name is replaced with a
                        // reference to the sprint entity whose Id ResolveLocalRemoteSprints filled
                        // in.
                        var sprintName = task.Entity.GetAttributeValue<string>("sensei_sprint");
                        if (sprintName != null)
                        {
                            sprintDictionary.TryGetValue(sprintName, out var sprint);
                            task.Entity["sensei_sprint"] = sprint.ToEntityReference();
                        }
                    }

                    // send all tasks to Dataverse
                    await Utilities.ForEachAsync(taskList, service.ServiceClient.RecommendedDegreesOfParallelism,
                        async task =>
                        {
                            // update the progress bar
                            Interlocked.Increment(ref counter);
                            // The percentage uses integer division after the multiply, so 3 of 8
                            // tasks gives 300 / 8 = 37.
                            progressService.UpdateProgressBars(createTask,
                                $"{Properties.Resources.PublishService_ProcessTask_PublishTasks} - {counter}/{taskList.Count}",
                                createTask.Status, counter * 100 / taskList.Count);

                            // Create stores the new Guid under the task's MMPId, while Update and
                            // NoOp store the existing Id; Delete adds nothing. TryAdd keeps the
                            // first value if the key is already present.
                            switch (task.RequestType)
                            {
                                case DataverseRequestType.Create:
                                    var tId = await service.ServiceClient.CreateAsync(task.Entity, cancellationToken);
                                    taskAssociation.TryAdd(task.MMPId, tId);
                                    break;
                                case DataverseRequestType.Update:
                                    await service.ServiceClient.UpdateAsync(task.Entity, cancellationToken);
                                    taskAssociation.TryAdd(task.MMPId, task.Entity.Id);
                                    break;
                                case DataverseRequestType.NoOp:
                                    taskAssociation.TryAdd(task.MMPId, task.Entity.Id);
                                    break;
                                case DataverseRequestType.Delete:
                                    await service.ServiceClient.DeleteAsync(task.Entity.LogicalName, task.Entity.Id,
                                        cancellationToken);
                                    break;
                            }
                        });

                    // inspect the project plan and update the hash value
                    foreach (var t in taskList)
                    {
                        // check if cancellation was requested
                        if (cancellationToken.IsCancellationRequested)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                        }

                        // FirstOrDefault on a dictionary returns a default pair with a null Value
                        // when no key matches; the check below relies on that.
                        var entity = entityDictionary.FirstOrDefault(e => e.Key == t.MMPId);

                        // Only entries that were created or updated get parent links and hashes
                        // refreshed; unchanged and deleted tasks are skipped.
                        if (entity.Value != null &&
                            t.RequestType != DataverseRequestType.Delete &&
                            t.RequestType != DataverseRequestType.NoOp)
                        {

                            // update the entity IDs
                            entity.Value.Id = taskAssociation[t.MMPId];

                            // get the MMP task, and retrieve the unique ID and parent ID, then set it
                            var task = activeProject.Tasks.get_UniqueID(t.MMPId);
                            // Guid.Empty stands for "no parent". The indexer below throws
                            // KeyNotFoundException unless the parent task was itself recorded in
                            // taskAssociation during this publish.
                            var parentGuid = Guid.Empty;
                            if (task.OutlineParent != null &&
                                task.OutlineLevel > 1)
                            {
                                parentGuid = taskAssociation[task.OutlineParent.UniqueID];
                            }

                            // With no remote entity, parentUnchanged stays false and the parent
                            // update is always queued. If the remote parent Id already equals
                            // parentGuid, the update is skipped.
                            bool parentUnchanged = false;
                            if (task.OutlineParent != null &&
                                task.OutlineLevel > 1)
                            {
                                if (t.RemoteEntity != null)
                                {
                                    t.RemoteEntity.TryGetAttributeValue<EntityReference>("sensei_parenttask", out var parentTask);
                                    parentUnchanged = t.Entity != null && parentTask != null && parentTask.Id == parentGuid;
                                }
                                // Only Id and sensei_parenttask are set, so the later update
                                // touches just the parent link.
                                var taskUpdate = new Entity(entity.Value.LogicalName);
                                taskUpdate.Id = entity.Value.Id;
                                taskUpdate["sensei_parenttask"] = new EntityReference
                                {
                                    LogicalName = "sensei_task", Id = taskAssociation[task.OutlineParent.UniqueID]
                                };
                                if (!parentUnchanged)
                                    result.Add(taskUpdate);
                            }
                            else if (task.OutlineParent == null ||
                                     task.OutlineLevel <= 1)
                            {
                                // A top-level task counts as unchanged when the remote record has
                                // no parent, so clearing the parent is only sent when the remote
                                // record has one. This branch is the exact complement of the one
                                // above, so one of the two always runs.
                                if (t.RemoteEntity != null)
                                {
                                    t.RemoteEntity.TryGetAttributeValue<EntityReference>("sensei_parenttask", out var parentTask);
                                    parentUnchanged = parentTask == null;
                                }
                                var taskUpdate = new Entity(entity.Value.LogicalName);
                                taskUpdate.Id = entity.Value.Id;
                                taskUpdate["sensei_parenttask"] = null;
                                if (!parentUnchanged)
                                    result.Add(taskUpdate);
                            }

                            switch (t.RequestType)
                            {
                                case DataverseRequestType.Delete:
                                    continue;
                                case DataverseRequestType.Create:
                                    // Text30 keeps the Dataverse Id in the plan, and Text29 keeps
                                    // a hash of the sent entity over allAttributes. Updates
                                    // refresh only the hash, because their Id is already stored.
                                    task.Text30 = entity.Value.Id.ToString();
                                    task.Text29 = HashLib.Hash(t.Entity, HashLib.TASK_TYPE, allAttributes.ToArray());
                                    break;
                                case DataverseRequestType.Update:
                                    task.Text29 = HashLib.Hash(t.Entity, HashLib.TASK_TYPE, allAttributes.ToArray());
                                    break;
                            }
                        }

                    }

                    // This is reached only when the delta list had entries, so an empty list
                    // leaves the progress task in its processing state.
                    progressService.UpdateProgressBars(createTask, createTask.Name,
                        Properties.Resources.PublishService_Status_Completed, int.MinValue, true);
                }
            }
            catch (Exception e)
            {
                // The bare throw rethrows the same exception with its stack trace kept, after it
                // has been logged.
                ApplicationInsights.TrackException("TaskService", "CreateTasks", e);
                throw;
            }

            // The list is empty when there were no tasks to process or no parent link had changed.
            return result;
        }

        /// <summary>
        /// Writes the parent-link entities returned by CreateTasks, with the same parallelism and
        /// progress style as the task writes.
        /// </summary>
        public async Task UpdateTaskAssociations(List<Entity> tasksToUpdate)
        {
            var updateTaskAssociations =
                progressService.InitialiseProcessTask(Constants.PublishService_TaskAssociationsId, Properties.Resources.PublishService_Status_Processing);

            // Process the list of tasks
            if (tasksToUpdate.Count > 0)
            {
                // Workers run concurrently, so the counter is changed only through Interlocked;
                // each call to this method starts again from zero.
                var counter = 0;

                await Utilities.ForEachAsync(tasksToUpdate, service.ServiceClient.RecommendedDegreesOfParallelism,
                    async task =>
                    {
                        // update the progress bar
                        Interlocked.Increment(ref counter);
                        // For example, the 5th of 20 updates reports 500 / 20 = 25 percent.
                        progressService.UpdateProgressBars(updateTaskAssociations,
                            $"{Properties.Resources.PublishService_ProcessTask_PublishTaskAssociations} - {counter}/{tasksToUpdate.Count}",
                            updateTaskAssociations.Status, counter * 100 / tasksToUpdate.Count);

                        // write to Dataverse
                        await service.ServiceClient.UpdateAsync(task, cancellationToken);
                    });
            }

            // Unlike CreateTasks, this marks the progress task completed even when the list is
            // empty.
            progressService.UpdateProgressBars(updateTaskAssociations, updateTaskAssociations.Name,
                Properties.Resources.PublishService_Status_Completed, int.MinValue, true);
        }

        /// <summary>
        /// Returns true when any attribute in the sensei_task metadata has the logical name
        /// sensei_segments.
        /// </summary>
        private async Task<bool> ValidateTaskEntityAttributes()
        {
            // Retrieve task entity metadata, including attributes
            var taskEntityMetadata =
                await service.GetEntityAttributeData("sensei_task");

            // Check if the "sensei_segments" attribute exists
            return taskEntityMetadata.Attributes.Any(attribute => attribute.LogicalName == "sensei_segments");
        }

        /// <summary>
        /// A remote bucket is matched to a local one through sensei_externalid parsed as an
        /// integer, and int.Parse throws if that value is not numeric. A matched local entity takes
        /// the remote Id so it isn't created again.
        /// </summary>
        private async Task ResolveLocalRemoteBuckets(Guid connectedProjectId, Dictionary<int, Entity> bucketDictionary)
        {
            var bucketCollection = await service.GetBucketsByProject(connectedProjectId);
            foreach (var bucket in bucketCollection.Entities)
            {
                if (bucket.Contains("sensei_externalid"))
                {
                    bucketDictionary.TryGetValue(int.Parse(bucket.GetAttributeValue<string>("sensei_externalid")), out var match);
                    if (match != null)
                    {
                        match.Id = bucket.Id;
                    }
                }
            }

            // Any bucket still holding Guid.Empty had no remote counterpart and is created below.
            // Buckets that already carried an Id are left alone.
            var unmatchedBuckets = bucketDictionary.Values.Where(item => item.Id == Guid.Empty).ToList();

            foreach (var bucket in unmatchedBuckets)
            {
                // The unmatched bucket is the same object that the dictionary holds, so the lookup
                // below finds it and stores the Id it was just given.
                var bucketId = await service.ServiceClient.CreateAsync(bucket);
                bucketDictionary.TryGetValue(
                    int.Parse(bucket.GetAttributeValue<string>("sensei_externalid")), out var match);
                if (match != null)
                {
                    match.Id = bucketId;
                }
            }

        }

        /// <summary>
        /// Runs at the same time as bucket resolution and the metadata check; each of the three
        /// works on separate data.
        /// </summary>
        private async Task ResolveLocalRemoteSprints(Guid connectedProjectId, Dictionary<string, Entity> sprintDictionary)
        {
            var sprintCollection = await service.GetSprintsByProject(connectedProjectId);
            foreach (var sprint in sprintCollection.Entities)
            {
                sprintDictionary.TryGetValue(sprint.GetAttributeValue<string>("sensei_name"), out var match);
                if (match != null)
                {
                    match.Id = sprint.Id;
                }
            }

            // Sprints whose name matched no remote sprint still have Guid.Empty and are created
            // one at a time below.
            var unmatchedSprints = sprintDictionary.Values.Where(item => item.Id == Guid.Empty).ToList();

            foreach (var sprint in unmatchedSprints)
            {
                var sprintId = await service.ServiceClient.CreateAsync(sprint);
                // The lookup by name returns the same object just created, so the new Id lands in
                // sprintDictionary for the reference swap in CreateTasks.
                sprintDictionary.TryGetValue(sprint.GetAttributeValue<string>("sensei_name"), out var match);
                if (match != null)
                {
                    match.Id = sprintId;
                }
            }

        }
    }
}

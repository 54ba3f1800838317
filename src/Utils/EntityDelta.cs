/*
 * Builds change lists that compare local plan data (tasks, resource assignments and task
 * dependencies) with records already read from Dataverse, and tags each item Create, Update, NoOp
 * or Delete. Each Generate method walks the local items, finds a remote match by a stored id or by
 * key lookups, and compares a HashLib hash with the remote "sensei_hash" value. Every matched
 * remote record is removed from the passed collection, so whatever is left at the end becomes a
 * Delete; callers get that collection back changed. Progress is reported through IProgressService,
 * which opens one process task per method and marks it completed at the end. NormalizeEntity and
 * RemoveEmptyStringAttributes reshape attributes from cached metadata so both sides hash alike.
 */
using Veltebex.AddIn.Interfaces;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Veltebex.AddIn.Utils
{
    public static class EntityDelta
    {
        /// <summary>
        /// entList is keyed by the Project task unique ID; each task's Text29 is read as its stored
        /// hash and Text30 as the id of its remote record.
        /// </summary>
        public static List<DeltaWrapper> GenerateTasks(IOrganizationService service, IProgressService progressService, Dictionary<int, Entity> entList, EntityCollection remoteTasks, List<string> allFields)
        {
            List<DeltaWrapper> deltaList = new List<DeltaWrapper>();
            var project = Globals.VeltebexAddIn.Application.ActiveProject;
            int progressBarCounter = 0;
            // The only division by this count is inside the loop, so an empty dictionary never
            // divides by zero.
            int progressBarMax = entList.Count;
            var task = progressService.InitialiseProcessTask((int)ProcessTaskEnumerator.PublishTasksDeltas, Properties.Resources.PublishService_Status_Processing);

            foreach (var ent in entList)
            {
                progressBarCounter++;
                // The percentage uses integer division, so item 3 of 8 gives 300 / 8 = 37.
                progressService.UpdateProgressBars(task, $"{Properties.Resources.PublishService_ProcessTask_PublishTasksDeltas} - {progressBarCounter}/{progressBarMax}", task.Status, (progressBarCounter * 100) / progressBarMax);

                var hash = project.Tasks.get_UniqueID(ent.Key).Text29;
                var rGuid = project.Tasks.get_UniqueID(ent.Key).Text30;

                // A stored hash is used when present; one is computed only when Text29 is empty.
                if (hash == null || hash == string.Empty)
                {
                    hash = HashLib.Hash(ent.Value, (int)LocalEntityType.Task, allFields.ToArray());
                }

                // A task with no remote id has never been published and becomes a Create.
                // Attributes.Add is used rather than the indexer, so the local entity must not
                // already hold sensei_hash.
                if (rGuid == null || rGuid == string.Empty)
                {
                    DeltaWrapper dw = new DeltaWrapper() { Hash = hash, MMPId = ent.Key, Entity = ent.Value, RequestType = DataverseRequestType.Create };
                    dw.Entity.Attributes.Add("sensei_hash", hash);
                    deltaList.Add(dw);
                    continue;
                }


                // Linear scan comparing Guid.ToString() with Text30 as exact, case-sensitive
                // strings, so the stored id must be in the lowercase hyphenated form that
                // Guid.ToString() returns.
                var remoteTask =
                    (from t in remoteTasks.Entities
                     where t.Id.ToString() == rGuid
                     select t).FirstOrDefault();

                // A remote id that matches no fetched record is treated like a new task and
                // created again.
                if (remoteTask == null)
                {
                    DeltaWrapper dw = new DeltaWrapper() { MMPId = ent.Key, Hash = hash, Entity = ent.Value, RequestType = DataverseRequestType.Create };
                    dw.Entity.Attributes.Add("sensei_hash", hash);
                    deltaList.Add(dw);
                    continue;
                }

                // From here on, the hash is recomputed from the current entity, replacing any
                // value read from Text29, so the comparison reflects current field values.
                hash = HashLib.Hash(ent.Value, (int)LocalEntityType.Task, allFields.ToArray());

                var parent = remoteTask.GetAttributeValue<EntityReference>("sensei_parenttask");

                // The parent check runs when the local task has an outline parent below level 1,
                // or when the remote record has a parent lookup.
                if ((project.Tasks.get_UniqueID(ent.Key).OutlineParent != null && project.Tasks.get_UniqueID(ent.Key).OutlineLevel > 1)
                    || (parent != null))
                {
                    // An Update is forced, whatever the hashes say, if one side has no parent or
                    // if the local parent's Text30 differs from the remote parent id. For example,
                    // a task moved under a summary whose Text30 is G2 while the remote parent is
                    // G1 is updated even when its fields are unchanged.
                    if (parent == null || project.Tasks.get_UniqueID(ent.Key).OutlineParent == null
                        || project.Tasks.get_UniqueID(ent.Key).OutlineParent.Text30 != parent.Id.ToString())
                    {
                        DeltaWrapper dws = new DeltaWrapper()
                        {
                            Id = remoteTask.Id.ToString(),
                            MMPId = ent.Key,
                            Hash = hash,
                            RemoteHash = remoteTask.GetAttributeValue<string>("sensei_hash"),
                            Entity = ent.Value,
                            RemoteEntity = remoteTask,
                            RequestType = DataverseRequestType.Update
                        };
                        // Setting Entity.Id to the remote id makes the request target the existing
                        // record.
                        dws.Entity.Id = remoteTask.Id;
                        dws.Entity.Attributes.Add("sensei_hash", hash);

                        deltaList.Add(dws);

                        // Removing the match keeps it out of the Delete pass at the end.
                        remoteTasks.Entities.Remove(remoteTask);

                        continue;
                    }
                }

                string rHash = remoteTask.GetAttributeValue<string>("sensei_hash");

                // An Update is issued when the remote stored hash differs from the freshly
                // computed one, including when the remote record has no hash at all.
                if (rHash != hash || hash != HashLib.Hash(ent.Value, (int)LocalEntityType.Task, allFields.ToArray()))
                {
                    DeltaWrapper dw = new DeltaWrapper()
                    {
                        Id = remoteTask.Id.ToString(),
                        MMPId = ent.Key,
                        Hash = hash,
                        RemoteHash = rHash,
                        Entity = ent.Value,
                        RemoteEntity = remoteTask,
                        RequestType = DataverseRequestType.Update
                    };
                    dw.Entity.Id = remoteTask.Id;
                    dw.Entity.Attributes.Add("sensei_hash", hash);
                    deltaList.Add(dw);
                    remoteTasks.Entities.Remove(remoteTask);
                }
                else
                {
                    // Unchanged tasks are still listed, with ids and both entities, but without
                    // sensei_hash added.
                    DeltaWrapper dw = new DeltaWrapper()
                    {
                        Id = remoteTask.Id.ToString(),
                        MMPId = ent.Key,
                        Hash = hash,
                        RemoteHash = rHash,
                        Entity = ent.Value,
                        RemoteEntity = remoteTask,
                        RequestType = DataverseRequestType.NoOp
                    };
                    dw.Entity.Id = remoteTask.Id;
                    deltaList.Add(dw);
                    remoteTasks.Entities.Remove(remoteTask);
                }
            }

            // Remote tasks that no local task claimed are deleted; these wrappers carry the remote
            // entity and leave MMPId at 0.
            foreach (var entity in remoteTasks.Entities)
            {
                deltaList.Add(new DeltaWrapper() { Id = entity.Id.ToString(), Entity = entity, RequestType = DataverseRequestType.Delete });
            }
            // Closes the process task with the completed status after every delta is listed.
            progressService.UpdateProgressBars(task, task.Name, Properties.Resources.PublishService_Status_Completed, int.MinValue, true);
            return deltaList;
        }



        /// <summary>
        /// ResourceDict and EntityDict share the same task key: the first gives that task's
        /// assignment entities, the second the task entity whose Id links them. Progress counts
        /// tasks, not assignments.
        /// </summary>
        public static List<DeltaWrapper> GenerateAssignments(IProgressService progressService, Dictionary<int, List<Entity>> ResourceDict, EntityCollection RemoteAssignments, Dictionary<int, Entity> EntityDict)
        {
            List<DeltaWrapper> deltaList = new List<DeltaWrapper>();
            var project = Globals.VeltebexAddIn.Application.ActiveProject;


            int progressBarCounter = 0;
            int progressBarMax = ResourceDict.Count;
            var task = progressService.InitialiseProcessTask((int)ProcessTaskEnumerator.PublishResourcesDeltas, Properties.Resources.PublishService_Status_Processing);

            foreach (var taskResourceList in ResourceDict)
            {
                progressBarCounter++;
                progressService.UpdateProgressBars(task, $"{Properties.Resources.PublishService_ProcessTask_PublishResourcesDeltas} - {progressBarCounter}/{progressBarMax}", task.Status, (progressBarCounter * 100) / progressBarMax);

                foreach (var resource in taskResourceList.Value)
                {
                    Entity src;
                    // If the task key is missing from EntityDict, src stays null and any existing
                    // sensei_task value is left untouched.
                    EntityDict.TryGetValue(taskResourceList.Key, out src);

                    if (src != null)
                    {
                        // The lookup is set before hashing, so the hash includes the link to the
                        // task.
                        resource["sensei_task"] = new EntityReference("sensei_task", src.Id);
                    }


                    // Assignments are matched on sensei_externalassignmentid, not on the remote
                    // record Id.
                    var rGuid = resource.GetAttributeValue<string>("sensei_externalassignmentid");
                    // No field list is passed here, unlike the task hash.
                    var hash = HashLib.Hash(resource, (int)LocalEntityType.Assignment);

                    if (rGuid == null || rGuid == string.Empty)
                    {
                        DeltaWrapper dw = new DeltaWrapper() { Hash = hash, MMPId = taskResourceList.Key, Entity = resource, RequestType = DataverseRequestType.Create };
                        dw.Entity.Attributes.Add("sensei_hash", hash);
                        deltaList.Add(dw);
                        continue;
                    }

                    // Both ids are upper-cased, so the match ignores case.
                    var remoteAssignment =
                        (from t in RemoteAssignments.Entities
                         where t.GetAttributeValue<string>("sensei_externalassignmentid").ToUpper() == rGuid.ToUpper()
                         select t).FirstOrDefault();

                    if (remoteAssignment == null)
                    {
                        DeltaWrapper dw = new DeltaWrapper() { MMPId = taskResourceList.Key, Hash = hash, Entity = resource, RequestType = DataverseRequestType.Create };
                        dw.Entity.Attributes.Add("sensei_hash", hash);
                        deltaList.Add(dw);
                        continue;
                    }
                    else if (remoteAssignment.GetAttributeValue<string>("sensei_hash") != hash)
                    {
                        DeltaWrapper dw = new DeltaWrapper()
                        {
                            Id = remoteAssignment.Id.ToString(),
                            MMPId = taskResourceList.Key,
                            Hash = hash,
                            Entity = resource,
                            RequestType = DataverseRequestType.Update
                        };
                        dw.Entity.Id = remoteAssignment.Id;
                        dw.Entity.Attributes.Add("sensei_hash", hash);

                        deltaList.Add(dw);

                        RemoteAssignments.Entities.Remove(remoteAssignment);


                        continue;
                    }

                    // An assignment whose hash matches becomes a NoOp; unlike tasks, sensei_hash
                    // is added here as well.
                    DeltaWrapper dwNoOp = new DeltaWrapper()
                    {
                        Id = remoteAssignment.Id.ToString(),
                        MMPId = taskResourceList.Key,
                        Hash = hash,
                        Entity = resource,
                        RequestType = DataverseRequestType.NoOp
                    };
                    dwNoOp.Entity.Id = remoteAssignment.Id;
                    dwNoOp.Entity.Attributes.Add("sensei_hash", hash);
                    deltaList.Add(dwNoOp);

                    RemoteAssignments.Entities.Remove(remoteAssignment);
                }
            }
            // Remote assignments left after matching are deleted.
            foreach (var delta in RemoteAssignments.Entities)
            {
                deltaList.Add(new DeltaWrapper() { Id = delta.Id.ToString(), Entity = delta, RequestType = DataverseRequestType.Delete });
            }

            progressService.UpdateProgressBars(task, task.Name, Properties.Resources.PublishService_Status_Completed, int.MinValue, true);

            return deltaList;
        }

        /// <summary>
        /// A dependency is matched on the pair of sensei_task and sensei_taskdependency lookups.
        /// Each local dependency must carry both, as their Id is read without a null check.
        /// </summary>
        public static List<DeltaWrapper> GenerateDependencies(IProgressService progressService, List<Entity> TaskDependencies, EntityCollection RemoteDependencies)
        {
            List<DeltaWrapper> deltaList = new List<DeltaWrapper>();
            var project = Globals.VeltebexAddIn.Application.ActiveProject;

            int progressBarCounter = 0;
            int progressBarMax = TaskDependencies.Count;
            var task = progressService.InitialiseProcessTask((int)ProcessTaskEnumerator.PublishTasksDependenciesDeltas, Properties.Resources.PublishService_Status_Processing);

            foreach (var dependency in TaskDependencies)
            {
                progressBarCounter++;
                progressService.UpdateProgressBars(task, $"{Properties.Resources.PublishService_ProcessTask_PublishTasksDependenciesDeltas} - {progressBarCounter}/{progressBarMax}", task.Status, (progressBarCounter * 100) / progressBarMax);

                var hash = HashLib.Hash(dependency, (int)LocalEntityType.TaskDependency);

                var remoteDependency =
                    (from _t in RemoteDependencies.Entities
                     where _t.GetAttributeValue<EntityReference>("sensei_task")?.Id == dependency.GetAttributeValue<EntityReference>("sensei_task").Id
                     && _t.GetAttributeValue<EntityReference>("sensei_taskdependency")?.Id == dependency.GetAttributeValue<EntityReference>("sensei_taskdependency").Id
                     select _t).FirstOrDefault();

                // A pair with no remote counterpart becomes a Create; MMPId is not set for
                // dependencies.
                if (remoteDependency == null)
                {
                    DeltaWrapper dw = new DeltaWrapper() { Hash = hash, Entity = dependency, RequestType = DataverseRequestType.Create };
                    dw.Entity.Attributes.Add("sensei_hash", hash);
                    deltaList.Add(dw);
                    continue;
                }

                var rHash = remoteDependency.GetAttributeValue<string>("sensei_hash");

                // Changed content gives an Update; equal hashes give a NoOp. Both remove the match
                // from the remote collection.
                if (hash != rHash)
                {
                    DeltaWrapper dw = new DeltaWrapper()
                    {
                        Id = dependency.Id.ToString(),
                        Hash = hash,
                        RemoteHash = rHash,
                        Entity = dependency,
                        RequestType = DataverseRequestType.Update
                    };
                    // Entity.Id is switched to the matched remote id; the wrapper's Id was read
                    // from the local entity before this assignment.
                    dw.Entity.Id = remoteDependency.Id;
                    dw.Entity.Attributes.Add("sensei_hash", hash);
                    deltaList.Add(dw);
                    RemoteDependencies.Entities.Remove(remoteDependency);
                }
                else
                {
                    DeltaWrapper dw = new DeltaWrapper()
                    {
                        Id = dependency.Id.ToString(),
                        Hash = hash,
                        RemoteHash = rHash,
                        Entity = dependency,
                        RequestType = DataverseRequestType.NoOp
                    };
                    dw.Entity.Id = remoteDependency.Id;
                    dw.Entity.Attributes.Add("sensei_hash", hash);
                    deltaList.Add(dw);
                    RemoteDependencies.Entities.Remove(remoteDependency);
                }
            }

            // Remote dependencies not matched by any local pair are deleted.
            foreach (var entity in RemoteDependencies.Entities)
            {
                deltaList.Add(new DeltaWrapper() { Id = entity.Id.ToString(), Entity = entity, RequestType = DataverseRequestType.Delete });
            }
            progressService.UpdateProgressBars(task, task.Name, Properties.Resources.PublishService_Status_Completed, int.MinValue, true);

            return deltaList;
        }

        /// <summary>
        /// Changes the record in place and returns the same instance. Attributes without a Decimal
        /// or DateTime type are left as they are.
        /// </summary>
        public static Entity NormalizeEntity(IOrganizationService service, Entity record)
        {
            // Keys are copied to an array first because assigning record[attr] inside the loop
            // would otherwise change the collection being enumerated.
            foreach (var attr in record.Attributes.Keys.ToArray())
            {
                // Metadata comes from the shared Cache per entity and attribute name.
                var att = Cache.Instance.GetAttribute(service, record.LogicalName, attr);

                switch (att.AttributeMetadata.AttributeType.ToString())
                {
                    // Round both types for financial and inconsistent rounding by Azure and MSPO
                    case "Decimal":
                        if (record[attr] != null)
                        {
                            decimal value = record.GetAttributeValue<decimal>(attr);
                            // Math.Round with no mode uses banker's rounding: 2.345 becomes 2.34
                            // and 2.355 becomes 2.36.
                            record[attr] = Math.Round(value, 2);
                        }
                        break;

                    // Normalize both as they are not always set the same way.

                    // Also in addition the dateTimeBehaviors mean that the local time needs to be stripped from the recod
                    case "DateTime":
                        if (record[attr] != null)
                        {
                            DateTime date = record.GetAttributeValue<DateTime>(attr);
                            var behaviour = att.AttributeMetadata.DateTimeBehavior;
                            if (behaviour == Microsoft.Xrm.Sdk.Metadata.DateTimeBehavior.UserLocal)
                            {
                                // ToUniversalTime returns a Utc value unchanged and converts a
                                // Local or Unspecified value from the machine's time zone.
                                record[attr] = date.ToUniversalTime();
                            }
                            else if (behaviour == Microsoft.Xrm.Sdk.Metadata.DateTimeBehavior.TimeZoneIndependent)
                            {
                                // Time-zone-independent values are kept exactly as read.
                                record[attr] = date;
                            }
                            else if (behaviour == Microsoft.Xrm.Sdk.Metadata.DateTimeBehavior.DateOnly)
                            {
                                // Date-only values keep year, month and day; the time becomes
                                // midnight and Kind becomes Unspecified.
                                record[attr] = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                            }
                        }
                        break;
                }
            }

            return record;
        }

        /// <summary>
        /// For newly inserted records, there might be empty strings that should be Null as per the data from MSPO
        /// This strips them off the source one, ensuring that the hashing matches Dataverse
        /// </summary>
        public static Entity RemoveEmptyStringAttributes(IOrganizationService service, Entity source, Entity target)
        {
            // Keys are copied to an array because attributes are removed inside the loop.
            foreach (var attr in source.Attributes.Keys.ToArray())
            {
                // Metadata is looked up with the target's logical name, so the source attributes
                // must exist on that entity.
                var att = Cache.Instance.GetAttribute(service, target.LogicalName, attr);

                var attType = att.AttributeMetadata.AttributeType.ToString();

                if ((attType == "String" || attType == "Memo" || attType == "EntityName"))
                {
                    // Only attributes the target lacks are stripped; if the target has the
                    // attribute, an empty string in the source is kept.
                    if (!target.Attributes.ContainsKey(attr))
                    {
                        // A null or empty value is removed, so a missing attribute and an empty
                        // one hash the same way.
                        if (source.Attributes[attr] == null || (string)source.Attributes[attr] == string.Empty)
                        {
                            source.Attributes.Remove(attr);
                        }
                    }
                }
            }
            return source;
        }
    }


    /// <summary>
    /// Holds one planned request. Id is the remote record id as a string, MMPId the local task key
    /// (0 for deletes and dependencies), and RemoteHash and RemoteEntity are filled only where the
    /// generator sets them.
    /// </summary>
    public class DeltaWrapper
    {
        public string Id { get; set; }
        public int MMPId { get; set; }
        public string Hash { get; set; }
        public string RemoteHash { get; set; }
        public Microsoft.Xrm.Sdk.Entity Entity { get; set; }
        public Microsoft.Xrm.Sdk.Entity RemoteEntity { get; set; }
        public DataverseRequestType RequestType { get; set; }
    }
}

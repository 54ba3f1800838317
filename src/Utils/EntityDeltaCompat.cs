using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Services;
using Veltebex.Properties;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Veltebex.AddIn.Utils
{
    /// <summary>
    ///     Class with extra logic for the compatibility
    /// </summary>
    /// 
    /// <remarks>
    ///     Set the start of the support for the delta hash in the class <see cref="FeatureFlag"/> set in the constant <see cref="FeatureFlag.DELTA_HASH_FEATURE"/>
    /// </remarks>
    public static class EntityDeltaCompat
    {
        /// <summary>
        ///     Process the entities to generate the tasks for publish according to rule declared
        /// </summary>
        /// <param name="service">Organization database</param>
        /// <param name="progressService">Progress Service that provides callbacks to update the progress</param>
        /// <param name="entList">Entities from the OM</param>
        /// <param name="remoteTasks">Remote tasks collection</param>
        /// <param name="allFields">List of fields used by the rule to calculate the hash signature</param>
        /// <returns>List of tasks to be processed by the Dataverse provider</returns>
        public static List<DeltaWrapper> GenerateTasks(IOrganizationService service, IProgressService progressService, Dictionary<int, Entity> entList, EntityCollection remoteTasks, List<string> allFields)
        {
            // Text30 holds the remote record id and Text29 the stored hash. A task becomes Create,
            // Update or NoOp. Every remote task left unmatched becomes Delete. The caller's
            // remoteTasks collection is emptied of matched records.
            List<DeltaWrapper> resultEntities = new List<DeltaWrapper>();
            var project = Globals.VeltebexAddIn.Application.ActiveProject;

            int varIterationCount = 0; //This is meant to keep track of how far along in the loop we are for percentage display to the user in the form
            // An empty entList never enters the loop, so the percentage division below never
            // divides by zero. The multiplication comes before the division. For example, item 3
            // of 8 gives 3*100/8 = 37.
            var varIterationTotalCount = entList.Count; //Collection count for percentage tracking

            var processTask = progressService.InitialiseProcessTask((int)ProcessTaskEnumerator.PublishTasksDeltas, Resources.PublishService_Status_Validating);

            //Iterate through each object in the dictionary and compare with record to set flag
            foreach (var ent in entList)
            {
                varIterationCount++;
                progressService.UpdateProgressBars(processTask, $"{Resources.PublishService_ProcessTask_PublishTasksDeltas} - {varIterationCount}/{varIterationTotalCount}", processTask.Status, (varIterationCount * 100 / varIterationTotalCount), false);

                var rGuid = project.Tasks.get_UniqueID(ent.Key).Text30;

                var currentHash = project.Tasks.get_UniqueID(ent.Key).Text29;

                // With no stored hash, the hash is built from the local entity. The second hash
                // check at the update step then cannot flag a change by itself.
                if (currentHash == null || currentHash == string.Empty)
                {
                    currentHash = HashLib.Hash(ent.Value, HashLib.TASK_TYPE, allFields.ToArray());
                }

                if (rGuid == null || rGuid == string.Empty)
                {
                    // Task for this resource does not exist in the database, add it.
                    DeltaWrapper newEntity = new DeltaWrapper
                    {
                        Hash = currentHash,
                        MMPId = ent.Key,
                        Entity = ent.Value,
                        RequestType = DataverseRequestType.Create

                    };
                    resultEntities.Add(newEntity);
                    continue;
                }

                //Query to the database to see if task exists, assign result
                var remoteTask = remoteTasks.Entities.Where(t => t.Id.ToString() == rGuid).FirstOrDefault();

                // A stored id with no matching remote record is created again. If two local tasks
                // share one id, only the first matches, because matched records are removed below.
                if (remoteTask == null)
                {
                    // Task for this resource does not exist in the database, add it.
                    DeltaWrapper newEntity = new DeltaWrapper
                    {
                        MMPId = ent.Key,
                        Hash = currentHash,
                        Entity = ent.Value,
                        RequestType = DataverseRequestType.Create

                    };
                    resultEntities.Add(newEntity);
                }
                else
                {
                    //Task for this resource already exists in the db. Checks to see if it has been updated
                    entList.TryGetValue(ent.Key, out var localEnt);

                    localEnt = RemoveEmptyStringAttributes(service, localEnt, remoteTask);

                    var parentTask = remoteTask.GetAttributeValue<EntityReference>("sensei_parenttask");

                    // && binds tighter than ||. The test reads as (local has an outline parent at
                    // level above 1) or (remote has a parent).
                    if (project.Tasks.get_UniqueID(ent.Key).OutlineParent != null && project.Tasks.get_UniqueID(ent.Key).OutlineLevel > 1 ||
                        parentTask != null)
                    {
                        // A changed, added or removed parent forces an Update, whatever the hashes
                        // say.
                        if (parentTask == null || project.Tasks.get_UniqueID(ent.Key).OutlineParent == null || project.Tasks.get_UniqueID(ent.Key).OutlineParent.Text30 != parentTask.Id.ToString())
                        {
                            DeltaWrapper entity = new DeltaWrapper
                            {
                                Id = remoteTask.Id.ToString(),
                                MMPId = ent.Key,
                                Hash = currentHash,
                                RemoteHash = HashLib.Hash(remoteTask, HashLib.TASK_TYPE, allFields.ToArray()),
                                Entity = ent.Value,
                                RequestType = DataverseRequestType.Update
                            };
                            // The Id is set on the local entity itself, which is shared with
                            // entList.
                            entity.Entity.Id = remoteTask.Id;
                            resultEntities.Add(entity);
                            remoteTasks.Entities.Remove(remoteTask);
                            continue;
                        }
                    }

                    //Tasks exist, even the data this program is sending
                    var remoteHash = HashLib.Hash(remoteTask, HashLib.TASK_TYPE, allFields.ToArray());

                    // An update is also sent when the stored hash no longer matches the local
                    // data. That means the task changed locally even though the remote still
                    // matches the old hash.
                    if (!remoteHash.Equals(currentHash) || (currentHash != HashLib.Hash(ent.Value, HashLib.TASK_TYPE, allFields.ToArray())))
                    {
                        DeltaWrapper newEntity = new DeltaWrapper
                        {
                            Id = remoteTask.Id.ToString(),
                            MMPId = ent.Key,
                            Hash = currentHash,
                            RemoteHash = remoteHash,
                            Entity = ent.Value,
                            RequestType = DataverseRequestType.Update
                        };
                        newEntity.Entity.Id = remoteTask.Id;
                        resultEntities.Add(newEntity);
                        // The matched remote record is removed so the delete loop only sees remote
                        // tasks with no local match.
                        remoteTasks.Entities.Remove(remoteTask);
                    }
                    else
                    {
                        DeltaWrapper newEntity = new DeltaWrapper
                        {
                            Id = remoteTask.Id.ToString(),
                            MMPId = ent.Key,
                            Hash = currentHash,
                            RemoteHash = remoteHash,
                            Entity = ent.Value,
                            RequestType = DataverseRequestType.NoOp

                        };
                        newEntity.Entity.Id = remoteTask.Id;
                        resultEntities.Add(newEntity);
                        //Not sure if there is more efficient way for this but it's best to remove as we iterate
                        remoteTasks.Entities.Remove(remoteTask);
                    }
                }
            }
            //Any remaining tasks in the dataverse must be deleted
            foreach (var remoteTask in remoteTasks.Entities)
            {
                DeltaWrapper newEntity = new DeltaWrapper
                {
                    Id = remoteTask.Id.ToString(),
                    Entity = remoteTask,
                    RequestType = DataverseRequestType.Delete

                };
                resultEntities.Add(newEntity);
            }

            progressService.UpdateProgressBars(processTask, processTask.Name, Resources.PublishService_Status_Completed, int.MinValue, true);
            //Return the edited logic
            return resultEntities;
        }

        /// <summary>
        ///     Process the Resource Assignments to generate the assignments for publish according to rule declared
        /// </summary>
        /// <param name="progressService">Progress service to report progress updates</param>
        /// <param name="ResourceDict">List of resources to be checked from OM.</param>
        /// <param name="RemoteAssignments">Assignments fetched from Dataverse API.</param>
        /// <param name="EntityDict">List of entities present in the project OM.</param>
        /// <returns>List of assignments to be processed by the Dataverse provider</returns>
        public static List<DeltaWrapper> GenerateAssignments(IProgressService progressService, Dictionary<int, List<Entity>> ResourceDict, EntityCollection RemoteAssignments, Dictionary<int, Entity> EntityDict)
        {

            // Assignments follow the same Create/Update/Delete rules as tasks. Unchanged
            // assignments produce no entry at all, rather than a NoOp.
            List<DeltaWrapper> resultEntities = new List<DeltaWrapper>();
            var project = Globals.VeltebexAddIn.Application.ActiveProject;

            int varIterationCount = 0; //This is meant to keep track of how far along in the loop we are for percentage display to the user in the form
            var varIterationTotalCount = ResourceDict.Count; //Collection count for percentage tracking

            var processTask = progressService.InitialiseProcessTask((int)ProcessTaskEnumerator.PublishResourcesDeltas, Resources.PublishService_Status_Processing);

            //Iterate through each object in the dictionary and compare with record to set flag
            foreach (var resKvpair in ResourceDict)
            {
                varIterationCount++;
                // The percentage counts tasks in ResourceDict, not individual assignments.
                progressService.UpdateProgressBars(processTask, $"{Resources.PublishService_ProcessTask_PublishResourcesDeltas} - {varIterationCount}/{varIterationTotalCount}", processTask.Status, (varIterationCount * 100 / varIterationTotalCount), false);

                foreach (var assignment in resKvpair.Value)
                {
                    #region Assignment Entity Creation

                    //Retrieve corresponding task
                    EntityDict.TryGetValue(resKvpair.Key, out var associatedTask);

                    if (associatedTask != null)
                    {
                        assignment["sensei_task"] = new EntityReference("sensei_task", associatedTask.Id);
                    }

                    #endregion Assignment Entity Creation


                    var rGuid = assignment.GetAttributeValue<string>("sensei_externalassignmentid");

                    // The hash is computed after sensei_task is assigned.
                    var currentHash = HashLib.Hash(assignment, HashLib.ASSIGNMENT_TYPE, null);

                    if (rGuid == null || rGuid == string.Empty)
                    {
                        // Task for this resource does not exist in the database, add it.
                        DeltaWrapper newEntity = new DeltaWrapper
                        {
                            Hash = currentHash,
                            MMPId = resKvpair.Key,
                            Entity = assignment,
                            RequestType = DataverseRequestType.Create

                        };
                        resultEntities.Add(newEntity);
                        continue;
                    }

                    // External ids are compared case-insensitively. A remote assignment with no
                    // external id never matches.
                    var remoteAssignment = RemoteAssignments.Entities.Where(t => t.GetAttributeValue<string>("sensei_externalassignmentid")?.ToUpper() == rGuid.ToUpper()).FirstOrDefault();

                    if (remoteAssignment == null)
                    {
                        // Task for this resource does not exist in the database, add it.
                        DeltaWrapper newEntity = new DeltaWrapper
                        {
                            MMPId = resKvpair.Key,
                            Hash = currentHash,
                            Entity = assignment,
                            RequestType = DataverseRequestType.Create

                        };
                        resultEntities.Add(newEntity);
                    }
                    else
                    {
                        //Tasks exist, even the data this program is sending
                        var remoteHash = HashLib.Hash(remoteAssignment, HashLib.ASSIGNMENT_TYPE, null);

                        // Equal hashes produce no entry, but the remote record is still removed so
                        // it is not deleted.
                        if (!remoteHash.Equals(currentHash))
                        {
                            DeltaWrapper newEntity = new DeltaWrapper
                            {
                                Id = remoteAssignment.Id.ToString(),
                                MMPId = resKvpair.Key,
                                Hash = currentHash,
                                Entity = assignment,
                                RequestType = DataverseRequestType.Update
                            };
                            newEntity.Entity.Id = remoteAssignment.Id;
                            resultEntities.Add(newEntity);
                        }

                        //Not sure if there is more efficient way for this but it's best to remove as we iterate
                        RemoteAssignments.Entities.Remove(remoteAssignment);
                    }
                }
            }
            //Any remaining tasks in the dataverse must be deleted
            foreach (var remoteAssignment in RemoteAssignments.Entities)
            {
                DeltaWrapper newEntity = new DeltaWrapper
                {
                    Id = remoteAssignment.Id.ToString(),
                    Entity = remoteAssignment,
                    RequestType = DataverseRequestType.Delete

                };
                resultEntities.Add(newEntity);
            }
            progressService.UpdateProgressBars(processTask, processTask.Name, Resources.PublishService_Status_Completed, int.MinValue, true);
            //Return the edited logic
            return resultEntities;
        }

        /// <summary>
        ///     Process the Dependencies to generate the assignments for publish according to rule declared
        /// </summary>
        /// <param name="progressService">Progress service to report progress updates</param>
        /// <param name="TaskDependencies">Dependencies generated from the OM</param>
        /// <param name="RemoteDependencies">Dependencies fetched from Dataverse API.</param>
        /// <returns>List of assignments to be processed by the Dataverse provider</returns>
        public static List<DeltaWrapper> GenerateDependencies(IProgressService progressService, List<Entity> TaskDependencies, EntityCollection RemoteDependencies)
        {

            List<DeltaWrapper> resultEntities = new List<DeltaWrapper>();
            var project = Globals.VeltebexAddIn.Application.ActiveProject;

            int varIterationCount = 0; //This is meant to keep track of how far along in the loop we are for percentage display to the user in the form
            var varIterationTotalCount = TaskDependencies.Count; //Collection count for percentage tracking

            var processTask = progressService.InitialiseProcessTask((int)ProcessTaskEnumerator.PublishTasksDependenciesDeltas, Resources.PublishService_Status_Processing);

            //Going through all the dependencies from the OM
            foreach (var dependency in TaskDependencies)
            {
                varIterationCount++;
                progressService.UpdateProgressBars(processTask, $"{Resources.PublishService_ProcessTask_PublishTasksDependenciesDeltas} - {varIterationCount}/{varIterationTotalCount}", processTask.Status, (varIterationCount * 100 / varIterationTotalCount), false);

                //Check if there is an association at the remote place for this dependency.
                var associatedDependency = RemoteDependencies.Entities.Where(d =>
                {
                    // Both lookups must match. The local dependency must carry both sensei_task
                    // and sensei_taskdependency, or reading .Id throws NullReferenceException.
                    return d.GetAttributeValue<EntityReference>("sensei_task")?.Id == dependency.GetAttributeValue<EntityReference>("sensei_task").Id &&
                    d.GetAttributeValue<EntityReference>("sensei_taskdependency")?.Id == dependency.GetAttributeValue<EntityReference>("sensei_taskdependency").Id;
                }).FirstOrDefault();

                if (associatedDependency != null)
                {
                    //If found, set the id and update request
                    dependency.Id = associatedDependency.Id;
                    resultEntities.Add(new DeltaWrapper
                    {
                        Id = associatedDependency.Id.ToString(),
                        Entity = dependency,
                        RequestType = DataverseRequestType.Update
                    });
                    //Removing it from the remote collection as it'll end being here to undergo a delete operation otherwise
                    RemoteDependencies.Entities.Remove(associatedDependency);
                }
                else
                {
                    resultEntities.Add(new DeltaWrapper
                    {
                        Id = dependency.Id.ToString(),
                        Entity = dependency,
                        RequestType = DataverseRequestType.Create
                    });
                }
            }

            //Any remaining dependencies in the remote must be deleted
            foreach (var remoteDependency in RemoteDependencies.Entities)
            {
                resultEntities.Add(new DeltaWrapper
                {
                    Id = remoteDependency.Id.ToString(),
                    Entity = remoteDependency,
                    RequestType = DataverseRequestType.Delete
                });
            }

            progressService.UpdateProgressBars(processTask, processTask.Name, Resources.PublishService_Status_Completed, int.MinValue, true);
            //Return the edited logic
            return resultEntities;
        }

        /// <summary>
        ///     Normalize the entity given, converting the invalid data to valid data in order to do a clone operation with clean data
        /// </summary>
        /// <param name="service">Dataverse Client Connection</param>
        /// <param name="record">Record (Entity) to clone and clean.</param>
        /// <returns></returns>
        public static Entity NormalizeEntity(IOrganizationService service, Entity record)
        {
            // The keys are copied first because record[key] is reassigned inside the loop. The
            // entity is changed in place and returned.
            foreach (var key in record.Attributes.Keys.ToArray())
            {
                var attr = Cache.Instance.GetAttribute(service, record.LogicalName, key).AttributeMetadata;

                // Only DateTime and Decimal attributes are changed. Every other type passes
                // through untouched.
                switch (attr.AttributeType.ToString())
                {
                    case "DateTime":
                        {
                            // A null DateTime stays null.
                            if (record[key] == null)
                                continue;

                            DateTime dateTime = record.GetAttributeValue<DateTime>(key);
                            // The time of day is dropped and the Kind becomes Unspecified. For
                            // example, 14:30 becomes 00:00 on the same day.
                            record[key] = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 00, 00, 00);
                        }
                        break;
                    case "Decimal":
                        {
                            if (record[key] != null)
                            {
                                var originalValue = record.GetAttributeValue<decimal>(key);
                                // Math.Round on decimal rounds to even by default. For example,
                                // 2.345 becomes 2.34 and 2.355 becomes 2.36.
                                record[key] = Math.Round(originalValue, 2);
                            }
                        }
                        break;
                }
            }

            return record;
        }

        /// <summary>
        ///     Take away the empty string from the source if the target doesn't have it
        /// </summary>
        /// <param name="service">Organization service to get information from entities</param>
        /// <param name="source">source is the entity where the empty string its going to be checked and deleted</param>
        /// <param name="target">target is where the entity should have the empty string, if that happens the empty string won't be deleted from source</param>
        /// <returns></returns>
        public static Entity RemoveEmptyStringAttributes(IOrganizationService service, Entity source, Entity target)
        {
            // The source entity is changed in place and also returned.
            foreach (var key in source.Attributes.Keys.ToArray())
            {
                // Attribute metadata is read using the target's logical name.
                var attrType = Cache.Instance.GetAttribute(service, target.LogicalName, key).AttributeMetadata.AttributeType.ToString();

                // Only string-like attributes are considered, so the cast below relies on their
                // values being strings.
                if (attrType != "EntityName" && attrType != "Memo" && attrType != "String")
                    continue;
                // If the target has the key, an empty value is kept so that clearing a field still
                // reaches the target.
                if (!target.Attributes.ContainsKey(key))
                {
                    if (source.Attributes[key] == null || (string)source.Attributes[key] == string.Empty)
                    {
                        source.Attributes.Remove(key);
                    }
                }
            }
            return source;
        }
    }
}

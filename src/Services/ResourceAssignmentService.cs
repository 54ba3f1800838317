/*
 * Publishes resource assignments from the active MS Project plan to Dataverse, then records on
 * each affected plan task what was published. CreateResourceAssignments compares the plan's
 * assignments with those already stored for the connected project to get DeltaWrapper requests. It
 * records counts per request type and sends the requests in parallel.
 * UpdateResourceTaskAssociations takes the returned list and, for each create or update, writes an
 * associated ID and an assignment hash into the task's custom text fields. Both methods share the
 * Dataverse service, progress service and cancellation token given to the constructor.
 */
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Utils;
using Veltebex.Properties;
using Microsoft.Office.Interop.MSProject;
using Resources = Veltebex.Properties.Resources;
using Exception = System.Exception;
using Microsoft.Xrm.Sdk;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace Veltebex.AddIn.Services
{
    /// <summary>
    /// A Service class containing methods to handle creation of resource assignments and association with tasks.
    /// </summary>
    public class ResourceAssignmentService : IResourceAssignmentService
    {
        private readonly IProgressService progressService;
        private readonly IDataverseService service;
        /// <summary>
        /// Captured once at construction and passed to every Dataverse call this instance makes.
        /// </summary>
        private CancellationToken cancellationToken;

        public ResourceAssignmentService(IProgressService progressService, IDataverseService service, CancellationToken cancellationToken)
        {
            this.progressService = progressService;
            this.service = service;
            this.cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Method to generate DeltaWrapper objects for each resource assignment, fully removed previous implementation.
        /// </summary>
        /// <param name="resourceDictionary">Resource dictionary</param>
        /// <param name="entityDictionary">Entity dictionary</param>
        /// <param name="taskAssociation">Task association for use with hashing assigment requests</param>
        /// <param name="activeProject">Active project provided by MS Project</param>
        /// <returns>List object of DeltaWrappers containing all ResourceAssignment entity requests</returns>
        public async Task<List<DeltaWrapper>> CreateResourceAssignments(Dictionary<int, List<Entity>> resourceDictionary, Dictionary<int, Entity> entityDictionary, ConcurrentDictionary<int, Guid> taskAssociation, Project activeProject)
        {
            try
            {
                // The connected project ID is read from a document property of the active project.
                // A missing or malformed value fails the GUID parse, and the publish stops here
                // with the exception tracked.
                Guid connectedProjectId = new Guid(Utilities.ReadDocumentProperty("ConnectedProjectId", activeProject));

                int counter = 0;

                EntityCollection resourceAssignmentEntities = await service.GetResourceAssignments(connectedProjectId);

                List<DeltaWrapper> assignmentList = new List<DeltaWrapper>();

                // The feature flag chooses between the two delta generators. Both take the same
                // inputs and produce the request list sent below.
                if (FeatureFlag.TestFeature(FeatureFlag.DELTA_HASH_FEATURE))
                {
                    assignmentList = EntityDelta.GenerateAssignments(progressService, resourceDictionary, resourceAssignmentEntities, entityDictionary);
                }
                else
                {
                    assignmentList = EntityDeltaCompat.GenerateAssignments(progressService, resourceDictionary, resourceAssignmentEntities, entityDictionary);
                }

                ProcessTask resourceTask = progressService.InitialiseProcessTask(Constants.PublishService_ResourceProcessId, Resources.PublishService_Status_Processing);

                // Edge case, apply extra metrics to resource assignments to ensure numbers are correct when processing across numerous add-in versions.
                DataCache.Instance.PublishMetrics.Add("Created Assignments", assignmentList.Where(o => o.RequestType == DataverseRequestType.Create).ToList().Count());
                DataCache.Instance.PublishMetrics.Add("Updated Assignments", assignmentList.Where(o => o.RequestType == DataverseRequestType.Update).ToList().Count());
                DataCache.Instance.PublishMetrics.Add("Deleted Assignments", assignmentList.Where(o => o.RequestType == DataverseRequestType.Delete).ToList().Count());

                // Throws before any request is sent if cancellation has already been requested.
                foreach (DeltaWrapper assignment in assignmentList)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }

                // Requests run with the service client's recommended degree of parallelism, so
                // they are not sent in list order. The counter is incremented atomically because
                // several bodies run at once.
                await Utilities.ForEachAsync(assignmentList, service.ServiceClient.RecommendedDegreesOfParallelism, async assignment =>
                {
                    Interlocked.Increment(ref counter);

                    // The percentage uses integer division. For example, the 3rd of 8 requests
                    // gives 300 / 8 = 37.
                    progressService.UpdateProgressBars(resourceTask, $"{Resources.PublishService_ProcessTask_PublishResources} - {counter}/{assignmentList.Count}", resourceTask.Status, counter * 100 / assignmentList.Count);

                    switch (assignment.RequestType)
                    {
                        case (DataverseRequestType.Create):
                            await service.ServiceClient.CreateAsync(assignment.Entity, cancellationToken);
                            break;
                        case (DataverseRequestType.Update):
                            await service.ServiceClient.UpdateAsync(assignment.Entity, cancellationToken);
                            break;
                        case (DataverseRequestType.Delete):
                            // A delete needs only the entity's logical name and the wrapper's Id,
                            // parsed as a GUID.
                            await service.ServiceClient.DeleteAsync(assignment.Entity.LogicalName, new Guid(assignment.Id), cancellationToken);
                            break;
                        // Any other request type sends nothing but still counts toward progress.
                        default:
                            break;
                    }
                });

                // Marks the resource process task as completed once every request has finished.
                progressService.UpdateProgressBars(resourceTask, resourceTask.Name, Resources.PublishService_Status_Completed, int.MinValue, true);

                // The full list is returned, unchanged request types included, so
                // UpdateResourceTaskAssociations can write back associations for the ones that
                // changed.
                return assignmentList;
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(nameof(ResourceAssignmentService), nameof(CreateResourceAssignments), ex);
                throw;
            }
        }

        /// <summary>
        /// Updates the hash of each task's MMPID that has previously been processed during the create/update of resource assignments in the project management system.
        /// </summary>
        /// <param name="assignmentList">List of Resource Assignments generated from the publish/update to project management system process</param>
        /// <param name="entityDictionary">Entity dictionary</param>
        /// <param name="taskAssociation">Task association for use with hashing assigment requests</param>
        /// <param name="activeProject">Active project provided by MS Project</param>
        /// <returns>Void Task</returns>
        public async Task UpdateResourceTaskAssociations(List<DeltaWrapper> assignmentList, Dictionary<int, Entity> entityDictionary, ConcurrentDictionary<int, Guid> taskAssociation, Project activeProject)
        {
            ProcessTask UpdateResAssignTaskAssociations = progressService.InitialiseProcessTask(Constants.PublishService_ResourceAssignmentTaskAssociationsId, Resources.PublishService_Status_Processing);

            int counter = 0;

            // Only requests other than NoOp are processed, and the progress total is their count.
            var changedAssignments = assignmentList.Where(d => d.RequestType != DataverseRequestType.NoOp).ToList();
            await Utilities.ForEachAsync(changedAssignments, service.ServiceClient.RecommendedDegreesOfParallelism, async assignmentDelta =>
            {
                Interlocked.Increment(ref counter);

                progressService.UpdateProgressBars(UpdateResAssignTaskAssociations, $"{Resources.PublishService_ProcessTask_PublishResourceAssignmentTaskAssociations} - {counter}/{changedAssignments.Count}", UpdateResAssignTaskAssociations.Status, counter * 100 / changedAssignments.Count);

                // Requests whose MMPId has no entry in entityDictionary, and all deletes, leave
                // the plan untouched.
                _ = entityDictionary.TryGetValue(assignmentDelta.MMPId, out Entity taskEntity);

                if (taskEntity != null && assignmentDelta.RequestType != DataverseRequestType.Delete)
                {
                    // MMPId is used as the task's unique ID in the active project.
                    Microsoft.Office.Interop.MSProject.Task task = activeProject.Tasks.get_UniqueID(assignmentDelta.MMPId);

                    switch (assignmentDelta.RequestType)
                    {
                        case (DataverseRequestType.Create):

                            // Text28 gets the associated ID from taskAssociation, whose indexer
                            // throws if the MMPId is absent. Text27 gets the hash of the published
                            // assignment entity, computed with the resource assignment option.
                            task.Text28 = taskAssociation[assignmentDelta.MMPId].ToString();
                            task.Text27 = HashLib.Hash(assignmentDelta.Entity, MMPPublish.RESOURCE_ASSIGNMENT);

                            break;
                        case (DataverseRequestType.Update):

                            // Update writes the same two fields as create.
                            task.Text28 = taskAssociation[assignmentDelta.MMPId].ToString();
                            task.Text27 = HashLib.Hash(assignmentDelta.Entity, MMPPublish.RESOURCE_ASSIGNMENT);

                            break;
                        default:
                            break;
                    }
                }
            });

            // Marks the association process task as completed after every changed assignment has
            // been handled.
            progressService.UpdateProgressBars(UpdateResAssignTaskAssociations, UpdateResAssignTaskAssociations.Name, Resources.PublishService_Status_Completed, int.MinValue, true);
        }
    }
}

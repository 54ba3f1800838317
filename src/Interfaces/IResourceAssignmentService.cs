/*
 * Declares creating and then updating resource assignments. Creation returns a list of
 * DeltaWrapper, which is the same type the update method takes. Both calls share the int-keyed
 * entity dictionary, the concurrent task-association map and the active project.
 */
using Veltebex.AddIn.Utils;
using Microsoft.Office.Interop.MSProject;
using Microsoft.Xrm.Sdk;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace Veltebex.AddIn.Interfaces
{
    public interface IResourceAssignmentService
    {
        Task<List<DeltaWrapper>> CreateResourceAssignments(Dictionary<int, List<Entity>> resourceDictionary, Dictionary<int, Entity> entityDictionary, ConcurrentDictionary<int, System.Guid> taskAssociation, Project activeProject);
        Task UpdateResourceTaskAssociations(List<DeltaWrapper> assignmentList, Dictionary<int, Entity> entityDictionary, ConcurrentDictionary<int, System.Guid> taskAssociation, Project activeProject);
    }
}

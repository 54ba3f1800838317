/*
 * Declares task publishing. CreateTasks reads dictionaries keyed by int and string, records links
 * in a ConcurrentDictionary that maps ints to Guids, and returns a List<Entity>. That list has the
 * same type that UpdateTaskAssociations accepts.
 */
using Microsoft.Office.Interop.MSProject;
using Microsoft.Xrm.Sdk;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace Veltebex.AddIn.Interfaces
{
    public interface IPublishTaskService
    {
        Task<List<Entity>> CreateTasks(Dictionary<int, Entity> entityDictionary, Dictionary<int, Entity> bucketDictionary, Dictionary<string, Entity> sprintDictionary, ConcurrentDictionary<int, System.Guid> taskAssociation, Project activeProject);
        Task UpdateTaskAssociations(List<Entity> tasksToUpdate);
    }
}

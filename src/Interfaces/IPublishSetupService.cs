/*
 * Builds Dataverse Entities from MS Project objects: an assignment with resource mappings, a task
 * under a connected project Guid, and a dependency from a task to its successor. Without an alias,
 * Task here means the interop task type.
 */
using Microsoft.Office.Interop.MSProject;
using Microsoft.Xrm.Sdk;
using System;
using System.Collections.Generic;

namespace Veltebex.AddIn.Interfaces
{
    public interface IPublishSetupService
    {
        Entity SetupResourceAssignment(Assignment Assignment, IEnumerable<Veltebex.AddIn.Models.ResourceMapping> ResourceMappings);

        Entity SetupTask(Task Task, Guid ConnectedProjectId, Project ActiveProject);

        Entity SetupTaskDependency(Task Task, int SuccessorUniqueId, Task SuccessorTask, string CurrentProject);
    }
}

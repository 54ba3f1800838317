/*
 * Declares creating dependency entities from a list, resolving them through an int-keyed entity
 * dictionary under one project Guid.
 */
using Microsoft.Xrm.Sdk;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Veltebex.AddIn.Interfaces
{
    public interface ITaskDependencyService
    {
        Task CreateTaskDependencies(List<Entity> taskDependencies, Dictionary<int, Entity> entityDictionary, Guid connectedProjectId);
    }
}

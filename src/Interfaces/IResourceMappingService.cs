using Veltebex.AddIn.Models;
using Microsoft.Office.Interop.MSProject;
using Microsoft.Xrm.Sdk;
using System;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace Veltebex.AddIn.Interfaces
{
    public interface IResourceMappingService
    {
        IDataverseService Service { get; }
        /// <summary>
        /// fuzzyMatch defaults to false. The Guid in the result has the type
        /// SaveRemoteResourceMappings takes as ConfigId.
        /// </summary>
        Task<Tuple<Config, Guid>> LoadRemoteResourceMappings(bool fuzzyMatch = false);
        Task SaveRemoteResourceMappings(Config Config, Guid ConfigId);
        /// <summary>
        /// AddResource returns a Config, while RemoveResource and UpdateResource return nothing.
        /// </summary>
        Config AddResource(Config Config, ResourceMapping Resource);
        void RemoveResource(Config Config, ResourceMapping Resource);
        void UpdateResource(Config Config, ResourceMapping Resource);
        /// <summary>
        /// Match local resources with remote resources in the bookable Resources.
        /// </summary>
        void MatchResources(Config Config, EntityCollection BookableResources);

        /// <summary>
        /// Filter a list of Bookable resources to ensure there are only ones loaded as part of the project
        /// </summary>
        void FilterMatchingResources(Config Config, EntityCollection BookableResources, Resources localResources);

        /// <summary>
        /// Ensures the the project file has an non deleted link to the resource.
        /// </summary>
        void EnsureLocalResourcesInConfig(Config config, Resources localResources);
    }
}

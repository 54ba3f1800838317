/*
 * Declares creating one resource entity or a whole EntityCollection, and updating one.
 */
using Microsoft.Xrm.Sdk;

namespace Veltebex.AddIn.Interfaces
{
    public interface IResourceService
    {
        void CreateResource(Entity ResourceEntity);
        void CreateResources(EntityCollection ResourceEntities);
        void UpdateResource(Entity Resource);
    }
}

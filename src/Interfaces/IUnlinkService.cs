/*
 * Declares the asynchronous unlink contract for a project identified by Guid, with an overload
 * taking an IProjectController; the unlink and update calls carry a deleteFlag.
 */
using System;
using System.Threading.Tasks;

namespace Veltebex.AddIn.Interfaces
{
    public interface IUnlinkService
    {
        Task DeleteExternalProjectsAsync(Guid veltebexProjectId);
        Task TaskCleanupAsync(Guid veltebexProjectId);
        Task UnlinkAsync(Guid veltebexProjectId, bool deleteFlag);
        Task UnlinkProjectAsync(IProjectController projectController, bool deleteFlag);
        Task UpdateProjectAsync(Guid veltebexProjectId, bool deleteFlag);
    }
}

/*
 * Covers linking the active MS Project plan to a Dataverse project: environment discovery, listing
 * projects through a ServiceClient, link, unlink, a combined toggle, and connecting by a stored
 * connection id.
 */
using Microsoft.Office.Interop.MSProject;
using Microsoft.PowerPlatform.Dataverse.Client;
using Microsoft.Xrm.Sdk;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace Veltebex.AddIn.Interfaces
{
    public interface IConnectionService
    {
        IEnvironmentService EnvironmentService { get; }
        Entity SelectedProject { get; set; }
        void EnvironmentDiscoveryProcess();
        Task<EntityCollection> GetProjectsForEnvironment(ServiceClient client);
        Task Link(Project activeProject);
        void LinkUnlink();
        Task PseudoConnect(string connectionId);
        void Unlink();
    }
}

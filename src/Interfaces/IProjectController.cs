/*
 * Holds the shared state of the current connection: connection, project and environment details as
 * strings, busy and connected flags, the active MS Project Project, and both Dataverse clients.
 * Most of these are settable. LocalProjectName and DataverseService are read-only, and
 * LaunchProcessingForm and Update are the only actions.
 */
using Microsoft.Office.Interop.MSProject;
using Microsoft.PowerPlatform.Dataverse.Client;
using Microsoft.Xrm.Sdk;

namespace Veltebex.AddIn.Interfaces
{
    public interface IProjectController
    {
        string ConnectedConnectionId { get; set; }
        string ConnectedProjectId { get; set; }
        string ConnectedProjectName { get; set; }
        string ConnectedProjectDescription { get; set; }
        string ConnectedProjectLastSyncDate { get; set; }
        string ConnectedEnvironmentName { get; set; }
        string ConnectedEnvironmentSolutionVersion { get; set; }
        IDataverseService DataverseService { get; }
        bool IsBusy { get; set; }
        bool IsConnected { get; set; }
        /// <summary>
        /// LocalProjectName has no setter, unlike the Connected* strings.
        /// </summary>
        string LocalProjectName { get; }
        IOrganizationService OrgService { get; set; }
        Project Project { get; set; }
        string ProjectId { get; set; }
        ServiceClient ServiceClient { get; set; }

        void LaunchProcessingForm();

        void Update();
    }
}

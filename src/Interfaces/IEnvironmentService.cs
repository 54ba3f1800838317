/*
 * Declares environment discovery, building a ServiceClient from an OrganizationDetail and
 * username, checks of environment type and of the solution's presence and version, and adding a
 * connection to a file from a discovery result.
 */
using Microsoft.PowerPlatform.Dataverse.Client;
using Microsoft.PowerPlatform.Dataverse.Client.Model;
using Microsoft.Xrm.Sdk.Discovery;
using System;
using System.Threading.Tasks;

namespace Veltebex.AddIn.Interfaces
{
    public interface IEnvironmentService
    {
        Task<DiscoverOrganizationsResult> GetEnvironments();
        Task<bool> IsValidEnvironmentType(ServiceClient serviceClient);
        Task<Tuple<bool, string>> CheckIfEnvironmentHasVeltebex(ServiceClient client);
        Task<ServiceClient> CreateServiceClient(OrganizationDetail orgDetail, string username);
        /// <summary>
        /// It returns Task&lt;ServiceClient&gt; rather than a bool, and it takes both the full
        /// discovery result and one OrganizationDetail.
        /// </summary>
        Task<ServiceClient> IsValidEnvironment(DiscoverOrganizationsResult discoveryResult, OrganizationDetail organizationDetail);
        void AddConnectionToFile(DiscoverOrganizationsResult discoveryResult, OrganizationDetail orgDetail);
        /// <summary>
        /// Of the two version checks, one is async and returns nothing, while the other is
        /// synchronous and returns a bool.
        /// </summary>
        Task EnsureVeltebexInstallationAndVersion(ServiceClient client);
        bool EnsureVeltebexVersion(ServiceClient client);
    }
}

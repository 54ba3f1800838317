using Microsoft.PowerPlatform.Dataverse.Client;
using Microsoft.PowerPlatform.Dataverse.Client.Model;
using Microsoft.Xrm.Sdk.Discovery;
using System;
using System.Threading.Tasks;

namespace Veltebex.AddIn.Services
{
    public class EnvironmentService : Interfaces.IEnvironmentService
    {
        public Task<DiscoverOrganizationsResult> GetEnvironments() => throw new NotImplementedException();
        public Task<bool> IsValidEnvironmentType(ServiceClient serviceClient) => throw new NotImplementedException();
        public Task<Tuple<bool, string>> CheckIfEnvironmentHasVeltebex(ServiceClient client) => throw new NotImplementedException();
        public Task<ServiceClient> CreateServiceClient(OrganizationDetail orgDetail, string username) => throw new NotImplementedException();
        public Task<ServiceClient> IsValidEnvironment(DiscoverOrganizationsResult discoveryResult, OrganizationDetail organizationDetail) => throw new NotImplementedException();
        public void AddConnectionToFile(DiscoverOrganizationsResult discoveryResult, OrganizationDetail orgDetail) => throw new NotImplementedException();
        public Task EnsureVeltebexInstallationAndVersion(ServiceClient client) => throw new NotImplementedException();
        public bool EnsureVeltebexVersion(ServiceClient client) => throw new NotImplementedException();
    }
}

/*
 * Finds the Dataverse environments the signed-in user can reach, connects to one and checks it
 * before use, and remembers chosen connections in a JSON file. The static Authentication,
 * DiscoverOrganizations and CreateClient members are settable delegates, and all token and network
 * work passes through them. IsValidEnvironment runs its checks in order: the client must be ready,
 * the environment type allowed, Veltebex installed, and its version at least the manifest minimum.
 * A failed check throws a VeltebexCustomException naming a resource; a client that is not ready
 * and has a LastException throws that exception instead.
 */
using Microsoft.PowerPlatform.Dataverse.Client;
using Microsoft.PowerPlatform.Dataverse.Client.Model;
using Microsoft.Xrm.Sdk.Discovery;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Veltebex.AddIn.Manifest;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Utils;

namespace Veltebex.AddIn.Services
{
    public class EnvironmentService : Interfaces.IEnvironmentService
    {
        /// <summary>
        /// Signs the user in and hands out the tokens for discovery and Dataverse.
        /// </summary>
        public static Interfaces.IAuthenticationService Authentication { get; set; } = new AuthenticationService();

        /// <summary>
        /// Runs the global discovery with a token provider against the discovery base URI.
        /// </summary>
        public static Func<Func<string, Task<string>>, Uri, Task<DiscoverOrganizationsResult>> DiscoverOrganizations { get; set; } =
            async (tokenProvider, discoveryUri) => new DiscoverOrganizationsResult(await ServiceClient.DiscoverOnlineOrganizationsAsync(tokenProvider, discoveryUri, null, null), Authentication.Account);

        /// <summary>
        /// Creates the ServiceClient of an environment from its URL and a token provider.
        /// </summary>
        public static Func<Uri, Func<string, Task<string>>, ServiceClient> CreateClient { get; set; } =
            (instanceUrl, tokenProvider) => new ServiceClient(instanceUrl, tokenProvider, true, null);

        public static string ConnectionFilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Constants.VeltebexConnectionFolder, Constants.VeltebexConnectionFilename);

        /// <summary>
        /// Only these organization types pass IsValidEnvironmentType; any other type makes
        /// IsValidEnvironment throw EnvironmentWrongType.
        /// </summary>
        private static readonly Microsoft.Xrm.Sdk.Organization.OrganizationType[] validEnvironmentTypes =
        {
            Microsoft.Xrm.Sdk.Organization.OrganizationType.Customer, Microsoft.Xrm.Sdk.Organization.OrganizationType.Secondary,
            Microsoft.Xrm.Sdk.Organization.OrganizationType.CustomerTest, Microsoft.Xrm.Sdk.Organization.OrganizationType.CustomerFreeTest,
            Microsoft.Xrm.Sdk.Organization.OrganizationType.Trial, Microsoft.Xrm.Sdk.Organization.OrganizationType.Default,
            Microsoft.Xrm.Sdk.Organization.OrganizationType.Developer
        };

        public async Task<DiscoverOrganizationsResult> GetEnvironments()
        {
            // The discovery URL comes from the Description attribute on the Commercial member of
            // Cloud, so only the commercial cloud is searched.
            string discoveryUrl = typeof(Cloud).GetField(Cloud.Commercial.ToString()).GetCustomAttribute<DescriptionAttribute>().Description;
            // The token provider ignores the URI it receives and always asks Authentication for a
            // discovery token.
            return await DiscoverOrganizations(uri => Authentication.AcquireDiscoveryToken(), new Uri(discoveryUrl));
        }

        public Task<bool> IsValidEnvironmentType(ServiceClient serviceClient)
        {
            return Task.FromResult(validEnvironmentTypes.Contains(serviceClient.OrganizationDetail.OrganizationType));
        }

        public Task<Tuple<bool, string>> CheckIfEnvironmentHasVeltebex(ServiceClient client)
        {
            // A new DataverseService is built for this one check, with this client as both its
            // ServiceClient and its OrgService.
            return new DataverseService { ServiceClient = client, OrgService = client }.CheckIfEnvironmentHasVeltebex();
        }

        public Task<ServiceClient> CreateServiceClient(OrganizationDetail orgDetail, string username)
        {
            string webAppUrl = orgDetail.Endpoints[EndpointType.WebApplication];
            // The client is built on a worker thread. The token provider captures the web
            // application URL, the tenant and the user name, and ignores the URI it is passed.
            return Task.Run(() => CreateClient(new Uri(webAppUrl), uri => Authentication.AcquireDataverseToken(webAppUrl, orgDetail.TenantId, username)));
        }

        public async Task<ServiceClient> IsValidEnvironment(DiscoverOrganizationsResult discoveryResult, OrganizationDetail organizationDetail)
        {
            // The user name is null when no account is signed in.
            var client = await CreateServiceClient(organizationDetail, Authentication.Account?.Username);
            if (!client.IsReady)
                throw client.LastException ?? new VeltebexCustomException(Properties.Resources.EnvironmentService_AuthFail);
            if (!await IsValidEnvironmentType(client))
                throw new VeltebexCustomException(Properties.Resources.EnvironmentService_EnvironmentWrongType);

            await EnsureVeltebexInstallationAndVersion(client);
            return client;
        }

        public void AddConnectionToFile(DiscoverOrganizationsResult discoveryResult, OrganizationDetail orgDetail)
        {
            var connections = Utilities.ReadFromJsonFile<List<Connection>>(ConnectionFilePath) ?? new List<Connection>();
            // An existing entry for the same environment is replaced, so the file keeps at most
            // one connection per EnvironmentId. A null read starts a new list.
            connections.RemoveAll(connection => connection.EnvironmentId == orgDetail.EnvironmentId);
            connections.Add(new Connection
            {
                EnvironmentId = orgDetail.EnvironmentId,
                ConnectionString = $"AuthType=OAuth;Url={orgDetail.Endpoints[EndpointType.WebApplication]};Username={Authentication.Account?.Username};TenantId={orgDetail.TenantId}"
            });
            Utilities.WriteToJsonFile(ConnectionFilePath, connections);
        }

        public async Task EnsureVeltebexInstallationAndVersion(ServiceClient client)
        {
            // Installation is checked before the version, so an environment without Veltebex
            // reports VeltebexNotInstalled rather than a version failure.
            var (installed, _) = await CheckIfEnvironmentHasVeltebex(client);
            if (!installed)
                throw new VeltebexCustomException(Properties.Resources.EnvironmentService_VeltebexNotInstalled);
            if (!EnsureVeltebexVersion(client))
                throw new VeltebexCustomException(Properties.Resources.EnvironmentService_VeltebexMinimumRequirement);
        }

        /// <summary>
        /// Checks the Veltebex version found by CheckIfEnvironmentHasVeltebex against the minimum of the manifest.
        /// </summary>
        public bool EnsureVeltebexVersion(ServiceClient client)
        {
            // The manifest download blocks the caller until Task.Run finishes; a failed download
            // surfaces from Result as an AggregateException.
            var manifest = new ManifestHandler(Task.Run(() => Utilities.DownloadManifest()).Result);
            // The version compared is the one held in the shared DataCache singleton, not one read
            // through the client argument.
            return manifest.SatisfyMinimumVeltebexVersion(DataCache.Instance.VeltebexVersion);
        }
    }
}

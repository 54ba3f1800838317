// Stand-in for the add-in's Microsoft Entra ID sign-in (AuthenticationService): hands out the sign-in stand-in's tokens,
// which name the seed's user, for discovery and for each Veltebex environment.
using System;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Utils;
using Veltebex.Stubs.Dataverse;

namespace Veltebex.ProjectHost
{
    public class StandInAuthenticationService : IAuthenticationService
    {
        private readonly SignInStandIn signIn;

        public StandInAuthenticationService(SignInStandIn signIn) { this.signIn = signIn; }

        public IAccount Account { get; set; }

        public Task<string> AcquireDiscoveryToken()
        {
            string token = signIn.AcquireToken("https://globaldisco.crm.dynamics.com");
            var read = SignInStandIn.ReadToken(token);
            Account = new StandInAccount(read.UserPrincipalName, read.ObjectId, read.TenantId);
            return Task.FromResult(token);
        }

        public Task<string> AcquireDataverseToken(string webAppUrl, string tenantId, string username) => Task.FromResult(signIn.AcquireToken(webAppUrl, username));

        public Task<AuthenticationResult> AcquireGraphToken(Guid tenantId, string username = null) => throw new NotSupportedException("Microsoft Graph has no stand-in");

        public Task<AuthenticationResult> AcquireTokenWithScopes(ClientApplicationType appType, IPublicClientApplication app, string[] scopes, string tenantId = null, string username = null) => throw new NotSupportedException("MSAL has no stand-in");

        public Task CacheHelper(IPublicClientApplication app) => Task.CompletedTask;
    }
}

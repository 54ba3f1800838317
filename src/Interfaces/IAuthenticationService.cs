/*
 * Declares token acquisition for discovery, Dataverse and Graph on top of MSAL public client
 * applications, with a settable IAccount kept between calls and a cache hook that receives the
 * client application.
 */
using Microsoft.Identity.Client;
using System.Threading.Tasks;
using Veltebex.AddIn.Utils;

namespace Veltebex.AddIn.Interfaces
{
    public interface IAuthenticationService
    {
        IAccount Account { get; set; }
        Task<string> AcquireDiscoveryToken();
        Task<string> AcquireDataverseToken(string webAppUrl, string tenantId, string username);
        Task<AuthenticationResult> AcquireGraphToken(System.Guid tenantId, string username = null);
        /// <summary>
        /// This is the only member that takes a caller-supplied client application and scope array,
        /// and tenantId and username both default to null.
        /// </summary>
        Task<AuthenticationResult> AcquireTokenWithScopes(ClientApplicationType appType, IPublicClientApplication app, string[] scopes, string tenantId = null, string username = null);
        Task CacheHelper(IPublicClientApplication app);
    }
}

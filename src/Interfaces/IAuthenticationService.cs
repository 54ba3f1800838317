using Microsoft.Identity.Client;
using System.Threading.Tasks;

namespace Veltebex.AddIn.Interfaces
{
    public interface IAuthenticationService
    {
        IAccount Account { get; set; }
        Task<string> AcquireDiscoveryToken();
        Task<string> AcquireDataverseToken(string webAppUrl, string tenantId);
        Task<AuthenticationResult> AcquireGraphToken(System.Guid tenantId);
        Task<AuthenticationResult> AcquireTokenWithScopes(IPublicClientApplication app, string[] scopes, string tenantId = null);
        void CacheHelper(IPublicClientApplication app);
    }
}

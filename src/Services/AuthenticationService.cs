/*
 * Gets access tokens for three kinds of resource through MSAL public client applications: the
 * global discovery endpoint, a Dataverse environment, and Microsoft Graph. Each public token
 * method builds a new client application, attaches the same on-disk token cache through
 * CacheHelper, and then hands its scopes to AcquireTokenWithScopes. That method first reuses the
 * last in-memory result for the same resource type if it still covers the scopes and has not
 * expired. Otherwise it tries a silent token from a cached account and falls back to an
 * interactive sign-in. Dataverse and Graph results are kept in fields between calls; Discovery
 * results are not.
 */
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensions.Msal;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Utils;

namespace Veltebex.AddIn.Services
{
    public class AuthenticationService : IAuthenticationService
    {
        /// <summary>
        /// Every client application built below uses this id, so all of them read and write the
        /// same persisted cache entries.
        /// </summary>
        private const string clientId = "00000000-0000-0000-0000-000000000000";
        /// <summary>
        /// Holds the account from the latest Discovery or Dataverse sign-in; AcquireGraphToken does
        /// not update it.
        /// </summary>
        private IAccount account;
        public IAccount Account
        {
            get => account;
            set => account = value;
        }

        /// <summary>
        /// Last results per resource type, read by LastAuthenticationResultForScopes and written at
        /// the end of AcquireTokenWithScopes; there is no field for Discovery.
        /// </summary>
        private AuthenticationResult _dataverseAuthenticationResult;
        private AuthenticationResult _graphAuthenticationResult;

        public async Task<string> AcquireDiscoveryToken()
        {

            // No authority is set here, so MSAL's default authority is used for the discovery
            // token.
            var projectClientApp = PublicClientApplicationBuilder
                .Create(clientId)
                .WithDefaultRedirectUri()
                .Build();

            // The persisted cache must be registered before AcquireTokenWithScopes calls
            // GetAccountsAsync, or accounts from earlier sessions would not be found.
            await CacheHelper(projectClientApp);


            var discoveryResource = new[] { "https://globaldisco.crm.dynamics.com/.default" };

            // Try silent token acquisition first
            var authenticationResult = await AcquireTokenWithScopes(ClientApplicationType.Discovery, projectClientApp, discoveryResource);

            account = authenticationResult.Account;
            return authenticationResult.AccessToken;

        }

        public async Task<string> AcquireDataverseToken(string webAppUrl, string tenantId, string username)
        {

            var projectClientApp = PublicClientApplicationBuilder
                .Create(clientId)
                .WithAuthority(AzureCloudInstance.AzurePublic, "organizations") // Multi-tenant app
                .WithDefaultRedirectUri()
                .Build();

            await CacheHelper(projectClientApp);


            // A URL without a trailing slash gets one added, so the scope always reads as the
            // environment URL followed by "/.default" and never runs the host and ".default"
            // together.
            var correctWebAppUrl = webAppUrl.EndsWith("/") ? webAppUrl : webAppUrl + "/";
            var dataverseResource = new[] { $"{correctWebAppUrl}.default" };

            var authenticationResult = await AcquireTokenWithScopes(ClientApplicationType.Dataverse, projectClientApp, dataverseResource, tenantId, username);

            account = authenticationResult.Account;
            return authenticationResult.AccessToken;
        }

        public async Task<AuthenticationResult> AcquireGraphToken(Guid tenantId, string username = null)
        {

            // Unlike the other two methods, this authority is fixed to the given tenant.
            var projectClientApp = PublicClientApplicationBuilder
                .Create(clientId)
                .WithAuthority(AzureCloudInstance.AzurePublic, tenantId)
                .WithDefaultRedirectUri()
                .Build();

            await CacheHelper(projectClientApp);

            var graphResource = new[] { "User.Read", "Files.ReadWrite.All" };

            // The tenant is already in the authority, so null is passed; a silent attempt then
            // falls back to the cached account's home tenant.
            return await AcquireTokenWithScopes(ClientApplicationType.Graph, projectClientApp, graphResource, null, username);

        }

        // Helper to ensure token acquisition satisfies all scopes
        public async Task<AuthenticationResult> AcquireTokenWithScopes(ClientApplicationType appType, IPublicClientApplication app, string[] scopes, string tenantId = null, string username = null)
        {

            IAccount existingAccount = null;
            AuthenticationResult authResult = null;

            // A stored, unexpired result that covers every requested scope returns at once, with
            // no call to MSAL.
            var currentAuthResult = LastAuthenticationResultForScopes(appType, scopes);
            if (currentAuthResult is not null)
                return currentAuthResult;

            var accounts = await app.GetAccountsAsync();
            // With no username the first cached account is used; with a username, only an exact
            // match, otherwise existingAccount stays null and only the interactive path runs.
            if (accounts.Count() > 0)
                existingAccount = accounts.Where(x => username is null || x.Username == username).FirstOrDefault();

            try
            {
                // Silent token acquisition
                if (existingAccount is not null)
                {
                    // The caller's tenant wins; for example, a Graph call passes null, so the
                    // account's home tenant is used if it has one.
                    var tid = !string.IsNullOrEmpty(tenantId) ? tenantId : existingAccount.HomeAccountId.TenantId;
                    var builder = app.AcquireTokenSilent(scopes, existingAccount);

                    // Only a value that parses as a GUID is applied, so a null or non-GUID tenant
                    // leaves MSAL to pick the tenant from the account.
                    if (tid is not null && Guid.TryParse(tid, out Guid parsedTenantId))
                        builder = builder.WithTenantId(parsedTenantId.ToString());
                    authResult = await builder.ExecuteAsync();
                }
            }
            catch
            {
                // Ignore exception. Follow on execution will show login pop up.
                authResult = null;
            }

            try
            {
                // Reached with a null result both when no account matched and when the silent
                // attempt threw.
                if (authResult is null)
                {

                    // Go with pop up login
                    var builder = app.AcquireTokenInteractive(scopes);
                    // Only the explicit tenantId argument is used here, not the account's home
                    // tenant.
                    if (tenantId is not null && Guid.TryParse(tenantId, out Guid parsedTenantId))
                        builder = builder.WithTenantId(parsedTenantId.ToString());

                    authResult = await builder.ExecuteAsync();
                }
            }
            catch(Exception ex)
            {
                // The message is written and the exception rethrown, so callers see the
                // interactive failure.
                Console.WriteLine(ex.Message);
                throw;
            }

            // A Discovery result falls through both checks and is never stored, so every discovery
            // call goes back to MSAL.
            if (appType == ClientApplicationType.Dataverse)
            {
                _dataverseAuthenticationResult = authResult;
            }

            if (appType == ClientApplicationType.Graph)
            {
                _graphAuthenticationResult = authResult;
            }

            return authResult;
        }

        // Method to check if cache can be used for given scopes
        private AuthenticationResult LastAuthenticationResultForScopes(ClientApplicationType appType, string[] scopes)
        {
            AuthenticationResult currentAuthResult = null;
            // Discovery has no case and leaves currentAuthResult null, which makes the method
            // return null.
            switch (appType)
            {
                case ClientApplicationType.Dataverse:
                    {
                        currentAuthResult = _dataverseAuthenticationResult;
                        break;
                    }
                case ClientApplicationType.Graph:
                    {
                        currentAuthResult = _graphAuthenticationResult;
                        break;
                    }
            }

            // Every requested scope must appear in the stored result; a request for {"User.Read",
            // "Mail.Read"} against a result granting only "User.Read" misses and forces a new
            // acquisition.
            if (currentAuthResult is not null && currentAuthResult.AccessToken is not null && scopes.All(scope => currentAuthResult.Scopes.Contains(scope)))
            {
                // The stored result is reused right up until its ExpiresOn time passes, compared
                // in UTC.
                if (DateTime.UtcNow < currentAuthResult.ExpiresOn.UtcDateTime)
                    return currentAuthResult;
            }
            return null;
        }

        public async Task CacheHelper(IPublicClientApplication app)
        {
            // The cache lives in a subfolder of the roaming application-data folder.
            string loginCacheFolderLocation = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Veltebex");

            // CreateDirectory does nothing if the folder already exists, so repeated calls are
            // harmless.
            Directory.CreateDirectory(loginCacheFolderLocation);

            // Let's register to the token cache
            var storageProperties =
                new StorageCreationPropertiesBuilder(CacheConfig.CacheFileName, loginCacheFolderLocation)
                    .WithLinuxKeyring(
                        CacheConfig.LinuxKeyRingSchema,
                        CacheConfig.LinuxKeyRingCollection,
                        CacheConfig.LinuxKeyRingLabel,
                        CacheConfig.LinuxKeyRingAttr1,
                        CacheConfig.LinuxKeyRingAttr2)
                    .WithMacKeyChain(
                        CacheConfig.KeyChainServiceName,
                        CacheConfig.KeyChainAccountName)
                    .Build();

            // A new helper is created on every call; registering it on UserTokenCache makes that
            // app load and save tokens through the file, keychain or keyring described by
            // storageProperties.
            var cacheHelper = await MsalCacheHelper.CreateAsync(storageProperties);

            // Let's register token cache to the client app
            cacheHelper.RegisterCache(app.UserTokenCache);
        }

        // Static configuration class
        private static class CacheConfig
        {
            /// <summary>
            /// Names for the persisted cache: a file name, a macOS keychain entry and a Linux
            /// keyring schema with its attributes.
            /// </summary>
            public const string CacheFileName = "veltebex_msal_cache";

            public const string KeyChainServiceName = "veltebex_msal_service";
            public const string KeyChainAccountName = "veltebex_msal_account";

            public const string LinuxKeyRingSchema = "com.veltebex.tokencache";
            public const string LinuxKeyRingCollection = "default";
            public const string LinuxKeyRingLabel = "MSAL token cache for Veltebex Desktop apps.";
            public static readonly KeyValuePair<string, string> LinuxKeyRingAttr1 = new("Version", "1");
            public static readonly KeyValuePair<string, string> LinuxKeyRingAttr2 = new("Veltebex", "Veltebex for Project");
        }
    }
}

/*
 * Supplies Kiota's authentication layer with a fixed access token that is passed in at
 * construction.
 */
using Microsoft.Kiota.Abstractions.Authentication;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Interfaces;

namespace Veltebex.AddIn.Services
{
    /// <summary>
    /// Returns the same token for every request URI.
    /// </summary>
    public class TokenProvider : IAccessTokenProvider
    {
        private readonly string _accessToken;

        public TokenProvider(string accessToken)
        {
            _accessToken = accessToken;
        }

        /// <summary>
        /// Ignores the URI, authentication context and cancellation token and returns an already
        /// completed task holding the stored token, which may be null.
        /// </summary>
        public Task<string> GetAuthorizationTokenAsync(Uri uri, Dictionary<string, object> additionalAuthenticationContext = default, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(_accessToken);
        }

        /// <summary>
        /// Get this value
        /// </summary>
        public AllowedHostsValidator AllowedHostsValidator { get; } = new AllowedHostsValidator(null);
    }
}

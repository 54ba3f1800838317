// Stand-in for Microsoft Entra ID sign-in (the token Dataverse and discovery accept): issues tokens for the seed's users
// without a network, and reads the user back from a token.
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Veltebex.Stubs.Dataverse
{
    /// <summary>What a stand-in token says.</summary>
    public sealed class StandInToken
    {
        public string UserPrincipalName { get; set; }
        public Guid ObjectId { get; set; }
        public string DisplayName { get; set; }
        public string TenantId { get; set; }
        public string Resource { get; set; }
        public DateTimeOffset ExpiresOn { get; set; }
    }

    public sealed class SignInStandIn
    {
        internal const string Prefix = "standin.";
        readonly DataverseStore store;

        public SignInStandIn(DataverseStore store) { this.store = store; }

        /// <summary>The first user in the seed's signInUsers: the one who signs in when nobody is named.</summary>
        public StoreUser DefaultUser => store.Users.FirstOrDefault() ?? throw new InvalidOperationException("The seed has no signInUsers");

        public StoreUser FindUser(string userPrincipalName) =>
            string.IsNullOrEmpty(userPrincipalName) ? DefaultUser
            : store.Users.FirstOrDefault(u => u.UserPrincipalName.Equals(userPrincipalName, StringComparison.OrdinalIgnoreCase))
              ?? throw new UnauthorizedAccessException("AADSTS50034: The user account " + userPrincipalName + " does not exist in the stand-in tenant.");

        /// <summary>A bearer token for <paramref name="resource"/> (e.g. an environment URL or https://graph.microsoft.com) naming the user.</summary>
        public string AcquireToken(string resource, string userPrincipalName = null, TimeSpan? lifetime = null)
        {
            var u = FindUser(userPrincipalName);
            var body = new JObject
            {
                ["upn"] = u.UserPrincipalName, ["oid"] = u.ObjectId.ToString(), ["name"] = u.DisplayName, ["tid"] = store.TenantId,
                ["aud"] = resource, ["exp"] = DateTimeOffset.UtcNow.Add(lifetime ?? TimeSpan.FromHours(1)).ToUnixTimeSeconds(),
            };
            // Unlike an Entra ID token, which is a signed JWT, this is the prefix plus Base64 of
            // plain JSON, and it carries no signature.
            return Prefix + Convert.ToBase64String(Encoding.UTF8.GetBytes(body.ToString(Newtonsoft.Json.Formatting.None)));
        }

        /// <summary>Reads a token made by <see cref="AcquireToken"/>; throws if it is not one.</summary>
        public static StandInToken ReadToken(string token)
        {
            if (token == null || !token.StartsWith(Prefix, StringComparison.Ordinal)) throw new UnauthorizedAccessException("Not a stand-in token");
            var o = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(token.Substring(Prefix.Length))));
            return new StandInToken
            {
                UserPrincipalName = (string)o["upn"], ObjectId = Guid.Parse((string)o["oid"]), DisplayName = (string)o["name"], TenantId = (string)o["tid"],
                Resource = (string)o["aud"], ExpiresOn = DateTimeOffset.FromUnixTimeSeconds((long)o["exp"]),
            };
        }
    }
}

// Stand-in for Microsoft Dataverse: the global discovery service (environments a user can see), the organization details,
// a real ServiceClient wired to the in-process OrganizationService, and the Web API endpoint (HttpMessageHandler) it talks to.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Microsoft.PowerPlatform.Dataverse.Client;
using Microsoft.PowerPlatform.Dataverse.Client.Model;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Discovery;
using Microsoft.Xrm.Sdk.Query;
using Newtonsoft.Json.Linq;

namespace Veltebex.Stubs.Dataverse
{
    public static class DataverseStandIn
    {
        // ---------- discovery ----------
        /// <summary>The environments in which the user (UPN or stand-in token) has an enabled systemuser row, as global discovery returns them.</summary>
        public static DiscoverOrganizationsResult DiscoverOrganizations(DataverseStore store, string userPrincipalNameOrToken)
        {
            var (upn, oid) = Who(store, userPrincipalNameOrToken);
            var details = new OrganizationDetailCollection();
            foreach (var env in store.Environments.Where(e => e.FindSystemUser(upn, oid) != null)) details.Add(DiscoveryOrganizationDetail(env));
            return new DiscoverOrganizationsResult(details, new StandInAccount(upn, oid, store.TenantId));
        }

        public static OrganizationDetail DiscoveryOrganizationDetail(StoreEnvironment env)
        {
            var d = new OrganizationDetail();
            Fill(env, d, d.Endpoints, typeof(Microsoft.Xrm.Sdk.Discovery.EndpointType));
            return d;
        }

        /// <summary>The detail RetrieveCurrentOrganization answers with (the SDK's Organization namespace twin of the discovery type).</summary>
        public static Microsoft.Xrm.Sdk.Organization.OrganizationDetail CurrentOrganizationDetail(StoreEnvironment env)
        {
            var d = new Microsoft.Xrm.Sdk.Organization.OrganizationDetail { Endpoints = new Microsoft.Xrm.Sdk.Organization.EndpointCollection() };
            Fill(env, d, d.Endpoints, typeof(Microsoft.Xrm.Sdk.Organization.EndpointType));
            return d;
        }

        static void Fill(StoreEnvironment env, object d, object endpoints, Type endpointType)
        {
            var values = new Dictionary<string, object>
            {
                ["OrganizationId"] = env.OrganizationId, ["FriendlyName"] = env.FriendlyName, ["UniqueName"] = env.UniqueName,
                ["UrlName"] = new Uri(env.Url).Host.Split('.')[0], ["EnvironmentId"] = env.EnvironmentId, ["TenantId"] = env.Store.TenantId,
                ["Geo"] = env.Geo, ["OrganizationVersion"] = env.Version, ["DatacenterId"] = Guid.Empty, ["SchemaType"] = "Standard",
                ["State"] = env.State, ["OrganizationType"] = env.OrganizationType,
            };
            foreach (var kv in values)
            {
                var p = d.GetType().GetProperty(kv.Key);
                p.SetValue(d, p.PropertyType.IsEnum ? Enum.Parse(p.PropertyType, (string)kv.Value) : kv.Value);
            }
            var add = endpoints.GetType().GetMethod("Add", new[] { endpointType, typeof(string) });
            foreach (var (name, url) in new[] { ("WebApplication", env.Url + "/"), ("OrganizationService", env.Url + "/XRMServices/2011/Organization.svc"), ("OrganizationDataService", env.Url + "/api/data/v9.2/") })
                add.Invoke(endpoints, new[] { Enum.Parse(endpointType, name), url });
        }

        static (string upn, Guid oid) Who(DataverseStore store, string userPrincipalNameOrToken)
        {
            if (userPrincipalNameOrToken != null && userPrincipalNameOrToken.StartsWith(SignInStandIn.Prefix, StringComparison.Ordinal))
            {
                var t = SignInStandIn.ReadToken(userPrincipalNameOrToken);
                return (t.UserPrincipalName, t.ObjectId);
            }
            var u = new SignInStandIn(store).FindUser(userPrincipalNameOrToken);
            return (u.UserPrincipalName, u.ObjectId);
        }

        // ---------- ServiceClient ----------
        /// <summary>A real ServiceClient for one environment, acting as systemuser <paramref name="userId"/>; its SDK calls go to
        /// <see cref="OrganizationService"/> and its Web API calls to <see cref="WebApiHandler"/>, both over <paramref name="store"/>.</summary>
        public static ServiceClient CreateServiceClient(DataverseStore store, string environment, Guid userId)
        {
            var svc = new OrganizationService(store, environment, userId);
            var http = new HttpClient(new WebApiHandler(svc)) { BaseAddress = new Uri(svc.Environment.Url + "/api/data/v9.2/") };
            var ctor = typeof(ServiceClient).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null,
                new[] { typeof(IOrganizationService), typeof(HttpClient), typeof(string), typeof(Version), typeof(Microsoft.Extensions.Logging.ILogger) }, null)
                ?? throw new MissingMethodException("ServiceClient(IOrganizationService, HttpClient, string, Version, ILogger) not found in this Dataverse.Client version");
            ServiceClient client;
            try
            {
                client = (ServiceClient)ctor.Invoke(new object[] { svc, http, svc.Environment.Url, new Version(svc.Environment.Version), null });
            }
            catch (TargetInvocationException ex) { throw ex.InnerException; }
            // the test constructor leaves the SOAP endpoint unset; ServiceClient.ConnectedOrgUriActual reads it
            var connection = typeof(ServiceClient).GetField("_connectionSvc", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(client);
            connection?.GetType().GetField("_ActualDataverseOrgUri", BindingFlags.Instance | BindingFlags.NonPublic)
                ?.SetValue(connection, new Uri(svc.Environment.Url + "/XRMServices/2011/Organization.svc/web"));
            return client;
        }

        /// <summary>A ServiceClient for the user a stand-in token (or UPN) names; fails as Dataverse does if the user is not in the environment.</summary>
        public static ServiceClient CreateServiceClient(DataverseStore store, string environment, string userPrincipalNameOrToken)
        {
            var (upn, oid) = Who(store, userPrincipalNameOrToken);
            var env = store.GetEnvironment(environment);
            var id = env.FindSystemUser(upn, oid)
                ?? throw DataverseStore.Fault(DataverseStore.NotAMember, "The user " + upn + " is not a member of the organization " + env.UniqueName + ".");
            return CreateServiceClient(store, env.UniqueName, id);
        }
    }

    /// <summary>The MSAL account discovery reports (tenant and user name).</summary>
    public sealed class StandInAccount : IAccount
    {
        public StandInAccount(string userName, Guid objectId, string tenantId)
        {
            Username = userName;
            HomeAccountId = new AccountId(objectId + "." + tenantId, objectId.ToString(), tenantId);
        }
        public string Username { get; }
        public string Environment => "login.microsoftonline.com";
        public AccountId HomeAccountId { get; }
    }

    /// <summary>The Dataverse Web API (/api/data/v9.x/) of one environment: the functions ServiceClient calls when it connects
    /// and simple OData GETs on entity sets ($select, $filter with eq/ne/and/or, $expand of lookups and one-to-many relationships, $top).</summary>
    public sealed class WebApiHandler : HttpMessageHandler
    {
        readonly OrganizationService svc;
        public WebApiHandler(OrganizationService svc) { this.svc = svc; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            HttpResponseMessage R(HttpStatusCode code, JToken body) => new HttpResponseMessage(code) { RequestMessage = request, Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json") };
            if (System.Environment.GetEnvironmentVariable("VELTEBEX_DATAVERSE_TRACE") != null) Console.Error.WriteLine("[dataverse web api] " + request.Method + " " + request.RequestUri);
            try
            {
                var path = Uri.UnescapeDataString(request.RequestUri.AbsolutePath);
                var m = Regex.Match(path, @"/api/data/v[\d.]+/(.*)$");
                if (!m.Success) return Task.FromResult(R(HttpStatusCode.NotFound, Error("Not a Web API path: " + path)));
                var resource = m.Groups[1].Value;
                var query = ParseQuery(request.RequestUri.Query);
                // Only GET is answered, and any other method gets 501 Not Implemented here,
                // whereas the real Web API also creates, updates and deletes rows through POST,
                // PATCH and DELETE.
                if (request.Method != HttpMethod.Get)
                    return Task.FromResult(R(HttpStatusCode.NotImplemented, Error("The Dataverse stand-in Web API answers GET only")));
                if (resource == "WhoAmI" || resource == "WhoAmI()")
                {
                    var who = (Microsoft.Crm.Sdk.Messages.WhoAmIResponse)svc.Execute(new Microsoft.Crm.Sdk.Messages.WhoAmIRequest());
                    return Task.FromResult(R(HttpStatusCode.OK, new JObject
                    {
                        ["@odata.context"] = svc.Environment.Url + "/api/data/v9.2/$metadata#Microsoft.Dynamics.CRM.WhoAmIResponse",
                        ["BusinessUnitId"] = who.BusinessUnitId, ["UserId"] = who.UserId, ["OrganizationId"] = who.OrganizationId,
                    }));
                }
                if (resource.StartsWith("RetrieveCurrentOrganization", StringComparison.Ordinal))
                    return Task.FromResult(R(HttpStatusCode.OK, CurrentOrganization()));
                return Task.FromResult(R(HttpStatusCode.OK, Get(resource, query)));
            }
            catch (System.ServiceModel.FaultException<OrganizationServiceFault> f)
            {
                // Every Dataverse fault comes back as 400 Bad Request here, even a missing row or
                // an unknown entity set, which the real Web API answers with 404 Not Found.
                return Task.FromResult(R(HttpStatusCode.BadRequest, Error(f.Detail.Message, f.Detail.ErrorCode)));
            }
        }

        static JObject Error(string message, int code = DataverseStore.InvalidArgument) =>
            new JObject { ["error"] = new JObject { ["code"] = "0x" + code.ToString("x8"), ["message"] = message } };

        JObject CurrentOrganization()
        {
            var d = DataverseStandIn.CurrentOrganizationDetail(svc.Environment);
            return new JObject
            {
                ["@odata.context"] = svc.Environment.Url + "/api/data/v9.2/$metadata#Microsoft.Dynamics.CRM.RetrieveCurrentOrganizationResponse",
                ["Detail"] = new JObject
                {
                    ["OrganizationId"] = d.OrganizationId, ["FriendlyName"] = d.FriendlyName, ["OrganizationVersion"] = d.OrganizationVersion,
                    ["EnvironmentId"] = d.EnvironmentId, ["DatacenterId"] = d.DatacenterId, ["Geo"] = d.Geo, ["TenantId"] = d.TenantId,
                    ["UrlName"] = d.UrlName, ["UniqueName"] = d.UniqueName, ["State"] = d.State.ToString(), ["SchemaType"] = d.SchemaType,
                    ["OrganizationType"] = d.OrganizationType.ToString(),
                    ["Endpoints"] = new JObject
                    {
                        ["Count"] = d.Endpoints.Count, ["IsReadOnly"] = false,
                        ["Keys"] = new JArray(d.Endpoints.Keys.Select(k => k.ToString())), ["Values"] = new JArray(d.Endpoints.Values),
                    },
                },
            };
        }

        static Dictionary<string, string> ParseQuery(string q)
        {
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var part in q.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = part.Split(new[] { '=' }, 2);
                d[Uri.UnescapeDataString(kv[0].Replace('+', ' '))] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : "";
            }
            return d;
        }

        JObject Get(string resource, Dictionary<string, string> query)
        {
            var m = Regex.Match(resource, @"^(\w+)(?:\(([0-9a-fA-F-]{36})\))?$");
            var schema = svc.Environment.Store.Schema.Values.FirstOrDefault(s => s.EntitySetName == m.Groups[1].Value && svc.Environment.TableExists(s.LogicalName));
            if (!m.Success || schema == null)
                throw DataverseStore.Fault(DataverseStore.NoEntity, "Resource not found for the segment '" + resource + "'.");
            var rows = Select(schema, query, m.Groups[2].Success ? Guid.Parse(m.Groups[2].Value) : (Guid?)null);
            if (m.Groups[2].Success)
            {
                if (rows.Count == 0) throw DataverseStore.Fault(DataverseStore.ObjectDoesNotExist, schema.LogicalName + " With Id = " + m.Groups[2].Value + " Does Not Exist");
                return rows[0];
            }
            // All matching rows go out in one value array with no @odata.nextLink, while Dataverse
            // splits large results into pages.
            return new JObject { ["@odata.context"] = svc.Environment.Url + "/api/data/v9.2/$metadata#" + schema.EntitySetName, ["value"] = new JArray(rows) };
        }

        /// <summary>
        /// Only $select, $filter, $top and $expand take effect here; other query options such as
        /// $orderby or $count are ignored, though Dataverse applies them.
        /// </summary>
        List<JObject> Select(TableSchema schema, Dictionary<string, string> query, Guid? id)
        {
            var qe = new QueryExpression(schema.LogicalName) { ColumnSet = new ColumnSet(true) };
            if (id != null) qe.Criteria.AddCondition(schema.PrimaryId, ConditionOperator.Equal, id.Value);
            if (query.TryGetValue("$filter", out var filter)) qe.Criteria.AddFilter(ParseFilter(filter));
            if (query.TryGetValue("$top", out var top)) qe.TopCount = int.Parse(top, CultureInfo.InvariantCulture);
            var select = query.TryGetValue("$select", out var s) ? s.Split(',').Select(x => x.Trim()).ToList() : null;
            var expands = query.TryGetValue("$expand", out var e) ? SplitTop(e, ',') : new List<string>();
            var result = new List<JObject>();
            foreach (var entity in svc.RetrieveMultiple(qe).Entities)
            {
                // The etag is built from the row's id alone, so it stays the same when the row is
                // updated, unlike Dataverse, whose etag follows the row's version number and
                // changes with each update.
                var o = new JObject { ["@odata.etag"] = "W/\"" + Math.Abs(entity.Id.GetHashCode()) + "\"" };
                foreach (var a in entity.Attributes)
                {
                    var isLookup = a.Value is EntityReference;
                    var name = isLookup ? "_" + a.Key + "_value" : a.Key;
                    if (select != null && !select.Contains(name) && !select.Contains(a.Key) && a.Key != schema.PrimaryId) continue;
                    o[name] = Json(a.Value);
                }
                foreach (var x in expands) Expand(schema, entity, o, x);
                result.Add(o);
            }
            return result;
        }

        void Expand(TableSchema schema, Entity entity, JObject o, string expand)
        {
            var m = Regex.Match(expand.Trim(), @"^(\w+)(?:\((.*)\))?$");
            var nav = m.Groups[1].Value;
            var options = new Dictionary<string, string>();
            if (m.Groups[2].Success) foreach (var opt in SplitTop(m.Groups[2].Value, ';')) { var kv = opt.Split(new[] { '=' }, 2); options[kv[0].Trim()] = kv[1]; }
            if (schema.BaseTypeOf(nav) == "Lookup")
            {
                var target = svc.SchemaOf(schema.TypeOf(nav).Split(':')[1]);
                o[nav] = entity.GetAttributeValue<EntityReference>(nav) is EntityReference r
                    ? (JToken)Select(target, options, r.Id).FirstOrDefault() ?? JValue.CreateNull() : JValue.CreateNull();
                return;
            }
            // one-to-many: the seed names it on the parent table as "nav": "Lookup:<child table>.<lookup attribute>" under "relationships"
            if (!svc.Environment.Store.Relationships.TryGetValue(schema.LogicalName + "." + nav, out var rel))
                throw DataverseStore.Fault(DataverseStore.NoAttribute, "Could not find a property named '" + nav + "' on type 'Microsoft.Dynamics.CRM." + schema.LogicalName + "'.");
            var parts = rel.Split('.');
            var child = svc.SchemaOf(parts[0]);
            var filter = $"_{parts[1]}_value eq {entity.Id}" + (options.TryGetValue("$filter", out var f) ? " and (" + f + ")" : "");
            options["$filter"] = filter;
            o[nav] = new JArray(Select(child, options, null));
        }

        static JToken Json(object v)
        {
            switch (v)
            {
                case EntityReference r: return r.Id;
                case OptionSetValue os: return os.Value;
                case Money mo: return mo.Value;
                case OptionSetValueCollection c: return string.Join(",", c.Select(x => x.Value));
                case DateTime d: return d.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
                default: return JToken.FromObject(v);
            }
        }

        static List<string> SplitTop(string s, char sep)
        {
            var parts = new List<string>(); int depth = 0, start = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '(') depth++;
                else if (s[i] == ')') depth--;
                else if (s[i] == sep && depth == 0) { parts.Add(s.Substring(start, i - start)); start = i + 1; }
            }
            parts.Add(s.Substring(start));
            return parts.Where(p => p.Trim().Length > 0).ToList();
        }

        /// <summary>$filter: comparisons (eq, ne, gt, ge, lt, le) joined by and/or, with parentheses.</summary>
        static FilterExpression ParseFilter(string text)
        {
            var tokens = Regex.Matches(text, @"'(?:[^']|'')*'|\(|\)|[^\s()]+").Cast<Match>().Select(x => x.Value).ToList();
            int pos = 0;
            FilterExpression Or()
            {
                var f = new FilterExpression(LogicalOperator.Or);
                f.AddFilter(And());
                while (pos < tokens.Count && tokens[pos] == "or") { pos++; f.AddFilter(And()); }
                return f;
            }
            FilterExpression And()
            {
                var f = new FilterExpression(LogicalOperator.And);
                do
                {
                    if (tokens[pos] == "(") { pos++; f.AddFilter(Or()); pos++; }
                    else
                    {
                        var attr = tokens[pos++]; var op = tokens[pos++]; var raw = tokens[pos++];
                        var lm = Regex.Match(attr, "^_(.+)_value$");
                        if (lm.Success) attr = lm.Groups[1].Value;
                        object value = raw == "null" ? null : raw.StartsWith("'") ? raw.Substring(1, raw.Length - 2).Replace("''", "'") : (object)raw;
                        // Only these six comparison operators are read; OData functions such as
                        // contains or startswith, and the not operator, which Dataverse accepts in
                        // $filter, are not handled here.
                        var cop = op == "eq" ? (value == null ? ConditionOperator.Null : ConditionOperator.Equal) : op == "ne" ? (value == null ? ConditionOperator.NotNull : ConditionOperator.NotEqual)
                            : op == "gt" ? ConditionOperator.GreaterThan : op == "ge" ? ConditionOperator.GreaterEqual : op == "lt" ? ConditionOperator.LessThan
                            : op == "le" ? ConditionOperator.LessEqual : throw DataverseStore.Fault(DataverseStore.InvalidArgument, "$filter operator " + op + " is not supported by the stand-in");
                        if (value == null) f.AddCondition(attr, cop); else f.AddCondition(attr, cop, value);
                    }
                } while (pos < tokens.Count && tokens[pos] == "and" && pos++ >= 0);
                return f;
            }
            return Or();
        }
    }
}

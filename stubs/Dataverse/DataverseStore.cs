// Stand-in for Microsoft Dataverse: the data store (tables, rows, schema, environments) behind every other stand-in in this folder.
// Loads stubs/Dataverse/seed.json and keeps the rows in a working copy file that is rewritten after each change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Microsoft.Xrm.Sdk;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Veltebex.Stubs.Dataverse
{
    /// <summary>One table's schema: primary key, primary name, entity set name and attribute types.</summary>
    public sealed class TableSchema
    {
        public string LogicalName { get; internal set; }
        public string PrimaryId { get; internal set; }
        public string PrimaryName { get; internal set; }
        public string EntitySetName { get; internal set; }
        public int ObjectTypeCode { get; internal set; }
        /// <summary>Attribute name to type: String, Memo, Integer, BigInt, Decimal, Double, Money, Boolean, DateTime,
        /// Uniqueidentifier, Picklist:value=Label,..., MultiSelectPicklist:..., Lookup:target, Owner, State, Status.</summary>
        public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string TypeOf(string attribute) => Attributes.TryGetValue(attribute, out var t) ? t : null;
        public string BaseTypeOf(string attribute) => TypeOf(attribute)?.Split(':')[0];
    }

    /// <summary>A person who can sign in (see <see cref="SignInStandIn"/>).</summary>
    public sealed class StoreUser
    {
        public string UserPrincipalName { get; internal set; }
        public Guid ObjectId { get; internal set; }
        public string DisplayName { get; internal set; }
    }

    /// <summary>One Dataverse environment (organization) and its rows.</summary>
    public sealed class StoreEnvironment
    {
        internal readonly Dictionary<string, List<Dictionary<string, object>>> Tables = new Dictionary<string, List<Dictionary<string, object>>>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<Guid, List<string>> RolePrivileges = new Dictionary<Guid, List<string>>();
        public string UniqueName { get; internal set; }
        public string FriendlyName { get; internal set; }
        public string EnvironmentId { get; internal set; }
        public Guid OrganizationId { get; internal set; }
        public string Url { get; internal set; }
        public string Version { get; internal set; }
        public string Geo { get; internal set; }
        public string OrganizationType { get; internal set; }
        public string State { get; internal set; }
        /// <summary>False for an environment without Veltebex: its sensei_ tables do not exist.</summary>
        public bool HasVeltebexTables { get; internal set; }
        public DataverseStore Store { get; internal set; }

        public IReadOnlyList<IReadOnlyDictionary<string, object>> Rows(string table) =>
            Tables.TryGetValue(table, out var rows) ? rows.Cast<IReadOnlyDictionary<string, object>>().ToList() : new List<IReadOnlyDictionary<string, object>>();

        /// <summary>The systemuser row of a signed-in person (matched by Entra object id or domain name), or null.</summary>
        public Guid? FindSystemUser(string userPrincipalName, Guid objectId)
        {
            if (!Tables.TryGetValue("systemuser", out var users)) return null;
            var row = users.FirstOrDefault(u => u.TryGetValue("azureactivedirectoryobjectid", out var o) && o is Guid g && g == objectId && objectId != Guid.Empty)
                   ?? users.FirstOrDefault(u => string.Equals(u.TryGetValue("domainname", out var d) ? d as string : null, userPrincipalName, StringComparison.OrdinalIgnoreCase));
            if (row == null || (row.TryGetValue("isdisabled", out var dis) && dis is bool b && b)) return null;
            return (Guid)row["systemuserid"];
        }

        internal bool TableExists(string table) => Store.Schema.ContainsKey(table) && (HasVeltebexTables || !table.StartsWith("sensei_", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Rows of every environment, persisted to a JSON working copy made from the seed.</summary>
    public sealed class DataverseStore
    {
        internal readonly object Sync = new object();
        internal readonly Dictionary<string, TableSchema> Schema = new Dictionary<string, TableSchema>(StringComparer.OrdinalIgnoreCase);
        /// <summary>One-to-many navigation properties: "parent.navigation" to "child.lookupattribute".</summary>
        internal readonly Dictionary<string, string> Relationships = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly List<StoreEnvironment> environments = new List<StoreEnvironment>();
        readonly List<StoreUser> users = new List<StoreUser>();

        public static string DefaultWorkingCopyPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Veltebex", "dataverse-working.json");
        public static string DefaultSeedPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json");

        public string SeedPath { get; }
        public string WorkingCopyPath { get; }
        public string TenantId { get; private set; }
        public IReadOnlyList<StoreEnvironment> Environments => environments;
        public IReadOnlyList<StoreUser> Users => users;

        /// <param name="workingCopyPath">Where rows are kept between runs (default %APPDATA%/Veltebex/dataverse-working.json); created from the seed when absent.</param>
        /// <param name="seedPath">The seed (default seed.json in the program's folder). Never written.</param>
        public DataverseStore(string workingCopyPath = null, string seedPath = null)
        {
            SeedPath = seedPath ?? DefaultSeedPath;
            WorkingCopyPath = workingCopyPath ?? DefaultWorkingCopyPath;
            var seed = JObject.Parse(File.ReadAllText(SeedPath));
            TenantId = (string)seed["tenantId"];
            foreach (var t in (JObject)seed["schema"])
            {
                var s = new TableSchema
                {
                    LogicalName = t.Key,
                    PrimaryId = (string)t.Value["id"] ?? t.Key + "id",
                    PrimaryName = (string)t.Value["name"],
                    EntitySetName = (string)t.Value["set"] ?? t.Key + "s",
                    ObjectTypeCode = (int?)t.Value["otc"] ?? 10000 + Schema.Count,
                };
                s.Attributes[s.PrimaryId] = "Uniqueidentifier";
                // Only these four audit columns are added to every table; ownership columns such
                // as ownerid appear only if the seed lists them, though Dataverse adds them to
                // user-owned tables by itself.
                s.Attributes["createdon"] = s.Attributes["modifiedon"] = "DateTime";
                s.Attributes["createdby"] = s.Attributes["modifiedby"] = "Lookup:systemuser";
                foreach (var a in (JObject)t.Value["attributes"]) s.Attributes[a.Key] = (string)a.Value;
                foreach (var r in (JObject)t.Value["relationships"] ?? new JObject()) Relationships[t.Key + "." + r.Key] = (string)r.Value;
                Schema[t.Key] = s;
            }
            foreach (var u in seed["signInUsers"] ?? new JArray())
                users.Add(new StoreUser { UserPrincipalName = (string)u["upn"], ObjectId = (Guid)u["objectId"], DisplayName = (string)u["name"] });

            JObject working = File.Exists(WorkingCopyPath) ? JObject.Parse(File.ReadAllText(WorkingCopyPath)) : null;
            foreach (var e in seed["environments"])
            {
                var env = new StoreEnvironment
                {
                    Store = this,
                    UniqueName = (string)e["uniqueName"], FriendlyName = (string)e["friendlyName"], EnvironmentId = (string)e["environmentId"],
                    OrganizationId = (Guid)e["organizationId"], Url = ((string)e["url"]).TrimEnd('/'), Version = (string)e["version"] ?? "9.2.24094.00201",
                    Geo = (string)e["geo"] ?? "EMEA", OrganizationType = (string)e["organizationType"] ?? "Customer", State = (string)e["state"] ?? "Enabled",
                    HasVeltebexTables = (bool?)e["veltebexTables"] ?? true,
                };
                foreach (var p in (JObject)e["rolePrivileges"] ?? new JObject())
                    env.RolePrivileges[Guid.Parse(p.Key)] = p.Value.Select(x => (string)x).ToList();
                var rows = (JObject)working?["environments"]?[env.UniqueName] ?? (JObject)e["rows"] ?? new JObject();
                foreach (var t in rows)
                {
                    Schema.TryGetValue(t.Key, out var schema);
                    env.Tables[t.Key] = t.Value.Select(r => ReadRow((JObject)r, t.Key, schema)).ToList();
                }
                environments.Add(env);
            }
            if (working == null) Save();
        }

        public StoreEnvironment GetEnvironment(string uniqueNameOrIdOrUrl)
        {
            var key = (uniqueNameOrIdOrUrl ?? "").TrimEnd('/');
            return environments.FirstOrDefault(e => string.Equals(e.UniqueName, key, StringComparison.OrdinalIgnoreCase)
                                                 || string.Equals(e.EnvironmentId, key, StringComparison.OrdinalIgnoreCase)
                                                 || string.Equals(e.OrganizationId.ToString(), key, StringComparison.OrdinalIgnoreCase)
                                                 || key.StartsWith(e.Url, StringComparison.OrdinalIgnoreCase))
                   ?? throw new ArgumentException("No environment '" + uniqueNameOrIdOrUrl + "' in the Dataverse stand-in seed.");
        }

        /// <summary>The primary name of a row (used to fill EntityReference.Name), or null.</summary>
        internal string PrimaryNameOf(StoreEnvironment env, string table, Guid id)
        {
            if (table == null || !env.Tables.TryGetValue(table, out var rows)) return null;
            Schema.TryGetValue(table, out var s);
            var pk = s?.PrimaryId ?? table + "id";
            var row = rows.FirstOrDefault(r => r.TryGetValue(pk, out var v) && v is Guid g && g == id);
            if (row == null) return null;
            foreach (var n in new[] { s?.PrimaryName, "sensei_name", "name", "fullname" })
                if (n != null && row.TryGetValue(n, out var v) && v is string str) return str;
            return null;
        }

        /// <summary>Writes every environment's rows to the working copy.</summary>
        internal void Save()
        {
            lock (Sync)
            {
                // one row per line, so the file reads (and diffs) well
                var sb = new System.Text.StringBuilder();
                sb.Append("{\n  \"savedAt\": ").Append(JsonConvert.ToString(DateTime.UtcNow.ToString("o")))
                  .Append(",\n  \"seed\": ").Append(JsonConvert.ToString(Path.GetFullPath(SeedPath))).Append(",\n  \"environments\": {");
                for (int e = 0; e < environments.Count; e++)
                {
                    sb.Append(e == 0 ? "\n" : ",\n").Append("    ").Append(JsonConvert.ToString(environments[e].UniqueName)).Append(": {");
                    var tables = environments[e].Tables.ToList();
                    for (int t = 0; t < tables.Count; t++)
                    {
                        sb.Append(t == 0 ? "\n" : ",\n").Append("      ").Append(JsonConvert.ToString(tables[t].Key)).Append(": [");
                        sb.Append(string.Join(",", tables[t].Value.Select(r => "\n        " + WriteRow(r).ToString(Formatting.None))));
                        sb.Append(tables[t].Value.Count > 0 ? "\n      ]" : "]");
                    }
                    sb.Append("\n    }");
                }
                sb.Append("\n  }\n}\n");
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(WorkingCopyPath)));
                var tmp = WorkingCopyPath + ".tmp";
                File.WriteAllText(tmp, sb.ToString());
                if (File.Exists(WorkingCopyPath)) File.Delete(WorkingCopyPath);
                File.Move(tmp, WorkingCopyPath);
            }
        }

        // ---- typed JSON values: plain string/bool/int, otherwise {"@type": ...} ----
        Dictionary<string, object> ReadRow(JObject o, string table, TableSchema schema)
        {
            var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in o)
            {
                var v = ReadValue(p.Value, schema?.TypeOf(p.Key));
                if (v != null) row[p.Key] = v;
            }
            var pk = schema?.PrimaryId ?? table + "id";
            if (!row.ContainsKey(pk)) row[pk] = Guid.NewGuid();
            // Only statecode gets a default of 0 here, and statuscode stays unset, whereas
            // Dataverse also fills in the default status reason for a new row.
            if (schema != null && schema.Attributes.ContainsKey("statecode") && !row.ContainsKey("statecode")) row["statecode"] = new OptionSetValue(0);
            return row;
        }

        static object ReadValue(JToken t, string type)
        {
            if (t == null || t.Type == JTokenType.Null) return null;
            if (t is JObject o && o["@type"] != null)
            {
                var v = o["value"];
                switch ((string)o["@type"])
                {
                    case "ref": return new EntityReference((string)o["entity"], (Guid)o["id"]);
                    case "guid": return Guid.Parse((string)v);
                    case "option": return new OptionSetValue((int)v);
                    case "options": return new OptionSetValueCollection(o["values"].Select(x => new OptionSetValue((int)x)).ToList());
                    case "money": return new Money((decimal)v);
                    case "decimal": return (decimal)v;
                    case "double": return (double)v;
                    case "long": return (long)v;
                    case "datetime": return ParseDate((string)v);
                    default: throw new InvalidDataException("Unknown @type " + o["@type"]);
                }
            }
            var bt = type?.Split(':')[0];
            switch (bt)
            {
                case "Lookup": case "Owner":
                    if (t.Type == JTokenType.String) return new EntityReference(type.Contains(":") ? type.Split(':')[1] : "systemuser", Guid.Parse((string)t));
                    break;
                case "Uniqueidentifier": return Guid.Parse((string)t);
                case "Picklist": case "State": case "Status": return new OptionSetValue((int)t);
                case "MultiSelectPicklist": return new OptionSetValueCollection(t.Select(x => new OptionSetValue((int)x)).ToList());
                case "Money": return new Money((decimal)t);
                case "Decimal": return (decimal)t;
                case "Double": return (double)t;
                case "BigInt": return (long)t;
                case "DateTime": return ParseDate((string)t);
            }
            switch (t.Type)
            {
                case JTokenType.String: return (string)t;
                case JTokenType.Boolean: return (bool)t;
                case JTokenType.Integer: return (int)t;
                case JTokenType.Float: return (double)t;
                default: throw new InvalidDataException("Cannot read value " + t);
            }
        }

        static DateTime ParseDate(string s) => DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

        static JObject WriteRow(Dictionary<string, object> row)
        {
            var o = new JObject();
            foreach (var kv in row) o[kv.Key] = WriteValue(kv.Value);
            return o;
        }

        static JToken WriteValue(object v)
        {
            JObject T(string type, object value) => new JObject { ["@type"] = type, ["value"] = JToken.FromObject(value) };
            switch (v)
            {
                case null: return JValue.CreateNull();
                case string s: return s;
                case bool b: return b;
                case int i: return i;
                case EntityReference r: return new JObject { ["@type"] = "ref", ["entity"] = r.LogicalName, ["id"] = r.Id.ToString() };
                case Guid g: return T("guid", g.ToString());
                case OptionSetValue o: return T("option", o.Value);
                case OptionSetValueCollection c: return new JObject { ["@type"] = "options", ["values"] = new JArray(c.Select(x => x.Value)) };
                case Money m: return T("money", m.Value);
                case decimal d: return T("decimal", d);
                case double d: return T("double", d);
                case long l: return T("long", l);
                case DateTime dt: return T("datetime", dt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture));
                default: throw new InvalidOperationException("Cannot store a value of type " + v.GetType());
            }
        }

        // ---- Dataverse-shaped faults ----
        internal static FaultException<OrganizationServiceFault> Fault(int code, string message) =>
            new FaultException<OrganizationServiceFault>(new OrganizationServiceFault { ErrorCode = code, Message = message }, new FaultReason(message));

        internal const int ObjectDoesNotExist = -2147220969, NoAttribute = -2147217149, NoEntity = -2147217150,
            DuplicateRecord = -2147220937, InvalidArgument = -2147220989, PrivilegeDenied = -2147220960, NotAMember = -2147220652;
    }
}

// Stand-in for Microsoft Dataverse: the Organization service (IOrganizationService) of one environment, acting as one user:
// CRUD, RetrieveMultiple, the messages the add-in sends (WhoAmI, RetrieveCurrentOrganization, metadata, privileges)
// and the Veltebex custom API sensei_createdocument.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using Row = System.Collections.Generic.Dictionary<string, object>;

namespace Veltebex.Stubs.Dataverse
{
    public sealed class OrganizationService : IOrganizationService
    {
        readonly DataverseStore store;
        public StoreEnvironment Environment { get; }
        public Guid CallerId { get; }

        public OrganizationService(DataverseStore store, string environmentUniqueName, Guid callerId)
        {
            this.store = store;
            Environment = store.GetEnvironment(environmentUniqueName);
            lock (store.Sync)
                if (!Environment.Tables.TryGetValue("systemuser", out var users) || !users.Any(u => (Guid)u["systemuserid"] == callerId))
                    throw DataverseStore.Fault(DataverseStore.NotAMember, "The user with SystemUserId=" + callerId + " is not a user of " + Environment.UniqueName);
            CallerId = callerId;
        }

        // ---------- schema and rows ----------
        internal TableSchema SchemaOf(string table)
        {
            if (table == null || !Environment.TableExists(table))
                throw DataverseStore.Fault(DataverseStore.NoEntity, $"The entity with a name = '{table}' with namemapping = 'Logical' was not found in the MetadataCache.");
            return store.Schema[table];
        }

        internal void CheckAttribute(TableSchema s, string attribute)
        {
            if (attribute == null || !s.Attributes.ContainsKey(attribute))
                throw DataverseStore.Fault(DataverseStore.NoAttribute, $"'{s.LogicalName}' entity doesn't contain attribute with Name = '{attribute}'.");
        }

        internal List<Row> TableRows(string table)
        {
            SchemaOf(table);
            if (!Environment.Tables.TryGetValue(table, out var rows)) Environment.Tables[table] = rows = new List<Row>();
            return rows;
        }

        /// <summary>The table's row with that id, or null.</summary>
        Row RowOf(string table, Guid id)
        {
            var s = SchemaOf(table);
            return TableRows(table).FirstOrDefault(r => r[s.PrimaryId] is Guid g && g == id);
        }

        Row Find(string table, Guid id)
        {
            return RowOf(table, id)
                ?? throw DataverseStore.Fault(DataverseStore.ObjectDoesNotExist, $"{table} With Id = {id} Does Not Exist");
        }

        /// <summary>A copy of a stored value as Dataverse returns it (lookups carry the target's primary name).</summary>
        internal object Out(object v)
        {
            switch (v)
            {
                case EntityReference r: return new EntityReference(r.LogicalName, r.Id) { Name = store.PrimaryNameOf(Environment, r.LogicalName, r.Id) };
                case OptionSetValue o: return new OptionSetValue(o.Value);
                case Money m: return new Money(m.Value);
                case OptionSetValueCollection c: return new OptionSetValueCollection(c.Select(x => new OptionSetValue(x.Value)).ToList());
                case DateTime d: return DateTime.SpecifyKind(d, DateTimeKind.Utc);
                default: return v;
            }
        }

        static readonly Dictionary<string, Type> ClrTypes = new Dictionary<string, Type>
        {
            ["String"] = typeof(string), ["Memo"] = typeof(string), ["Integer"] = typeof(int), ["BigInt"] = typeof(long), ["Decimal"] = typeof(decimal),
            ["Double"] = typeof(double), ["Money"] = typeof(Money), ["Boolean"] = typeof(bool), ["DateTime"] = typeof(DateTime), ["Uniqueidentifier"] = typeof(Guid),
            ["Picklist"] = typeof(OptionSetValue), ["State"] = typeof(OptionSetValue), ["Status"] = typeof(OptionSetValue),
            ["MultiSelectPicklist"] = typeof(OptionSetValueCollection), ["Lookup"] = typeof(EntityReference), ["Owner"] = typeof(EntityReference),
        };

        void Apply(TableSchema s, Row row, Entity entity)
        {
            foreach (var a in entity.Attributes)
            {
                if (string.Equals(a.Key, s.PrimaryId, StringComparison.OrdinalIgnoreCase)) continue;
                CheckAttribute(s, a.Key);
                var v = a.Value;
                if (v == null || (v is string str && str.Length == 0)) { row.Remove(a.Key); continue; }
                if (ClrTypes.TryGetValue(s.BaseTypeOf(a.Key), out var clr) && !clr.IsInstanceOfType(v))
                    throw DataverseStore.Fault(DataverseStore.InvalidArgument, $"Incorrect type of attribute value {v.GetType()} for {s.LogicalName}.{a.Key} (expected {clr.Name}).");
                switch (v)
                {
                    case EntityReference r:
                        Find(r.LogicalName, r.Id);
                        row[a.Key] = new EntityReference(r.LogicalName, r.Id); break;
                    case OptionSetValue o: row[a.Key] = new OptionSetValue(o.Value); break;
                    case Money m: row[a.Key] = new Money(m.Value); break;
                    case OptionSetValueCollection c: row[a.Key] = new OptionSetValueCollection(c.Select(x => new OptionSetValue(x.Value)).ToList()); break;
                    case DateTime d: row[a.Key] = d.Kind == DateTimeKind.Local ? d.ToUniversalTime() : DateTime.SpecifyKind(d, DateTimeKind.Utc); break;
                    case string _: case bool _: case int _: case long _: case decimal _: case double _: case Guid _: row[a.Key] = v; break;
                    default: throw DataverseStore.Fault(DataverseStore.InvalidArgument, $"Incorrect type of attribute value {v.GetType()} for {s.LogicalName}.{a.Key}.");
                }
            }
        }

        // ---------- IOrganizationService ----------
        public Guid Create(Entity entity)
        {
            // No privilege of the caller is checked in this method before the row is added, while
            // Dataverse refuses a create without the matching privilege.
            lock (store.Sync)
            {
                var s = SchemaOf(entity.LogicalName);
                var id = entity.Id != Guid.Empty ? entity.Id : entity.Attributes.TryGetValue(s.PrimaryId, out var pid) && pid is Guid g ? g : Guid.NewGuid();
                if (RowOf(entity.LogicalName, id) != null)
                    throw DataverseStore.Fault(DataverseStore.DuplicateRecord, "Cannot insert duplicate key. A record with Id " + id + " already exists in " + s.LogicalName + ".");
                var row = new Row(StringComparer.OrdinalIgnoreCase) { [s.PrimaryId] = id };
                Apply(s, row, entity);
                var me = new EntityReference("systemuser", CallerId);
                row["createdon"] = row["modifiedon"] = DateTime.UtcNow;
                row["createdby"] = row["modifiedby"] = me;
                if (s.Attributes.ContainsKey("statecode") && !row.ContainsKey("statecode")) row["statecode"] = new OptionSetValue(0);
                // statuscode always defaults to 1 here, while Dataverse takes the default status
                // reason defined on the column.
                if (s.Attributes.ContainsKey("statuscode") && !row.ContainsKey("statuscode")) row["statuscode"] = new OptionSetValue(1);
                if (s.Attributes.ContainsKey("ownerid") && !row.ContainsKey("ownerid")) row["ownerid"] = new EntityReference("systemuser", CallerId);
                TableRows(entity.LogicalName).Add(row);
                store.Save();
                return id;
            }
        }

        public Entity Retrieve(string entityName, Guid id, ColumnSet columnSet)
        {
            lock (store.Sync)
            {
                var s = SchemaOf(entityName);
                var q = new QueryExpression(entityName) { ColumnSet = columnSet ?? new ColumnSet(false) };
                q.Criteria.AddCondition(s.PrimaryId, ConditionOperator.Equal, id);
                Find(entityName, id);
                return RetrieveMultiple(q).Entities[0];
            }
        }

        public void Update(Entity entity)
        {
            lock (store.Sync)
            {
                var s = SchemaOf(entity.LogicalName);
                var id = entity.Id != Guid.Empty ? entity.Id : entity.Attributes.TryGetValue(s.PrimaryId, out var pid) && pid is Guid g ? g : Guid.Empty;
                var row = Find(entity.LogicalName, id);
                var copy = new Row(row, StringComparer.OrdinalIgnoreCase);
                Apply(s, copy, entity);
                copy["modifiedon"] = DateTime.UtcNow;
                copy["modifiedby"] = new EntityReference("systemuser", CallerId);
                row.Clear();
                foreach (var kv in copy) row[kv.Key] = kv.Value;
                store.Save();
            }
        }

        /// <summary>Deletes a row; lookups that pointed at it are cleared (Dataverse's "remove link" behaviour).</summary>
        public void Delete(string entityName, Guid id)
        {
            lock (store.Sync)
            {
                var row = Find(entityName, id);
                TableRows(entityName).Remove(row);
                // Every lookup to the deleted row in any table is cleared, whatever the
                // relationship's cascade setting; Dataverse may instead delete the related rows or
                // refuse the delete.
                foreach (var r in Environment.Tables.Values.SelectMany(t => t))
                    foreach (var k in r.Where(kv => kv.Value is EntityReference er && er.Id == id && er.LogicalName == entityName).Select(kv => kv.Key).ToList())
                        r.Remove(k);
                store.Save();
            }
        }

        public void Associate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities) => Relate(entityName, entityId, relationship, relatedEntities, true);
        public void Disassociate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities) => Relate(entityName, entityId, relationship, relatedEntities, false);

        /// <summary>Minimal N:N support: rows of a table named after the relationship holding both references.</summary>
        void Relate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection related, bool add)
        {
            lock (store.Sync)
            {
                Find(entityName, entityId);
                // The relationship name is not checked, and a pair that is already associated is
                // skipped silently. Dataverse returns an error for an unknown relationship and for
                // associating the same pair twice.
                if (!Environment.Tables.TryGetValue(relationship.SchemaName, out var rows)) Environment.Tables[relationship.SchemaName] = rows = new List<Row>();
                foreach (var r in related)
                {
                    Find(r.LogicalName, r.Id);
                    bool Same(Row x) => x.Values.OfType<EntityReference>().Any(e => e.Id == entityId) && x.Values.OfType<EntityReference>().Any(e => e.Id == r.Id);
                    if (add && !rows.Any(Same))
                        rows.Add(new Row { [relationship.SchemaName + "id"] = Guid.NewGuid(), ["entity1"] = new EntityReference(entityName, entityId), ["entity2"] = new EntityReference(r.LogicalName, r.Id) });
                    if (!add) rows.RemoveAll(Same);
                }
                store.Save();
            }
        }

        public EntityCollection RetrieveMultiple(QueryBase query)
        {
            Query q;
            switch (query)
            {
                case QueryExpression qe: q = Query.From(qe); break;
                case QueryByAttribute qa: q = Query.From(qa); break;
                case FetchExpression fe: q = Query.FromFetch(fe.Query); break;
                default: throw DataverseStore.Fault(DataverseStore.InvalidArgument, "Query type " + query?.GetType().Name + " is not supported by the Dataverse stand-in");
            }
            lock (store.Sync) return new QueryRunner(this).Run(q);
        }

        // ---------- Execute ----------
        public OrganizationResponse Execute(OrganizationRequest request)
        {
            lock (store.Sync) return Dispatch(request);
        }

        OrganizationResponse Dispatch(OrganizationRequest request)
        {
            switch (request.RequestName)
            {
                case "Create": return new CreateResponse { Results = { ["id"] = Create((Entity)request["Target"]) } };
                case "Update": Update((Entity)request["Target"]); return new UpdateResponse();
                case "Delete": var t = (EntityReference)request["Target"]; Delete(t.LogicalName, t.Id); return new DeleteResponse();
                case "Retrieve":
                    var rt = (EntityReference)request["Target"];
                    return new RetrieveResponse { Results = { ["Entity"] = Retrieve(rt.LogicalName, rt.Id, (ColumnSet)request["ColumnSet"]) } };
                case "RetrieveMultiple": return new RetrieveMultipleResponse { Results = { ["EntityCollection"] = RetrieveMultiple((QueryBase)request["Query"]) } };
                case "Upsert": return Upsert((Entity)request["Target"]);
                case "ExecuteMultiple": return ExecuteMultiple((ExecuteMultipleRequest)request);
                case "WhoAmI":
                    return new WhoAmIResponse { Results = { ["UserId"] = CallerId, ["BusinessUnitId"] = BusinessUnitOf(CallerId), ["OrganizationId"] = Environment.OrganizationId } };
                case "RetrieveCurrentOrganization":
                    return new RetrieveCurrentOrganizationResponse { Results = { ["Detail"] = DataverseStandIn.CurrentOrganizationDetail(Environment) } };
                case "RetrieveEntity":
                    return new RetrieveEntityResponse { Results = { ["EntityMetadata"] = Metadata.Entity(SchemaOf((string)request["LogicalName"])) } };
                case "RetrieveAttribute":
                    {
                        var s = SchemaOf((string)request["EntityLogicalName"]);
                        var name = (string)request["LogicalName"];
                        CheckAttribute(s, name);
                        return new RetrieveAttributeResponse { Results = { ["AttributeMetadata"] = Metadata.Attribute(s, name) } };
                    }
                case "RetrieveUserPrivilegeByPrivilegeName":
                    {
                        var name = (string)request["PrivilegeName"];
                        var user = (Guid)request["UserId"];
                        // Depth is always Global and at most one RolePrivilege is returned, while
                        // Dataverse reports the depth each of the user's roles grants.
                        var privileges = Privileges(user).Where(p => p.name == name).Select(p => new RolePrivilege(PrivilegeDepth.Global, Metadata.GuidOf(p.name), BusinessUnitOf(user), p.name)).Take(1).ToArray();
                        return new RetrieveUserPrivilegeByPrivilegeNameResponse { Results = { ["RolePrivileges"] = privileges } };
                    }
                case "RetrievePrincipalAccess":
                    {
                        var principal = (EntityReference)request["Principal"];
                        var target = (EntityReference)request["Target"];
                        Find(target.LogicalName, target.Id);
                        var rights = AccessRights.None;
                        // Rights come from privilege names alone and ignore depth, ownership and
                        // sharing, which Dataverse weighs for the specific record.
                        foreach (var (name, _) in Privileges(principal.Id))
                        {
                            var m = Regex.Match(name, "^prv(Read|Write|Create|Delete|AppendTo|Append|Assign|Share)(.+)$");
                            if (m.Success && m.Groups[2].Value.Equals(target.LogicalName, StringComparison.OrdinalIgnoreCase))
                                rights |= (AccessRights)Enum.Parse(typeof(AccessRights), m.Groups[1].Value + "Access");
                        }
                        return new RetrievePrincipalAccessResponse { Results = { ["AccessRights"] = rights } };
                    }
                case "sensei_createdocument": return CreateDocument(request);
            }
            // Any other request name is refused here, unlike Dataverse, which serves many more
            // messages.
            throw DataverseStore.Fault(DataverseStore.InvalidArgument, $"Request '{request.RequestName}' is not supported by the Dataverse stand-in.");
        }

        OrganizationResponse Upsert(Entity target)
        {
            lock (store.Sync)
            {
                // Only Target.Id is used to find the row, while Dataverse can also match on the
                // alternate keys in Target.KeyAttributes.
                bool exists = target.Id != Guid.Empty && RowOf(target.LogicalName, target.Id) != null;
                if (exists) Update(target); else target.Id = Create(target);
                return new UpsertResponse { Results = { ["RecordCreated"] = !exists, ["Target"] = new EntityReference(target.LogicalName, target.Id) } };
            }
        }

        OrganizationResponse ExecuteMultiple(ExecuteMultipleRequest request)
        {
            var responses = new ExecuteMultipleResponseItemCollection();
            bool faulted = false;
            // Neither the batch size nor nesting is checked, while Dataverse refuses more than
            // 1000 requests or an ExecuteMultiple placed inside another.
            for (int i = 0; i < request.Requests.Count; i++)
            {
                var item = new ExecuteMultipleResponseItem { RequestIndex = i };
                try
                {
                    var r = Execute(request.Requests[i]);
                    if (request.Settings?.ReturnResponses == true) item.Response = r; else continue;
                }
                catch (System.ServiceModel.FaultException<OrganizationServiceFault> ex)
                {
                    faulted = true;
                    item.Fault = ex.Detail;
                    if (request.Settings?.ContinueOnError != true) { responses.Add(item); break; }
                }
                responses.Add(item);
            }
            return new ExecuteMultipleResponse { Results = { ["Responses"] = responses, ["IsFaulted"] = faulted } };
        }

        /// <summary>The Veltebex custom API: keeps a sensei_document row with the file and the parameters it was sent.</summary>
        OrganizationResponse CreateDocument(OrganizationRequest request)
        {
            object P(string name) => request.Parameters.TryGetValue(name, out var v) ? v : null;
            var entityName = P("entityName") as string;
            var entityId = P("entityId") is Guid g ? g : Guid.TryParse(P("entityId") as string, out var g2) ? g2 : Guid.Empty;
            var fileData = P("fileData") as string;
            if (entityName == null || entityId == Guid.Empty)
                throw DataverseStore.Fault(DataverseStore.InvalidArgument, "sensei_createdocument needs entityName and entityId");
            lock (store.Sync)
            {
                Find(entityName, entityId);
                var doc = new Entity("sensei_document")
                {
                    ["sensei_name"] = (store.PrimaryNameOf(Environment, entityName, entityId) ?? entityName) + " " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
                    ["sensei_entityname"] = entityName,
                    ["sensei_entityid"] = entityId.ToString(),
                    ["sensei_documentproperties"] = P("documentProperties") as string,
                    ["sensei_documentsectiontype"] = P("documentSectionType") as OptionSetValue,
                    ["sensei_filedata"] = fileData,
                    ["sensei_filesize"] = fileData == null ? 0 : Convert.FromBase64String(fileData).Length,
                };
                if (entityName == "sensei_project") doc["sensei_project"] = new EntityReference(entityName, entityId);
                var id = Create(doc);
                return new OrganizationResponse { ResponseName = "sensei_createdocument", Results = { ["documentId"] = id } };
            }
        }

        // ---------- security ----------
        Guid BusinessUnitOf(Guid user)
        {
            var u = Find("systemuser", user);
            // A user without businessunitid gets the organization id as its business unit here,
            // while in Dataverse every user belongs to a business unit.
            return u.TryGetValue("businessunitid", out var bu) && bu is EntityReference r ? r.Id : Environment.OrganizationId;
        }

        /// <summary>Roles of a user, directly (systemuserroles) and through teams (teammembership + teamroles).</summary>
        internal IEnumerable<Guid> RolesOf(Guid user)
        {
            IEnumerable<Row> T(string name) => Environment.Tables.TryGetValue(name, out var r) ? r : Enumerable.Empty<Row>();
            Guid Id(Row r, string a) => r.TryGetValue(a, out var v) ? (v is EntityReference e ? e.Id : v is Guid g ? g : Guid.Empty) : Guid.Empty;
            var direct = T("systemuserroles").Where(r => Id(r, "systemuserid") == user).Select(r => Id(r, "roleid"));
            var teams = T("teammembership").Where(r => Id(r, "systemuserid") == user).Select(r => Id(r, "teamid")).ToList();
            var viaTeams = T("teamroles").Where(r => teams.Contains(Id(r, "teamid"))).Select(r => Id(r, "roleid"));
            return direct.Concat(viaTeams).Distinct();
        }

        /// <summary>Privilege names a user holds; the seed's rolePrivileges may use * as a wildcard (e.g. "prv*sensei_project").</summary>
        IEnumerable<(string name, Guid role)> Privileges(Guid user)
        {
            var all = store.Schema.Keys.Where(Environment.TableExists)
                .SelectMany(t => new[] { "Read", "Write", "Create", "Delete", "Append", "AppendTo", "Assign", "Share" }.Select(a => "prv" + a + t)).ToList();
            foreach (var role in RolesOf(user))
            {
                if (!Environment.RolePrivileges.TryGetValue(role, out var patterns)) continue;
                foreach (var p in patterns)
                {
                    var rx = new Regex("^" + Regex.Escape(p).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
                    foreach (var name in p.Contains("*") ? all.Where(n => rx.IsMatch(n)) : new[] { p }) yield return (name, role);
                }
            }
        }
    }
}

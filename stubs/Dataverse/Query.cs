// Stand-in for Microsoft Dataverse: the query engine behind RetrieveMultiple (QueryExpression, QueryByAttribute and FetchXML,
// including link-entities, aggregates and paging) and the value comparisons Dataverse applies.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Row = System.Collections.Generic.Dictionary<string, object>;

namespace Veltebex.Stubs.Dataverse
{
    sealed class Col { public string Name, Alias, Aggregate; public bool GroupBy, Distinct; }
    sealed class Cond { public string EntityAlias, Attribute, Op; public List<object> Values = new List<object>(); }
    sealed class Filter { public bool Or; public List<Cond> Conditions = new List<Cond>(); public List<Filter> Filters = new List<Filter>(); }
    sealed class Ord { public string EntityAlias, Attribute, Alias; public bool Descending; }
    sealed class Node
    {
        public string Entity, Alias, ParentAttr, ChildAttr; public bool Outer, AllColumns;
        public List<Col> Columns = new List<Col>(); public Filter Filter = new Filter(); public List<Node> Links = new List<Node>();
    }
    sealed class Query
    {
        public Node Root = new Node { Alias = "" }; public List<Ord> Orders = new List<Ord>();
        public int? Top, Page, Count; public bool Distinct, Aggregate;

        // ---------- QueryExpression / QueryByAttribute ----------
        static readonly Dictionary<ConditionOperator, string> Ops = new Dictionary<ConditionOperator, string>
        {
            [ConditionOperator.Equal] = "eq", [ConditionOperator.NotEqual] = "ne", [ConditionOperator.In] = "in", [ConditionOperator.NotIn] = "not-in",
            [ConditionOperator.Null] = "null", [ConditionOperator.NotNull] = "not-null", [ConditionOperator.Like] = "like", [ConditionOperator.NotLike] = "not-like",
            [ConditionOperator.BeginsWith] = "begins-with", [ConditionOperator.EndsWith] = "ends-with", [ConditionOperator.GreaterThan] = "gt",
            [ConditionOperator.GreaterEqual] = "ge", [ConditionOperator.LessThan] = "lt", [ConditionOperator.LessEqual] = "le",
            [ConditionOperator.EqualUserId] = "eq-userid", [ConditionOperator.NotEqualUserId] = "ne-userid",
        };

        public static Query From(QueryExpression qe)
        {
            var q = new Query { Top = qe.TopCount, Distinct = qe.Distinct };
            q.Root.Entity = qe.EntityName;
            Columns(q.Root, qe.ColumnSet);
            q.Root.Filter = FilterOf(qe.Criteria);
            int n = 0;
            foreach (var l in qe.LinkEntities) q.Root.Links.Add(LinkOf(l, ref n));
            foreach (var o in qe.Orders) q.Orders.Add(new Ord { EntityAlias = "", Attribute = o.AttributeName, Descending = o.OrderType == OrderType.Descending });
            Paging(q, qe.PageInfo);
            return q;
        }

        public static Query From(QueryByAttribute qa)
        {
            var q = new Query { Top = qa.TopCount };
            q.Root.Entity = qa.EntityName;
            Columns(q.Root, qa.ColumnSet);
            for (int i = 0; i < qa.Attributes.Count; i++)
                q.Root.Filter.Conditions.Add(new Cond { Attribute = qa.Attributes[i], Op = "eq", Values = { qa.Values[i] } });
            foreach (var o in qa.Orders) q.Orders.Add(new Ord { EntityAlias = "", Attribute = o.AttributeName, Descending = o.OrderType == OrderType.Descending });
            Paging(q, qa.PageInfo);
            return q;
        }

        static void Paging(Query q, PagingInfo p)
        {
            // PagingInfo.PagingCookie is ignored here, so pages are picked by number and count
            // only. Dataverse uses the paging cookie when one is given.
            if (p != null && p.Count > 0) { q.Page = Math.Max(1, p.PageNumber); q.Count = p.Count; }
        }

        static void Columns(Node n, ColumnSet cs)
        {
            if (cs == null) return;
            n.AllColumns = cs.AllColumns;
            foreach (var c in cs.Columns) n.Columns.Add(new Col { Name = c });
        }

        static Node LinkOf(LinkEntity l, ref int n)
        {
            // Dataverse accepts more JoinOperator values than inner and left outer. This stub
            // throws for all the others.
            if (l.JoinOperator != JoinOperator.Inner && l.JoinOperator != JoinOperator.LeftOuter)
                throw DataverseStore.Fault(DataverseStore.InvalidArgument, "The Dataverse stand-in supports only inner and outer link-entities, not " + l.JoinOperator);
            var node = new Node { Entity = l.LinkToEntityName, Alias = l.EntityAlias ?? l.LinkToEntityName + (++n), ParentAttr = l.LinkFromAttributeName, ChildAttr = l.LinkToAttributeName, Outer = l.JoinOperator == JoinOperator.LeftOuter };
            Columns(node, l.Columns);
            node.Filter = FilterOf(l.LinkCriteria);
            foreach (var c in l.LinkEntities) node.Links.Add(LinkOf(c, ref n));
            // Dataverse can sort on link-entity orders. This stub throws instead of applying them.
            if (l.Orders.Count > 0) throw DataverseStore.Fault(DataverseStore.InvalidArgument, "Orders on LinkEntity are not supported by the stand-in");
            return node;
        }

        static Filter FilterOf(FilterExpression f)
        {
            var r = new Filter { Or = f != null && f.FilterOperator == LogicalOperator.Or };
            if (f == null) return r;
            foreach (var c in f.Conditions)
            {
                // Operators missing from Ops throw here, although Dataverse supports many more,
                // such as ranges and relative dates.
                if (!Ops.TryGetValue(c.Operator, out var op))
                    throw DataverseStore.Fault(DataverseStore.InvalidArgument, "Condition operator " + c.Operator + " is not supported by the Dataverse stand-in");
                var cond = new Cond { EntityAlias = c.EntityName, Attribute = c.AttributeName, Op = op };
                foreach (var v in c.Values)
                    if (v is System.Collections.IEnumerable e && !(v is string)) cond.Values.AddRange(e.Cast<object>()); else cond.Values.Add(v);
                r.Conditions.Add(cond);
            }
            foreach (var s in f.Filters) r.Filters.Add(FilterOf(s));
            return r;
        }

        // ---------- FetchXML ----------
        public static Query FromFetch(string fetchXml)
        {
            var fetch = XDocument.Parse(fetchXml.Trim()).Root;
            if (fetch.Name.LocalName != "fetch") throw DataverseStore.Fault(DataverseStore.InvalidArgument, "FetchXML must start with <fetch>");
            int? I(string a) => fetch.Attribute(a) != null ? int.Parse(fetch.Attribute(a).Value, CultureInfo.InvariantCulture) : (int?)null;
            var q = new Query { Top = I("top"), Page = I("page"), Count = I("count"), Distinct = B(fetch, "distinct"), Aggregate = B(fetch, "aggregate") };
            if (q.Count != null && q.Page == null) q.Page = 1;
            if (q.Page != null && q.Count == null) q.Count = 5000;
            var entity = fetch.Element("entity") ?? throw DataverseStore.Fault(DataverseStore.InvalidArgument, "FetchXML without <entity>");
            q.Root.Entity = (string)entity.Attribute("name");
            int n = 0;
            ReadNode(q, q.Root, entity, ref n);
            return q;
        }

        static bool B(XElement e, string a) => e.Attribute(a) != null && (e.Attribute(a).Value == "true" || e.Attribute(a).Value == "1");

        static void ReadNode(Query q, Node node, XElement e, ref int n)
        {
            foreach (var c in e.Elements())
            {
                switch (c.Name.LocalName)
                {
                    case "attribute":
                        node.Columns.Add(new Col { Name = (string)c.Attribute("name"), Alias = (string)c.Attribute("alias"), Aggregate = (string)c.Attribute("aggregate"), GroupBy = B(c, "groupby"), Distinct = B(c, "distinct") });
                        break;
                    case "all-attributes": node.AllColumns = true; break;
                    case "filter": node.Filter.Filters.Add(ReadFilter(c)); break;
                    case "order":
                        q.Orders.Add(new Ord { EntityAlias = node.Alias, Attribute = (string)c.Attribute("attribute"), Alias = (string)c.Attribute("alias"), Descending = B(c, "descending") });
                        break;
                    case "link-entity":
                        var type = (string)c.Attribute("link-type") ?? "inner";
                        if (type != "inner" && type != "outer")
                            throw DataverseStore.Fault(DataverseStore.InvalidArgument, "link-type '" + type + "' is not supported by the Dataverse stand-in");
                        var child = new Node { Entity = (string)c.Attribute("name"), ChildAttr = (string)c.Attribute("from"), ParentAttr = (string)c.Attribute("to"), Outer = type == "outer" };
                        child.Alias = (string)c.Attribute("alias") ?? child.Entity + (++n);
                        ReadNode(q, child, c, ref n);
                        node.Links.Add(child);
                        break;
                    default: throw DataverseStore.Fault(DataverseStore.InvalidArgument, "FetchXML element <" + c.Name.LocalName + "> is not supported by the Dataverse stand-in");
                }
            }
        }

        static Filter ReadFilter(XElement e)
        {
            var f = new Filter { Or = (string)e.Attribute("type") == "or" };
            foreach (var c in e.Elements())
            {
                if (c.Name.LocalName == "filter") { f.Filters.Add(ReadFilter(c)); continue; }
                var cond = new Cond { Attribute = (string)c.Attribute("attribute"), Op = (string)c.Attribute("operator"), EntityAlias = (string)c.Attribute("entityname") };
                if (cond.Op == "neq") cond.Op = "ne";
                // This stub accepts only the FetchXML operators listed in Ops plus "neq".
                // Dataverse accepts more, and this stub rejects those.
                if (!Ops.ContainsValue(cond.Op)) throw DataverseStore.Fault(DataverseStore.InvalidArgument, "FetchXML operator '" + cond.Op + "' is not supported by the Dataverse stand-in");
                var values = c.Elements("value").Select(v => (object)v.Value.Trim()).ToList();
                if (values.Count > 0) cond.Values.AddRange(values);
                else if (c.Attribute("value") != null) cond.Values.Add(c.Attribute("value").Value);
                f.Conditions.Add(cond);
            }
            return f;
        }
    }

    /// <summary>Runs a <see cref="Query"/> against one environment.</summary>
    sealed class QueryRunner
    {
        readonly OrganizationService svc;
        public QueryRunner(OrganizationService svc) { this.svc = svc; }

        public EntityCollection Run(Query q)
        {
            var tuples = svc.TableRows(q.Root.Entity).Select(r => new Dictionary<string, Row> { [""] = r }).ToList();
            Validate(q.Root);
            foreach (var link in q.Root.Links) tuples = Join(tuples, "", link);
            tuples = tuples.Where(t => Match(q.Root.Filter, a => t.TryGetValue(a ?? "", out var r) ? r : null, "")).ToList();

            var nodes = Flatten(q.Root).ToList();
            List<(Entity entity, Func<Ord, object> key)> results;
            if (q.Aggregate) results = AggregateRows(q, nodes, tuples);
            else
            {
                results = tuples.Select(t => (Project(q, nodes, t), (Func<Ord, object>)(o =>
                        t.TryGetValue(o.EntityAlias ?? "", out var r) && r != null && r.TryGetValue(o.Attribute, out var v) ? v : null))).ToList();
            }
            IEnumerable<(Entity entity, Func<Ord, object> key)> sorted = results;
            if (q.Orders.Count > 0)
                sorted = results.OrderBy(x => x, Comparer<(Entity entity, Func<Ord, object> key)>.Create((a, b) =>
                {
                    foreach (var o in q.Orders)
                    {
                        int c = Values.Compare(a.key(o), b.key(o));
                        if (c != 0) return o.Descending ? -c : c;
                    }
                    return 0;
                }));
            var list = sorted.Select(x => x.entity).ToList();
            if (q.Distinct && !q.Aggregate)
                list = list.GroupBy(e => string.Join("|", e.Attributes.OrderBy(a => a.Key).Select(a => a.Key + "=" + Values.Key(a.Value)))).Select(g => g.First()).ToList();

            var result = new EntityCollection { EntityName = q.Root.Entity };
            if (q.Top != null) list = list.Take(q.Top.Value).ToList();
            int count = q.Count ?? 5000, page = q.Page ?? 1;
            var pageRows = list.Skip((page - 1) * count).Take(count).ToList();
            result.Entities.AddRange(pageRows);
            result.MoreRecords = list.Count > page * count;
            if (pageRows.Count > 0)
            {
                var pk = svc.SchemaOf(q.Root.Entity).PrimaryId;
                result.PagingCookie = $"<cookie page=\"{page}\"><{pk} last=\"{{{pageRows.Last().Id.ToString().ToUpperInvariant()}}}\" first=\"{{{pageRows.First().Id.ToString().ToUpperInvariant()}}}\" /></cookie>";
            }
            return result;
        }

        static IEnumerable<Node> Flatten(Node n) => new[] { n }.Concat(n.Links.SelectMany(Flatten));

        void Validate(Node n)
        {
            var s = svc.SchemaOf(n.Entity);
            foreach (var c in n.Columns) svc.CheckAttribute(s, c.Name);
            if (n.ParentAttr != null) svc.CheckAttribute(s, n.ChildAttr);
            ValidateFilter(s, n.Filter);
            foreach (var l in n.Links) { Validate(l); svc.CheckAttribute(s, l.ParentAttr); }
        }

        void ValidateFilter(TableSchema s, Filter f)
        {
            foreach (var c in f.Conditions) if (c.EntityAlias == null) svc.CheckAttribute(s, c.Attribute);
            foreach (var sub in f.Filters) ValidateFilter(s, sub);
        }

        /// <summary>Joins a link-entity (and its nested links) onto every tuple; inner drops tuples without a match.</summary>
        List<Dictionary<string, Row>> Join(List<Dictionary<string, Row>> tuples, string parentAlias, Node link)
        {
            var rows = svc.TableRows(link.Entity).Where(r => Match(link.Filter, a => r, link.Alias) && r.TryGetValue(link.ChildAttr, out _)).ToLookup(r => Values.Key(r[link.ChildAttr]));
            var output = new List<Dictionary<string, Row>>();
            foreach (var t in tuples)
            {
                var parent = t[parentAlias];
                var joined = new List<Dictionary<string, Row>>();
                if (parent != null && parent.TryGetValue(link.ParentAttr, out var pv))
                {
                    foreach (var r in rows[Values.Key(pv)])
                    {
                        var sub = new List<Dictionary<string, Row>> { new Dictionary<string, Row>(t) { [link.Alias] = r } };
                        foreach (var nested in link.Links) sub = Join(sub, link.Alias, nested);
                        joined.AddRange(sub);
                    }
                }
                if (joined.Count > 0) output.AddRange(joined);
                else if (link.Outer)
                {
                    var empty = new Dictionary<string, Row>(t);
                    foreach (var n in Flatten(link)) empty[n.Alias] = null;
                    output.Add(empty);
                }
            }
            return output;
        }

        bool Match(Filter f, Func<string, Row> rowOf, string defaultAlias)
        {
            var results = f.Conditions.Select(c => Values.Test(c, rowOf(c.EntityAlias ?? defaultAlias), svc.CallerId))
                .Concat(f.Filters.Select(s => Match(s, rowOf, defaultAlias)));
            return f.Or ? (f.Conditions.Count + f.Filters.Count == 0 || results.Any(x => x)) : results.All(x => x);
        }

        Entity Project(Query q, List<Node> nodes, Dictionary<string, Row> t)
        {
            var root = t[""];
            var s = svc.SchemaOf(q.Root.Entity);
            var e = new Entity(q.Root.Entity, (Guid)root[s.PrimaryId]);
            foreach (var n in nodes)
            {
                if (!t.TryGetValue(n.Alias, out var row) || row == null) continue;
                var cols = n.AllColumns ? row.Keys.Select(k => new Col { Name = k }) : n.Columns.AsEnumerable();
                if (n == q.Root && !n.AllColumns) cols = cols.Concat(new[] { new Col { Name = s.PrimaryId } });
                foreach (var c in cols)
                {
                    if (!row.TryGetValue(c.Name, out var v) || v == null) continue;
                    var value = svc.Out(v);
                    if (n == q.Root) e[c.Alias ?? c.Name] = value;
                    else e[c.Alias ?? n.Alias + "." + c.Name] = new AliasedValue(n.Entity, c.Name, value);
                }
            }
            return e;
        }

        List<(Entity, Func<Ord, object>)> AggregateRows(Query q, List<Node> nodes, List<Dictionary<string, Row>> tuples)
        {
            var cols = nodes.SelectMany(n => n.Columns.Select(c => (node: n, col: c))).ToList();
            foreach (var (node, col) in cols)
                if (col.Alias == null || (!col.GroupBy && col.Aggregate == null))
                    throw DataverseStore.Fault(DataverseStore.InvalidArgument, "An aggregate query needs an alias and groupby or aggregate on every attribute (" + col.Name + ")");
            object Val(Dictionary<string, Row> t, Node n, string a) => t.TryGetValue(n.Alias, out var r) && r != null && r.TryGetValue(a, out var v) ? v : null;
            var groupCols = cols.Where(c => c.col.GroupBy).ToList();
            var groups = tuples.GroupBy(t => string.Join("|", groupCols.Select(c => Values.Key(Val(t, c.node, c.col.Name)))));
            var output = new List<(Entity, Func<Ord, object>)>();
            foreach (var g in groups)
            {
                var e = new Entity(q.Root.Entity);
                var raw = new Dictionary<string, object>();
                foreach (var (node, col) in cols)
                {
                    object value;
                    if (col.GroupBy) value = Val(g.First(), node, col.Name);
                    else
                    {
                        var vals = g.Select(t => Val(t, node, col.Name)).Where(v => v != null).ToList();
                        if (col.Distinct) vals = vals.GroupBy(Values.Key).Select(x => x.First()).ToList();
                        switch (col.Aggregate)
                        {
                            case "count": value = col.Distinct ? vals.Count : g.Count(t => t.TryGetValue(node.Alias, out var r) && r != null); break;
                            case "countcolumn": value = vals.Count; break;
                            case "sum": value = vals.Count == 0 ? null : Values.Sum(vals); break;
                            case "avg": value = vals.Count == 0 ? null : Values.Avg(vals); break;
                            case "min": value = vals.OrderBy(v => v, Comparer<object>.Create(Values.Compare)).FirstOrDefault(); break;
                            case "max": value = vals.OrderByDescending(v => v, Comparer<object>.Create(Values.Compare)).FirstOrDefault(); break;
                            default: throw DataverseStore.Fault(DataverseStore.InvalidArgument, "Aggregate '" + col.Aggregate + "' is not supported by the Dataverse stand-in");
                        }
                    }
                    raw[col.Alias] = value;
                    if (value != null) e[col.Alias] = new AliasedValue(node.Entity, col.Name, svc.Out(value));
                }
                output.Add((e, o => raw.TryGetValue(o.Alias ?? o.Attribute, out var v) ? v : null));
            }
            return output;
        }
    }

    /// <summary>Value normalisation and comparison, case-insensitive for text as Dataverse's default collation is.</summary>
    static class Values
    {
        public static object Norm(object v)
        {
            switch (v)
            {
                case null: return null;
                case AliasedValue a: return Norm(a.Value);
                case EntityReference r: return r.Id;
                case Guid g: return g;
                case OptionSetValue o: return (decimal)o.Value;
                case Money m: return m.Value;
                case bool b: return b;
                case DateTime d: return d.Kind == DateTimeKind.Local ? d.ToUniversalTime() : d;
                case string s: return s;
                case Enum e: return (decimal)Convert.ToInt64(e);
                case int _: case long _: case decimal _: case double _: case float _: case short _: return Convert.ToDecimal(v, CultureInfo.InvariantCulture);
                default: return v.ToString();
            }
        }

        public static string Key(object v)
        {
            var n = Norm(v);
            switch (n)
            {
                case null: return "\u0000";
                case Guid g: return g.ToString();
                case string s: return Guid.TryParse(s, out var g2) ? g2.ToString() : s.ToLowerInvariant();
                case decimal d: return d.ToString(CultureInfo.InvariantCulture);
                case DateTime dt: return dt.ToString("o");
                default: return n.ToString();
            }
        }

        /// <summary>The condition value converted to the kind of the stored value, or null if it cannot be.</summary>
        static object Coerce(object cond, object like)
        {
            var c = Norm(cond);
            if (c == null) return null;
            try
            {
                switch (like)
                {
                    case Guid _: return c is Guid ? c : Guid.Parse(c.ToString().Trim('{', '}'));
                    case decimal _:
                        if (c is bool b) return b ? 1m : 0m;
                        return c is decimal ? c : decimal.Parse(c.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture);
                    case bool _:
                        if (c is bool) return c;
                        if (c is decimal d) return d != 0;
                        var s = c.ToString().Trim();
                        return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
                    case DateTime _:
                        return c is DateTime ? c : DateTime.Parse(c.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                    default: return c is Guid g ? g.ToString() : c is decimal dd ? dd.ToString(CultureInfo.InvariantCulture) : c.ToString();
                }
            }
            catch (FormatException) { return null; }
        }

        public static int Compare(object a, object b)
        {
            var x = Norm(a); var y = Norm(b);
            if (x == null || y == null) return x == null ? (y == null ? 0 : -1) : 1;
            var yc = Coerce(y, x) ?? y.ToString();
            if (x is string || yc is string) return string.Compare(x.ToString(), yc.ToString(), StringComparison.OrdinalIgnoreCase);
            return ((IComparable)x).CompareTo(yc);
        }

        static bool Eq(object stored, object cond)
        {
            var x = Norm(stored);
            var y = Coerce(cond, x);
            return x != null && y != null && Compare(x, y) == 0;
        }

        public static bool Test(Cond c, Dictionary<string, object> row, Guid caller)
        {
            object v = null;
            row?.TryGetValue(c.Attribute, out v);
            object first = c.Values.FirstOrDefault();
            switch (c.Op)
            {
                case "null": return v == null;
                case "not-null": return v != null;
                case "eq": return Eq(v, first);
                case "ne": return v != null && !Eq(v, first);
                case "in": return c.Values.Any(x => Eq(v, x));
                case "not-in": return v != null && !c.Values.Any(x => Eq(v, x));
                case "eq-userid": return Eq(v, caller);
                case "ne-userid": return v != null && !Eq(v, caller);
                case "like": return v != null && Like(v, first);
                case "not-like": return v != null && !Like(v, first);
                case "begins-with": return v != null && Norm(v).ToString().StartsWith(first?.ToString() ?? "", StringComparison.OrdinalIgnoreCase);
                case "ends-with": return v != null && Norm(v).ToString().EndsWith(first?.ToString() ?? "", StringComparison.OrdinalIgnoreCase);
            }
            if (v == null || first == null || Coerce(first, Norm(v)) == null) return false;
            int cmp = Compare(v, first);
            switch (c.Op)
            {
                case "gt": return cmp > 0;
                case "ge": return cmp >= 0;
                case "lt": return cmp < 0;
                case "le": return cmp <= 0;
            }
            throw DataverseStore.Fault(DataverseStore.InvalidArgument, "Operator " + c.Op + " is not supported by the Dataverse stand-in");
        }

        static bool Like(object v, object pattern)
        {
            // Only % and _ act as wildcards here; brackets are escaped and match literally. The
            // SQL LIKE that Dataverse uses also treats [ ] as a character range.
            var rx = "^" + Regex.Escape(pattern?.ToString() ?? "").Replace("%", ".*").Replace("_", ".") + "$";
            return Regex.IsMatch(Norm(v).ToString(), rx, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        public static object Sum(List<object> vals)
        {
            var total = vals.Sum(v => (decimal)Norm(v));
            switch (vals[0]) { case Money _: return new Money(total); case int _: return (int)total; case double _: return (double)total; default: return total; }
        }

        public static object Avg(List<object> vals)
        {
            var avg = vals.Average(v => (decimal)Norm(v));
            switch (vals[0]) { case Money _: return new Money(avg); case double _: return (double)avg; default: return avg; }
        }
    }
}

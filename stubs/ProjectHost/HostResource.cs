// Stand-in for Microsoft Project's resources, cost rate tables, pay rates and availabilities
// (Microsoft.Office.Interop.MSProject.Resource, Resources, CostRateTable(s), PayRate(s), Availability, Availabilities), held in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.MSProject;
using Newtonsoft.Json;

namespace Veltebex.ProjectHost
{
    [JsonObject(MemberSerialization.OptIn)]
    public class HostResource : HostItem, Resource
    {
        [JsonProperty("uniqueId")] public int UniqueID { get; set; }
        [JsonProperty("guid")] public string Guid { get; set; }
        [JsonProperty("name")] public string Name { get; set; } = "";
        [JsonProperty("emailAddress")] public string EMailAddress { get; set; } = "";
        [JsonProperty("type")] public PjResourceTypes Type { get; set; }
        [JsonProperty("text1")] public string Text1 { get; set; } = "";
        [JsonProperty("text2")] public string Text2 { get; set; } = "";
        [JsonProperty("text29")] public string Text29 { get; set; } = "";
        [JsonProperty("text30")] public string Text30 { get; set; } = "";
        [JsonProperty("cost1")] private double cost1;
        [JsonProperty("cost2")] private double cost2;
        [JsonProperty("standardRate")] private double standardRate;
        [JsonProperty("baseCalendar")] public string BaseCalendar { get; set; } = "Standard";
        [JsonProperty("enterpriseGeneric")] public bool EnterpriseGeneric { get; set; }
        [JsonProperty("enterpriseInactive")] public bool EnterpriseInactive { get; set; }
        [JsonProperty("hyperlink")] public string Hyperlink { get; set; } = "";
        [JsonProperty("hyperlinkAddress")] public string HyperlinkAddress { get; set; } = "";
        [JsonProperty("calendar")] private HostCalendar calendar;
        [JsonProperty("costRateTables")] private List<List<HostPayRate>> CostRateData
        {
            get => costRateTables.List.Select(t => t.Rates.List).ToList();
            set => costRateTables.List = value.Select((rates, i) => new HostCostRateTable(i + 1, rates)).ToList();
        }
        [JsonProperty("availabilities")] private List<HostAvailability> AvailabilityList { get => availabilities.List; set => availabilities.List = value; }
        [JsonProperty("fields")] private Dictionary<PjField, string> fields = new Dictionary<PjField, string>();

        private readonly HostCostRateTables costRateTables = new HostCostRateTables();
        private readonly HostAvailabilities availabilities = new HostAvailabilities();
        private HostProject plan;

        internal void Bind(HostProject plan)
        {
            this.plan = plan;
            Owner = plan.AllResources;
            Guid = Guid ?? System.Guid.NewGuid().ToString().ToUpper();
            calendar = calendar ?? new HostCalendar();
            calendar.Bind(false, Name);
            for (int i = costRateTables.Count; i < 5; i++)
                costRateTables.List.Add(new HostCostRateTable(i + 1, new List<HostPayRate>()));
            foreach (var table in costRateTables.List)
                if (table.Rates.Count == 0) table.Rates.List.Add(new HostPayRate());
            costRateTables.List.ForEach(t => t.Rates.List.ForEach(r => r.Owner = t.Rates.List));
            availabilities.List.ForEach(a => a.Owner = availabilities.List);
        }

        public dynamic Cost1 { get => cost1; set => cost1 = Convert.ToDouble(value); }
        public dynamic Cost2 { get => cost2; set => cost2 = Convert.ToDouble(value); }
        public dynamic StandardRate { get => standardRate; set => standardRate = Convert.ToDouble(value); }
        public Calendar Calendar { get { calendar.Name = Name; return calendar; } }
        public CostRateTables CostRateTables => costRateTables;
        public Availabilities Availabilities => availabilities;

        public dynamic ActualWork
        {
            get => plan.AllTasks.SelectMany(t => ((HostAssignments)t.Assignments).List).Where(a => a.ResourceUniqueID == UniqueID).Sum(a => (double)a.ActualWork);
            set => throw new NotSupportedException();
        }

        // Deleting a resource deletes its assignments, as in Microsoft Project.
        public override void Delete()
        {
            foreach (var task in plan.AllTasks)
                ((HostAssignments)task.Assignments).List.RemoveAll(a => a.ResourceUniqueID == UniqueID);
            base.Delete();
        }

        public string GetField(PjField FieldID)
        {
            switch (FieldID)
            {
                case PjField.pjResourceText1: return Text1;
                case PjField.pjResourceText2: return Text2;
                case PjField.pjResourceText29: return Text29;
                case PjField.pjResourceText30: return Text30;
                case PjField.pjResourceCost1: return cost1.ToString("C");
                case PjField.pjResourceCost2: return cost2.ToString("C");
            }
            return fields.TryGetValue(FieldID, out string value) ? value : "";
        }
    }

    // Resources by position (their ID, from 1) or by name, as in Microsoft Project.
    public class HostResources : HostItems<HostResource>, Resources
    {
        private readonly HostProject plan;
        public HostResources(HostProject plan) { this.plan = plan; }

        public Resource this[object Index] => Item(Index, r => r.Name);
        public Resource get_UniqueID(object Index) => ItemByUniqueId(Index, r => r.UniqueID);

        /// <summary>
        /// Before is ignored and the resource is always appended. In Microsoft Project, Before
        /// gives the position the new resource is inserted at.
        /// </summary>
        public Resource Add(object Name = null, object Before = null)
        {
            var resource = new HostResource { UniqueID = List.Select(r => r.UniqueID).DefaultIfEmpty(0).Max() + 1, Name = Name as string ?? "" };
            List.Add(resource);
            resource.Bind(plan);
            return resource;
        }
    }

    public class HostCostRateTables : HostItems<HostCostRateTable>, CostRateTables
    {
        // By position (1 to 5) or by name ("A" to "E").
        public CostRateTable this[object Index] => Index is string name ? List.First(t => t.Name == name) : List[Convert.ToInt32(Index) - 1];
    }

    public class HostCostRateTable : CostRateTable
    {
        public HostCostRateTable(int index, List<HostPayRate> rates)
        {
            Index = index;
            Rates = new HostPayRates { List = rates };
        }

        public int Index { get; }
        public string Name => ((char)('A' + Index - 1)).ToString();
        internal HostPayRates Rates { get; }
        public PayRates PayRates => Rates;
    }

    public class HostPayRates : HostItems<HostPayRate>, PayRates
    {
        // Rates are kept in order of their effective dates.
        public PayRate Add(object EffectiveDate, object StdRate = null, object OvtRate = null, object CostPerUse = null)
        {
            // CostPerUse is ignored and this pay rate keeps no cost per use. In Microsoft Project,
            // Add sets the new rate's cost per use from it.
            var rate = new HostPayRate { EffectiveDate = EffectiveDate, StandardRate = StdRate ?? 0, OvertimeRate = OvtRate ?? 0, Owner = List };
            int at = List.FindIndex(r => (r.Date ?? DateTime.MinValue) > rate.Date);
            List.Insert(at < 0 ? List.Count : at, rate);
            return rate;
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class HostPayRate : HostItem, PayRate
    {
        [JsonProperty("effectiveDate")] internal DateTime? Date;
        [JsonProperty("standardRate")] private double standardRate;
        [JsonProperty("overtimeRate")] private double overtimeRate;

        public int Index => Owner.IndexOf(this) + 1;
        public dynamic EffectiveDate { get => Date; internal set => Date = value == null ? (DateTime?)null : Convert.ToDateTime(value); }
        public dynamic StandardRate { get => standardRate; set => standardRate = Convert.ToDouble(value); }
        public dynamic OvertimeRate { get => overtimeRate; set => overtimeRate = Convert.ToDouble(value); }
    }

    public class HostAvailabilities : HostItems<HostAvailability>, Availabilities
    {
        public Availability Add(object AvailableFrom, object AvailableTo, double AvailableUnit)
        {
            var availability = new HostAvailability { AvailableFrom = AvailableFrom, AvailableTo = AvailableTo, AvailableUnit = AvailableUnit, Owner = List };
            List.Add(availability);
            return availability;
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class HostAvailability : HostItem, Availability
    {
        [JsonProperty("from")] private DateTime from;
        [JsonProperty("to")] private DateTime to;
        [JsonProperty("unit")] public double AvailableUnit { get; set; }
        public dynamic AvailableFrom { get => from; set => from = Convert.ToDateTime(value); }
        public dynamic AvailableTo { get => to; set => to = Convert.ToDateTime(value); }
    }
}

// Stand-in for Microsoft Project's tasks, dependencies, split parts, assignments and time-scaled values
// (Microsoft.Office.Interop.MSProject.Task, Assignment, TimeScaleValues and their collections), held in memory.
// Work and durations are minutes, as in Microsoft Project. Properties that the add-in reads by name through reflection
// (Notes, Manual, Type, Deadline, Work, ActualWork, Units, ResourceName) are public members of these classes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.MSProject;
using Newtonsoft.Json;

namespace Veltebex.ProjectHost
{
    [JsonObject(MemberSerialization.OptIn)]
    public class HostTask : Task
    {
        [JsonProperty("uniqueId")] public int UniqueID { get; set; }
        [JsonProperty("name")] public string Name { get; set; } = "";
        [JsonProperty("outlineLevel")] public short OutlineLevel { get; set; } = 1;
        [JsonProperty("start")] private DateTime start;
        [JsonProperty("finish")] private DateTime finish;
        [JsonProperty("duration")] private int duration;
        [JsonProperty("work")] private double work;
        [JsonProperty("actualWork")] internal double? ActualWorkStored;
        [JsonProperty("remainingWork")] private double? remainingWork;
        [JsonProperty("percentComplete")] private int percentComplete;
        [JsonProperty("milestone")] private bool milestone;
        [JsonProperty("active")] public bool Active { get; set; } = true;
        [JsonProperty("manual")] public bool Manual { get; set; }
        [JsonProperty("type")] public int Type { get; set; }
        [JsonProperty("deadline")] private DateTime? deadline;
        [JsonProperty("notes")] public string Notes { get; set; } = "";
        [JsonProperty("text27")] public string Text27 { get; set; } = "";
        [JsonProperty("text28")] public string Text28 { get; set; } = "";
        [JsonProperty("text29")] public string Text29 { get; set; } = "";
        [JsonProperty("text30")] public string Text30 { get; set; } = "";
        [JsonProperty("date10")] private DateTime? date10;
        [JsonProperty("fields")] private Dictionary<PjField, string> fields = new Dictionary<PjField, string>();
        [JsonProperty("predecessors")] private List<HostDependency> predecessors = new List<HostDependency>();
        [JsonProperty("splitParts")] private List<HostSplitPart> splitParts = new List<HostSplitPart>();
        [JsonProperty("assignments")] private List<HostAssignment> AssignmentList { get => assignments.List; set => assignments.List = value; }

        private readonly HostAssignments assignments = new HostAssignments();
        internal HostProject Plan;

        internal void Bind(HostProject plan)
        {
            Plan = plan;
            predecessors.ForEach(d => d.To = this);
            assignments.List.ForEach(a => a.Bind(this));
        }

        public int ID => Plan.AllTasks.IndexOf(this) + 1;
        public string Project => Plan.Project;
        public string Subproject { get; set; } = "";
        public Assignments Assignments => assignments;
        public dynamic Start { get => start; set => start = Convert.ToDateTime(value); }
        public dynamic Finish { get => finish; set => finish = Convert.ToDateTime(value); }
        public dynamic Duration { get => duration; set => duration = Convert.ToInt32(value); }
        public dynamic Work { get => work; set => work = Convert.ToDouble(value); }
        /// <summary>
        /// Read-only in this stub, unlike Microsoft Project's task, whose actual work can be set;
        /// with assignments it sums their daily actuals, otherwise it falls back to the stored
        /// value or 0.
        /// </summary>
        public double ActualWork => assignments.Count > 0 ? assignments.List.Sum(a => (double)a.ActualWork) : ActualWorkStored ?? 0;
        public dynamic RemainingWork { get => remainingWork ?? Math.Max(0, work - ActualWork); set => remainingWork = Convert.ToDouble(value); }
        public dynamic PercentComplete { get => percentComplete; set => percentComplete = Convert.ToInt32(value); }
        public dynamic Milestone { get => milestone; set => milestone = Convert.ToBoolean(value); }
        public dynamic Deadline { get => deadline ?? (object)"NA"; set => deadline = value is string s && s == "NA" ? (DateTime?)null : Convert.ToDateTime(value); }
        public dynamic Date10 { get => date10 ?? (object)"NA"; set => date10 = value is string s && s == "NA" ? (DateTime?)null : Convert.ToDateTime(value); }

        // Custom fields that Publish reads by name when the Veltebex config maps them, and the task board and sprint that it
        // reads through `dynamic` (the sample plans have neither a board nor sprints).
        public string Text1 => GetField(PjField.pjTaskText1);
        public string Text2 => GetField(PjField.pjTaskText2);
        public double Number1 => double.TryParse(GetField(PjField.pjTaskNumber1), out double n) ? n : 0;
        public object BoardColumnUid => null;
        public string Sprint => null;

        public dynamic Summary
        {
            get
            {
                int next = ID;
                return next > 0 && next < Plan.AllTasks.Count && Plan.AllTasks[next].OutlineLevel > OutlineLevel;
            }
        }

        // A top-level task's parent is the project summary task, as in Microsoft Project.
        public Task OutlineParent
        {
            get
            {
                if (OutlineLevel <= 0) return null;
                if (OutlineLevel == 1) return Plan.ProjectSummaryTask;
                return Plan.AllTasks.Take(ID - 1).LastOrDefault(t => t.OutlineLevel < OutlineLevel);
            }
        }

        public Tasks PredecessorTasks => new HostTasks { List = predecessors.Select(d => d.FromTask).Where(t => t != null).ToList() };

        // The task's links both ways: its predecessors' and its successors'.
        public TaskDependencies TaskDependencies => new HostTaskDependencies
        {
            List = predecessors.Where(d => d.FromTask != null).Concat(Plan.AllTasks.SelectMany(t => t.predecessors).Where(d => d.FromTask == this)).ToList()
        };

        public SplitParts SplitParts => new HostSplitParts
        {
            List = splitParts.Count > 0 ? splitParts : new List<HostSplitPart> { new HostSplitPart { Start = start, Finish = finish } }
        };

        public string GetField(PjField FieldID)
        {
            switch (FieldID)
            {
                case PjField.pjTaskText27: return Text27;
                case PjField.pjTaskText28: return Text28;
                case PjField.pjTaskText29: return Text29;
                case PjField.pjTaskText30: return Text30;
                case PjField.pjTaskDate10: return date10?.ToString("g") ?? "NA";
            }
            return fields.TryGetValue(FieldID, out string value) ? value : "";
        }
    }

    public class HostTasks : HostItems<HostTask>, Tasks
    {
        public Task this[object Index] => Item(Index, t => t.Name);
        public Task get_UniqueID(object Index) => ItemByUniqueId(Index, t => t.UniqueID);
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class HostDependency : TaskDependency
    {
        [JsonProperty("uniqueId")] public int FromUniqueID { get; set; }
        [JsonProperty("type")] public PjTaskLinkType Type { get; set; } = PjTaskLinkType.pjFinishToStart;
        internal HostTask To;
        internal HostTask FromTask => To.Plan.AllTasks.FirstOrDefault(t => t.UniqueID == FromUniqueID);
        public Task From => FromTask;
    }

    public class HostTaskDependencies : HostItems<HostDependency>, TaskDependencies { }

    [JsonObject(MemberSerialization.OptIn)]
    public class HostSplitPart : SplitPart
    {
        [JsonProperty("start")] private DateTime start;
        [JsonProperty("finish")] private DateTime finish;
        public dynamic Start { get => start; set => start = Convert.ToDateTime(value); }
        public dynamic Finish { get => finish; set => finish = Convert.ToDateTime(value); }
    }

    public class HostSplitParts : HostItems<HostSplitPart>, SplitParts { }

    [JsonObject(MemberSerialization.OptIn)]
    public class HostAssignment : Assignment
    {
        [JsonProperty("uniqueId")] public int UniqueID { get; set; }
        [JsonProperty("guid")] public string Guid { get; set; }
        [JsonProperty("resourceUniqueId")] public int ResourceUniqueID { get; set; }
        [JsonProperty("units")] public double Units { get; set; } = 1;
        [JsonProperty("work")] private double work;
        [JsonProperty("actualWorkByDay")] internal SortedDictionary<DateTime, double> ActualByDay = new SortedDictionary<DateTime, double>();
        [JsonProperty("workByDay")] internal SortedDictionary<DateTime, double> WorkByDay = new SortedDictionary<DateTime, double>();
        internal HostTask Task;

        internal void Bind(HostTask task)
        {
            Task = task;
            Guid = Guid ?? System.Guid.NewGuid().ToString().ToUpper();
        }

        public HostResource Resource => Task.Plan.AllResources.FirstOrDefault(r => r.UniqueID == ResourceUniqueID);
        public string ResourceName => Resource?.Name ?? "";
        public string ResourceGuid => Resource?.Guid;
        public object Work { get => work; set => work = Convert.ToDouble(value); }
        /// <summary>
        /// Setting actual or remaining work throws in this stub, where Microsoft Project accepts
        /// the new value; both are read from the daily actual-work map instead, so remaining work
        /// is stored work less the summed actuals, clamped at zero.
        /// </summary>
        public object ActualWork { get => ActualByDay.Values.Sum(); set => throw new NotSupportedException(); }
        public object RemainingWork { get => Math.Max(0, work - ActualByDay.Values.Sum()); set => throw new NotSupportedException(); }

        // One value a day from StartDate's day up to EndDate; a day with nothing stored reads "", as in Microsoft Project.
        public TimeScaleValues TimeScaleData(object StartDate, object EndDate, PjAssignmentTimescaledData Type = PjAssignmentTimescaledData.pjAssignmentTimescaledWork, PjTimescaleUnit TimeScaleUnit = PjTimescaleUnit.pjTimescaleWeeks, int Count = 1)
        {
            // Microsoft Project also gives weeks, months and other units, with weeks as the
            // default, but this stub throws for any unit but days or any count but 1, so callers
            // must pass both.
            if (TimeScaleUnit != PjTimescaleUnit.pjTimescaleDays || Count != 1)
                throw new NotSupportedException("Only daily time-scaled data is held.");
            // Any data type other than actual work reads and writes the planned-work map here,
            // whereas Microsoft Project returns the type asked for, such as cost.
            var values = new HostTimeScaleValues(Type == PjAssignmentTimescaledData.pjAssignmentTimescaledActualWork ? ActualByDay : WorkByDay);
            for (var day = Convert.ToDateTime(StartDate).Date; day < Convert.ToDateTime(EndDate); day = day.AddDays(1))
                values.List.Add(new HostTimeScaleValue(values.Days, day));
            return values;
        }
    }

    public class HostAssignments : HostItems<HostAssignment>, Assignments
    {
        public Assignment this[object Index] => List.ElementAtOrDefault(Convert.ToInt32(Index) - 1) ?? throw new COMException("The argument value is not valid.");
    }

    public class HostTimeScaleValues : HostItems<HostTimeScaleValue>, TimeScaleValues
    {
        internal readonly SortedDictionary<DateTime, double> Days;
        public HostTimeScaleValues(SortedDictionary<DateTime, double> days) { Days = days; }

        // Adds the next day's value; a date given as Value names the day to add (the add-in adds days this way and sets Value after).
        public TimeScaleValue Add(object Value, object Index = null)
        {
            var day = Value is DateTime date ? date.Date : (List.Count > 0 ? List.Last().Day.AddDays(1) : DateTime.Today);
            var item = new HostTimeScaleValue(Days, day);
            List.Add(item);
            if (!(Value is DateTime)) item.Value = Value;
            return item;
        }
    }

    public class HostTimeScaleValue : TimeScaleValue
    {
        private readonly SortedDictionary<DateTime, double> days;
        internal readonly DateTime Day;
        public HostTimeScaleValue(SortedDictionary<DateTime, double> days, DateTime day) { this.days = days; Day = day; }

        public dynamic StartDate => Day;
        public dynamic Value
        {
            get => days.TryGetValue(Day, out double minutes) ? minutes : (object)"";
            set { if (value == null || value is string s && s == "") days.Remove(Day); else days[Day] = Convert.ToDouble(value); }
        }
        public void Delete() => days.Remove(Day);
    }
}

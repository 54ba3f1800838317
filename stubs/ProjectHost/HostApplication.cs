// Stand-in for Microsoft Project's application and project objects (Microsoft.Office.Interop.MSProject.Application and Project),
// held in memory. A plan is a plain JSON file (see SamplePlan.json), read when it is opened and written back on FileSave.
// Nothing is scheduled: the plan stores what it is given.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.MSProject;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Veltebex.ProjectHost
{
    public class HostApplication : Application
    {
        public List<HostProject> Projects { get; } = new List<HostProject>();
        public HostProject Active { get; private set; }
        public Project ActiveProject => Active;
        public PjCalculation Calculation { get; set; } = PjCalculation.pjAutomatic;

        /// <summary>
        /// NewProject is never raised, since nothing in this class invokes it, whereas Microsoft
        /// Project raises it whenever a new project is created.
        /// </summary>
        public event _EProjectApp2_NewProjectEventHandler NewProject;
        public event _EProjectApp2_WindowActivateEventHandler WindowActivate;

        public HostProject Open(string path)
        {
            var project = HostProject.Load(this, path);
            Projects.Add(project);
            Active = Active ?? project;
            return project;
        }

        public void Activate(HostProject project)
        {
            Active = project;
            WindowActivate?.Invoke(new HostWindow(project));
        }

        public bool BaseCalendarCreate(string Name, object FromName = null)
        {
            var from = Active.Calendars.FirstOrDefault(c => c.Name == (FromName as string ?? "Standard"));
            Active.Calendars.Add(HostCalendar.Create(Name, true, from));
            return true;
        }

        public string CustomFieldGetName(PjCustomField FieldID) => Active.CustomFieldNames.TryGetValue(FieldID, out string name) ? name : "";

        public bool CustomFieldRename(PjCustomField FieldID, string NewName, object Title = null)
        {
            Active.CustomFieldNames[FieldID] = NewName;
            return true;
        }

        // A field's own name ("Text1") or a custom field's alias, for tasks or resources; anything else fails, as in Microsoft Project.
        public PjField FieldNameToFieldConstant(string FieldName, PjFieldType FieldType = PjFieldType.pjTask)
        {
            string kind = FieldType == PjFieldType.pjResource ? "Resource" : "Task";
            if (FieldType != PjFieldType.pjProject && Enum.TryParse("pj" + kind + FieldName, out PjField field) && Enum.IsDefined(typeof(PjField), field))
                return field;
            foreach (var alias in Active.CustomFieldNames)
                if (alias.Value == FieldName && alias.Key.ToString().StartsWith("pjCustom" + kind))
                    return (PjField)alias.Key;
            throw new COMException("The argument value is not valid.");
        }

        public bool FileSave()
        {
            Active.Save();
            return true;
        }
    }

    public class HostWindow : Window
    {
        public HostWindow(HostProject project) { Project = project; }
        public HostProject Project { get; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class HostProject : Project
    {
        private static int lastId;
        internal static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter() },
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore,
            DateFormatString = "yyyy-MM-ddTHH:mm:ss",
        };

        [JsonProperty("title")] private object title = "";
        [JsonProperty("currencyCode")] public string CurrencyCode { get; set; } = "USD";
        [JsonProperty("hoursPerDay")] private double hoursPerDay = 8;
        [JsonProperty("defaultStartTime")] private TimeSpan defaultStartTime = TimeSpan.FromHours(8);
        [JsonProperty("customFieldNames")] public Dictionary<PjCustomField, string> CustomFieldNames { get; private set; } = new Dictionary<PjCustomField, string>();
        [JsonProperty("documentProperties")] private Dictionary<string, object> DocumentProperties
        {
            get => properties.List.ToDictionary(p => p.Name, p => p.Value);
            set { foreach (var p in value) properties.Add(p.Key, false, null, p.Value); }
        }
        [JsonProperty("calendars")] public List<HostCalendar> Calendars { get; private set; } = new List<HostCalendar>();
        [JsonProperty("resources")] private List<HostResource> ResourceList { get => resources.List; set => resources.List = value; }
        [JsonProperty("tasks")] private List<HostTask> TaskList { get => tasks.List; set => tasks.List = value; }

        private readonly HostDocumentProperties properties = new HostDocumentProperties();
        private readonly HostTasks tasks = new HostTasks();
        private HostResources resources;
        private HostApplication application;

        public static HostProject Load(HostApplication application, string path)
        {
            var project = new HostProject();
            project.resources = new HostResources(project);
            JsonConvert.PopulateObject(File.ReadAllText(path), project, Json);
            project.application = application;
            project.FullName = System.IO.Path.GetFullPath(path);
            project.Project = System.IO.Path.GetFileNameWithoutExtension(path);
            project.ID = ++lastId;
            if (!project.Calendars.Any(c => c.Name == "Standard"))
                project.Calendars.Insert(0, new HostCalendar { Name = "Standard" });
            project.Calendars.ForEach(c => c.Bind(true, c.Name));
            project.resources.List.ForEach(r => r.Bind(project));
            project.tasks.List.ForEach(t => t.Bind(project));
            return project;
        }

        public void Save() => File.WriteAllText(FullName, JsonConvert.SerializeObject(this, Json));

        internal List<HostTask> AllTasks => tasks.List;
        internal List<HostResource> AllResources => resources.List;

        public Application Application => application;
        public Calendars BaseCalendars => new HostCalendars(application, Calendars);
        public dynamic CustomDocumentProperties => properties;
        public dynamic DefaultStartTime { get => new DateTime(1899, 12, 30) + defaultStartTime; set => defaultStartTime = Convert.ToDateTime(value).TimeOfDay; }
        public string FullName { get; private set; }
        public dynamic HoursPerDay { get => hoursPerDay; set => hoursPerDay = Convert.ToDouble(value); }
        public int ID { get; private set; }
        public string Name => System.IO.Path.GetFileName(FullName);
        public string Path => System.IO.Path.GetDirectoryName(FullName);
        public string Project { get; set; }
        public Resources Resources => resources;
        public string ServerPath => "";
        public string ServerURL => "";
        public Tasks Tasks => tasks;
        public dynamic Title { get => title; set => title = value; }

        // Task 0: the plan's own summary, from its top-level tasks.
        public Task ProjectSummaryTask => SummaryTask;

        internal HostTask SummaryTask
        {
            get
            {
                // Task 0 is built afresh on every read, so anything set on it is lost, whereas
                // Microsoft Project's project summary task keeps values written to it.
                var top = tasks.List.Where(t => t.OutlineLevel == 1).ToList();
                var leaves = tasks.List.Where(t => !t.Summary).ToList();
                var summary = new HostTask { Name = Convert.ToString(title), OutlineLevel = 0 };
                summary.Bind(this);
                if (top.Count > 0)
                {
                    summary.Start = top.Min(t => (DateTime)t.Start);
                    summary.Finish = top.Max(t => (DateTime)t.Finish);
                    // Duration counts the Monday-to-Friday dates from the earliest top-level start
                    // to the latest finish, times hoursPerDay, in minutes, ignoring calendars and
                    // holidays, unlike Microsoft Project, which schedules by the project calendar:
                    // a Friday start and a next-Monday finish give 2 days, 2 × 8 × 60 = 960.
                    int days = Enumerable.Range(0, (((DateTime)summary.Finish).Date - ((DateTime)summary.Start).Date).Days + 1)
                        .Count(d => ((DateTime)summary.Start).AddDays(d).DayOfWeek != DayOfWeek.Saturday && ((DateTime)summary.Start).AddDays(d).DayOfWeek != DayOfWeek.Sunday);
                    summary.Duration = (int)(days * hoursPerDay * 60);
                }
                summary.Work = leaves.Sum(t => (double)t.Work);
                summary.ActualWorkStored = leaves.Sum(t => (double)t.ActualWork);
                // Percent complete here is actual work over work, so 12 of 40 hours gives 30,
                // while Microsoft Project derives PercentComplete from duration and gives the
                // work-based figure as PercentWorkComplete.
                summary.PercentComplete = summary.Work > 0 ? (int)Math.Round(summary.ActualWorkStored.Value * 100 / summary.Work) : 0;
                return summary;
            }
        }

        public dynamic ActualWork => SummaryTask.ActualWork;
        public dynamic RemainingWork => SummaryTask.RemainingWork;
        public dynamic PercentComplete => SummaryTask.PercentComplete;
    }

    // The custom document properties as Utilities reads and writes them through `dynamic`.
    public class HostDocumentProperties : HostItems<HostDocumentProperty>
    {
        public HostDocumentProperty this[object Index] => Index is string name ? List.First(p => p.Name == name) : List[Convert.ToInt32(Index) - 1];

        public HostDocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null, object LinkSource = null)
        {
            // Type, LinkToContent and LinkSource are ignored here, whereas Office's
            // DocumentProperties.Add uses Type as the value's type when the property is not linked
            // to content.
            var property = new HostDocumentProperty { Name = Name, Value = Value, Owner = List };
            List.Add(property);
            return property;
        }
    }

    public class HostDocumentProperty : HostItem
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    // A collection as Microsoft Project hands it out: enumerated over a snapshot (so items may be deleted while enumerating),
    // and an enumerator whose Current is null before the first MoveNext.
    public class HostItems<T> : IEnumerable
    {
        internal List<T> List = new List<T>();
        public int Count => List.Count;
        public IEnumerator GetEnumerator() => new Snapshot(List.Cast<object>().ToArray());

        // Microsoft Project's collections take a name or a 1-based position, and their UniqueID lookups the unique ID.
        internal T Item(object index, Func<T, string> nameOf) =>
            Found(index is string name ? List.FirstOrDefault(i => nameOf(i) == name) : List.ElementAtOrDefault(Convert.ToInt32(index) - 1));
        internal T ItemByUniqueId(object index, Func<T, int> uniqueIdOf) => Found(List.FirstOrDefault(i => uniqueIdOf(i) == Convert.ToInt32(index)));
        private static T Found(T item) => item != null ? item : throw new COMException("The argument value is not valid.");

        private class Snapshot : IEnumerator
        {
            private readonly object[] items;
            private int index = -1;
            public Snapshot(object[] items) { this.items = items; }
            public object Current => index >= 0 && index < items.Length ? items[index] : null;
            public bool MoveNext() => ++index < items.Length;
            public void Reset() => index = -1;
        }
    }

    // An item that its collection holds and that can delete itself from it.
    public class HostItem
    {
        internal IList Owner;
        public virtual void Delete() => Owner.Remove(this);
    }
}

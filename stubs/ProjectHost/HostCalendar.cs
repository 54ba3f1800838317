// Stand-in for Microsoft Project's calendars (Microsoft.Office.Interop.MSProject.Calendar, Calendars, WeekDays, WeekDay, Shift,
// WorkWeeks, WorkWeek, Exceptions, Exception), held in memory: base calendars and each resource's own calendar.
// A resource calendar's weekday without shifts follows the resource's base calendar.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.MSProject;
using Newtonsoft.Json;
using MspException = Microsoft.Office.Interop.MSProject.Exception;

namespace Veltebex.ProjectHost
{
    [JsonObject(MemberSerialization.OptIn)]
    public class HostCalendar : Calendar
    {
        private static readonly string[] DayNames = { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };

        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("weekDays")] private List<HostWeekDay> weekDays = new List<HostWeekDay>();
        [JsonProperty("workWeeks")] private List<HostWorkWeek> workWeeks = new List<HostWorkWeek>();
        [JsonProperty("exceptions")] private List<HostException> exceptions = new List<HostException>();

        public static HostCalendar Create(string name, bool isBase, HostCalendar from)
        {
            var calendar = new HostCalendar();
            calendar.Bind(isBase, name);
            if (from != null)
                for (int d = 0; d < 7; d++)
                    for (int s = 0; s < 5; s++)
                    {
                        calendar.weekDays[d].Shifts[s].Start = from.weekDays[d].Shifts[s].Start;
                        calendar.weekDays[d].Shifts[s].Finish = from.weekDays[d].Shifts[s].Finish;
                    }
            return calendar;
        }

        // Completes what the plan file leaves out: the seven weekdays (a base calendar's default to 8-12 and 1-5, Monday to Friday).
        internal void Bind(bool isBase, string name)
        {
            Name = name;
            weekDays = DayNames.Select(day => weekDays.FirstOrDefault(w => w.Name == day) ?? new HostWeekDay { Name = day, Fresh = true }).ToList();
            foreach (var day in weekDays)
            {
                day.IsBase = isBase;
                if (day.Fresh) day.Default();
            }
            workWeeks.ForEach(w => w.Owner = workWeeks);
            exceptions.ForEach(e => e.Owner = exceptions);
        }

        public WeekDays WeekDays => new HostWeekDays { List = weekDays };
        public WorkWeeks WorkWeeks => new HostWorkWeeks { List = workWeeks };
        public Exceptions Exceptions => new HostExceptions { List = exceptions };
    }

    public class HostCalendars : HostItems<HostCalendar>, Calendars
    {
        public HostCalendars(Application application, List<HostCalendar> calendars) { Application = application; List = calendars; }
        public Application Application { get; }
    }

    public class HostWeekDays : HostItems<HostWeekDay>, WeekDays { }

    [JsonObject(MemberSerialization.OptIn)]
    public class HostWeekDay : WeekDay
    {
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("shifts")] private List<HostShift> ShiftData
        {
            get => Shifts.Where(s => s.Start != null).ToList();
            set { for (int i = 0; i < Shifts.Count; i++) Shifts[i] = i < value.Count ? value[i] : new HostShift(); }
        }
        // A weekday has five shifts, as in Microsoft Project; the plan file holds only those with hours.
        internal readonly List<HostShift> Shifts = Enumerable.Range(0, 5).Select(i => new HostShift()).ToList();
        internal bool IsBase, Fresh;

        public Shift Shift1 => Shifts[0];
        public Shift Shift2 => Shifts[1];
        public Shift Shift3 => Shifts[2];
        public Shift Shift4 => Shifts[3];
        public Shift Shift5 => Shifts[4];

        // A base calendar's day goes back to the standard hours; a resource calendar's day goes back to its base calendar.
        public void Default()
        {
            Shifts.ForEach(s => s.Clear());
            if (IsBase && Name != "Sat" && Name != "Sun")
            {
                Shifts[0].Start = "08:00 AM"; Shifts[0].Finish = "12:00 PM";
                Shifts[1].Start = "01:00 PM"; Shifts[1].Finish = "05:00 PM";
            }
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class HostShift : Shift
    {
        [JsonProperty("start")] public dynamic Start { get; set; }
        [JsonProperty("finish")] public dynamic Finish { get; set; }
        public void Clear() { Start = null; Finish = null; }
    }

    public class HostWorkWeeks : HostItems<HostWorkWeek>, WorkWeeks { }

    [JsonObject(MemberSerialization.OptIn)]
    public class HostWorkWeek : HostItem, WorkWeek
    {
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("start")] public DateTime Start { get; set; }
        [JsonProperty("finish")] public DateTime Finish { get; set; }
    }

    public class HostExceptions : HostItems<HostException>, Exceptions
    {
        /// <summary>
        /// Only Type, Start, Finish and Name are kept. Occurrences, Period, DaysOfWeek,
        /// MonthPosition, MonthItem, Month and MonthDay are ignored, although Microsoft Project
        /// uses them to build recurring exceptions. A Finish that is not a DateTime falls back to
        /// Start.
        /// </summary>
        public MspException Add(PjExceptionType Type, object Start, object Finish, object Occurrences, object Name, object Period, object DaysOfWeek, object MonthPosition, object MonthItem, object Month, object MonthDay)
        {
            var exception = new HostException { Type = Type, Name = Name as string ?? "", Start = Start, Finish = Finish is DateTime ? Finish : Start, Owner = List };
            List.Add(exception);
            return exception;
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class HostException : HostItem, MspException
    {
        [JsonProperty("name")] public string Name { get; set; } = "";
        [JsonProperty("type")] public PjExceptionType Type { get; set; } = PjExceptionType.pjDaily;
        [JsonProperty("start")] private DateTime start;
        [JsonProperty("finish")] private DateTime finish;
        public dynamic Start { get => start; set => start = Convert.ToDateTime(value); }
        public dynamic Finish { get => finish; set => finish = Convert.ToDateTime(value); }
    }
}

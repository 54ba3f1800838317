// Stand-in for the Microsoft Project primary interop assembly (Microsoft.Office.Interop.MSProject).
// Only the types and members that the add-in calls are declared; they are compiled into the add-in the way
// embedded interop types are, with VARIANT members as `dynamic`. stubs/ProjectHost implements them in memory.
using System.Collections;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.MSProject
{
    /// <summary>
    /// _MSProject is declared here as a plain .NET interface with no ComImport or Guid attribute,
    /// unlike the real interop interfaces, so objects behind it are ordinary .NET objects rather
    /// than COM wrappers, and Marshal.ReleaseComObject throws ArgumentException on them instead of
    /// releasing anything.
    /// </summary>
    public interface _MSProject
    {
        Project ActiveProject { get; }
        PjCalculation Calculation { get; set; }
        bool BaseCalendarCreate(string Name, object FromName = null);
        string CustomFieldGetName(PjCustomField FieldID);
        bool CustomFieldRename(PjCustomField FieldID, string NewName, object Title = null);
        PjField FieldNameToFieldConstant(string FieldName, PjFieldType FieldType = PjFieldType.pjTask);
        bool FileSave();
    }

    /// <summary>
    /// In the real interop assembly Application carries a CoClass attribute, so `new Application()`
    /// starts Microsoft Project; this stub declares no coclass, so an Application can only be
    /// obtained from an implementing class, not created with new.
    /// </summary>
    public interface Application : _MSProject, _EProjectApp2_Event { }

    public interface Project
    {
        dynamic ActualWork { get; }
        Application Application { get; }
        Calendars BaseCalendars { get; }
        string CurrencyCode { get; set; }
        dynamic CustomDocumentProperties { get; }
        dynamic DefaultStartTime { get; set; }
        string FullName { get; }
        dynamic HoursPerDay { get; set; }
        int ID { get; }
        string Name { get; }
        string Path { get; }
        dynamic PercentComplete { get; }
        string Project { get; set; }
        Task ProjectSummaryTask { get; }
        dynamic RemainingWork { get; }
        Resources Resources { get; }
        string ServerPath { get; }
        string ServerURL { get; }
        Tasks Tasks { get; }
        dynamic Title { get; set; }
    }

    public interface Task
    {
        bool Active { get; set; }
        Assignments Assignments { get; }
        dynamic Date10 { get; set; }
        dynamic Duration { get; set; }
        dynamic Finish { get; set; }
        string GetField(PjField FieldID);
        int ID { get; }
        dynamic Milestone { get; set; }
        string Name { get; set; }
        short OutlineLevel { get; set; }
        Task OutlineParent { get; }
        dynamic PercentComplete { get; set; }
        Tasks PredecessorTasks { get; }
        string Project { get; }
        dynamic RemainingWork { get; set; }
        SplitParts SplitParts { get; }
        dynamic Start { get; set; }
        string Subproject { get; set; }
        dynamic Summary { get; }
        TaskDependencies TaskDependencies { get; }
        string Text27 { get; set; }
        string Text28 { get; set; }
        string Text29 { get; set; }
        string Text30 { get; set; }
        int UniqueID { get; }
    }

    public interface Tasks : IEnumerable
    {
        [IndexerName("_Default")]
        Task this[object Index] { get; }
        Task get_UniqueID(object Index);
    }

    public interface Resource
    {
        dynamic ActualWork { get; set; }
        Availabilities Availabilities { get; }
        string BaseCalendar { get; set; }
        Calendar Calendar { get; }
        dynamic Cost1 { get; set; }
        dynamic Cost2 { get; set; }
        CostRateTables CostRateTables { get; }
        void Delete();
        string EMailAddress { get; set; }
        bool EnterpriseGeneric { get; set; }
        bool EnterpriseInactive { get; set; }
        string GetField(PjField FieldID);
        string Guid { get; }
        string Hyperlink { get; set; }
        string HyperlinkAddress { get; set; }
        string Name { get; set; }
        dynamic StandardRate { get; set; }
        string Text1 { get; set; }
        string Text2 { get; set; }
        string Text29 { get; set; }
        string Text30 { get; set; }
        PjResourceTypes Type { get; set; }
        int UniqueID { get; }
    }

    public interface Resources : IEnumerable
    {
        Resource Add(object Name = null, object Before = null);
        [IndexerName("_Default")]
        Resource this[object Index] { get; }
        Resource get_UniqueID(object Index);
    }

    public interface TimeScaleValues : IEnumerable
    {
        TimeScaleValue Add(object Value, object Index = null);
    }

    public interface TimeScaleValue
    {
        void Delete();
        dynamic StartDate { get; }
        dynamic Value { get; set; }
    }

    public interface WeekDays : IEnumerable { }

    public interface WeekDay
    {
        void Default();
        string Name { get; }
        Shift Shift1 { get; }
        Shift Shift2 { get; }
        Shift Shift3 { get; }
        Shift Shift4 { get; }
        Shift Shift5 { get; }
    }

    public interface Shift
    {
        void Clear();
        dynamic Start { get; set; }
        dynamic Finish { get; set; }
    }

    public interface WorkWeeks : IEnumerable { }

    public interface WorkWeek
    {
        void Delete();
    }

    public interface PayRates : IEnumerable
    {
        PayRate Add(object EffectiveDate, object StdRate = null, object OvtRate = null, object CostPerUse = null);
    }

    public interface PayRate
    {
        void Delete();
        dynamic EffectiveDate { get; }
        int Index { get; }
        dynamic OvertimeRate { get; set; }
        dynamic StandardRate { get; set; }
    }

    public interface TaskDependencies : IEnumerable { }

    public interface TaskDependency
    {
        Task From { get; }
        PjTaskLinkType Type { get; set; }
    }

    public interface SplitParts : IEnumerable
    {
        int Count { get; }
    }

    public interface SplitPart
    {
        dynamic Start { get; set; }
        dynamic Finish { get; set; }
    }

    public enum PjField
    {
        pjTaskText1 = 188743001, pjTaskText2 = 188743002, pjTaskText3 = 188743003, pjTaskText4 = 188743004, pjTaskText5 = 188743005, pjTaskText6 = 188743006, pjTaskText7 = 188743007, pjTaskText8 = 188743008, pjTaskText9 = 188743009, pjTaskText10 = 188743010, pjTaskText11 = 188743011, pjTaskText12 = 188743012, pjTaskText13 = 188743013, pjTaskText14 = 188743014, pjTaskText15 = 188743015, pjTaskText16 = 188743016, pjTaskText17 = 188743017, pjTaskText18 = 188743018, pjTaskText19 = 188743019, pjTaskText20 = 188743020, pjTaskText21 = 188743021, pjTaskText22 = 188743022, pjTaskText23 = 188743023, pjTaskText24 = 188743024, pjTaskText25 = 188743025, pjTaskText26 = 188743026, pjTaskText27 = 188743027, pjTaskText28 = 188743028, pjTaskText29 = 188743029, pjTaskText30 = 188743030,
        pjTaskNumber1 = 188743031, pjTaskNumber2 = 188743032, pjTaskNumber3 = 188743033, pjTaskNumber4 = 188743034, pjTaskNumber5 = 188743035, pjTaskNumber6 = 188743036, pjTaskNumber7 = 188743037, pjTaskNumber8 = 188743038, pjTaskNumber9 = 188743039, pjTaskNumber10 = 188743040, pjTaskNumber11 = 188743041, pjTaskNumber12 = 188743042, pjTaskNumber13 = 188743043, pjTaskNumber14 = 188743044, pjTaskNumber15 = 188743045, pjTaskNumber16 = 188743046, pjTaskNumber17 = 188743047, pjTaskNumber18 = 188743048, pjTaskNumber19 = 188743049, pjTaskNumber20 = 188743050,
        pjTaskDate1 = 188743051, pjTaskDate2 = 188743052, pjTaskDate3 = 188743053, pjTaskDate4 = 188743054, pjTaskDate5 = 188743055, pjTaskDate6 = 188743056, pjTaskDate7 = 188743057, pjTaskDate8 = 188743058, pjTaskDate9 = 188743059, pjTaskDate10 = 188743060,
        pjTaskFlag1 = 188743061, pjTaskFlag2 = 188743062, pjTaskFlag3 = 188743063, pjTaskFlag4 = 188743064, pjTaskFlag5 = 188743065, pjTaskFlag6 = 188743066, pjTaskFlag7 = 188743067, pjTaskFlag8 = 188743068, pjTaskFlag9 = 188743069, pjTaskFlag10 = 188743070, pjTaskFlag11 = 188743071, pjTaskFlag12 = 188743072, pjTaskFlag13 = 188743073, pjTaskFlag14 = 188743074, pjTaskFlag15 = 188743075, pjTaskFlag16 = 188743076, pjTaskFlag17 = 188743077, pjTaskFlag18 = 188743078, pjTaskFlag19 = 188743079, pjTaskFlag20 = 188743080,
        pjTaskCost1 = 188743081, pjTaskCost2 = 188743082, pjTaskCost3 = 188743083, pjTaskCost4 = 188743084, pjTaskCost5 = 188743085, pjTaskCost6 = 188743086, pjTaskCost7 = 188743087, pjTaskCost8 = 188743088, pjTaskCost9 = 188743089, pjTaskCost10 = 188743090,
        pjTaskDuration1 = 188743091, pjTaskDuration2 = 188743092, pjTaskDuration3 = 188743093, pjTaskDuration4 = 188743094, pjTaskDuration5 = 188743095, pjTaskDuration6 = 188743096, pjTaskDuration7 = 188743097, pjTaskDuration8 = 188743098, pjTaskDuration9 = 188743099, pjTaskDuration10 = 188743100,
        pjTaskStart1 = 188743101, pjTaskStart2 = 188743102, pjTaskStart3 = 188743103, pjTaskStart4 = 188743104, pjTaskStart5 = 188743105, pjTaskStart6 = 188743106, pjTaskStart7 = 188743107, pjTaskStart8 = 188743108, pjTaskStart9 = 188743109, pjTaskStart10 = 188743110,
        pjTaskFinish1 = 188743111, pjTaskFinish2 = 188743112, pjTaskFinish3 = 188743113, pjTaskFinish4 = 188743114, pjTaskFinish5 = 188743115, pjTaskFinish6 = 188743116, pjTaskFinish7 = 188743117, pjTaskFinish8 = 188743118, pjTaskFinish9 = 188743119, pjTaskFinish10 = 188743120,
        pjResourceText1 = 205520001, pjResourceText2 = 205520002, pjResourceText3 = 205520003, pjResourceText4 = 205520004, pjResourceText5 = 205520005, pjResourceText6 = 205520006, pjResourceText7 = 205520007, pjResourceText8 = 205520008, pjResourceText9 = 205520009, pjResourceText10 = 205520010, pjResourceText11 = 205520011, pjResourceText12 = 205520012, pjResourceText13 = 205520013, pjResourceText14 = 205520014, pjResourceText15 = 205520015, pjResourceText16 = 205520016, pjResourceText17 = 205520017, pjResourceText18 = 205520018, pjResourceText19 = 205520019, pjResourceText20 = 205520020, pjResourceText21 = 205520021, pjResourceText22 = 205520022, pjResourceText23 = 205520023, pjResourceText24 = 205520024, pjResourceText25 = 205520025, pjResourceText26 = 205520026, pjResourceText27 = 205520027, pjResourceText28 = 205520028, pjResourceText29 = 205520029, pjResourceText30 = 205520030,
        pjResourceNumber1 = 205520031, pjResourceNumber2 = 205520032, pjResourceNumber3 = 205520033, pjResourceNumber4 = 205520034, pjResourceNumber5 = 205520035, pjResourceNumber6 = 205520036, pjResourceNumber7 = 205520037, pjResourceNumber8 = 205520038, pjResourceNumber9 = 205520039, pjResourceNumber10 = 205520040, pjResourceNumber11 = 205520041, pjResourceNumber12 = 205520042, pjResourceNumber13 = 205520043, pjResourceNumber14 = 205520044, pjResourceNumber15 = 205520045, pjResourceNumber16 = 205520046, pjResourceNumber17 = 205520047, pjResourceNumber18 = 205520048, pjResourceNumber19 = 205520049, pjResourceNumber20 = 205520050,
        pjResourceDate1 = 205520051, pjResourceDate2 = 205520052, pjResourceDate3 = 205520053, pjResourceDate4 = 205520054, pjResourceDate5 = 205520055, pjResourceDate6 = 205520056, pjResourceDate7 = 205520057, pjResourceDate8 = 205520058, pjResourceDate9 = 205520059, pjResourceDate10 = 205520060,
        pjResourceFlag1 = 205520061, pjResourceFlag2 = 205520062, pjResourceFlag3 = 205520063, pjResourceFlag4 = 205520064, pjResourceFlag5 = 205520065, pjResourceFlag6 = 205520066, pjResourceFlag7 = 205520067, pjResourceFlag8 = 205520068, pjResourceFlag9 = 205520069, pjResourceFlag10 = 205520070, pjResourceFlag11 = 205520071, pjResourceFlag12 = 205520072, pjResourceFlag13 = 205520073, pjResourceFlag14 = 205520074, pjResourceFlag15 = 205520075, pjResourceFlag16 = 205520076, pjResourceFlag17 = 205520077, pjResourceFlag18 = 205520078, pjResourceFlag19 = 205520079, pjResourceFlag20 = 205520080,
        pjResourceCost1 = 205520081, pjResourceCost2 = 205520082, pjResourceCost3 = 205520083, pjResourceCost4 = 205520084, pjResourceCost5 = 205520085, pjResourceCost6 = 205520086, pjResourceCost7 = 205520087, pjResourceCost8 = 205520088, pjResourceCost9 = 205520089, pjResourceCost10 = 205520090,
        pjResourceDuration1 = 205520091, pjResourceDuration2 = 205520092, pjResourceDuration3 = 205520093, pjResourceDuration4 = 205520094, pjResourceDuration5 = 205520095, pjResourceDuration6 = 205520096, pjResourceDuration7 = 205520097, pjResourceDuration8 = 205520098, pjResourceDuration9 = 205520099, pjResourceDuration10 = 205520100,
        pjResourceStart1 = 205520101, pjResourceStart2 = 205520102, pjResourceStart3 = 205520103, pjResourceStart4 = 205520104, pjResourceStart5 = 205520105, pjResourceStart6 = 205520106, pjResourceStart7 = 205520107, pjResourceStart8 = 205520108, pjResourceStart9 = 205520109, pjResourceStart10 = 205520110,
        pjResourceFinish1 = 205520111, pjResourceFinish2 = 205520112, pjResourceFinish3 = 205520113, pjResourceFinish4 = 205520114, pjResourceFinish5 = 205520115, pjResourceFinish6 = 205520116, pjResourceFinish7 = 205520117, pjResourceFinish8 = 205520118, pjResourceFinish9 = 205520119, pjResourceFinish10 = 205520120,
    }

    // Each custom field has the value of the field it names, as in Microsoft Project.
    public enum PjCustomField
    {
        pjCustomTaskText1 = 188743001, pjCustomTaskText2 = 188743002, pjCustomTaskText3 = 188743003, pjCustomTaskText4 = 188743004, pjCustomTaskText5 = 188743005, pjCustomTaskText6 = 188743006, pjCustomTaskText7 = 188743007, pjCustomTaskText8 = 188743008, pjCustomTaskText9 = 188743009, pjCustomTaskText10 = 188743010, pjCustomTaskText11 = 188743011, pjCustomTaskText12 = 188743012, pjCustomTaskText13 = 188743013, pjCustomTaskText14 = 188743014, pjCustomTaskText15 = 188743015, pjCustomTaskText16 = 188743016, pjCustomTaskText17 = 188743017, pjCustomTaskText18 = 188743018, pjCustomTaskText19 = 188743019, pjCustomTaskText20 = 188743020, pjCustomTaskText21 = 188743021, pjCustomTaskText22 = 188743022, pjCustomTaskText23 = 188743023, pjCustomTaskText24 = 188743024, pjCustomTaskText25 = 188743025, pjCustomTaskText26 = 188743026, pjCustomTaskText27 = 188743027, pjCustomTaskText28 = 188743028, pjCustomTaskText29 = 188743029, pjCustomTaskText30 = 188743030,
        pjCustomTaskNumber1 = 188743031, pjCustomTaskNumber2 = 188743032, pjCustomTaskNumber3 = 188743033, pjCustomTaskNumber4 = 188743034, pjCustomTaskNumber5 = 188743035, pjCustomTaskNumber6 = 188743036, pjCustomTaskNumber7 = 188743037, pjCustomTaskNumber8 = 188743038, pjCustomTaskNumber9 = 188743039, pjCustomTaskNumber10 = 188743040, pjCustomTaskNumber11 = 188743041, pjCustomTaskNumber12 = 188743042, pjCustomTaskNumber13 = 188743043, pjCustomTaskNumber14 = 188743044, pjCustomTaskNumber15 = 188743045, pjCustomTaskNumber16 = 188743046, pjCustomTaskNumber17 = 188743047, pjCustomTaskNumber18 = 188743048, pjCustomTaskNumber19 = 188743049, pjCustomTaskNumber20 = 188743050,
        pjCustomTaskDate1 = 188743051, pjCustomTaskDate2 = 188743052, pjCustomTaskDate3 = 188743053, pjCustomTaskDate4 = 188743054, pjCustomTaskDate5 = 188743055, pjCustomTaskDate6 = 188743056, pjCustomTaskDate7 = 188743057, pjCustomTaskDate8 = 188743058, pjCustomTaskDate9 = 188743059, pjCustomTaskDate10 = 188743060,
        pjCustomTaskFlag1 = 188743061, pjCustomTaskFlag2 = 188743062, pjCustomTaskFlag3 = 188743063, pjCustomTaskFlag4 = 188743064, pjCustomTaskFlag5 = 188743065, pjCustomTaskFlag6 = 188743066, pjCustomTaskFlag7 = 188743067, pjCustomTaskFlag8 = 188743068, pjCustomTaskFlag9 = 188743069, pjCustomTaskFlag10 = 188743070, pjCustomTaskFlag11 = 188743071, pjCustomTaskFlag12 = 188743072, pjCustomTaskFlag13 = 188743073, pjCustomTaskFlag14 = 188743074, pjCustomTaskFlag15 = 188743075, pjCustomTaskFlag16 = 188743076, pjCustomTaskFlag17 = 188743077, pjCustomTaskFlag18 = 188743078, pjCustomTaskFlag19 = 188743079, pjCustomTaskFlag20 = 188743080,
        pjCustomTaskCost1 = 188743081, pjCustomTaskCost2 = 188743082, pjCustomTaskCost3 = 188743083, pjCustomTaskCost4 = 188743084, pjCustomTaskCost5 = 188743085, pjCustomTaskCost6 = 188743086, pjCustomTaskCost7 = 188743087, pjCustomTaskCost8 = 188743088, pjCustomTaskCost9 = 188743089, pjCustomTaskCost10 = 188743090,
        pjCustomTaskDuration1 = 188743091, pjCustomTaskDuration2 = 188743092, pjCustomTaskDuration3 = 188743093, pjCustomTaskDuration4 = 188743094, pjCustomTaskDuration5 = 188743095, pjCustomTaskDuration6 = 188743096, pjCustomTaskDuration7 = 188743097, pjCustomTaskDuration8 = 188743098, pjCustomTaskDuration9 = 188743099, pjCustomTaskDuration10 = 188743100,
        pjCustomTaskStart1 = 188743101, pjCustomTaskStart2 = 188743102, pjCustomTaskStart3 = 188743103, pjCustomTaskStart4 = 188743104, pjCustomTaskStart5 = 188743105, pjCustomTaskStart6 = 188743106, pjCustomTaskStart7 = 188743107, pjCustomTaskStart8 = 188743108, pjCustomTaskStart9 = 188743109, pjCustomTaskStart10 = 188743110,
        pjCustomTaskFinish1 = 188743111, pjCustomTaskFinish2 = 188743112, pjCustomTaskFinish3 = 188743113, pjCustomTaskFinish4 = 188743114, pjCustomTaskFinish5 = 188743115, pjCustomTaskFinish6 = 188743116, pjCustomTaskFinish7 = 188743117, pjCustomTaskFinish8 = 188743118, pjCustomTaskFinish9 = 188743119, pjCustomTaskFinish10 = 188743120,
        pjCustomResourceText1 = 205520001, pjCustomResourceText2 = 205520002, pjCustomResourceText3 = 205520003, pjCustomResourceText4 = 205520004, pjCustomResourceText5 = 205520005, pjCustomResourceText6 = 205520006, pjCustomResourceText7 = 205520007, pjCustomResourceText8 = 205520008, pjCustomResourceText9 = 205520009, pjCustomResourceText10 = 205520010, pjCustomResourceText11 = 205520011, pjCustomResourceText12 = 205520012, pjCustomResourceText13 = 205520013, pjCustomResourceText14 = 205520014, pjCustomResourceText15 = 205520015, pjCustomResourceText16 = 205520016, pjCustomResourceText17 = 205520017, pjCustomResourceText18 = 205520018, pjCustomResourceText19 = 205520019, pjCustomResourceText20 = 205520020, pjCustomResourceText21 = 205520021, pjCustomResourceText22 = 205520022, pjCustomResourceText23 = 205520023, pjCustomResourceText24 = 205520024, pjCustomResourceText25 = 205520025, pjCustomResourceText26 = 205520026, pjCustomResourceText27 = 205520027, pjCustomResourceText28 = 205520028, pjCustomResourceText29 = 205520029, pjCustomResourceText30 = 205520030,
        pjCustomResourceNumber1 = 205520031, pjCustomResourceNumber2 = 205520032, pjCustomResourceNumber3 = 205520033, pjCustomResourceNumber4 = 205520034, pjCustomResourceNumber5 = 205520035, pjCustomResourceNumber6 = 205520036, pjCustomResourceNumber7 = 205520037, pjCustomResourceNumber8 = 205520038, pjCustomResourceNumber9 = 205520039, pjCustomResourceNumber10 = 205520040, pjCustomResourceNumber11 = 205520041, pjCustomResourceNumber12 = 205520042, pjCustomResourceNumber13 = 205520043, pjCustomResourceNumber14 = 205520044, pjCustomResourceNumber15 = 205520045, pjCustomResourceNumber16 = 205520046, pjCustomResourceNumber17 = 205520047, pjCustomResourceNumber18 = 205520048, pjCustomResourceNumber19 = 205520049, pjCustomResourceNumber20 = 205520050,
        pjCustomResourceDate1 = 205520051, pjCustomResourceDate2 = 205520052, pjCustomResourceDate3 = 205520053, pjCustomResourceDate4 = 205520054, pjCustomResourceDate5 = 205520055, pjCustomResourceDate6 = 205520056, pjCustomResourceDate7 = 205520057, pjCustomResourceDate8 = 205520058, pjCustomResourceDate9 = 205520059, pjCustomResourceDate10 = 205520060,
        pjCustomResourceFlag1 = 205520061, pjCustomResourceFlag2 = 205520062, pjCustomResourceFlag3 = 205520063, pjCustomResourceFlag4 = 205520064, pjCustomResourceFlag5 = 205520065, pjCustomResourceFlag6 = 205520066, pjCustomResourceFlag7 = 205520067, pjCustomResourceFlag8 = 205520068, pjCustomResourceFlag9 = 205520069, pjCustomResourceFlag10 = 205520070, pjCustomResourceFlag11 = 205520071, pjCustomResourceFlag12 = 205520072, pjCustomResourceFlag13 = 205520073, pjCustomResourceFlag14 = 205520074, pjCustomResourceFlag15 = 205520075, pjCustomResourceFlag16 = 205520076, pjCustomResourceFlag17 = 205520077, pjCustomResourceFlag18 = 205520078, pjCustomResourceFlag19 = 205520079, pjCustomResourceFlag20 = 205520080,
        pjCustomResourceCost1 = 205520081, pjCustomResourceCost2 = 205520082, pjCustomResourceCost3 = 205520083, pjCustomResourceCost4 = 205520084, pjCustomResourceCost5 = 205520085, pjCustomResourceCost6 = 205520086, pjCustomResourceCost7 = 205520087, pjCustomResourceCost8 = 205520088, pjCustomResourceCost9 = 205520089, pjCustomResourceCost10 = 205520090,
        pjCustomResourceDuration1 = 205520091, pjCustomResourceDuration2 = 205520092, pjCustomResourceDuration3 = 205520093, pjCustomResourceDuration4 = 205520094, pjCustomResourceDuration5 = 205520095, pjCustomResourceDuration6 = 205520096, pjCustomResourceDuration7 = 205520097, pjCustomResourceDuration8 = 205520098, pjCustomResourceDuration9 = 205520099, pjCustomResourceDuration10 = 205520100,
        pjCustomResourceStart1 = 205520101, pjCustomResourceStart2 = 205520102, pjCustomResourceStart3 = 205520103, pjCustomResourceStart4 = 205520104, pjCustomResourceStart5 = 205520105, pjCustomResourceStart6 = 205520106, pjCustomResourceStart7 = 205520107, pjCustomResourceStart8 = 205520108, pjCustomResourceStart9 = 205520109, pjCustomResourceStart10 = 205520110,
        pjCustomResourceFinish1 = 205520111, pjCustomResourceFinish2 = 205520112, pjCustomResourceFinish3 = 205520113, pjCustomResourceFinish4 = 205520114, pjCustomResourceFinish5 = 205520115, pjCustomResourceFinish6 = 205520116, pjCustomResourceFinish7 = 205520117, pjCustomResourceFinish8 = 205520118, pjCustomResourceFinish9 = 205520119, pjCustomResourceFinish10 = 205520120,
    }

    public enum PjFieldType { pjTask = 0, pjResource = 1, pjProject = 2 }

    public enum PjCalculation { pjManual = 0, pjAutomatic = -1 }

    public enum PjExceptionType { pjDaily = 1, pjYearlyMonthDay = 2, pjYearlyPositional = 3, pjMonthlyMonthDay = 4, pjMonthlyPositional = 5, pjWeekly = 6 }

    public enum PjResourceTypes { pjResourceTypeWork = 0, pjResourceTypeMaterial = 1, pjResourceTypeCost = 2 }

    public enum PjTaskLinkType { pjFinishToFinish = 0, pjFinishToStart = 1, pjStartToFinish = 2, pjStartToStart = 3 }

    public enum PjTimescaleUnit { pjTimescaleMinutes = 0, pjTimescaleHours = 1, pjTimescaleDays = 2, pjTimescaleWeeks = 3, pjTimescaleThirdsOfMonths = 4, pjTimescaleMonths = 5, pjTimescaleQuarters = 6, pjTimescaleHalfYears = 7, pjTimescaleYears = 8 }

    public enum PjAssignmentTimescaledData { pjAssignmentTimescaledWork = 0, pjAssignmentTimescaledActualWork = 2 }
}

namespace Microsoft.Office.Interop.MSProject
{
    public interface Window { }

    public delegate void _EProjectApp2_NewProjectEventHandler(Project pj);
    public delegate void _EProjectApp2_WindowActivateEventHandler(Window activatedWindow);

    // Application events the add-in listens to (in the real type library they come from _EProjectApp2_Event).
    public interface _EProjectApp2_Event
    {
        event _EProjectApp2_NewProjectEventHandler NewProject;
        event _EProjectApp2_WindowActivateEventHandler WindowActivate;
    }
}

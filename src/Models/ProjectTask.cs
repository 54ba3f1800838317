/*
 * Logical names of the sensei_task entity and its attributes for scheduling, effort, hierarchy,
 * external ids and sync bookkeeping. It also holds two fixed string values: a field-lock payload
 * and an origin-of-change marker.
 */
namespace Veltebex.AddIn.Models
{
    public class ProjectTask
    {
        public const string EntityAlias = "Task";

        public const string InternalName = "sensei_task";
        public const string Id = "sensei_taskid";
        public const string Name = "sensei_name";
        public const string Category = "sensei_category";
        public const string DueDate = "sensei_duedate";
        public const string Notes = "sensei_notes";
        public const string Locked = "sensei_locked";
        public const string Sprint = "sensei_sprint";
        public const string Bucket = "sensei_bucket";
        public const string Size = "sensei_size";
        public const string ScheduleType = "sensei_scheduletype";
        public const string TaskType = "sensei_tasktype";
        public const string Summary = "sensei_summary";
        public const string Milestone = "sensei_milestone";
        public const string Start = "sensei_taskstart";
        public const string Duration = "sensei_duration";
        public const string Finish = "sensei_taskfinish";
        public const string Effort = "sensei_effort";
        public const string EffortCompleted = "sensei_effortcompleted";
        /// <summary>
        /// Maps to sensei_effortremainingoverride rather than a plain remaining-effort name.
        /// </summary>
        public const string EffortRemaining = "sensei_effortremainingoverride";
        public const string PercentComplete = "sensei_percentcomplete";
        public const string Project = "sensei_project";
        public const string ParentTask = "sensei_parenttask";
        public const string FieldLock = "sensei_fieldlock";
        public const string ExternalParentTaskID = "sensei_externalparenttaskid";
        public const string ExternalProjectID = "sensei_externalprojectid";
        public const string ExternalTaskID = "sensei_externaltaskid";
        public const string IsExternal = "sensei_isexternal";
        public const string Segments = "sensei_segments";
        public const string OriginOfChange = "sensei_originofchange";
        public const string Index = "sensei_index";

        /// <summary>
        /// JSON object whose "value" array lists fifteen attribute logical names. Apart from
        /// sensei_tasknumber, each one matches a constant in this class. Renaming a constant does
        /// not update this string.
        /// </summary>
        public const string FieldLock_Constant = "{\"value\":[\"sensei_duration\",\"sensei_percentcomplete\",\"sensei_effort\",\"sensei_effortcompleted\",\"sensei_effortremainingoverride\",\"sensei_index\",\"sensei_milestone\",\"sensei_name\",\"sensei_summary\",\"sensei_taskfinish\",\"sensei_taskstart\",\"sensei_locked\",\"sensei_tasktype\",\"sensei_tasknumber\",\"sensei_notes\"]}";
        /// <summary>
        /// Same text as VeltebexProject.OriginOfChange_Constant.
        /// </summary>
        public const string OriginOfChange_Constant = "SenseiSync";
        /// <summary>
        /// The same sensei_hash name is the Hash constant in ResourceAssignment and TaskDependency.
        /// </summary>
        public const string Hash = "sensei_hash";
    }
}

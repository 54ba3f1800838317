/*
 * Logical names of the sensei_project entity and its attributes for dates, duration, effort
 * totals, completion, sync and currency.
 */
namespace Veltebex.AddIn.Models
{
    public class VeltebexProject
    {
        public const string EntityAlias = "Project";

        public const string InternalName = "sensei_project";
        public const string Id = "sensei_projectid";
        public const string Name = "sensei_name";
        public const string Description = "sensei_description";
        public const string FieldLock = "sensei_fieldlock";
        public const string LastSyncDate = "sensei_lastsyncdate";
        /// <summary>
        /// The same sensei_externalprojectid name is used by ProjectTask and ResourceAssignment for
        /// their external project id.
        /// </summary>
        public const string ExternalProjectId = "sensei_externalprojectid";
        public const string PercentComplete = "sensei_percentcomplete";
        public const string ProjectStartDate = "sensei_projectstart";
        public const string ProjectFinishDate = "sensei_projectfinish";
        public const string ProjectDurationWeekdays = "sensei_projectdurationweekdays";
        public const string EffortRemaining = "sensei_effortremaining";
        public const string EffortCompleted = "sensei_effortcompleted";
        public const string EffortTotal = "sensei_efforttotal";
        public const string OriginOfChange = "sensei_originofchange";
        /// <summary>
        /// Same text as ProjectTask.OriginOfChange_Constant.
        /// </summary>
        public const string OriginOfChange_Constant = "SenseiSync";
        public const string Currency = "transactioncurrencyid";
    }
}

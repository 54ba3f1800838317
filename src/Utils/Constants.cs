/*
 * Gathers the add-in's shared constant values: settings and property key names, list item colors,
 * lookup tables that turn task field names and Project interop values into integer option codes,
 * date bounds, publish step identifiers and custom API names. The class holds only data and no
 * logic, so callers read its fields directly. The StandardFieldMapping strings near the end match
 * keys of StandardFields, so either can be used to look up a field's value type and property name.
 */
using Microsoft.Office.Interop.MSProject;
using Microsoft.Xrm.Sdk;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace Veltebex.AddIn.Utils
{
    public class Constants
    {
        public const string Id = "ProjectId";
        public const string VeltebexId = "VeltebexProjectId";

        //Veltebex for Project Client IDs
        public const string ProjectDesktopGuid = "4213f44c-0830-ee11-bdf4-000d3ae1af9d";

        public const string VeltebexForProjectClientId = "00000000-0000-0000-0000-000000000000";

        /// <summary>
        /// Paired back and fore colors for list item states; the HalfMatchGreen pair has the same
        /// RGB values as the Match pair, so those two states render alike.
        /// </summary>
        public static Color ListItemDisabled_BackColor = Color.FromArgb(228, 228, 228);
        public static Color ListItemDisabled_ForeColor = Color.FromArgb(163, 163, 163);
        public static Color ListItemNoMatch_BackColor = Color.FromArgb(240, 212, 208);
        public static Color ListItemNoMatch_ForeColor = Color.FromArgb(131, 20, 14);
        public static Color ListItemHalfMatchGreen_BackColor = Color.FromArgb(203, 230, 203);
        public static Color ListItemHalfMatchGreen_ForeColor = Color.FromArgb(50, 119, 53);
        public static Color ListItemHalfMatchYellow_BackColor = Color.FromArgb(255, 230, 181);
        public static Color ListItemHalfMatchYellow_ForeColor = Color.FromArgb(192, 123, 27);
        public static Color ListItemMatch_BackColor = Color.FromArgb(203, 230, 203);
        public static Color ListItemMatch_ForeColor = Color.FromArgb(50, 119, 53);
        public static Color ListItemPreviousMatch_BackColor = Color.FromArgb(255, 255, 255);
        public static Color ListItemPreviousMatch_ForeColor = Color.FromArgb(123, 123, 123);

        public static Color ListItemDisabled_BuildTeam_ForeColor = Color.FromArgb(189, 189, 189);

        public const string VeltebexForProjectKeyVault = "https://secrets-vault.example/";
        public const string VeltebexForProjectKeySecret = "ClientSecret";

        public const string ConfigKey_ResourceMapping = "resourceMapping";

        public const string VeltebexConfigSetting_ProjectDesktopConfig = "projectDesktopConfig";
        public const string VeltebexConfigSetting_ResourceFinanceSyncConfigSetting = "resourceFinanceSync";

        /// <summary>
        /// Key names for the connected project and environment details; they are plain strings, so
        /// each name must stay the same wherever its value is written and later read back.
        /// </summary>
        public const string ConnectedProjectId = "ConnectedProjectId";
        public const string ConnectedProjectName = "ConnectedProjectName";
        public const string ConnectedProjectDescription = "ConnectedProjectDescription";
        public const string ConnectedProjectLastSyncDate = "ConnectedProjectLastSyncDate";
        public const string ConnectedEnvironmentSolutionVersion = "ConnectedEnvironmentSolutionVersion";
        public const string ConnectedEnvironmentName = "ConnectedEnvironmentName";
        public const string ConnectedConnectionId = "ConnectedConnectionId";

        //DiscoverySerice URI
        public const string DiscoveryServiceUri = "https://globaldisco.crm.dynamics.com/api/discovery/v2.0/Instances";

        //Veltebex connection folder/file paths
        public const string VeltebexConnectionFolder = "Veltebex";
        public const string VeltebexConnectionFilename = "Veltebex.ConnectionStrings.json";

        /// <summary>
        /// Key is a field's display name; Item1 names its value type and Item2 the property it is
        /// read from, for example "Actual Work" gives ("Decimal", "ActualWork"). The dictionary
        /// uses the default case-sensitive comparer, so lookups must match the key text exactly.
        /// </summary>
        public static Dictionary<string, System.Tuple<string, string>> StandardFields = new Dictionary<string, Tuple<string, string>>()
        {
            { "Name", new Tuple<string, string>("String", "Name") },
            { "Schedule Mode", new Tuple<string, string>("Picklist", "Manual") },
            { "Task Type", new Tuple<string, string>("Picklist", "Type") },
            { "Summary", new Tuple<string, string>("Boolean", "Summary") },
            { "Milestone", new Tuple<string, string>("Boolean", "Milestone") },
            { "Start", new Tuple<string, string>("DateTime", "Start") },
            { "Finish", new Tuple<string, string>("DateTime", "Finish") },
            { "Duration", new Tuple<string, string>("Decimal", "Duration") },
            { "Work", new Tuple<string, string>("Decimal", "Work") },
            { "Actual Work", new Tuple<string, string>("Decimal", "ActualWork") },
            { "Deadline", new Tuple<string, string>("DateTime", "Deadline") },
            { "Resource Name", new Tuple<string, string>("Lookup", "ResourceName") },
            { "Resource Units", new Tuple<string, string>("Decimal", "Units") },
            { "Notes", new Tuple<string, string>("Memo", "Notes") }
        };

        /// <summary>
        /// Keyed by the bool that StandardFields names "Manual" for Schedule Mode: true gives
        /// 955000001 and false gives 955000000.
        /// </summary>
        public static Dictionary<bool, int> ScheduleMode = new Dictionary<bool, int>
        {
            { true, 955000001 },
            { false, 955000000 }
        };

        /// <summary>
        /// Maps an integer task type to an option code; the entries are not in key order, so 0
        /// gives 955000002 and 2 gives 955000001. Reading a key outside 0 to 2 through the indexer
        /// throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<int, int> TaskType = new Dictionary<int, int>
        {
            { 1, 955000000 },
            { 0, 955000002 },
            { 2, 955000001 }
        };

        /// <summary>
        /// Keys are PjTaskLinkType values cast to int so callers can look up with the raw link type
        /// number; each of the four link types has its own code, for example finish-to-start gives
        /// 955000002.
        /// </summary>
        public static Dictionary<int, int> DependencyType = new Dictionary<int, int>
        {
            { (int)PjTaskLinkType.pjFinishToFinish, 955000003 },
            { (int)PjTaskLinkType.pjFinishToStart, 955000002 },
            { (int)PjTaskLinkType.pjStartToFinish, 955000001 },
            { (int)PjTaskLinkType.pjStartToStart, 955000000 },
        };

        /// <summary>
        /// Only "MPP" is present, and its OptionSetValue is one shared instance, so a caller that
        /// changes its Value changes it for every later lookup.
        /// </summary>
        public static Dictionary<string, OptionSetValue> DocumentSectionType = new Dictionary<string, OptionSetValue>
        {
            { "MPP", new OptionSetValue(955000000) }
        };

        /// <summary>
        /// Unlike the colors and dictionaries above, these are readonly; both carry
        /// DateTimeKind.Unspecified, so comparing them with UTC or local values compares raw ticks
        /// without any conversion.
        /// </summary>
        public static readonly DateTime MinDate = new DateTime(1984, 1, 1);
        public static readonly DateTime MaxDate = new DateTime(2149, 12, 31);

        /// <summary>
        /// Publish step identifiers run from 1001 to 1016 with no gaps or repeats, so a new step
        /// that takes the next free number keeps every id distinct.
        /// </summary>
        public const int PublishService_DeleteId = 1001;
        public const int PublishService_MPPProcessId = 1002;
        public const int PublishService_TaskProcessId = 1003;
        public const int PublishService_ResourceProcessId = 1004;
        public const int PublishService_DependencyProcessId = 1005;
        public const int PublishService_UpdateProjectDetailsProcessId = 1006;
        public const int PublishService_UpdateLastSyncDate = 1007;
        public const int PublishService_UploadFile = 1008;
        public const int PublishService_TaskAssociationsId = 1009;
        public const int PublishService_ResourceAssignmentTaskAssociationsId = 1010;
        public const int PublishService_TaskDeltaProcessId = 1011;
        public const int PublishService_AssignmentDeltaProcessId = 1012;
        public const int PublishService_DependencyDeltaProcessId = 1013;
        public const int PublishService_CurrencyAlignmentId = 1014;
        public const int PublishService_HeadlessProjectUnlinkId = 1015;
        public const int PublishService_HeadlessFuzzyMatchId = 1016;

        public const string StandardFieldMapping_ScheduleMode = "Schedule Mode";
        public const string StandardFieldMapping_TaskType = "Task Type";
        public const string StandardFieldMapping_Duration = "Duration";
        public const string StandardFieldMapping_Deadline = "Deadline";
        public const string StandardFieldMapping_ResourceName = "Resource Name";
        public const string StandardFieldMapping_ResourceUnits = "Resource Units";
        public const string StandardFieldMapping_ResourceNotes = "Notes";
        /// <summary>
        /// Character limit paired with the Notes mapping above; it is only a number here, and
        /// nothing in this class enforces it.
        /// </summary>
        public const int StandardFieldMapping_ResourceNotesMax = 2000;

        public const string VeltebexBuildTeamHelpLink = "https://docs.vendor.example/products/ProjectAddIn/Help.html";

        //CustomAPI
        public const string VeltebexProjectOriginSync = "SenseiSync";
        /// <summary>
        /// Custom API message names are plain string constants, so a misspelling surfaces only at
        /// run time when the request is sent.
        /// </summary>
        public const string VeltebexCustomAPI_CreateDocument = "sensei_createdocument";
        public const string VeltebexCustomAPI_TaskRollup = "sensei_TaskRollup";

    }
}

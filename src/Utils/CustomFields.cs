using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Interop.MSProject;
using Exception = System.Exception;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using Veltebex.AddIn.Services;

namespace Veltebex.AddIn.Utils
{
    /// <summary>
    /// Utility methods for checking if custom fields exist in MS Project
    /// Relies on the custom fields mapping here: https://learn.microsoft.com/office/vba/api/project.pjcustomfield
    /// </summary>
    public static class CustomFields
    {
        /// <summary>
        /// When a field is found, Map is keyed by the PjCustomField name. When it is not found, Map
        /// is keyed by the query string. ReverseMap maps each query to that key. Entries are never
        /// removed, so a field created or renamed later is not seen by repeated calls.
        /// </summary>
        private static readonly Dictionary<string, bool> Map = new Dictionary<string, bool>();
        private static readonly Dictionary<string, string> ReverseMap = new Dictionary<string, string>();

        /// <summary>
        /// Check if Custom Field Exists
        /// First looks at the Map dictionary, if the entry is not found it will enumerate all Custom Fields of the given type
        /// and perform a check, updating the map accordingly. The reverse map is also kept up to date. The mapping
        /// is only useful for boolean checks, the reverse will return the key needed to use the custom field. The CustomFieldKey out variable
        /// can also be used directly here: https://learn.microsoft.com/en-us/previous-versions/office/developer/office-project/ms199316(v=msdn.10)
        /// </summary>
        /// <param name="CustomFieldName"></param>
        /// <param name="FieldType"></param>
        /// <returns></returns>
        public static bool DoesCustomFieldExist(string CustomFieldName, CustomFieldType FieldType, out string CustomFieldKey)
        {
            try
            {
                // The query is the numeric field type joined to the name. For example, type value
                // 1 and name Phase give "1_Phase".
                var query = $"{(int)FieldType}_{CustomFieldName}";
                CustomFieldKey = string.Empty;

                // If we have already conducted a search, use the map to prevent more expensive calls
                if (ReverseMap.TryGetValue(query, out var key))
                {
                    // For a field that was not found, the key equals the query and Map holds
                    // false.
                    Map.TryGetValue(key, out var exist);

                    CustomFieldKey = key;
                    return exist;
                }
                
                var app = Globals.VeltebexAddIn.Application;

                // With no application, false is returned and nothing is cached, so a later call
                // searches again.
                if (app == null)
                    return false;

                foreach(PjCustomField pjEnum in Enum.GetValues(typeof(PjCustomField)))
                {
                    // This matches enum names that start with "pjCustom" followed by the type's
                    // name. The display-name comparison is case-sensitive.
                    if (pjEnum.ToString().StartsWith("pjCustom" + FieldType) && app.CustomFieldGetName(pjEnum) == CustomFieldName)
                    {
                        Map[pjEnum.ToString()] = true;
                        ReverseMap.Add(query, pjEnum.ToString());

                        CustomFieldKey = pjEnum.ToString();
                        return true;
                    }
                }
                //if we have not found the custom field add to map
                Map.Add(query, false);
                ReverseMap.Add(query, query);

                return false;
            }
            catch(Exception ex) 
            {
                ApplicationInsights.TrackException(nameof(CustomFields), nameof(DoesCustomFieldExist), ex);
                // The exception is rethrown after logging, keeping its original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Unknown entity names are logged and return null instead of throwing.
        /// </summary>
        public static CustomFieldType? CastStringToCustomFieldType(string entity)
        {
            switch (entity)
            {
                case "sensei_task":
                    return CustomFieldType.Task;
                case "sensei_resourceassignment":
                    return CustomFieldType.Resource;
                case "sensei_project":
                    return CustomFieldType.Project;
                default:
                    var exception = new Exception(entity + " is not mapped in CustomField.cs");
                    ApplicationInsights.TrackException(nameof(CustomFields), "CastStringToType", exception);
                    return null;
            }
        }

    }
}

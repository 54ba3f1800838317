/*
 * Maps custom fields between MS Project items and Dataverse entities under a
 * ProjectDesktopConfigSetting, and exposes a read-only PublishErrors collection alongside
 * validation.
 */
using Veltebex.AddIn.Models;
using Microsoft.Office.Interop.MSProject;
using Microsoft.Xrm.Sdk;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Veltebex.AddIn.Interfaces
{
    public interface ICustomMappingService
    {
        ReadOnlyCollection<PublishError> PublishErrors { get; }
        string ConvertCustomFieldStringToMSProjectName(FieldMapping fieldMapping, Project ActiveProject);
        /// <summary>
        /// Both metadata lookups return read-only dictionaries keyed by string with
        /// CustomFieldMapping values, one for assignments and one for tasks.
        /// </summary>
        IReadOnlyDictionary<string, CustomFieldMapping> GetResourceAssignmentVeltebexEntityMetadataMappingDict();
        IReadOnlyDictionary<string, CustomFieldMapping> GetTaskVeltebexEntityMetadataMappingDict();
        /// <summary>
        /// taskOrAssignment is typed as object, so the compiler does not check which kind of item
        /// is passed; the mapped Entity is returned.
        /// </summary>
        Entity MapCustomFields(object taskOrAssignment, Entity veltebexEntity, Project ActiveProject, ProjectDesktopConfigSetting projectDesktopConfigSetting);
        void ValidateCustomMappings(Project ActiveProject, ProjectDesktopConfigSetting projectDesktopConfigSetting);
    }
}

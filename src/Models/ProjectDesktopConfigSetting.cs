/*
 * Data contracts for the project desktop configuration. The root setting has an enabled flag, link
 * and unlink security role ids, and standard and custom field mapping arrays. A Config wrapper
 * holds resource mappings, and a default JSON string is supplied. Only members marked DataMember
 * take part in contract serialization; the other public fields of ResourceMapping and FieldMapping
 * are not serialized and only hold in-memory state.
 */
using Veltebex.AddIn.Utils;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Microsoft.Office.Interop.MSProject;

namespace Veltebex.AddIn.Models
{
    /// <summary>
    /// Pairs a local resource with a remote resource by id, name and email; the serialized names
    /// equal the field names exactly.
    /// </summary>
    [DataContractAttribute]
    public class ResourceMapping
    {
        [DataMember(Name = "LocalResourceGuid")]
        public string LocalResourceGuid;

        [DataMember(Name = "LocalResourceName")]
        public string LocalResourceName;

        [DataMember(Name = "LocalResourceEmail")]
        public string LocalResourceEmail;

        [DataMember(Name = "RemoteResourceGuid")]
        public string RemoteResourceGuid;

        [DataMember(Name = "RemoteResourceName")]
        public string RemoteResourceName;

        [DataMember(Name = "RemoteResourceEmail")]
        public string RemoteResourceEmail;

        /// <summary>
        /// Not serialized; holds a MatchType and MatchField pair for this mapping.
        /// </summary>
        public System.Tuple<MatchType, MatchField> Type;

        /// <summary>
        /// The live MS Project interop resource and, below it, the Xrm entity on the remote side;
        /// neither is serialized.
        /// </summary>
        public Resource LocalResource;

        public Microsoft.Xrm.Sdk.Entity RemoteResourceEntity;

        public ResourceMapping()
        {
        }
    }

    /// <summary>
    /// Links a project desktop field to an attribute of an entity by logical name, under the
    /// camel-case JSON keys projectDesktopField, entity and veltebexField.
    /// </summary>
    [DataContractAttribute]
    public class FieldMapping
    {
        [DataMember(Name = "projectDesktopField")]
        public string ProjectDesktopField;

        [DataMember(Name = "entity")]
        public string Entity;

        [DataMember(Name = "veltebexField")]
        public string VeltebexField;

        /// <summary>
        /// These four fields are outside the data contract and start false or null on each new
        /// instance.
        /// </summary>
        public bool ProjectDesktopFieldExists;

        public bool VeltebexFieldExists;

        public bool ValidMapping;

        public string FieldKey;

        public FieldMapping()
        {
        }
    }

    [DataContractAttribute]
    public class ProjectDesktopConfigSetting
    {
        [DataMember(Name = "enabled")]
        public bool Enabled;

        [DataMember(Name = "linkSecurityRoles")]
        public string[] LinkSecurityRoles;

        [DataMember(Name = "unlinkSecurityRoles")]
        public string[] UnlinkSecurityRoles;

        [DataMember(Name = "standardFieldMapping")]
        public FieldMapping[] StandardFieldMapping;

        [DataMember(Name = "customFieldMapping")]
        public FieldMapping[] CustomFieldMapping;
    }

    /// <summary>
    /// The initializer gives a newly constructed Config an empty list rather than null.
    /// </summary>
    [DataContractAttribute]
    public class Config
    {
        [DataMember(Name = "ResourceMappings")]
        public List<ResourceMapping> ResourceMappings = new List<ResourceMapping>();
    }

    public class ProjectDesktopConfigSettingDefault
    {
        /// <summary>
        /// JSON whose keys match the DataMember names above: enabled is true, each role list has
        /// one role id, there are fourteen standard mappings and no custom mappings. Twelve
        /// mappings target sensei_task attributes and two target sensei_resourceassignment
        /// attributes. The target attribute names equal the logical names held by ProjectTask and
        /// ResourceAssignment constants.
        /// </summary>
        public const string Default = 
        "{\"enabled\":true," +
        "\"linkSecurityRoles\":[\"9959280b-3621-ea11-a810-000d3a530fe5\"]," +
        "\"unlinkSecurityRoles\":[\"4c0f0c74-8b09-ea11-a811-000d3a530fe5\"]," +
        "\"standardFieldMapping\"" +
        ":[{\"projectDesktopField\":\"Name\",\"entity\":\"sensei_task\",\"veltebexField\":\"sensei_name\"}," +
        "{\"projectDesktopField\":\"Schedule Mode\",\"entity\":\"sensei_task\",\"veltebexField\":\"sensei_scheduletype\"}," +
        "{\"projectDesktopField\":\"Task Type\",\"entity\":\"sensei_task\",\"veltebexField\":\"sensei_tasktype\"}," +
        "{\"projectDesktopField\":\"Summary\",\"entity\":\"sensei_task\",\"veltebexField\":\"sensei_summary\"}," +
        "{\"projectDesktopField\":\"Milestone\",\"entity\":\"sensei_task\",\"veltebexField\":\"sensei_milestone\"}," +
        "{\"projectDesktopField\":\"Start\",\"entity\":\"sensei_task\",\"veltebexField\":\"sensei_taskstart\"}," +
        "{\"projectDesktopField\":\"Finish\",\"entity\":\"sensei_task\",\"veltebexField\":\"sensei_taskfinish\"}," +
        "{\"projectDesktopField\":\"Duration\",\"entity\":\"sensei_task\",\"veltebexField\":\"sensei_duration\"}," +
        "{\"projectDesktopField\":\"Work\",\"entity\":\"sensei_task\",\"veltebexField\":\"sensei_effort\"}," +
        "{\"projectDesktopField\":\"Actual Work\",\"entity\":\"sensei_task\",\"veltebexField\":\"sensei_effortcompleted\"}," +
        "{\"projectDesktopField\":\"Deadline\",\"entity\":\"sensei_task\",\"veltebexField\":\"sensei_duedate\"}," +
        "{\"projectDesktopField\":\"Resource Name\",\"entity\":\"sensei_resourceassignment\",\"veltebexField\":\"sensei_resource\"}," +
        "{\"projectDesktopField\":\"Resource Units\",\"entity\":\"sensei_resourceassignment\",\"veltebexField\":\"sensei_unit\"}," +
        "{\"projectDesktopField\":\"Notes\",\"entity\":\"sensei_task\",\"veltebexField\":\"sensei_notes\"}" +
        "]," +
        "\"customFieldMapping\":[]}";
    }
}

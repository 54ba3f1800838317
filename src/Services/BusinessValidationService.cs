/*
 * Turns a fetched project list into entities marked as linkable or not, and loads add-in settings
 * from Dataverse and checks their field mappings. The field checks run against two sources:
 * Dataverse metadata for the task and resource assignment tables, and the custom fields of the
 * open Project file. GetProjectDesktopConfig runs them in a set order: custom-field checks first,
 * then Dataverse-field checks. Each check writes its result into the same FieldMapping objects.
 * Most methods log exceptions to Application Insights and rethrow, but GetCustomFieldType logs and
 * returns an empty string.
 */
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Utils;
using Microsoft.Office.Interop.MSProject;
using Exception = System.Exception;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Veltebex.AddIn.Services
{
	public class BusinessValidationService
	{
		/// <summary>
		/// Dataverse access for metadata and settings. It is set once by the constructor.
		/// </summary>
		public IDataverseService Service;

		public BusinessValidationService(IDataverseService DataverseService)
		{
			Service = DataverseService;
		}

		/// <summary>
		/// Adds exactly one Enabled attribute. A project that has an external project id, or a task
		/// count above zero, is enabled only when its aliased id equals connectionId. Any other
		/// project is enabled. Example: task_count 3 and an id that differs from connectionId gives
		/// Enabled false.
		/// </summary>
		private void SetEnabledPropertyOnValidProject(Entity remoteEntity, Entity newEntity, string connectionId)
		{
			// The || short-circuits, so task_count is read only when ext_proj_id is absent. The id
			// alias is always read, so it must be present.
			if (remoteEntity.Attributes.Contains("ext_proj_id") || (int)remoteEntity.GetAttributeValue<AliasedValue>("task_count").Value > 0)
			{
				if (((Guid)remoteEntity.GetAttributeValue<AliasedValue>("id").Value).ToString() != connectionId)
				{
					newEntity.Attributes.Add("Enabled", false);
				}
				else
				{
					newEntity.Attributes.Add("Enabled", true);
				}
			}
			else
			{
				newEntity.Attributes.Add("Enabled", true);
			}
		}

		/// <summary>
		/// this function determines if the projects can be linked from DataVerse.
		/// </summary>
		/// <param name="projectList">project list from the server</param>
		/// <returns>the projects with their linking details and whether they can be linked</returns>
		public Task<EntityCollection> ValidateProjects(EntityCollection projectList, string connectionId)
		{
			List<Entity> formatEntity = new List<Entity>();
			foreach (Entity remoteEntity in projectList.Entities)
			{
				// Only Id and LogicalName are copied. Each aliased value is unwrapped and stored
				// under a new attribute name.
				Entity newEntity = new Entity { Id = remoteEntity.Id, LogicalName = remoteEntity.LogicalName };
				newEntity.Attributes.Add("sensei_projectid", (Guid)remoteEntity.GetAttributeValue<AliasedValue>("id").Value);
				// The ?. lets a missing name alias become a null attribute value. The id and
				// task_count aliases have no such guard and must exist.
				newEntity.Attributes.Add("sensei_name", (string)remoteEntity.GetAttributeValue<AliasedValue>("name")?.Value);
				newEntity.Attributes.Add("task_count", (int)remoteEntity.GetAttributeValue<AliasedValue>("task_count").Value);
				if (remoteEntity.Attributes.ContainsKey("description"))
				{
					newEntity.Attributes.Add("sensei_description", (string)remoteEntity.GetAttributeValue<AliasedValue>("description").Value);
				}
				if (remoteEntity.Attributes.ContainsKey("ext_proj_id"))
				{
					newEntity.Attributes.Add("sensei_externalprojectidentifier", (string)remoteEntity.GetAttributeValue<AliasedValue>("ext_proj_id").Value);
				}
				if (remoteEntity.Attributes.Contains("ext_system_name"))
				{
					newEntity.Attributes.Add("sensei_externalsystem_name", (string)remoteEntity.GetAttributeValue<AliasedValue>("ext_system_name").Value);
				}
				if (remoteEntity.Attributes.Contains("ext_system_id"))
				{
					Guid value = (Guid)remoteEntity.GetAttributeValue<AliasedValue>("ext_system_id").Value;
					// Projects owned by any other external system are disabled outright. Only
					// those matching the desktop system id go on to the connection check.
					if (value.ToString() != Constants.ProjectDesktopGuid)
					{
						newEntity.Attributes.Add("Enabled", false);
					}
					else
					{
						SetEnabledPropertyOnValidProject(remoteEntity, newEntity, connectionId);
					}
					// Every branch above adds Enabled exactly once, so no Add in this loop repeats
					// a key.
					newEntity.Attributes.Add("sensei_externalsystemid", value);
				}
				else
				{
					SetEnabledPropertyOnValidProject(remoteEntity, newEntity, connectionId);
				}
				if (remoteEntity.Attributes.Contains("iconurl"))
				{
					newEntity.Attributes.Add("iconurl", (string)remoteEntity.GetAttributeValue<AliasedValue>("iconurl").Value);
				}

				formatEntity.Add(newEntity);
			}
			// The mapping above runs synchronously on the caller's thread. Task.Run only builds
			// the collection.
			return System.Threading.Tasks.Task.Run(() => new EntityCollection(formatEntity));
		}

		/// <summary>
		/// Loads the configuration settings from the Dataverse
		/// </summary>
		public async Task<ProjectDesktopConfigSetting> GetProjectDesktopConfig()
		{
			EntityMetadata taskMetadata = await Service.GetEntityAttributeData("sensei_task");
			EntityMetadata resourceMetadata = await Service.GetEntityAttributeData("sensei_resourceassignment");
            ProjectDesktopConfigSetting configValue = await Service.GetVeltebexConfigSetting<ProjectDesktopConfigSetting>("projectDesktopConfig", ProjectDesktopConfigSettingDefault.Default);
			
			// The keys must match the Entity values on the mappings. Mappings naming any other
			// table are skipped by ValidateVeltebexFields.
			Dictionary<string, EntityMetadata> Metadata = new Dictionary<string, EntityMetadata> { { "sensei_task", taskMetadata }, { "sensei_resourceassignment", resourceMetadata } };
			// ValidateCustomFields fills ProjectDesktopFieldExists and FieldKey.
			// ValidateVeltebexFields then sets the Dataverse-side flags on the same mappings.
			ValidateCustomFields(configValue);
			ValidateVeltebexFields(configValue, Metadata);
			return configValue;
        }

		/// <summary>
		/// Loads the resource synchronization configuration settings from the Dataverse.
		/// </summary>
		public async Task<ResourceFinanceSyncConfigSetting> GetResourceFinanceSyncConfig()
		{
            return await Service.GetVeltebexConfigSetting<ResourceFinanceSyncConfigSetting>("resourceFinanceSync", ResourceFinanceSyncConfigSettingDefault.Default);
		}

		/// <summary>
		/// This function checks to see if the selected map is valid
		/// </summary>
		/// <param name="Mapping">the mapping to check against</param>
		/// <param name="Attribute">the attribute to compare</param>
		public void FieldMappingValidation(FieldMapping Mapping, AttributeMetadata Attribute)
		{
			try
			{
				// A mapping is valid only when the Project field is listed in StandardFields, the
				// Dataverse attribute exists, and the listed type (Item1) equals the attribute's
				// type name.
				Constants.StandardFields.TryGetValue(Mapping.ProjectDesktopField, out Tuple<string, string> value);
				Mapping.ValidMapping = (value != null && Attribute != null && value.Item1 == Attribute.AttributeType.ToString());
			}
			catch (Exception ex)
			{
				ApplicationInsights.TrackException("BusinessValidationService", "FieldMappingValidation", ex);
				throw;
			}
		}

		/// <summary>
		/// This function checks to see if dataverse fields are valid
		/// </summary>
		public void ValidateVeltebexFields(ProjectDesktopConfigSetting Config, Dictionary<string, EntityMetadata> Metadata)
		{
			try
			{
				FieldMapping[] standardFieldMapping = Config.StandardFieldMapping;
				foreach (FieldMapping mapping in standardFieldMapping)
				{
					Metadata.TryGetValue(mapping.Entity, out EntityMetadata value);
					// When the table has no metadata, the mapping keeps whatever
					// VeltebexFieldExists and ValidMapping values it already had.
					if (value != null)
					{
						mapping.VeltebexFieldExists = value.Attributes.Any(item => item.LogicalName == mapping.VeltebexField);
						AttributeMetadata attribute = value.Attributes.FirstOrDefault(item => item.LogicalName == mapping.VeltebexField);
						// The attribute is null when the field is missing, which makes
						// ValidMapping false.
						FieldMappingValidation(mapping, attribute);
					}
				}
				FieldMapping[] customFieldMapping = Config.CustomFieldMapping;
				// Custom mappings are only checked for existence in Dataverse. Their type is not
				// compared.
				foreach (FieldMapping mapping in customFieldMapping)
				{
					Metadata.TryGetValue(mapping.Entity, out EntityMetadata value);
					if (value != null)
					{
						mapping.VeltebexFieldExists = value.Attributes.Any(item => item.LogicalName == mapping.VeltebexField);
					}
				}
			}
			catch (Exception ex)
			{
				ApplicationInsights.TrackException("BusinessValidationService", "ValidateVeltebexFields", ex);
				throw;
			}
		}

		/// <summary>
		/// This function checks to see if custom fields are valid and then updates the map
		/// </summary>
		public void ValidateCustomFields(ProjectDesktopConfigSetting Config)
		{
			try
			{
				foreach (FieldMapping mapping in Config.CustomFieldMapping)
				{
					// Mappings for any other table are left untouched.
					switch (mapping.Entity)
					{
						case "sensei_task":
							// FieldKey keeps the value returned by the lookup. GetCustomFieldType
							// later parses it as a PjCustomField.
							mapping.ProjectDesktopFieldExists = CustomFields.DoesCustomFieldExist(mapping.ProjectDesktopField, CustomFieldType.Task, out string value);
							mapping.FieldKey = value;
							break;

						case "sensei_resourceassignment":
							mapping.ProjectDesktopFieldExists = CustomFields.DoesCustomFieldExist(mapping.ProjectDesktopField, CustomFieldType.Resource, out string value2);
							mapping.FieldKey = value2;
							break;
					}
				}
			}
			catch (Exception ex)
			{
				ApplicationInsights.TrackException("BusinessValidationService", "ValidateCustomFields", ex);
				throw;
			}
		}

		/// <summary>
		/// This function gets the studio type and then converts it to a cds type
		/// </summary>
		public string GetCustomFieldType(FieldMapping mapping)
		{
			try
			{
				Microsoft.Office.Interop.MSProject.Project project = Globals.VeltebexAddIn.Application.ActiveProject;
				// If FieldKey does not parse as a PjCustomField, or the table is neither of the
				// two, the method returns an empty string.
				if (Enum.TryParse(mapping.FieldKey, out PjCustomField customField))
				{
					switch (mapping.Entity)
					{
						case "sensei_task":
							// Reads the field from the first task, since Project collections start
							// at 1, and returns the .NET type name of the value. A project with no
							// tasks throws here, which ends in the empty-string result.
							return project.Tasks[1].GetField((PjField)customField).GetType().Name;

						case "sensei_resourceassignment":
							return project.Resources[1].GetField((PjField)customField).GetType().Name;
					}
				}
				return string.Empty;
			}
			catch (Exception ex)
			{
				ApplicationInsights.TrackException("BusinessValidationService", "GetCustomFieldType", ex);
				// Unlike the other methods, this one swallows the error so callers always get a
				// string.
				return string.Empty;
			}
		}
	}
}

/*
 * Copies user-configured custom field values from MS Project tasks and assignments onto Dataverse
 * entities, with "sensei_task" for tasks and "sensei_resourceassignment" for assignments. Entity
 * metadata for both is fetched once by GenerateEntityMetadataDict and passed to the constructor.
 * ValidateCustomMappings then turns the configured field pairs into one mapping dictionary per
 * entity, keeping a pair only if the MS Project field name resolves and the target attribute
 * exists with a supported type. MapCustomFields builds any missing dictionary on first use, reads
 * each mapped value from the item and hands it to HandleCastToVeltebexType. That method converts
 * the value, then trims, clamps or nulls it to fit the attribute. Most problems are recorded in
 * the shared _publishErrors list rather than thrown, so a publish run can continue and report them
 * all at the end.
 */
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Utils;
using Veltebex.AddIn.Wrappers;
using Microsoft.Office.Interop.MSProject;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Extensions;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.WebServiceClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Veltebex.AddIn.Services
{
    public class CustomMappingService : ICustomMappingService
    {
        /// <summary>
        /// Attribute metadata types that a mapping may target, keyed by full type name.
        /// ValidateCustomMappings looks up the exact runtime type name of the attribute's metadata
        /// object, so only these ten exact classes pass. Only the keys are consulted in the code
        /// shown.
        /// </summary>
        private readonly Dictionary<string, Type> _supportedTypes = new Dictionary<string, Type>
    {
        { "Microsoft.Xrm.Sdk.Metadata.StringAttributeMetadata", typeof(StringAttributeMetadata) },
        { "Microsoft.Xrm.Sdk.Metadata.MemoAttributeMetadata", typeof(MemoAttributeMetadata) },
        { "Microsoft.Xrm.Sdk.Metadata.DateTimeAttributeMetadata", typeof(DateTimeAttributeMetadata) },
        { "Microsoft.Xrm.Sdk.Metadata.IntegerAttributeMetadata", typeof(IntegerAttributeMetadata) },
        { "Microsoft.Xrm.Sdk.Metadata.DecimalAttributeMetadata", typeof(DecimalAttributeMetadata) },
        { "Microsoft.Xrm.Sdk.Metadata.DoubleAttributeMetadata", typeof(DoubleAttributeMetadata) },
        { "Microsoft.Xrm.Sdk.Metadata.MoneyAttributeMetadata", typeof(MoneyAttributeMetadata) },
        { "Microsoft.Xrm.Sdk.Metadata.BooleanAttributeMetadata", typeof(BooleanAttributeMetadata) },
        { "Microsoft.Xrm.Sdk.Metadata.PicklistAttributeMetadata", typeof(PicklistAttributeMetadata) },
        { "Microsoft.Xrm.Sdk.Metadata.MultiSelectPicklistAttributeMetadata", typeof(MultiSelectPicklistAttributeMetadata) }
        };
        /// <summary>
        /// Metadata per entity logical name, normally the two entries built by
        /// GenerateEntityMetadataDict. Lookups use the indexer, so a name that is not a key throws
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, EntityMetadata> _entityMetadataDict;
        /// <summary>
        /// Collects errors from every validation and mapping call on this instance. Nothing in this
        /// class clears it.
        /// </summary>
        private readonly Error<PublishError> _publishErrors;
        /// <summary>
        /// Cached mappings for tasks, keyed by Veltebex attribute logical name. The field stays
        /// null until ValidateCustomMappings or the first MapCustomFields call for a task fills it.
        /// </summary>
        private Dictionary<string, CustomFieldMapping> _taskVeltebexEntityMetadataMappingDict;
        private Dictionary<string, CustomFieldMapping> _resourceAssignmentVeltebexEntityMetadataMappingDict;

        /// <summary>
        /// Returns the live accumulator itself, so errors added later are visible through it.
        /// </summary>
        public Error<PublishError> GetPublishErrors()
        {
            return _publishErrors;
        }

        /// <summary>
        /// List.AsReadOnly wraps the same list without copying it, so the view reflects errors
        /// added after it was taken.
        /// </summary>
        public ReadOnlyCollection<PublishError> PublishErrors => _publishErrors.Errors.AsReadOnly();

        /// <summary>
        /// Returns null if no task mapping has been built yet.
        /// </summary>
        public IReadOnlyDictionary<string, CustomFieldMapping> GetTaskVeltebexEntityMetadataMappingDict()
        {
            return _taskVeltebexEntityMetadataMappingDict;
        }

        public IReadOnlyDictionary<string, CustomFieldMapping> GetResourceAssignmentVeltebexEntityMetadataMappingDict()
        {
            return _resourceAssignmentVeltebexEntityMetadataMappingDict;
        }

        public CustomMappingService(Dictionary<string, EntityMetadata> entityMetadataDict)
        {
            _entityMetadataDict = entityMetadataDict;
            _publishErrors = new Error<PublishError>();

        }

        /// <summary>
        /// Issues two metadata requests through the publish service's organization service, one per
        /// entity. The result is keyed by logical name, which is the lookup key used everywhere
        /// else in this class.
        /// </summary>
        public static Dictionary<string, EntityMetadata> GenerateEntityMetadataDict(PublishService publishService)
        {
            IOrganizationService orgService = publishService.DataverseService.OrgService;
            string taskLogicalName = new Entity("sensei_task").LogicalName;
            string resourceAssignmentLogicalName = new Entity("sensei_resourceassignment").LogicalName;

            return new Dictionary<string, EntityMetadata>
            {
                { taskLogicalName, orgService.GetEntityMetadata(taskLogicalName) },
                { resourceAssignmentLogicalName, orgService.GetEntityMetadata(resourceAssignmentLogicalName) }
            };
        }

        /// <summary>
        /// Builds both mapping dictionaries ahead of publishing by using one sample task and one
        /// sample assignment. The dictionaries depend on the configuration and the item's type, not
        /// on the item's values. If the project has no task or no assignment, that dictionary keeps
        /// its previous value, and MapCustomFields builds it later on demand.
        /// </summary>
        public void ValidateCustomMappings(Project ActiveProject, ProjectDesktopConfigSetting projectDesktopConfigSetting)
        {
            foreach (Microsoft.Office.Interop.MSProject.Task initialTask in ActiveProject.Tasks)
            {
                // The null check skips empty entries, so the first real task serves as the sample.
                if (initialTask != null)
                {
                    _taskVeltebexEntityMetadataMappingDict = ValidateCustomMappings(initialTask, ActiveProject, projectDesktopConfigSetting);
                    break;
                }
            }
            bool foundAssignment = false;
            foreach (Microsoft.Office.Interop.MSProject.Task initialTask in ActiveProject.Tasks)
            {
                if (initialTask != null)
                {
                    // MS Project interop collections are 1-based, hence the loop from 1 to Count
                    // inclusive.
                    for (int i = 1; i <= initialTask.Assignments.Count; i++)
                    {
                        Assignment initialAssignment = initialTask.Assignments[i];

                        if (initialAssignment != null)
                        {
                            _resourceAssignmentVeltebexEntityMetadataMappingDict = ValidateCustomMappings(initialAssignment, ActiveProject, projectDesktopConfigSetting);
                            foundAssignment = true;
                            break;
                        }
                    }

                    // foundAssignment stops the outer task loop once any task has supplied an
                    // assignment.
                    if (foundAssignment)
                        break;
                }
            }
        }

        /// <summary>
        /// Writes every mapped custom field of one task or assignment into veltebexEntity, mutating
        /// it and returning the same instance. Any other object type leaves the entity untouched.
        /// itemName is the task name or the assignment's resource name, and it labels any errors
        /// recorded along the way.
        /// </summary>
        public Entity MapCustomFields(
            object taskOrAssignment,
            Entity veltebexEntity,
            Project ActiveProject,
            ProjectDesktopConfigSetting projectDesktopConfigSetting)
        {
            Type itemType = taskOrAssignment.GetType();
            string itemName = string.Empty;
            string entityName;

            Dictionary<string, CustomFieldMapping> veltebexEntityMetadataMappingDict = null;
            if (taskOrAssignment is Microsoft.Office.Interop.MSProject.Task)
            {
                entityName = "sensei_task";
                itemName = ((Microsoft.Office.Interop.MSProject.Task)taskOrAssignment).Name;
                // Lazy build: when ValidateCustomMappings(Project, …) was not called first, the
                // current task becomes the sample and its validation errors are recorded now.
                if (_taskVeltebexEntityMetadataMappingDict == null)
                {
                    _taskVeltebexEntityMetadataMappingDict = ValidateCustomMappings(taskOrAssignment, ActiveProject, projectDesktopConfigSetting);
                }
                veltebexEntityMetadataMappingDict = _taskVeltebexEntityMetadataMappingDict;
            }
            else if (taskOrAssignment is Microsoft.Office.Interop.MSProject.Assignment)
            {
                entityName = "sensei_resourceassignment";
                itemName = ((Microsoft.Office.Interop.MSProject.Assignment)taskOrAssignment).ResourceName;
                if (_resourceAssignmentVeltebexEntityMetadataMappingDict == null)
                {
                    _resourceAssignmentVeltebexEntityMetadataMappingDict = ValidateCustomMappings(taskOrAssignment, ActiveProject, projectDesktopConfigSetting);
                }
                veltebexEntityMetadataMappingDict = _resourceAssignmentVeltebexEntityMetadataMappingDict;
            }
            else
            {
                return veltebexEntity;
            }

            // Each mapping writes its own attribute. A value that cannot be converted or fitted
            // produces an error and a default, null or trimmed value instead of stopping the loop.
            foreach (CustomFieldMapping customFieldMapping in veltebexEntityMetadataMappingDict.Values)
            {
                object value = Utilities.GetProperty(
                    taskOrAssignment,
                    itemType,
                    customFieldMapping.FieldMapping.ProjectDesktopField
                );
                // entityName is always one of the two keys set above. It still has to be present
                // in the dictionary given to the constructor, or the indexer throws.
                veltebexEntity = HandleCastToVeltebexType(veltebexEntity, value, customFieldMapping, taskOrAssignment, itemName, _entityMetadataDict[entityName], ActiveProject);
            }
            return veltebexEntity;
        }

        /// <summary>
        /// Filters the configured field pairs down to those for this item's entity and keeps the
        /// valid ones. The result is keyed by VeltebexField, so when two pairs target the same
        /// attribute, the later one replaces the earlier. Errors recorded here carry an empty item
        /// name because taskOrAssignmentName is never assigned.
        /// </summary>
        private Dictionary<string, CustomFieldMapping> ValidateCustomMappings(
            object taskOrAssignment,
            Project ActiveProject,
            ProjectDesktopConfigSetting projectDesktopConfigSetting)
        {
            string taskOrAssignmentName = string.Empty;
            Dictionary<string, CustomFieldMapping> veltebexEntityMetadataMappingDict = new Dictionary<string, CustomFieldMapping>();

            string internalName = GetTaskOrAssignmentInternalName(taskOrAssignment);
            EntityMetadata entityMetadata = _entityMetadataDict[internalName];
            // Covers a null value stored under the entity's key. The result is then an empty
            // mapping set, so nothing gets mapped.
            if (entityMetadata == null)
            {
                return veltebexEntityMetadataMappingDict;
            }
            // Only the configured Entity text is trimmed before the exact, case-sensitive
            // comparison. For example, "sensei_task " matches, but "Sensei_Task" does not.
            foreach (FieldMapping customField in from customField in projectDesktopConfigSetting.CustomFieldMapping
                                                 where customField.Entity.Trim().Equals(internalName)
                                                 select customField)
            {
                // On failure ValidateMSProjectField has already recorded its own error, so the
                // pair is silently skipped here.
                if (ValidateMSProjectField(taskOrAssignment, customField, ActiveProject))
                {
                    // Looks for the attribute by exact, case-sensitive logical name. If several
                    // match, the first one is used.
                    AttributeMetadata attributeMetadata = (from entityData in entityMetadata.Attributes
                                                           where entityData.LogicalName.Equals(customField.VeltebexField)
                                                           select entityData).FirstOrDefault();
                    if (attributeMetadata == null)
                    {
                        AddPublishError(taskOrAssignmentName, new CustomFieldMapping
                        {
                            FieldMapping = customField,
                            AttributeMetadata = null
                        }, ActiveProject, "Failed as no field exists on Veltebex entity.", "Field [" + customField.VeltebexField + "] cannot be mapped as it does not exist in Veltebex (" + customField.Entity + "). Please create the field and try again.");
                    }
                    else if (!_supportedTypes.ContainsKey(attributeMetadata.GetType().ToString()))
                    {
                        AddPublishError(taskOrAssignmentName, new CustomFieldMapping
                        {
                            FieldMapping = customField,
                            AttributeMetadata = attributeMetadata
                        }, ActiveProject, "Mapping has been made to unsupported dynamics type.", "Field [" + customField.ProjectDesktopField + "] has been mapped to an unsupported dynamics type.");
                    }
                    else
                    {
                        veltebexEntityMetadataMappingDict[customField.VeltebexField] = new CustomFieldMapping
                        {
                            FieldMapping = customField,
                            AttributeMetadata = attributeMetadata,
                        };
                    }
                }
            }
            return veltebexEntityMetadataMappingDict;
        }

        /// <summary>
        /// Maps the item's runtime type to the entity logical name used as the metadata key. Any
        /// other type gives an empty string.
        /// </summary>
        private string GetTaskOrAssignmentInternalName(object taskOrAssignment)
        {
            string internalName = string.Empty;
            if (taskOrAssignment is Microsoft.Office.Interop.MSProject.Task)
            {
                return "sensei_task";
            }
            else if (taskOrAssignment is Microsoft.Office.Interop.MSProject.Assignment)
            {
                return "sensei_resourceassignment";
            }

            return internalName;
        }

        /// <summary>
        /// Checks only that the configured MS Project field name resolves to a PjField constant
        /// under the entity's field type. It returns false and records an error when it does not.
        /// </summary>
        private bool ValidateMSProjectField(object taskOrAssignment, FieldMapping fieldMapping, Project ActiveProject)
        {
            try
            {
                FieldNameToFieldConstant(
                    fieldMapping.ProjectDesktopField,
                    GetFieldTypeFromFieldMapping(fieldMapping));
                return true;
            }
            catch (System.Exception)
            {
                AddPublishError("", new CustomFieldMapping
                    {
                        FieldMapping = fieldMapping,
                        AttributeMetadata = null
                    },
                    ActiveProject,
                    "Failed as no field exists in MS Project.",
                    "Field [" + fieldMapping.ProjectDesktopField + "] does not exist in MS Project and cannot be mapped.");
                return false;
            }
        }

        /// <summary>
        /// Concatenates the enum name of the field type with the configured name and searches every
        /// PjField member for that exact, case-sensitive name. For example, pjTask plus "Text1"
        /// gives "pjTaskText1". When nothing matches, the KeyNotFoundException is caught by
        /// ValidateMSProjectField.
        /// </summary>
        private PjField FieldNameToFieldConstant(string projectDesktopField, PjFieldType pjFieldType)
        {

            string fieldName = pjFieldType.ToString() + projectDesktopField;

            Array fields = Enum.GetValues(typeof(PjField));
            foreach (object thisField in fields)
            {
                if (thisField.ToString().Equals(fieldName))
                {
                    return (PjField)thisField;
                }
            }

            throw new KeyNotFoundException();
        }

        /// <summary>
        /// Converts one raw MS Project value to the attribute's type and writes it under
        /// fieldMapping.VeltebexField. The switch matches the metadata's exact runtime type. A
        /// "break" inside an if in a case leaves the whole switch, so an out-of-range number ends
        /// with the attribute set to null and never reaches the assignment after the range checks.
        /// The method always returns the entity it was given.
        /// </summary>
        private Entity HandleCastToVeltebexType(Entity entity, object value, CustomFieldMapping customFieldMapping, object taskOrAssignment, string taskOrAssignmentName, EntityMetadata entityMetadata, Project ActiveProject)
        {
            AttributeMetadata veltebexAttributeMetadata = customFieldMapping.AttributeMetadata;
            FieldMapping fieldMapping = customFieldMapping.FieldMapping;
            switch (veltebexAttributeMetadata.GetType())
            {
                case Type metaDataType when metaDataType == typeof(StringAttributeMetadata):
                    var castValue = CastValueToType<string>(value, taskOrAssignmentName, customFieldMapping, ActiveProject);
                    // A MaxLength of null becomes 0. In that case any non-empty text is cut to an
                    // empty string and reported.
                    int MaxLength = ((StringAttributeMetadata)veltebexAttributeMetadata).MaxLength ?? 0;
                    // A null string makes this lifted comparison false, so null is stored
                    // unchanged. With MaxLength 100 and a 120-character value, the first 100
                    // characters are stored and an error is recorded.
                    if (MaxLength < castValue?.Length)
                    {
                        AddPublishError(taskOrAssignmentName, customFieldMapping, ActiveProject, "String exceeded maximum allowed length(" + MaxLength + ").", "Field [" + fieldMapping.ProjectDesktopField + "] exceeds the maximum allowed length (" + MaxLength + ") for this field. It has been trimmed to fit.");
                        entity[fieldMapping.VeltebexField] = castValue.Substring(0, MaxLength);
                    }
                    else
                    {
                        entity[fieldMapping.VeltebexField] = castValue;
                    }
                    break;
                case Type metaDataType when metaDataType == typeof(MemoAttributeMetadata):
                    // Multi-line text is taken with ToString instead of CastValueToType, so this
                    // branch records no conversion error.
                    string Text = value?.ToString();
                    int length = (((MemoAttributeMetadata)veltebexAttributeMetadata).MaxLength) ?? 0;
                    if (length < Text?.Length)
                    {
                        AddPublishError(taskOrAssignmentName, customFieldMapping, ActiveProject, "Multi line text exceeded maximum allowed length(" + length + ").", "Field [" + fieldMapping.ProjectDesktopField + "] exceeds the maximum allowed length (" + length + ") for this field. It has been trimmed to fit.");
                        entity[fieldMapping.VeltebexField] = Text.Substring(0, length);
                    }
                    else
                    {
                        entity[fieldMapping.VeltebexField] = Text;
                    }
                    break;
                case Type metaDataType when metaDataType == typeof(DateTimeAttributeMetadata):
                    // Null, or a value whose text is "NA", clears the attribute without any error.
                    if (value == null || value.ToString().Equals("NA"))
                    {
                        entity[fieldMapping.VeltebexField] = null;
                        break;
                    }
                    // A failed conversion returns DateTime.MinValue. That value is below the
                    // floor, so it is recorded twice: once as a cast error and once as an
                    // under-minimum date, and then stored as the floor date.
                    DateTime dateTime = CastValueToType<DateTime>(value, taskOrAssignmentName, customFieldMapping, ActiveProject);
                    if (dateTime < GetCrmMinDateTime())
                    {
                        AddPublishError(taskOrAssignmentName, customFieldMapping, ActiveProject, "Date exceeded min Date for Dynamics.", "Field [" + fieldMapping.ProjectDesktopField + "] is less than min Date of dynamics. Setting to minimum date in Dynamics");
                        entity[fieldMapping.VeltebexField] = GetCrmMinDateTime();
                    }
                    else
                    {
                        entity[fieldMapping.VeltebexField] = dateTime;
                    }
                    break;
                case Type metaDataType when metaDataType == typeof(IntegerAttributeMetadata):
                // Round to nearest whole number
                int integer = (int)Math.Round(CastValueToType<double>(value, taskOrAssignmentName, customFieldMapping, ActiveProject), MidpointRounding.AwayFromZero);

                if (veltebexAttributeMetadata is IntegerAttributeMetadata integerAttributeMetadata)
                {
                    // Missing bounds become 0. If both are missing, any nonzero value is out of
                    // range and clears the attribute.
                    int Min = integerAttributeMetadata.MinValue ?? 0;
                    int Max = integerAttributeMetadata.MaxValue ?? 0;
                    if (integer < Min)
                        {
                            AddPublishError(taskOrAssignmentName, customFieldMapping, ActiveProject, "Field less than minimum value (" + Min + ").", "The value of field [" + fieldMapping.ProjectDesktopField + "] is less than the minimum value of " + Min + ".");
                            entity[fieldMapping.VeltebexField] = null;
                            break;
                    }
                    else if (integer > Max)
                    {
                        AddPublishError(taskOrAssignmentName, customFieldMapping, ActiveProject, "Field greater than maximum value (" + Max + ").", "The value of field [" + fieldMapping.ProjectDesktopField + "] exceeds the maximum value of " + Max + ".");
                        entity[fieldMapping.VeltebexField] = null;
                        break;
                    }
                }
                entity[fieldMapping.VeltebexField] = integer;
                    break;
                case Type metaDataType when metaDataType == typeof(DecimalAttributeMetadata):
                    // Null or unconvertible input becomes 0m before the range check.
                    decimal decimalValue = CastValueToType<decimal>(value, taskOrAssignmentName, customFieldMapping, ActiveProject);

                    if (veltebexAttributeMetadata is DecimalAttributeMetadata decimalAttributeMetadata)
                    {
                        // As with integers, a missing MinValue or MaxValue is treated as 0.
                        decimal min = decimalAttributeMetadata.MinValue ?? 0;
                        decimal max = decimalAttributeMetadata.MaxValue ?? 0;

                    if (decimalValue < min)
                    {
                        AddPublishError(taskOrAssignmentName, customFieldMapping, ActiveProject, "Field less than minimum value (" + min + ").", "The value of field [" + fieldMapping.ProjectDesktopField + "] is less than the minimum value of " + min + ".");
                        entity[fieldMapping.VeltebexField] = null;
                        break;
                    }
                    else if (decimalValue > max)
                    {
                        AddPublishError(taskOrAssignmentName, customFieldMapping, ActiveProject, "Field greater than maximum value (" + max + ").", "The value of field [" + fieldMapping.ProjectDesktopField + "] exceeds the maximum value of " + max + ".");
                        entity[fieldMapping.VeltebexField] = null;
                        break;
                    }
                }
                entity[fieldMapping.VeltebexField] = decimalValue;
                break;
                case Type metaDataType when metaDataType == typeof(DoubleAttributeMetadata):
                    // Null or unconvertible input becomes 0.0 before the range check.
                    double doubleValue = CastValueToType<double>(value, taskOrAssignmentName, customFieldMapping, ActiveProject);
                    if (veltebexAttributeMetadata is DoubleAttributeMetadata doubleAttributeMetadata)
                    {
                        double min = doubleAttributeMetadata.MinValue ?? 0;
                        double max = doubleAttributeMetadata.MaxValue ?? 0;

                        if (doubleValue < min)
                        {
                            AddPublishError(taskOrAssignmentName, customFieldMapping, ActiveProject, "Field less than minimum value (" + min + ").", "The value of field [" + fieldMapping.ProjectDesktopField + "] is less than the minimum value of " + min + ".");
                            entity[fieldMapping.VeltebexField] = null;
                            break;
                    }
                    else if (doubleValue > max)
                    {
                        AddPublishError(taskOrAssignmentName, customFieldMapping, ActiveProject, "Field greater than maximum value (" + max + ").", "The value of field [" + fieldMapping.ProjectDesktopField + "] exceeds the maximum value of " + max + ".");
                        entity[fieldMapping.VeltebexField] = null;
                        break;
                    }
                }
                entity[fieldMapping.VeltebexField] = doubleValue;
                break;
                case Type metaDataType when metaDataType == typeof(MoneyAttributeMetadata):
                    decimal moneyDecimal = CastValueToType<decimal>(value, taskOrAssignmentName, customFieldMapping, ActiveProject);
                    if (veltebexAttributeMetadata is MoneyAttributeMetadata moneyAttributeMetadata)
                    {
                        // The money bounds are read as double and converted to decimal so they can
                        // be compared with the decimal value. The stored value is wrapped in
                        // Money.
                        decimal min = (decimal)(moneyAttributeMetadata.MinValue ?? 0);
                        decimal max = (decimal)(moneyAttributeMetadata.MaxValue ?? 0);

                        if (moneyDecimal < min)
                        {
                            AddPublishError(taskOrAssignmentName, customFieldMapping, ActiveProject, "Field less than minimum value (" + min + ").", "The value of field [" + fieldMapping.ProjectDesktopField + "] is less than the minimum value of " + min + ".");
                            entity[fieldMapping.VeltebexField] = null;
                            break;
                    }
                    else if (moneyDecimal > max)
                    {
                        AddPublishError(taskOrAssignmentName, customFieldMapping, ActiveProject, "Field greater than maximum value (" + max + ").", "The value of field [" + fieldMapping.ProjectDesktopField + "] exceeds the maximum value of " + max + ".");
                        entity[fieldMapping.VeltebexField] = null;
                        break;
                    }
                }
                entity[fieldMapping.VeltebexField] = new Microsoft.Xrm.Sdk.Money(moneyDecimal);
                break;
                case Type metaDataType when metaDataType == typeof(BooleanAttributeMetadata):
                    // A null value, or a value that cannot convert to bool, stores false, and only
                    // a failed conversion records an error.
                    var booleanValue = CastValueToType<bool>(value, taskOrAssignmentName, customFieldMapping, ActiveProject);
                    entity[fieldMapping.VeltebexField] = booleanValue;
                    break;

                case Type metaDataType when metaDataType == typeof(PicklistAttributeMetadata):
                    // Fetches the attribute's metadata again by logical name. Because the object
                    // is already a PicklistAttributeMetadata, Convert.ChangeType returns it as is,
                    // and a null result from the lookup passes through as null.
                    PicklistAttributeMetadata picklistAttributeMetadata = CastValueToType<PicklistAttributeMetadata>(entityMetadata.Attributes.FirstOrDefault(a => a.LogicalName == fieldMapping.VeltebexField), taskOrAssignmentName, customFieldMapping, ActiveProject);
                    if (picklistAttributeMetadata == null)
                    {
                        // When no metadata is found, the attribute gets an OptionSetValue built
                        // with the parameterless constructor, and no error is recorded.
                        entity[fieldMapping.VeltebexField] = new OptionSetValue();
                        break;
                    }
                    bool optionSetValueMatched = false;
                    // Picklist matching compares the trimmed text with each option's
                    // user-localized label, ignoring case, and takes the first option that has a
                    // value. For example, " High " matches the label "high".
                    var OptionValueString = value?.ToString().Trim() ?? string.Empty;
                    foreach (OptionMetadata optionMetadata in picklistAttributeMetadata.OptionSet.Options)
                    {
                        if (optionMetadata.Label.UserLocalizedLabel.Label.Equals(OptionValueString, StringComparison.OrdinalIgnoreCase))
                        {
                            if (optionMetadata != null && optionMetadata.Value.HasValue)
                            {
                                entity[fieldMapping.VeltebexField]
                                = new OptionSetValue((int)optionMetadata.Value);
                                optionSetValueMatched = true;
                                break;
                            }
                        }
                    }

                    if (!optionSetValueMatched)
                    {
                        // Empty text clears the attribute silently. Non-empty text that matches no
                        // label also clears it, but records an error naming the text.
                        if (OptionValueString.Length > 0)
                        {
                            AddPublishError(taskOrAssignmentName, customFieldMapping, ActiveProject, "Failed to match any existing OptionSet value.", "Field [" + fieldMapping.ProjectDesktopField + "] does not match any of the expected OptionSet value/s of [" + fieldMapping.VeltebexField + "] for value (" + OptionValueString + ").");
                        }
                        entity[fieldMapping.VeltebexField] = null;
                    }
                    break;
                case Type metaDataType when metaDataType == typeof(MultiSelectPicklistAttributeMetadata):
                    // Same metadata lookup as the picklist case. If it fails, the method returns
                    // straight away and leaves the attribute unset.
                    MultiSelectPicklistAttributeMetadata multiSelectPicklistAttributeMetadata = CastValueToType<MultiSelectPicklistAttributeMetadata>(entityMetadata.Attributes.FirstOrDefault(a => a.LogicalName == fieldMapping.VeltebexField), taskOrAssignmentName, customFieldMapping, ActiveProject);
                    if (multiSelectPicklistAttributeMetadata == null)
                    {
                        return entity;
                    }
                    OptionSetValueCollection OptionValues = new OptionSetValueCollection();
                    string missedOptionsString = "";
                    // The text is split on commas, and each trimmed part is matched by label on
                    // its own. With "Red, Blue,Purple" and options Red and Blue, two values are
                    // stored and one error lists "Purple". Empty input yields one empty part,
                    // which leaves the missed list empty, so an empty collection is stored with no
                    // error.
                    string[] valueStrings = (value?.ToString() ?? string.Empty).Split(',');
                    foreach (string valueString in valueStrings)
                    {
                        bool optionSetValueFound = false;
                        foreach (OptionMetadata optionMetadata in multiSelectPicklistAttributeMetadata.OptionSet.Options)
                        {
                            Console.WriteLine(optionMetadata.Label);
                            Console.WriteLine(optionMetadata.Label.UserLocalizedLabel);
                            Console.WriteLine(optionMetadata.Label.UserLocalizedLabel.Label);
                            if (optionMetadata.Label.UserLocalizedLabel.Label.Equals(valueString.Trim(), StringComparison.OrdinalIgnoreCase))
                            {
                                if (optionMetadata != null && optionMetadata.Value.HasValue)
                                {
                                    optionSetValueFound = true;
                                    OptionValues.Add(new OptionSetValue((int)optionMetadata.Value));
                                    break;
                                }
                            }
                        }
                        if (!optionSetValueFound)
                        {
                            // Unmatched parts are joined with ", " so that a single error reports
                            // all of them.
                            if (missedOptionsString.Length > 0)
                            {
                                missedOptionsString = missedOptionsString + ", " + valueString.Trim();
                            }
                            else
                            {
                                missedOptionsString = valueString.Trim();
                            }
                        }
                    }
                    if (missedOptionsString.Length > 0)
                    {
                        AddPublishError(taskOrAssignmentName, customFieldMapping, ActiveProject, "Failed to match on one or more OptionSet values.", "Field [" + fieldMapping.ProjectDesktopField + "] does not match any of the expected OptionSet value/s of [" + fieldMapping.VeltebexField + "] for value/s (" + missedOptionsString + ").");
                    }
                    entity[fieldMapping.VeltebexField] = OptionValues;
                    break;
                // Mappings built by ValidateCustomMappings only admit the ten types handled above.
                // This branch records an unsupported-type error for any other attribute type.
                default:
                    try
                    {
#pragma warning disable S112
                        var ex = new System.Exception("No attribute type found for " + veltebexAttributeMetadata.AttributeType.ToString() + " type not handled by switch statement.");
#pragma warning restore S112
                        AddPublishError(taskOrAssignmentName, customFieldMapping, ActiveProject, "Mapping has been made to unsupported dynamics type.", "Field [" + fieldMapping.ProjectDesktopField + "] has been mapped to an unsupported dynamics type.");
                    }
                    catch (System.Exception exception)
                    {
                        AddPublishError(taskOrAssignmentName, customFieldMapping, ActiveProject, "Exception has occured.", "PublishService > CustomMappingHandler: " + exception.ToString());
                    }
                    break;
            }
            return entity;
        }

        /// <summary>
        /// Converts with Convert.ChangeType, which uses the current culture, so text such as "3,5"
        /// can parse differently on different machines. Null returns default(T) with no error, for
        /// example 0, false or null. A failed conversion records an error and also returns
        /// default(T).
        /// </summary>
        private T CastValueToType<T>(object value, string taskAssignmentName, CustomFieldMapping customFieldMapping, Project ActiveProject)
        {
            try
            {
                if (value == null)
                {
                    return default(T);
                }

                var valueAsType = (T)Convert.ChangeType(value, typeof(T));
                if (valueAsType != null)
                {
                    return valueAsType;
                }
            }
            catch (System.Exception)
            {
                AddPublishError(taskAssignmentName, customFieldMapping, ActiveProject, "Failed to cast value to type.", "Failed to cast value: " + (value?.ToString()) + " to type: " + typeof(T).FullName);
            }
            return default(T);
        }

        /// <summary>
        /// The earliest date this class writes to a date attribute. Earlier dates are raised to it,
        /// with an error. The result has DateTimeKind.Unspecified.
        /// </summary>
        public static DateTime GetCrmMinDateTime()
        {
            return new DateTime(1753, 1, 1);
        }

        /// <summary>
        /// Gives the name shown in error reports. It asks MS Project for the field constant and the
        /// field's custom alias, and falls back to the configured name when the alias is empty or
        /// any call throws.
        /// </summary>
        public string ConvertCustomFieldStringToMSProjectName(FieldMapping fieldMapping, Project ActiveProject)
        {
            PjFieldType pjFieldType = GetFieldTypeFromFieldMapping(fieldMapping);
            try
            {
                string customName = ActiveProject.Application.CustomFieldGetName(
                    (PjCustomField)ActiveProject.Application.FieldNameToFieldConstant(
                        fieldMapping.ProjectDesktopField,
                        pjFieldType
                    )
                );
                return !string.IsNullOrEmpty(customName) ? customName : fieldMapping.ProjectDesktopField;
            }
            catch (System.Exception)
            {
                return fieldMapping.ProjectDesktopField;
            }
        }

        /// <summary>
        /// Chooses the MS Project field family from the configured entity by exact match without
        /// trimming. Any other text, including a name with surrounding spaces, maps to pjProject.
        /// </summary>
        private static PjFieldType GetFieldTypeFromFieldMapping(FieldMapping fieldMapping)
        {
            return fieldMapping.Entity switch
            {
                "sensei_task" => PjFieldType.pjTask,
                "sensei_resourceassignment" => PjFieldType.pjResource,
                _ => PjFieldType.pjProject,
            };
        }

        /// <summary>
        /// Returns an empty string when the mapping has no attribute metadata, as in errors about
        /// missing fields. Otherwise it returns the attribute's user-localized display name.
        /// </summary>
        private string ConvertInternalToVeltebexDisplayName(CustomFieldMapping customFieldMapping)
        {
            if (customFieldMapping.AttributeMetadata == null)
            {
                return "";
            }

            return customFieldMapping.AttributeMetadata.DisplayName.UserLocalizedLabel.Label;
        }

        /// <summary>
        /// Each error stores the item name, the MS Project display name and the Veltebex display
        /// name. Resolving the MS Project name calls into the Project application once per recorded
        /// error.
        /// </summary>
        private void AddPublishError(string taskAssignmentName, CustomFieldMapping customFieldMapping, Project ActiveProject, string errorDescription, string errorDetails)
        {
            _publishErrors.Errors.Add(new PublishError(taskAssignmentName, ConvertCustomFieldStringToMSProjectName(customFieldMapping.FieldMapping, ActiveProject), ConvertInternalToVeltebexDisplayName(customFieldMapping), errorDescription, errorDetails));
        }

    }
}

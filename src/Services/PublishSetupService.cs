/*
 * Builds Dataverse entity records from Microsoft Project desktop tasks, resource assignments and
 * task dependencies so they can be published. SetupTask applies the custom field mappings first,
 * then the valid standard field mappings, then fixed attributes, the bucket and sprint links,
 * normalization and finally the split segments. Buckets and sprints are cached in dictionaries
 * handed in by the caller, so tasks that share a board column or sprint reuse one entity, and
 * newly built ones are added for later calls. The field-lock JSON is built once, from the first
 * task's custom-mapped attributes, and reused for later tasks on the same instance. Every public
 * method logs exceptions to ApplicationInsights and rethrows them.
 */
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Utils;
using Constants = Veltebex.AddIn.Utils.Constants;
using DataverseEntity = Microsoft.Xrm.Sdk.Entity;
using DataverseEntityReference = Microsoft.Xrm.Sdk.EntityReference;
using DataverseOptionSetValue = Microsoft.Xrm.Sdk.OptionSetValue;
using MSProject = Microsoft.Office.Interop.MSProject;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using static Veltebex.AddIn.Utils.Constants;

namespace Veltebex.AddIn.Services
{
    public class PublishSetupService : IPublishSetupService
    {
        private readonly IDataverseService dataverseService;
        private readonly ICustomMappingService customMappingService;
        /// <summary>
        /// Keyed by the board column UID read from a task; SetupBucket adds to this caller-owned
        /// dictionary, so it grows as new columns are seen.
        /// </summary>
        private readonly Dictionary<int, DataverseEntity> bucketDictionary;
        /// <summary>
        /// Keyed by sprint name; SetupSprint adds only sprints with valid dates, so later tasks in
        /// the same sprint reuse the first entity built.
        /// </summary>
        private readonly Dictionary<string, DataverseEntity> sprintDictionary;
        private readonly ProjectDesktopConfigSetting projectDesktopConfigSetting;
        private readonly string externalProjectId;
        /// <summary>
        /// Null until the first SetupTask call, then reused unchanged for every later task, even
        /// one whose custom mappings produce a different set of attributes.
        /// </summary>
        private string taskCustomFieldLock;
        /// <summary>
        /// Zero means no lock field is configured, in which case sensei_locked is written as false.
        /// </summary>
        private MSProject.PjField lockedField;


        /// <summary>
        /// Used only when custom fields are appended to the lock JSON, so that result is indented
        /// while the default string stays compact.
        /// </summary>
        private static readonly JsonSerializerOptions WriteOptions = new()
        {
            WriteIndented = true
        };

        public PublishSetupService(IDataverseService dataverseService, ICustomMappingService customMappingService, Dictionary<int, DataverseEntity> bucketDictionary, Dictionary<string, DataverseEntity> sprintDictionary, ProjectDesktopConfigSetting projectDesktopConfigSetting, string externalProjectId, MSProject.PjField lockedField)
        {
            this.dataverseService = dataverseService;
            this.customMappingService = customMappingService;
            this.bucketDictionary = bucketDictionary;
            this.sprintDictionary = sprintDictionary;
            this.projectDesktopConfigSetting = projectDesktopConfigSetting;
            this.externalProjectId = externalProjectId;
            this.lockedField = lockedField;
        }

        /// <summary>
        /// Fields are written in layers, so a later write to the same attribute replaces an earlier
        /// one: custom mappings, then standard mappings, then the fixed attributes near the end.
        /// </summary>
        public DataverseEntity SetupTask(MSProject.Task Task, Guid ConnectedProjectId, MSProject.Project ActiveProject)
        {
            try
            {
                var entity = new DataverseEntity("sensei_task");

                // Passed to Utilities.GetProperty, which reads the property named by each
                // mapping's Item2 through this runtime type.
                var taskType = Task.GetType();

                entity = customMappingService.MapCustomFields(Task, entity, ActiveProject, projectDesktopConfigSetting);

                // Must run right after custom mapping and before any standard field is added,
                // because AddCustomFieldsToFieldLock treats every attribute already on the entity
                // as a custom field.
                if (taskCustomFieldLock == null)
                {
                    taskCustomFieldLock = AddCustomFieldsToFieldLock(entity);
                }

                // Mappings not flagged ValidMapping are skipped entirely.
                var standardFieldMappings = projectDesktopConfigSetting.StandardFieldMapping.Where(item => item.ValidMapping);

                foreach (var mappingItem in standardFieldMappings)
                {
                    // Item2 of the tuple is the Project property name read below; if the field is
                    // not a key of StandardFields, data stays null and the cases that read
                    // data.Item2 throw.
                    Constants.StandardFields.TryGetValue(mappingItem.ProjectDesktopField, out Tuple<string, string> data);

                    switch (mappingItem.ProjectDesktopField)
                    {
                        case "Notes":
                            var notes = Utilities.GetProperty(Task, taskType, data.Item2) as string;
                            if (notes != null)
                            {
                                // Notes at or above the maximum length are cut to exactly the
                                // maximum; shorter notes are copied whole.
                                entity[mappingItem.VeltebexField] = notes.Length < Constants.StandardFieldMapping_ResourceNotesMax ? notes : notes.Substring(0, Constants.StandardFieldMapping_ResourceNotesMax);
                            }
                            break;
                        case "Duration":
                            var duration = Utilities.GetProperty(Task, taskType, data.Item2);
                            if (duration != null && duration is int)
                            {
                                // Example: 960 minutes / 60 = 16 hours, / 8 = 2 days. A value not
                                // boxed as an int is skipped.
                                entity[mappingItem.VeltebexField] = (Convert.ToDecimal(duration) / 60) / 8; // Minutes to Days, 8 hours in a Day
                            }
                            break;
                        case "Deadline":
                            var deadline = Utilities.GetProperty(Task, taskType, data.Item2);
                            if (deadline != null && deadline is DateTime)
                            {
                                entity[mappingItem.VeltebexField] = deadline;
                            }
                            break;
                        case "Task Type":
                            // The cast throws if the property is null or not an int; a value
                            // missing from TaskType leaves taskTypeId at 0, and option 0 is still
                            // written.
                            Constants.TaskType.TryGetValue((int)Utilities.GetProperty(Task, taskType, data.Item2), out int taskTypeId);
                            entity[mappingItem.VeltebexField] = new DataverseOptionSetValue(taskTypeId);
                            break;
                        case "Schedule Mode":
                            // Same pattern keyed by a bool: the property must be a bool, and an
                            // unmatched key writes option 0.
                            Constants.ScheduleMode.TryGetValue((bool)Utilities.GetProperty(Task, taskType, data.Item2), out int scheduleModeId);
                            entity[mappingItem.VeltebexField] = new DataverseOptionSetValue(scheduleModeId);
                            break;
                        // Resource fields are filled per assignment in SetupResourceAssignment,
                        // not on the task entity.
                        case "Resource Name":
                            // This latest design is to handle resources.
                            break;
                        case "Resource Units":
                            // This latest design is to handle resources.
                            break;
                        default:
                            // The target attribute's type follows the runtime type of the value;
                            // values of any other type, such as an int, are skipped without error.
                            var prop = Utilities.GetProperty(Task, taskType, data.Item2);
                            if (prop != null)
                            {
                                switch (prop)
                                {
                                    case string: entity[mappingItem.VeltebexField] = prop as string; break;
                                    case bool: entity[mappingItem.VeltebexField] = (bool)prop; break;
                                    // Example: 480 minutes of work becomes 8 hours.
                                    case double: entity[mappingItem.VeltebexField] = Convert.ToDecimal((double)prop) / 60; break; // Minutes to Hours
                                    case DateTime:
                                        DateTime tmpDate = (DateTime)prop;
                                        // Start and finish are also copied to a second attribute
                                        // with "datetime" appended, such as
                                        // sensei_taskstartdatetime.
                                        if (mappingItem.VeltebexField == "sensei_taskstart" || mappingItem.VeltebexField == "sensei_taskfinish")
                                        {
                                            entity[mappingItem.VeltebexField] = tmpDate;
                                            entity[mappingItem.VeltebexField + "datetime"] = tmpDate;
                                        }
                                        else
                                        {
                                            entity[mappingItem.VeltebexField] = tmpDate;
                                        }
                                        break;
                                }
                            }
                            break;
                    }
                }

                // These fixed attributes are written after the mapping loop, so they replace any
                // mapping that targets the same attribute name.
                entity["sensei_project"] = new DataverseEntityReference("sensei_project", ConnectedProjectId);
                // Remaining work in minutes becomes hours: 90 becomes 1.5.
                entity["sensei_effortremainingoverride"] = Convert.ToDecimal(Task.RemainingWork) / 60; //Minutes to hours
                entity["sensei_percentcomplete"] = (int)Task.PercentComplete;
                entity["sensei_fieldlock"] = taskCustomFieldLock;
                entity["sensei_originofchange"] = "SenseiSync";
                entity["sensei_externalprojectid"] = externalProjectId;
                entity["sensei_index"] = Task.ID;
                // The configured lock field is read through GetField and converted by
                // Utilities.ToBool.
                entity["sensei_locked"] = lockedField == 0 ? false : Veltebex.AddIn.Utils.Utilities.ToBool(Task.GetField(lockedField));

                var bucketEntity = SetupBucket(Task, ConnectedProjectId);

                if (bucketEntity != null)
                {
                    // The bucket is linked by its external id, the board column UID as text, not
                    // by an entity reference.
                    entity["sensei_bucket"] = bucketEntity.GetAttributeValue<string>("sensei_externalid");
                }

                var sprintEntity = SetupSprint(Task, ConnectedProjectId);

                if (sprintEntity != null)
                {
                    // The sprint is linked by name; a sprint rejected for bad dates leaves this
                    // attribute unset.
                    entity["sensei_sprint"] = sprintEntity.GetAttributeValue<string>("sensei_name");
                }

                // Normalization runs before segments are attached, so sensei_segments is not part
                // of what it processes.
                entity = EntityDelta.NormalizeEntity(dataverseService.OrgService, entity);

                // Attaches segments last, and only for tasks split into more than one part.
                SetupSegments(Task, entity);

                return entity;
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(MethodBase.GetCurrentMethod().ReflectedType.Name, MethodBase.GetCurrentMethod().Name, ex);

                throw;
            }
        }

        /// <summary>
        /// Returns null when no mapping's LocalResourceGuid matches the assignment's resource, so
        /// callers must handle null; otherwise only the Resource Name and Resource Units standard
        /// mappings are applied.
        /// </summary>
        public DataverseEntity SetupResourceAssignment(MSProject.Assignment Assignment, IEnumerable<ResourceMapping> ResourceMappings)
        {
            try
            {
                var entity = new DataverseEntity("sensei_resourceassignment");

                var assignmentType = Assignment.GetType();

                var resourceMappings = ResourceMappings.Where(mapping => mapping.LocalResourceGuid == Assignment.ResourceGuid);

                if (resourceMappings.Any())
                {
                    var standardFieldMappings = projectDesktopConfigSetting.StandardFieldMapping.Where(item => item.ValidMapping);

                    foreach (var mappingItem in standardFieldMappings)
                    {
                        Constants.StandardFields.TryGetValue(mappingItem.ProjectDesktopField, out Tuple<string, string> data);

                        switch (mappingItem.ProjectDesktopField)
                        {
                            case "Resource Name":
                                var resourceMapping = resourceMappings.FirstOrDefault();
                                // If several mappings match, only the first is used; it prefers
                                // the remote GUID over the local one, and the Guid constructor
                                // throws if the chosen text is not a valid GUID.
                                var guid = new Guid(resourceMapping?.RemoteResourceGuid ?? resourceMapping?.LocalResourceGuid);
                                entity[mappingItem.VeltebexField] = new Microsoft.Xrm.Sdk.EntityReference("sensei_bookableresource", guid);
                                break;
                            case "Resource Units":

                                var units = Utilities.GetProperty(Assignment, assignmentType, data.Item2);
                                if (units != null && units is double)
                                {
                                    // Units arrive as a fraction, so 0.5 becomes 50 and 1.0
                                    // becomes 100.
                                    entity[mappingItem.VeltebexField] = Convert.ToDecimal((double)units) * 100; // Decimal to Percentage
                                }

                                break;
                        }
                    }
                }
                else
                {
                    return null;
                }

                // The assignment's own GUID is written whether or not any standard mapping
                // applied.
                entity["sensei_externalassignmentid"] = Assignment.Guid;

                return entity;
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(MethodBase.GetCurrentMethod().ReflectedType.Name, MethodBase.GetCurrentMethod().Name, ex);

                throw;
            }
        }

        /// <summary>
        /// Returns an entity linking SuccessorUniqueId to this task's UniqueID, or null for a task
        /// from a subproject, an inactive task, or a task from another project.
        /// </summary>
        public DataverseEntity SetupTaskDependency(MSProject.Task Task, int SuccessorUniqueId, MSProject.Task SuccessorTask, string CurrentProject)
        {
            try
            {
                // Exclude unimportant tasks
                bool IsExternalTask = Task.Subproject != string.Empty;
                if (IsExternalTask || !Task.Active || CurrentProject != Task.Project)
                    return null;

                // int.MinValue marks that no link was found; if several dependencies come from
                // this task, the last one in the loop wins.
                int taskDependencyTypeValue = int.MinValue;
                foreach (MSProject.TaskDependency taskDependency in SuccessorTask.TaskDependencies)
                {
                    if (Task.UniqueID == taskDependency.From.UniqueID)
                    {
                        taskDependencyTypeValue = (int)taskDependency.Type;
                    }
                }

                if (taskDependencyTypeValue != int.MinValue)
                {
                    // A type value missing from DependencyType writes option 0.
                    Constants.DependencyType.TryGetValue(taskDependencyTypeValue, out int value);

                    return new DataverseEntity("sensei_taskdependency")
                    {
                        ["sensei_task"] = SuccessorUniqueId,
                        ["sensei_taskdependency"] = Task.UniqueID,
                        ["sensei_type"] = new DataverseOptionSetValue(value)
                    };
                }
                else
                {
                    // Reached when the successor has no dependency from this task; the catch below
                    // logs it and rethrows it to the caller.
                    throw new Exception("Unable to find the Dependency type");
                }
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(MethodBase.GetCurrentMethod().ReflectedType.Name, MethodBase.GetCurrentMethod().Name, ex);

                throw;
            }
        }

        /// <summary>
        /// Appends every attribute name on the entity to the default "value" array; with no
        /// attributes the compact default string is returned as is. Duplicates are kept, so a
        /// custom-mapped attribute whose name is already a default appears twice.
        /// </summary>
        private string AddCustomFieldsToFieldLock(DataverseEntity task)
        {
            var localDefaultLock = "{\"value\":[\"sensei_duration\",\"sensei_percentcomplete\",\"sensei_effort\",\"sensei_effortcompleted\",\"sensei_effortremainingoverride\",\"sensei_index\",\"sensei_milestone\",\"sensei_name\",\"sensei_summary\",\"sensei_taskfinish\",\"sensei_taskstart\",\"sensei_locked\",\"sensei_tasktype\",\"sensei_tasknumber\",\"sensei_notes\"]}";

            var customFields = task.Attributes.Keys.ToArray();

            if (customFields.Length > 0)
            {
                var fieldLocks = JsonSerializer.Deserialize<Dictionary<string, List<string>>>(localDefaultLock);

                foreach (var key in customFields)
                {
                    fieldLocks["value"].Add(key);
                }

                localDefaultLock = JsonSerializer.Serialize(fieldLocks, WriteOptions);
            }

            return localDefaultLock;
        }

        private DataverseEntity SetupBucket(MSProject.Task task, Guid connectedProjectId)
        {
            try
            {
                // Board properties are bound at runtime through dynamic; a failed binding throws,
                // and the catch logs and rethrows it.
                dynamic boardTask = task;
                if (boardTask != null && boardTask.BoardColumnUid != null)
                {
                    DataverseEntity bucketEntity = null;
                    // A cached bucket is returned unchanged, so a later task cannot update its
                    // name or order.
                    bucketDictionary.TryGetValue(boardTask.BoardColumnUid, out bucketEntity);

                    if (bucketEntity != null)
                    {
                        return bucketEntity;
                    }

                    // Name comes from the board status, order from the column id, and external id
                    // from the UID as text.
                    bucketEntity = new DataverseEntity("sensei_bucket")
                    {
                        ["sensei_name"] = boardTask.TaskBoardStatus,
                        ["sensei_project"] = new DataverseEntityReference("sensei_project", connectedProjectId),
                        ["sensei_externalid"] = Convert.ToString(boardTask.BoardColumnUid),
                        ["sensei_order"] = Convert.ToDecimal(boardTask.BoardColumnId)
                    };

                    // Cached so the next task in the same column reuses this entity instead of
                    // building another.
                    bucketDictionary.Add(boardTask.BoardColumnUid, bucketEntity);

                    return bucketEntity;
                }

                return null;
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(MethodBase.GetCurrentMethod().ReflectedType.Name, MethodBase.GetCurrentMethod().Name, ex);

                throw;
            }
        }

        private DataverseEntity SetupSprint(MSProject.Task task, Guid connectedProjectId)
        {
            try
            {
                dynamic sprintTask = task;

                // Null, empty and "No Sprint" all mean the task has no sprint.
                if (sprintTask != null && sprintTask.Sprint != null && sprintTask.Sprint != string.Empty && sprintTask.Sprint != "No Sprint")
                {
                    DataverseEntity sprintEntity = null;
                    sprintDictionary.TryGetValue(sprintTask.Sprint, out sprintEntity);

                    if (sprintEntity != null)
                    {
                        return sprintEntity;
                    }

                    object rawStart = sprintTask.SprintStart;
                    object rawEnd = sprintTask.SprintFinish;
                    string sprintName = sprintTask.Sprint.ToString();

                    // A sprint with an unusable start or finish, or one finishing before it
                    // starts, is neither created nor cached, so every later task in it repeats
                    // this check and also gets null.
                    if (!TryGetValidDate(rawStart, out var start) || !TryGetValidDate(rawEnd, out var end) || end < start)
                    {
                        return null;
                    }

                    sprintEntity = new DataverseEntity("sensei_sprint")
                    {
                        ["sensei_name"] = sprintName,
                        ["sensei_project"] = new DataverseEntityReference("sensei_project", connectedProjectId),
                        ["sensei_start"] = start,
                        ["sensei_finish"] = end
                    };

                    sprintDictionary.Add(sprintTask.Sprint, sprintEntity);

                    return sprintEntity;
                }

                return null;
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(MethodBase.GetCurrentMethod().ReflectedType.Name, MethodBase.GetCurrentMethod().Name, ex);

                throw;
            }
        }

        /// <summary>
        /// Accepts a DateTime or text that parses as a date, rejecting null, blank, "NA", "0",
        /// DateTime.MinValue and any year before 1900, so 1899-12-31 fails; date may still be set
        /// when false is returned.
        /// </summary>
        private bool TryGetValidDate(object value, out DateTime date)
        {
            date = default;

            if (value == null)
            {
                return false;
            }

            if (value is DateTime dt)
            {
                date = dt;
                return date != DateTime.MinValue && date.Year >= 1900;
            }

            var str = value.ToString();

            if (string.IsNullOrWhiteSpace(str) || str == "NA" || str == "0")
            {
                return false;
            }

            // This handles things like "10/14/2025" or "2025-10-14"
            return DateTime.TryParse(str, out date) && date.Year >= 1900;
        }
        /// <summary>
        /// Each split part becomes a segment whose start is its day at midnight with a Z suffix and
        /// whose Duration counts days inclusively, so a part from the 3rd to the 5th gives 3; times
        /// of day are dropped.
        /// </summary>
        private void SetupSegments(MSProject.Task task, DataverseEntity entity)
        {
            // A task with a single part is not split, so sensei_segments is not written for it.
            if (task.SplitParts.Count > 1)
            {
                var segments = new List<Segment>();

                foreach (MSProject.SplitPart part in task.SplitParts)
                {
                    DateTime startDate = part.Start;
                    DateTime endDate = part.Finish;

                    var segment = new Segment
                    {
                        StartDate = startDate.Date.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                        Duration = (endDate.Date - startDate.Date).Days + 1
                    };

                    segments.Add(segment);
                }

                // The whole array is stored as one serialized value in a single attribute.
                entity["sensei_segments"] = Utilities.Serialize<Segment[]>(segments.ToArray());
            }
        }
    }
}

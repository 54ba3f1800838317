/*
 * Turns the active Microsoft Project plan into Dataverse entities and publishes them to the
 * connected project in a fixed sequence of stages, reporting each stage to a progress service.
 * InitializeServices must run before ExecuteTaskAsync. It sets the progress service, builds the
 * setup, mapping and currency helpers, and loads the Mapping that ProcessTasks reads.
 * ExecuteTaskAsync checks currency and link status, then calls ProcessTasks to fill the shared
 * dictionaries keyed by task UniqueID. It passes those dictionaries to the task, assignment and
 * dependency services, then updates project details and the last sync date and uploads the file.
 * Stage timings go into DataCache.Instance.PublishMetrics and a telemetry event, and the method
 * returns the custom mapping errors, or null when the project is no longer linked.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Utils;
using Microsoft.Xrm.Sdk;
using PjField = Microsoft.Office.Interop.MSProject.PjField;
using PjFieldType = Microsoft.Office.Interop.MSProject.PjFieldType;

namespace Veltebex.AddIn.Services
{
    /// <summary>
    /// An instance holds one run's data, since nothing here clears the dictionaries; a second
    /// ProcessTasks call on the same instance would hit existing UniqueID keys in
    /// entityDictionary.Add and throw ArgumentException.
    /// </summary>
    public class PublishService: ITaskService
    {
        public IDataverseService DataverseService;
        /// <summary>
        /// Progress stages keyed by their stage id constants; the whole dictionary is handed to the
        /// progress service in InitializeServices.
        /// </summary>
        private readonly Dictionary<int, ProcessTask> taskDictionary;
        /// <summary>
        /// One task entity per qualifying Microsoft Project task, keyed by UniqueID; filled by
        /// ProcessTasks and read by the task, assignment and dependency services.
        /// </summary>
        private readonly Dictionary<int, Entity> entityDictionary;
        /// <summary>
        /// Assignment entities per task UniqueID; a key exists only once at least one non-null
        /// assignment entity was produced for that task.
        /// </summary>
        private readonly Dictionary<int, List<Entity>> resourceDictionary;
        /// <summary>
        /// These dictionaries are passed to PublishSetupService and later to CreateTasks, so both
        /// work on the same instances.
        /// </summary>
        private readonly Dictionary<int, Entity> bucketDictionary;
        private readonly Dictionary<string, Entity> sprintDictionary;
        /// <summary>
        /// Int-to-Guid map shared by CreateTasks and both resource assignment calls; its
        /// concurrency level follows the service client's recommended parallelism, with an initial
        /// capacity of 300.
        /// </summary>
        private readonly ConcurrentDictionary<int, Guid> taskAssociation;
        /// <summary>
        /// Only non-null dependency entities from ProcessTasks are stored, and
        /// CreateTaskDependencies receives them as a list.
        /// </summary>
        private readonly List<Entity> taskDependencies;
        private readonly string externalProjectId;
        /// <summary>
        /// When true, the currency mismatch and unlinked-project paths skip message boxes and
        /// report through progress stages instead.
        /// </summary>
        private readonly bool _headless;

        private IProgressService _progressService;
        private IProjectUpdateService projectUpdateService;
        private IProjectUploadService projectUploadService;
        private ITaskDependencyService taskDependencyService;
        private IResourceAssignmentService resourceAssignmentService;
        private IPublishTaskService publishTaskService;
        private IPublishSetupService publishSetupService;
        private ICurrencyService currencyService;
        private ProjectDesktopConfigSetting projectDesktopConfigSetting;
        /// <summary>
        /// Set at the start of ExecuteTaskAsync and polled in ProcessTasks; before that it is the
        /// default token, which never signals.
        /// </summary>
        private CancellationToken cancellationToken;
        public IResourceMappingService ResourceMappingService { get; private set; }
        private CustomMappingService customMappingService;

        /// <summary>
        /// Only stores inputs and registers the publish stages; all services that need
        /// configuration or the token are created later.
        /// </summary>
        public PublishService(IDataverseService dataverseService, string projectId, bool headless = false)
        {
            _headless = headless;
            DataverseService = dataverseService;
            externalProjectId = projectId;
            entityDictionary = new Dictionary<int, Entity>();
            resourceDictionary = new Dictionary<int, List<Entity>>();
            bucketDictionary = new Dictionary<int, Entity>();
            sprintDictionary = new Dictionary<string, Entity>();
            taskDependencies = new List<Entity>();
            // The ConcurrentDictionary constructor throws if the concurrency level is below 1, so
            // the service client must report a positive value.
            taskAssociation = new ConcurrentDictionary<int, Guid>(dataverseService.ServiceClient.RecommendedDegreesOfParallelism, 300);
            // Twelve stages start as Awaiting; the collection initializer calls Add, so the stage
            // id constants must be distinct or construction throws.
            taskDictionary = new Dictionary<int, ProcessTask>
            {
                {Constants.PublishService_MPPProcessId, new ProcessTask {Id=Constants.PublishService_MPPProcessId, Name=Properties.Resources.PublishService_ProcessTask_ProcessTasks, Operation=ProcessTaskOperation.Add, Status=Properties.Resources.PublishService_Status_Awaiting}},
                {Constants.PublishService_TaskDeltaProcessId, new ProcessTask {Id=Constants.PublishService_TaskDeltaProcessId, Name=Properties.Resources.PublishService_ProcessTask_PublishTasksDeltas, Operation=ProcessTaskOperation.Add, Status=Properties.Resources.PublishService_Status_Awaiting}},
                {Constants.PublishService_TaskProcessId, new ProcessTask {Id=Constants.PublishService_TaskProcessId, Name=Properties.Resources.PublishService_ProcessTask_PublishTasks, Operation=ProcessTaskOperation.Add, Status=Properties.Resources.PublishService_Status_Awaiting}},
                {Constants.PublishService_TaskAssociationsId, new ProcessTask {Id=Constants.PublishService_TaskAssociationsId, Name=Properties.Resources.PublishService_ProcessTask_PublishTaskAssociations, Operation=ProcessTaskOperation.Add, Status=Properties.Resources.PublishService_Status_Awaiting}},
                {Constants.PublishService_AssignmentDeltaProcessId, new ProcessTask {Id=Constants.PublishService_AssignmentDeltaProcessId, Name=Properties.Resources.PublishService_ProcessTask_PublishResourcesDeltas, Operation=ProcessTaskOperation.Add, Status=Properties.Resources.PublishService_Status_Awaiting}},
                {Constants.PublishService_ResourceProcessId, new ProcessTask {Id=Constants.PublishService_ResourceProcessId, Name=Properties.Resources.PublishService_ProcessTask_PublishResources, Operation=ProcessTaskOperation.Add, Status=Properties.Resources.PublishService_Status_Awaiting}},
                {Constants.PublishService_ResourceAssignmentTaskAssociationsId, new ProcessTask {Id=Constants.PublishService_ResourceAssignmentTaskAssociationsId, Name=Properties.Resources.PublishService_ProcessTask_PublishResourceAssignmentTaskAssociations, Operation=ProcessTaskOperation.Add, Status=Properties.Resources.PublishService_Status_Awaiting}},
                {Constants.PublishService_DependencyDeltaProcessId, new ProcessTask {Id=Constants.PublishService_DependencyDeltaProcessId, Name=Properties.Resources.PublishService_ProcessTask_PublishTasksDependenciesDeltas, Operation=ProcessTaskOperation.Add, Status=Properties.Resources.PublishService_Status_Awaiting}},
                {Constants.PublishService_DependencyProcessId, new ProcessTask {Id=Constants.PublishService_DependencyProcessId, Name=Properties.Resources.PublishService_ProcessTask_PublishTaskDependencies, Operation=ProcessTaskOperation.Add, Status=Properties.Resources.PublishService_Status_Awaiting}},
                {Constants.PublishService_UpdateProjectDetailsProcessId, new ProcessTask {Id=Constants.PublishService_UpdateProjectDetailsProcessId, Name=Properties.Resources.PublishService_ProcessTask_UpdateProjectDetails, Operation=ProcessTaskOperation.Add, Status=Properties.Resources.PublishService_Status_Awaiting}},
                {Constants.PublishService_UpdateLastSyncDate, new ProcessTask {Id=Constants.PublishService_UpdateLastSyncDate, Name=Properties.Resources.PublishService_ProcessTask_PublishLastSync, Operation=ProcessTaskOperation.Add, Status=Properties.Resources.PublishService_Status_Awaiting}},
                {Constants.PublishService_UploadFile, new ProcessTask {Id=Constants.PublishService_UploadFile, Name=Properties.Resources.PublishService_ProcessTask_PublishMPP, Operation=ProcessTaskOperation.Add, Status=Properties.Resources.PublishService_Status_Awaiting}},
            };
        }

        /// <summary>
        /// Order matters: the desktop config must be loaded before custom mappings are validated
        /// and before PublishSetupService is built, because both receive it.
        /// </summary>
        public async Task InitializeServices(IProgressService progressService, bool fuzzyMatch = false)
        {
            //Get the default locked field. Do in a try catch because this isn't in all projects and throws error if not present
            PjField lockedField;
            // FieldNameToFieldConstant throws when the project has no field named Locked, so the
            // catch falls back to 0 and PublishSetupService receives that value.
            try
            {
                lockedField = Globals.VeltebexAddIn.Application.FieldNameToFieldConstant("Locked", PjFieldType.pjTask);
            }
            catch {
                lockedField = 0;
            }
           
            _progressService = progressService;
            // The progress service receives the stage dictionary here, so its stages exist before
            // ExecuteTaskAsync calls SetupTasks.
            _progressService.UpdateTaskDictionary(taskDictionary);
            projectUploadService = new ProjectUploadService(DataverseService, progressService);
            projectDesktopConfigSetting = await new BusinessValidationService(DataverseService).GetProjectDesktopConfig();
            currencyService = new CurrencyService(DataverseService);
            // ExecuteTaskAsync returns the GetPublishErrors result of this same instance at the
            // end of a run.
            customMappingService = new CustomMappingService(CustomMappingService.GenerateEntityMetadataDict(this));
            customMappingService.ValidateCustomMappings(Globals.VeltebexAddIn.Application.ActiveProject, projectDesktopConfigSetting);
            publishSetupService = new PublishSetupService(DataverseService, customMappingService, bucketDictionary, sprintDictionary, projectDesktopConfigSetting, externalProjectId, lockedField);
            ResourceMappingService = new ResourceMappingService(DataverseService);
            // Only Item1 of the returned tuple is used, both for the fuzzy-match report and as
            // Mapping.
            var mappings = await ResourceMappingService.LoadRemoteResourceMappings(fuzzyMatch);
            if (fuzzyMatch)
            {
                // can't do nested renders - processing bar must complete before further messages can render
                var serialize = Utilities.Serialize(mappings.Item1);
                var task = new ProcessTask
                {
                    Id=Constants.PublishService_HeadlessFuzzyMatchId,
                    Name=Properties.Resources.PublishService_ProcessTask_HeadlessFuzzyMatch,
                    Operation=ProcessTaskOperation.Add, 
                    Status=Properties.Resources.PublishService_Status_Processing
                };
                progressService.UpdateProgressBars(task, serialize, Properties.Resources.PublishService_Status_Completed, 100, false);
            }
            // ProcessTasks dereferences Mapping.ResourceMappings, so calling it before this
            // assignment throws NullReferenceException.
            Mapping = mappings.Item1;
        }
        
        /// <summary>
        /// The update, dependency, assignment and task services are built here rather than in
        /// InitializeServices, because each takes this run's cancellation token.
        /// </summary>
        public async Task<Error<PublishError>> ExecuteTaskAsync(CancellationToken cancellationToken, Action onCloseButtonOnClick)
        {
            this.cancellationToken = cancellationToken;
            projectUpdateService = new ProjectUpdateService(_progressService, DataverseService, externalProjectId, cancellationToken);
            taskDependencyService = new TaskDependencyService(_progressService, DataverseService, cancellationToken);
            resourceAssignmentService = new ResourceAssignmentService(_progressService, DataverseService, cancellationToken);
            publishTaskService = new PublishTaskService(_progressService, DataverseService, projectDesktopConfigSetting, cancellationToken);
            _progressService.SetupTasks();
            // The metrics dictionary is replaced each run; every metric below uses Add, so each
            // key can be recorded only once per run.
            DataCache.Instance.PublishMetrics = new Dictionary<string, double>();

            var activeProject = Globals.VeltebexAddIn.Application.ActiveProject;
            // This document property is later parsed with new Guid, which throws FormatException
            // when the value is not a GUID.
            var connectedProjectId = Utilities.ReadDocumentProperty("ConnectedProjectId", activeProject);

            //Check the currency of remote server vs MS Project instance
            var (isAligned, currency) = await currencyService.IsCurrencyAligned(connectedProjectId, activeProject);
            if (!isAligned)
            {
                // Headless runs align the local currency without asking and log the step as a
                // completed progress stage.
                if (_headless)
                {
                    currencyService.AlignLocalCurrency(currency, activeProject);
                    var task = new ProcessTask
                    {
                        Id=Constants.PublishService_CurrencyAlignmentId, 
                        Name=Properties.Resources.PublishService_ProcessTask_AlignCurrency, 
                        Operation=ProcessTaskOperation.Add, 
                        Status=Properties.Resources.PublishService_Status_Processing
                    };
                    _progressService.UpdateProgressBars(task, Properties.Resources.PublishService_ProcessTask_AlignCurrency, Properties.Resources.PublishService_Status_Completed,100,false);
                }
                else
                {
                    // The prompt is given the remote ISO currency code from the aliased query
                    // column and the local project's code; the first callback aligns the local
                    // currency, the second closes the window.
                    await currencyService.ProcessCurrencyMismatch(Properties.Resources.CurrencyCheck_PublishAction, Properties.Resources.CurrencyCheck_LinkAction,
                        (string)currency.GetAttributeValue<AliasedValue>("Currency.isocurrencycode").Value, Globals.VeltebexAddIn.Application.ActiveProject.CurrencyCode,
                        async () =>
                        {
                            currencyService.AlignLocalCurrency(currency, activeProject);
                        }, () => {
                            onCloseButtonOnClick?.Invoke();
                        });
                }
            }

            // If Dataverse reports the project as unlinked, no publish stage runs; both branches
            // end by returning null rather than an error set.
            if (!await DataverseService.IsProjectLinked(new Guid(connectedProjectId)))
            {
                if (!_headless)
                {
                    //Dataverse returned not linked, user cannot publish to this project. Report error to user.
                    Utilities.ResourceMessageBoxHandler("ConnectionService_ProjectUnlinked", 
                        MessageBoxButtons.OK);
                    // Interactive runs tell the user and clear the local link state before closing
                    // the window.
                    Utilities.CleanUpServerSideUnlink();
                    onCloseButtonOnClick?.Invoke();
                }
                else
                {
                    // Headless runs cannot show dialogs, so the unlink is recorded as a telemetry
                    // event and a completed progress stage.
                    ApplicationInsights.TrackEvent("HeadlessPublish_ProjectUnlinked", Utilities.GetLinkedProjectDictionary());
                    var task = new ProcessTask
                    {
                        Id=Constants.PublishService_HeadlessProjectUnlinkId,
                        Name=Properties.Resources.PublishService_ProcessTask_HeadlessProjectUnlinked, 
                        Operation=ProcessTaskOperation.Add, 
                        Status=Properties.Resources.PublishService_Status_Processing
                    };
                    _progressService.UpdateProgressBars(task, Properties.Resources.PublishService_ProcessTask_HeadlessProjectUnlinked,
                        Properties.Resources.PublishService_Status_Completed, 100, false);
                }

                return null;
            }

            // ProcessTasks runs synchronously and fills entityDictionary, resourceDictionary and
            // taskDependencies before any remote call uses them.
            var (processTaskRuntime, _) = Utilities.MeasureRuntime(ProcessTasks);
            DataCache.Instance.PublishMetrics.Add("Processing Tasks (Seconds)", processTaskRuntime);
            DataCache.Instance.PublishMetrics.Add("Total Tasks", entityDictionary.Count);

            // Each measured call takes the previous total as its second argument and returns the
            // stage time plus an updated total. Tasks are created first because the assignment
            // calls below also receive taskAssociation.
            var (createTasksRuntime, taskTotalRuntime, createdTasks) = await Utilities.MeasureRuntimeAsync(() => publishTaskService.CreateTasks(entityDictionary, bucketDictionary, sprintDictionary, taskAssociation, activeProject), processTaskRuntime);
            DataCache.Instance.PublishMetrics.Add("Creating Tasks (Seconds)", createTasksRuntime);
            (createTasksRuntime, taskTotalRuntime) = await Utilities.MeasureRuntimeAsync(() => publishTaskService.UpdateTaskAssociations(createdTasks), taskTotalRuntime);
            DataCache.Instance.PublishMetrics.Add("Updating Task Associations (Seconds)", createTasksRuntime);

            // Assignments are built from resourceDictionary and placed against tasks through
            // entityDictionary and taskAssociation, after the tasks have been created.
            var (createAssignmentsRuntime, assignmentTotalRuntime, createdAssignments) = await Utilities.MeasureRuntimeAsync(() => resourceAssignmentService.CreateResourceAssignments(resourceDictionary, entityDictionary, taskAssociation, activeProject), taskTotalRuntime);
            DataCache.Instance.PublishMetrics.Add("Creating Resource Assignments (Seconds)", createAssignmentsRuntime);
            (createAssignmentsRuntime, assignmentTotalRuntime)= await Utilities.MeasureRuntimeAsync(() => resourceAssignmentService.UpdateResourceTaskAssociations(createdAssignments, entityDictionary, taskAssociation, activeProject), assignmentTotalRuntime);
            DataCache.Instance.PublishMetrics.Add("Updating Resource Assignment Task Associations (Seconds)", createAssignmentsRuntime);

            (createAssignmentsRuntime, assignmentTotalRuntime) = await Utilities.MeasureRuntimeAsync(() => taskDependencyService.CreateTaskDependencies(taskDependencies, entityDictionary, new Guid(connectedProjectId)), assignmentTotalRuntime);
            DataCache.Instance.PublishMetrics.Add("Creating Task Dependencies (Seconds)", createAssignmentsRuntime);

            (createAssignmentsRuntime, assignmentTotalRuntime)= await Utilities.MeasureRuntimeAsync(projectUpdateService.UpdateProjectDetails, assignmentTotalRuntime);
            DataCache.Instance.PublishMetrics.Add("Updating Project Details (Seconds)", createAssignmentsRuntime);
            (createAssignmentsRuntime, assignmentTotalRuntime) = await Utilities.MeasureRuntimeAsync(projectUpdateService.UpdateLastSyncDate, assignmentTotalRuntime);
            // The chained total logged as the overall run time is the one taken after
            // UpdateLastSyncDate, so the file upload below is not counted in it.
            DataCache.Instance.PublishMetrics.Add("Publish Run Time (Seconds)", assignmentTotalRuntime);

            (createAssignmentsRuntime, assignmentTotalRuntime) = Utilities.MeasureRuntime(projectUploadService.UploadProjectFile, assignmentTotalRuntime);
            DataCache.Instance.PublishMetrics.Add("Uploading MPP to Veltebex(Seconds)", createAssignmentsRuntime);
            // The event name separates headless from interactive runs, and all collected metrics
            // are attached.
            ApplicationInsights.TrackEvent(_headless ? "Publish_Headless" : "Publish", Utilities.GetLinkedProjectDictionary(), DataCache.Instance.PublishMetrics);
            ProjectController pc = Globals.VeltebexAddIn.GetProjectController(activeProject);
            var projectId = Utilities.ReadDocumentProperty("ProjectId", activeProject);
            var project = pc.DataverseService.GetProjectInfo(projectId);
            string regarding = string.Empty;
            if (project != null)
                regarding = project.GetAttributeValue<EntityReference>("sensei_project").Name;
 
            // A run that reaches the end returns the custom mapping errors; the caller must also
            // handle the null returned for an unlinked project.
            return customMappingService.GetPublishErrors();
        }

        /// <summary>
        /// The filter must match the one in ProcessTasks, because this count is the denominator of
        /// its progress percentage. Blank rows show up as null entries in the Tasks collection.
        /// </summary>
        public static int GetPrimaryTaskCount(string currentProject)
        {
            //Get count of primary and below tasks
            return Globals.VeltebexAddIn.Application.ActiveProject.Tasks.Cast<Microsoft.Office.Interop.MSProject.Task>().Count(task => task != null && task.Subproject == string.Empty && task.Active && task.Project == currentProject);
        }

        /// <summary>
        /// Set by InitializeServices from the loaded remote resource mappings; ProcessTasks reads
        /// its ResourceMappings.
        /// </summary>
        public Config Mapping { get; private set; }

        public void ProcessTasks() 
        {
            
            // Marks the task-processing stage as processing and returns the ProcessTask used for
            // every progress update in the loop.
            var task = _progressService.InitialiseProcessTask(Constants.PublishService_MPPProcessId, Properties.Resources.PublishService_Status_Processing);
            var activeProject = Globals.VeltebexAddIn.Application.ActiveProject;
            string currentProject = activeProject.Project;
            var connectedProjectId = new Guid(Utilities.ReadDocumentProperty("ConnectedProjectId", activeProject));
            // Only mappings that have a remote resource Guid are offered to
            // SetupResourceAssignment; the query is deferred and is re-evaluated each time it is
            // enumerated.
            var mappedResources = Mapping.ResourceMappings.Where(mapping => mapping.RemoteResourceGuid != null);
            var primaryTasksCount = GetPrimaryTaskCount(currentProject);
            var primaryTasks = 0;
            foreach (Microsoft.Office.Interop.MSProject.Task activeTask in activeProject.Tasks)
            {
                // ThrowIfCancellationRequested raises OperationCanceledException, which leaves
                // ProcessTasks and ExecuteTaskAsync before any remote writes start.
                if (cancellationToken.IsCancellationRequested)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }
                
                //Find Tasks to see if to be created/updated
                if (!(activeTask == null || activeTask.Subproject != string.Empty || !activeTask.Active ||
                      currentProject != activeTask.Project))
                {
                    primaryTasks++;
                    var taskEntity = publishSetupService.SetupTask(activeTask, connectedProjectId, activeProject);
                    // UniqueID is the key every later stage uses to find this task's entity; a
                    // repeated key throws here.
                    entityDictionary.Add(activeTask.UniqueID, taskEntity);

                    // The percentage uses integer division, so 5 of 12 tasks gives 500 / 12 = 41.
                    _progressService.UpdateProgressBars(task, $"{Properties.Resources.PublishService_ProcessTask_ProcessTasks} - {primaryTasks}/{primaryTasksCount}", task.Status, primaryTasks * 100 / primaryTasksCount);

                    //Find resource assignments
                    if ((activeTask.Milestone == null || activeTask.Milestone == false) && (activeTask.Summary == null || activeTask.Summary == false))
                    {
                        foreach (Microsoft.Office.Interop.MSProject.Assignment assignment in activeTask.Assignments)
                        {

                            // A null result means no assignment entity was produced, and nothing
                            // is recorded for it.
                            var assignmentEntity = publishSetupService.SetupResourceAssignment(assignment, mappedResources);
                            if (assignmentEntity != null)
                            {
                                List<Entity> assignments;
                                // TryGetValue leaves assignments null when the key is missing,
                                // which starts a new one-item list for that task.
                                resourceDictionary.TryGetValue(activeTask.UniqueID, out assignments);

                                if (assignments != null)
                                {
                                    assignments.Add(assignmentEntity);
                                }
                                else
                                {
                                    var entityList = new List<Entity>{assignmentEntity};
                                    resourceDictionary.Add(activeTask.UniqueID, entityList);
                                }
                            }
                        }
                    }

                    //Find Task dependencies
                    foreach (Microsoft.Office.Interop.MSProject.Task predTask in activeTask.PredecessorTasks)
                    {
                        // Each predecessor link is turned into a dependency entity for the current
                        // task; null results are skipped.
                        var dependencyEntity = publishSetupService.SetupTaskDependency(predTask,
                            activeTask.UniqueID, activeTask, currentProject);
                        if (dependencyEntity != null)
                        {
                            taskDependencies.Add(dependencyEntity);
                        }
                    }
                }
            }

            // Marks the stage completed after the loop and asks the progress service to also
            // advance overall progress.
            _progressService.UpdateProgressBars(task, task.Name, Properties.Resources.PublishService_Status_Completed, updateOverallProgress: true);
        }
    }
}

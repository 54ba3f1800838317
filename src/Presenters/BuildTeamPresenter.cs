/*
 * Runs the dialog where the user builds a project's team. It lists remote bookable resources
 * beside the resources already in the active Microsoft Project file, and the user adds, removes
 * and replaces entries between the two lists. Each change is recorded per local resource id in a
 * delta dictionary, and global entries that are already in the local list are greyed out. Nothing
 * touches the project until OK. OK then replays the delta against the project resources,
 * synchronises cost rates and calendars on a background task, and saves the resulting
 * local-to-remote resource mappings.
 */
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Services;
using Veltebex.AddIn.Utils;
using Microsoft.Office.Interop.MSProject;
using Exception = System.Exception;
using Microsoft.Xrm.Sdk;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using static Veltebex.AddIn.Models.BookableResourceLocal;
using Project = Microsoft.Office.Interop.MSProject.Project;
using Task = System.Threading.Tasks.Task;

namespace Veltebex.AddIn.Presenters
{
    /// <summary>
    /// Represents the presenter for the 'Build Team' in Microsoft Project.
    /// This class handles the business logic and user interactions for the 'Build Team' view.
    /// </summary>
    public class BuildTeamPresenter
    {
        /// <summary>
        /// The view associated with this presenter.
        /// </summary>
        private readonly IBuildTeamView _view;
        /// <summary>
        /// The service for managing resource mappings.
        /// </summary>
        private readonly IResourceMappingService _service;            
        /// <summary>
        /// The UI service for handling UI-related operations.
        /// </summary>
        private readonly UIService _uiService;
        /// <summary>
        /// The data access service for accessing data.
        /// </summary>
        private readonly IDataAccessService _daService;
        /// <summary>
        /// A dictionary containing the modified resources, where each key is a unique string identifier for a resource
        /// and the value is an instance of BookableResourceLocal representing that resource. The dictionary mirrors
        /// the Local Resources ListView and is a delta list of all changes made to resources in this dialog.
        /// </summary>
        private readonly Dictionary<string, BookableResourceLocal> _deltaDict;
        /// <summary>
        /// Report the progress bar period and switch it on and off.
        /// </summary>
        private readonly IProgress<LoadingInput> _progressBarUpdate;

        /// <summary>
        /// The global cache of resources.
        /// </summary>
        private List<ListViewItem> _globalSearchCache;
        /// <summary>
        /// The local cache of resources.
        /// </summary>
        private List<ListViewItem> _localSearchCache;
        /// <summary>
        /// Maps unique identifiers to Entity objects, allowing efficient lookup of each entity by its ID. The IDs are all in lowercase format.
        /// </summary>
        private Dictionary<string, Entity> _entityDict;
        /// <summary>
        /// Records the initial state of locally saved resources before any changes are made. Used to determine resources that have been removed. 
        /// </summary>
        private Dictionary<string, BookableResourceLocal> _initialStateDict;

        /// <summary>
        /// Initializes a new instance of the BuildTeamPresenter class.
        /// </summary>
        /// <param name="view">The view associated with this presenter.</param>
        /// <param name="service">The service for resource management.</param>
        public BuildTeamPresenter(IBuildTeamView view, IResourceMappingService service)
        {
            // Wiring must happen here, before the view raises its load event, because every user
            // action reaches the presenter only through these subscriptions.
            _view = view;
            _service = service;
            // Progress<T> posts to the synchronization context captured at construction. When the
            // presenter is built on the UI thread, reports made from the background task in
            // OnClick_ButtonOk still update the progress bar on the UI thread.
            _progressBarUpdate = new Progress<LoadingInput>(value => _view.ToggleProgressBarState(value));

            // Both services are created by the presenter rather than injected, and the data access
            // service reports through the same UI service, so both see the one view.
            _uiService = new UIService(_view);
            _daService = new DataAccessService(_service, _uiService);
            // Empty collections are set here so that handlers firing before the load completes
            // iterate empty caches instead of null. OnLoad_BuildTeamForm replaces all of them
            // except _deltaDict.
            _globalSearchCache = new List<ListViewItem>();
            _localSearchCache = new List<ListViewItem>();
            // The delta dictionary is readonly and only mutated, never replaced. It therefore
            // spans the whole lifetime of the dialog.
            _deltaDict = new Dictionary<string, BookableResourceLocal>();
            _entityDict = new Dictionary<string, Entity>();
            _initialStateDict = new Dictionary<string, BookableResourceLocal>();            

            _view.OnLoad_BuildTeamForm += OnLoad_BuildTeamForm;

            _view.OnTextChange_TextBoxGlobalSearch += OnTextChange_TextBoxGlobalSearch;
            _view.OnTextChange_TextBoxLocalSearch += OnTextChange_TextBoxLocalSearch;

            _view.OnClick_ButtonAdd += OnClick_ButtonAdd;
            _view.OnClick_ButtonRemove += OnClick_ButtonRemove;
            _view.OnClick_ButtonReplace += OnClick_ButtonReplace;
            _view.OnClick_ButtonOk += OnClick_ButtonOk;
            _view.OnClick_ButtonCancel += OnClick_ButtonCancel;
            _view.OnClick_ButtonHelp += OnClick_ButtonHelp;

            // The three global radio buttons share one handler, which reads the sender to learn
            // which type filter was chosen. The three local buttons below do the same for the
            // local list.
            _view.CheckedChanged_RadioButtonGlobalAll += CheckedChangedRadioButtonGlobal_Common;
            _view.CheckedChanged_RadioButtonGlobalGeneric += CheckedChangedRadioButtonGlobal_Common;
            _view.CheckedChanged_RadioButtonGlobalNamed += CheckedChangedRadioButtonGlobal_Common;

            _view.CheckedChanged_RadioButtonLocalAll += CheckedChangedRadioButtonLocal_Common;
            _view.CheckedChanged_RadioButtonLocalGeneric += CheckedChangedRadioButtonLocal_Common;
            _view.CheckedChanged_RadioButtonLocalNamed += CheckedChangedRadioButtonLocal_Common;

            _view.ColumnClick_ListViewGlobal += ColumnClick_ListViewGlobal;
            _view.ColumnClick_ListViewLocal += ColumnClick_ListViewLocal;

            // Both selection handlers pass the local list first and the global list second to
            // ListSelectionButtonHandler, whichever list raised the event.
            _view.SelectionChanged_ListViewGlobal += SelectionChanged_ListViewGlobal;
            _view.SelectionChanged_ListViewLocal += SelectionChanged_ListViewLocal;
        }

        /// <summary>
        /// Handles deltas for the BookableResourceLocal object
        /// </summary>
        private void DeltaDictionaryHandler(BookableResourceLocal item)
        {
            // We want to save the object without a hash so when it is deserialized all will operate as expected
            item.ClearHash();

            // Only one delta is kept per UniqueId, so the latest action wins. For example,
            // replacing an item that was added in this session stores a new object under the same
            // key with Action still Add, overwriting the earlier entry.
            _deltaDict.TryGetValue(item.UniqueId, out var resource);

            if (resource != null)
            {
                // Replacing the entry rather than merging it means any earlier Action for this id
                // is forgotten.
                _deltaDict[item.UniqueId] = item;
                return;
            }                

            _deltaDict.Add(item.UniqueId, item);
        }

        /// <summary>
        /// Re-enables a resource in the global resource cache if it was previously added to the local resources.
        /// </summary>
        /// <param name="resource">The resource that was re-enabled.</param>
        private void ResetGlobalResource(BookableResourceLocal resource)
        {
            // The match is made by comparing the global item's UniqueId with RemoteId,
            // case-insensitively, by upper-casing both sides.
            if (resource.RemoteId != string.Empty)
            {
                var globalItem = _globalSearchCache.Where(item => ((BookableResource)item.Tag).UniqueId.ToUpper() == resource.RemoteId.ToUpper()).FirstOrDefault();
                if (globalItem != null)
                {
                    var obj = globalItem.Tag as BookableResource;
                    // Enabled is restored from State rather than set to true, so a resource whose
                    // State is false stays disabled after it leaves the local list.
                    obj.Enabled = obj.State;
                    _uiService.SetEnabledDisabledFormatting(globalItem, obj.Enabled);
                }
            }
        }

        /// <summary>
        /// Processes the resources to determine which should be disabled.
        /// </summary>
        private void ProcessResources()
        {
            // The set holds the RemoteId of every local item, so each global item is tested once
            // against it rather than scanning the local cache per item.
            var localRemoteIds = _localSearchCache.Select(item => ((BookableResourceLocal)item.Tag).RemoteId).ToHashSet();
            // Runs once at load, after both caches are filled, so that a resource already in the
            // project cannot be added a second time from the global list.
            foreach (var item in _globalSearchCache)
            {
                var obj = (BookableResource)item.Tag;
                if (localRemoteIds.Contains(obj.UniqueId.ToUpper()))
                {
                    obj.Enabled = false; // Turn off the resource as we found a duplicate
                    this._uiService.SetEnabledDisabledFormatting(item, obj.Enabled);
                }
            }
        }

        private void UpdateResources(ResourceService resourceService, ResourceFinanceSyncConfigSetting resourceFinanceSyncConfig, List<Resource> resourcesList, Dictionary<string, Resource> resourceDict)
        {
            // The counter drives the progress text. With three deltas, the messages end in 1/3,
            // 2/3 and 3/3.
            int position = 0;
            foreach (var resource in _deltaDict.Values)
            {
                position++;
                _progressBarUpdate.Report(new LoadingInput(true, $"{Veltebex.Properties.Resources.BuildTeamPresenter_SynchonizeResources} - {position}/{_deltaDict.Values.Count}"));
                // _entityDict keys are lower-case, hence the ToLower. If the RemoteId is unknown,
                // entity is left null.
                _entityDict.TryGetValue(resource.RemoteId.ToLower(), out var entity);
                entity = BookableResource.ApplyBookableResourceNameLimit(entity);
                switch (resource.Action)
                {
                    case BuildTeamAction.Add:
                        // The resource returned for an Add is appended to resourcesList. Later
                        // steps in OnClick_ButtonOk, such as cost-rate sync, calendar processing
                        // and mapping creation, therefore include the new resource.
                        resourcesList.Add(resourceService.UpdateResourceByRemoteId(entity, resourcesList, resourceFinanceSyncConfig.RateType));
                        break;
                    case BuildTeamAction.Replace:
                        // Replace updates the existing project resource identified by the local
                        // UniqueId in place, instead of creating a new one.
                        resourceService.UpdateResourceByLocalId(resource.UniqueId, entity, resourcesList, resourceFinanceSyncConfig.RateType);
                        break;
                    case BuildTeamAction.Remove:
                        // resourceDict is keyed by the project UniqueID as a string. A Remove
                        // whose id is not in the project is skipped.
                        if (resourceDict.TryGetValue(resource.UniqueId, out var msProjectResource))
                        {
                            msProjectResource.Delete();
                            // The resource is also dropped from resourcesList so that the later
                            // cost-rate, calendar and mapping steps do not see the deleted
                            // resource.
                            resourcesList.Remove(msProjectResource);
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Creates a list of resource mappings by extracting information from the provided list of resources.
        /// </summary>
        /// <param name="resourcesList">The list of Microsoft Project resources to create mappings from.</param>
        /// <returns>A list of ResourceMapping objects, each representing a resource mapping.</returns>
        private List<ResourceMapping> CreateResourceMappings(List<Resource> resourcesList)
        {
            // One mapping is produced per project resource, in list order, whether or not it is
            // linked to a remote resource.
            List<ResourceMapping> remoteResourceMapping = new List<ResourceMapping>();
            foreach (Resource res in resourcesList)
            {
                // Text30 carries the remote resource id. When it is null or empty, all three
                // remote fields are null and only the local side is filled. For example, a purely
                // local resource named Bob with empty Text30 yields LocalResourceName Bob and
                // RemoteResourceGuid null.
                ResourceMapping resMapping = new ResourceMapping
                {
                    LocalResourceEmail = res.EMailAddress,
                    LocalResourceGuid = res.Guid,
                    LocalResourceName = res.Name,
                    RemoteResourceEmail = res.Text30 != string.Empty && res.Text30 != null ? res.EMailAddress : null,
                    RemoteResourceGuid = res.Text30 != string.Empty && res.Text30 != null ? res.Text30 : null,
                    RemoteResourceName = res.Text30 != string.Empty && res.Text30 != null ? res.Name : null
                };
                remoteResourceMapping.Add(resMapping);
            }
            return remoteResourceMapping;
        }

        #region Event Handler(s)

        /// <summary>
        /// Handles the loading process of the build team form by initializing necessary components and populating resources.
        /// </summary>
        private async void OnLoad_BuildTeamForm()
        {
            try
            {
                // Image lists and visual setup are applied to both list views before any items are
                // displayed, so icons and columns exist when DisplayItems runs.
                _uiService.BuildImageList(_view.List_GlobalResources);
                _uiService.SetupVisualComponents(_view.List_GlobalResources);

                _uiService.SetupVisualComponents(_view.List_LocalResources);
                _uiService.BuildImageList(_view.List_LocalResources);

                (_globalSearchCache, _entityDict) = await _daService.GetGlobalResourcesAsync(_view.List_GlobalResources);
                (_localSearchCache, _initialStateDict) = _daService.GetLocalResources(_view.List_LocalResources, Globals.VeltebexAddIn.Application.ActiveProject);

                // Must run after both caches are loaded and before DisplayItems, so duplicates
                // already appear disabled when the global list is first shown.
                this.ProcessResources();

                _uiService.DisplayItems(_view.List_GlobalResources, _globalSearchCache);
                _uiService.DisplayItems(_view.List_LocalResources, _localSearchCache);

                // Switching the progress bar off only happens on success. On failure the form is
                // closed instead.
                _progressBarUpdate.Report(new LoadingInput(false, string.Empty));
            }
            catch (Exception ex)
            {
                // This is an async void handler, so the exception is handled and the form closed
                // here rather than propagated to the caller.
                ExceptionHandlerService.HandleException(ex, this.GetType().Name, "OnLoad", true, true, "");
                _view.CloseForm();
            }
        }        

        /// <summary>
        /// Handles the text change event of the Global Search text box.
        /// </summary>
        private void OnTextChange_TextBoxGlobalSearch(object sender, EventArgs e)
        {
            // The filter combines the typed text with whichever type radio button is checked. It
            // filters from the full cache, so clearing the text restores every item.
            var globalRadioList = _uiService.BuildRadioButtonList(true);
            var selected = _uiService.GetSelectedOption(globalRadioList);
            this._uiService.ListViewFilterHandler(_view.List_GlobalResources, _globalSearchCache, (sender as TextBox).Text, selected);
        }
        /// <summary>
        /// Handles the text change event of the Local Search text box.
        /// </summary>
        private void OnTextChange_TextBoxLocalSearch(object sender, EventArgs e)
        {
            // Same as the global search, using the local radio buttons and the local cache.
            var localRadioList = _uiService.BuildRadioButtonList(false);
            var selected = _uiService.GetSelectedOption(localRadioList);
            this._uiService.ListViewFilterHandler(_view.List_LocalResources, _localSearchCache, (sender as TextBox).Text, selected);
        }
        
        /// <summary>
        /// Handles the Add Button Click
        /// </summary>
        private void OnClick_ButtonAdd(object sender, EventArgs e)
        {
            try
            {
                var lstToAdd = new List<ListViewItem>();
                // Only selected global items that are still enabled are added. Disabled ones,
                // which are already in the local list, are silently ignored.
                foreach (ListViewItem initialItem in _view.List_GlobalResources.SelectedItems)
                {
                    var globalResource = initialItem.Tag as BookableResource;
                    if (globalResource != null && globalResource.Enabled)
                    {
                        var item = new ListViewItem() { Text = initialItem.Text };
                        // Generic resources show their own name in the role column. Named
                        // resources show their Role.
                        var roleText = globalResource.Type == BookableResource.BookableResourceTypes.Generic ? globalResource.BookableResourceName : globalResource.Role;
                        item.SubItems.Add(roleText);

                        // A new local entry takes the global UniqueId both as its own id and as
                        // its RemoteId, because it has no project id yet. Its Action is Add.
                        var localResource = new BookableResourceLocal(globalResource.UniqueId, globalResource.BookableResourceName, globalResource.Type, roleText, globalResource.State, globalResource.UniqueId, string.Empty, BuildTeamAction.Add) { Action = BuildTeamAction.Add };
                        item.Tag = localResource;
                        item.ImageIndex = _uiService.CalculateLocalIcon(_view.List_LocalResources, localResource, false);
                        // Disabling the global entry blocks adding it twice. ResetGlobalResource
                        // undoes this when the local item is removed or replaced.
                        globalResource.Enabled = false;
                        
                        this._uiService.SetEnabledDisabledFormatting(initialItem, globalResource.Enabled);                        
                        lstToAdd.Add(item);
                        // The item goes into the local cache as well as the list view, so later
                        // local searches and radio filters still find it.
                        _localSearchCache.Add(item);

                        // Recording the delta is what makes the addition take effect on OK. The
                        // list view alone is not read back.
                        DeltaDictionaryHandler(localResource.Clone() as BookableResourceLocal);
                    }
                }

                // Layout is suspended while the items are inserted in one AddRange, then the view
                // scrolls to the last added item.
                _view.List_LocalResources.SuspendLayout();
                _view.List_LocalResources.Items.AddRange(lstToAdd.ToArray());
                if (lstToAdd.Count > 0)
                    _view.List_LocalResources.EnsureVisible(_view.List_LocalResources.Items.IndexOf(lstToAdd.LastOrDefault()));
                _view.List_LocalResources.ResumeLayout();

                // Clearing the global selection stops the same items from being acted on again by
                // a repeated click.
                _view.List_GlobalResources.SelectedItems.Clear();
            }
            catch (Exception ex)
            {
                ExceptionHandlerService.HandleException(ex, this.GetType().Name, "OnClick-Add", true, false, "");
                // Rethrown after handling, so the error still reaches the caller of the event.
                throw;
            }
        }

        /// <summary>
        /// Handles the Remove Button Click
        /// </summary>
        private void OnClick_ButtonRemove(object sender, EventArgs e)
        {
            try
            {
                foreach (ListViewItem item in _view.List_LocalResources.SelectedItems)
                {
                    var obj = item.Tag as BookableResourceLocal;
                    // If the resource was globally enabled then re-enable it in the global list
                    this.ResetGlobalResource(obj);

                    // Two cases follow. A resource that was in the project when the dialog opened
                    // needs a Remove delta so that OK deletes it. A resource added during this
                    // session never reached the project, so dropping its delta entry is enough.
                    _initialStateDict.TryGetValue(obj.UniqueId, out var resource);
                    if (resource != null)
                    {
                        var resourceClone = (BookableResourceLocal)obj.Clone();
                        resourceClone.Action = BuildTeamAction.Remove;
                        this.DeltaDictionaryHandler(resourceClone);
                    }
                    else
                    {                        
                        _deltaDict.Remove(obj.UniqueId);
                    }                    
                    
                    // The item leaves both the list view and the cache, so search filters do not
                    // bring it back.
                    this._view.List_LocalResources.Items.Remove(item);
                    this._localSearchCache.Remove(item);
                }
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(this.GetType().Name, "OnClick-Remove", ex);
                throw;
            }
        }

        /// <summary>
        /// Handles the Replace Button Click
        /// </summary>
        private void OnClick_ButtonReplace(object sender, EventArgs e)
        {
            try
            {
                // Replace acts only when exactly one item is selected in each list. Any other
                // selection does nothing.
                if (_view.List_GlobalResources.SelectedItems.Count == 1 && _view.List_LocalResources.SelectedItems.Count == 1)
                {
                    ListViewItem selectedGlobalItem = _view.List_GlobalResources.SelectedItems[0];
                    ListViewItem selectedLocalItem = _view.List_LocalResources.SelectedItems[0];

                    var localResource = selectedLocalItem.Tag as BookableResourceLocal;
                    if (localResource != null)
                    {
                        var project = Globals.VeltebexAddIn.Application.ActiveProject;

                        // Only local ids that parse as integers are looked up as project resource
                        // UniqueIDs.
                        if (project != null && int.TryParse(localResource.UniqueId, out int id))
                        {
                            Resource existingResource = null;
                            try
                            {
                                // A lookup failure is logged and treated as no existing resource,
                                // so the replace goes ahead without the warning prompt.
                                existingResource = project.Resources.get_UniqueID(id);
                            }
                            catch (Exception ex)
                            {
                                ApplicationInsights.TrackException(this.GetType().Name, nameof(OnClick_ButtonReplace), ex);
                            }

                            // The warning appears only when the existing project resource already
                            // has actual work recorded. Answering No leaves everything unchanged.
                            if (existingResource != null && existingResource.ActualWork > 0)
                            {
                                var confirm = MessageBox.Show(
                                    "You are replacing a resource that already has actual work recorded in this project." +
                                    "\n\nAfter the first Veltebex timesheet is approved for this assignment, all actuals on or after" +
                                    " that date will be overwritten by Veltebex timesheet data." +
                                    "\n\nHistoric actuals before that date will be preserved." +
                                    "\n\nDo you want to continue?",
                                    "Replace Resource with Actuals",
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Warning
                                );

                                if (confirm == DialogResult.No)
                                    return;
                            }
                        }
                    }
                    var globalResource = selectedGlobalItem.Tag as BookableResource;
                    // After the prompt, the replacement still requires an enabled global resource.
                    // A disabled one, which is already in the local list, leaves the local item
                    // untouched.
                    if (globalResource != null && globalResource.Enabled)
                    {
                        // If the resource was globally enabled then re-enable it in the global list
                        this.ResetGlobalResource(localResource);

                        selectedLocalItem.Text = globalResource.BookableResourceName;
                        
                        var roleText = globalResource.Type == BookableResource.BookableResourceTypes.Generic ? globalResource.BookableResourceName : globalResource.Role;
                        selectedLocalItem.SubItems[1].Text = roleText;

                        // The local UniqueId is kept and only the remote side changes. The Action
                        // is Replace when the resource existed at load, so OK updates that project
                        // resource. It is Add when the resource was added in this session, so it
                        // is still created as new.
                        var updatedLocalItem = new BookableResourceLocal(localResource.UniqueId, globalResource.BookableResourceName, globalResource.Type, roleText, globalResource.State, globalResource.UniqueId, string.Empty, BuildTeamAction.Add) { Action = _initialStateDict.ContainsKey(localResource.UniqueId) ? BuildTeamAction.Replace : BuildTeamAction.Add };
                        selectedLocalItem.Tag = updatedLocalItem;
                        // Generic resources take the image keyed by the lower-cased Generic type
                        // name from the global list's image list. All other types use the default
                        // icon.
                        selectedLocalItem.ImageIndex = updatedLocalItem.Type == BookableResource.BookableResourceTypes.Generic
                            ? _view.List_GlobalResources.SmallImageList.Images.IndexOfKey(BookableResource.BookableResourceTypes.Generic.ToString().ToLower())
                            : UIService.ListViewIconDefault;

                        globalResource.Enabled = false;

                        // Storing under the same UniqueId overwrites any earlier delta for this
                        // local item.
                        this.DeltaDictionaryHandler(updatedLocalItem.Clone() as BookableResourceLocal);
                        this._uiService.SetEnabledDisabledFormatting(selectedGlobalItem, globalResource.Enabled);

                        this._view.List_GlobalResources.SelectedItems.Clear();
                        this._view.List_LocalResources.SelectedItems.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(this.GetType().Name, "OnClick-Replace", ex);
                throw;
            }
        }

        /// <summary>
        /// Handles the Ok button
        /// </summary>
        private async void OnClick_ButtonOk(object sender, EventArgs e)
        {
            // Progress is shown and the form is disabled before any work starts, so the user
            // cannot edit the lists while the delta is being applied.
            _progressBarUpdate.Report(new LoadingInput(true, Veltebex.Properties.Resources.BuildTeamPresenter_ApplyIntitialMessage ?? ""));
            _view.ToggleFormState(false);

            List<Resource> resources = null;
            Project activeProject = null;
            ProjectController projController = null;

            try
            {
                // The project, its resource delta and its controller are obtained before the
                // background task starts, and the task then works from these values.
                activeProject = Globals.VeltebexAddIn.Application.ActiveProject;
                resources = ResourceDelta.GenerateResourceDelta(activeProject.Resources);
                projController = Globals.VeltebexAddIn.GetProjectController(activeProject);

                // ConfigureAwait(true) resumes on the captured context after the task, so
                // CloseForm and the catch block touch the view from the UI thread.
                await Task.Run(async () =>
                {
                    var service = new BusinessValidationService(_service.Service);

                    // The finance sync config provides the RateType used when resources are
                    // created or updated from remote entities.
                    var resourceFinanceSyncConfig = await service.GetResourceFinanceSyncConfig();
                    var resourceService = DataCache.Instance.ResourceService;
                    var resourcesList = ResourceDelta.GetLocalResources(resources);

                    // The resource update and cost-rate sync run when the project has resource
                    // changes or the dialog has deltas. A null resources value counts as no
                    // changes.
                    if (resources is { Count: > 0 } || _deltaDict.Values.Count > 0)
                    {
                        // ToDictionary throws if two resources share a UniqueID, which would abort
                        // the whole OK.
                        var resourceDict = resourcesList.ToDictionary(res => res.UniqueID.ToString());

                        this.UpdateResources(resourceService, resourceFinanceSyncConfig, resourcesList, resourceDict);

                        // Store initial cost rates (with all those custom values, for ease of calulating the deltas later)
                        var costRateResourceIds = resourcesList.Where(x => x.Text30 != string.Empty).Select(x => x.Text30).ToList();
                        // Cost rates are fetched only for resources with a non-empty Text30, that
                        // is, those linked to a remote resource.
                        var costRateCollection = await _service.Service.GetCostRatesByResourceIds(costRateResourceIds);
                        resourceService.SynchroniseCostRates(resourcesList, costRateCollection, activeProject.DefaultStartTime, _progressBarUpdate);
                    }

                    // The resulting team feeds the calendar steps below, after filtering by the
                    // external bookable resource type filter.
                    var localBookableResources = this.GetSelectedResources();

                    var bookableResources = new EntityCollection(localBookableResources);
                    bookableResources = BookableResource.FilterEntityCollection(bookableResources, BookableResource.externalBookableResourceTypeFilter);

                    var application = Globals.VeltebexAddIn.Application;
                    // Recalculation is switched to manual for the calendar steps. The finally
                    // block restores automatic mode even when a calendar step throws.
                    application.Calculation = PjCalculation.pjManual;

                    try
                    {
                        // The calendar steps run in order: base calendars first, then resource
                        // calendars, start and finish dates, and finally the exceptions on each
                        // kind of calendar.
                        await CalendarService.ProcessBookableResourceBaseCalendars(activeProject, projController, bookableResources, this._progressBarUpdate);
                        CalendarService.ProcessBookableResourceResourceCalendars(activeProject, resourcesList, bookableResources, this._progressBarUpdate);
                        CalendarService.UpdateStartFinishOnResources(bookableResources, activeProject.Resources);
                        await CalendarService.ProcessBookableResourceBaseCalendarExceptions(activeProject, projController, bookableResources);
                        await CalendarService.ProcessBookableResourceResourceCalendarExceptions(projController, resourcesList, bookableResources);
                    }
                    finally
                    {
                        application.Calculation = PjCalculation.pjAutomatic;
                    }

                    // The remote mappings are loaded first. Their second item is passed to the
                    // save, and the saved config contains only the mappings built from the current
                    // project resources.
                    var loadResult = await this._service.LoadRemoteResourceMappings(false);
                    var resourceMappingsLocal = this.CreateResourceMappings(resourcesList);
                    var newConfig = new Models.Config
                    {
                        ResourceMappings = resourceMappingsLocal
                    };

                    _progressBarUpdate.Report(new LoadingInput(true, Veltebex.Properties.Resources.BuildTeamPresenter_SaveResourceMapping ?? ""));
                    await this._service.SaveRemoteResourceMappings(newConfig, loadResult.Item2);
                }).ConfigureAwait(true);

                // The form closes only after every step succeeds.
                _view.CloseForm();
            }
            catch (Exception ex)
            {
                // On failure the progress bar is hidden and the form re-enabled so the user can
                // retry or cancel. Project changes already applied before the failure are not
                // rolled back here.
                this._progressBarUpdate.Report(new LoadingInput(false, string.Empty));
                this._view.ToggleFormState(true);
                ExceptionHandlerService.HandleException(ex, this.GetType().Name, "OnClick-Ok", true, false, "");
                throw;
            }
        }

        /// <summary>
        /// Retrieves a list of selected resources based on their current state. This method compares the initial state of resources 
        /// loaded when the dialog opened with any changes made to resources in the current session, ensuring accurate 
        /// reporting of resources to Resource Pool. 
        /// </summary>
        /// <returns>A list of Resource entities representing the selected resources.</returns>
        private List<Entity> GetSelectedResources()
        {
            // First scan for any existing resources
            var resources = new HashSet<Entity>();
            // First pass: resources present at load with no delta entry are kept as they were. Any
            // id in the delta is left to the second pass.
            foreach (var locallyStoredResource in _initialStateDict.Values)
            {
                if (locallyStoredResource != null && !_deltaDict.ContainsKey(locallyStoredResource.UniqueId))
                {
                    // Only want resources that were loaded locally, not replaced or removed since, and exist in the _entityDict
                    this._entityDict.TryGetValue(locallyStoredResource.RemoteId.ToLower(), out var resource);
                    if (resource != null)
                    {
                        resource = BookableResource.ApplyBookableResourceNameLimit(resource);
                        resources.Add(resource);
                    }
                }
            }

            // Second pass: Add and Replace entries contribute their remote entity, and Remove
            // entries take it out. For example, initial {A, B} with deltas {B: Remove, C: Add}
            // gives A from the first pass and C from the second, while removing B finds nothing to
            // remove.
            foreach (var addedResource in _deltaDict.Values)
            {
                if (addedResource != null)
                {
                    this._entityDict.TryGetValue(addedResource.RemoteId.ToLower(), out var resource);
                    if (resource != null)
                    {
                        resource = BookableResource.ApplyBookableResourceNameLimit(resource);
                        switch (addedResource.Action)
                        {
                            case BuildTeamAction.Add:
                                resources.Add(resource);
                                break;
                            case BuildTeamAction.Replace:
                                resources.Add(resource);
                                break;
                            case BuildTeamAction.Remove:
                                resources.Remove(resource);
                                break;
                        }
                    }
                }
            }

            // A HashSet is used, so an entity reached twice appears only once in the result.
            return resources.ToList();
        }

        /// <summary>
        /// Handles the Cancel Button Click
        /// </summary>
        private void OnClick_ButtonCancel(object sender, EventArgs e)
        {
            // Closing here drops the delta and initial state without touching the project.
            _view.CloseForm();
        }
        /// <summary>
        /// Handles the Help Button Click
        /// </summary>
        private void OnClick_ButtonHelp(object sender, EventArgs e)
        {
            // Opens the help page through the shell's default handler for the address.
            System.Diagnostics.Process.Start("https://docs.product-help.example/products/VeltebexForProject/Help.html");
        }

        private void CheckedChangedRadioButtonGlobal_Common(object sender, EventArgs e)
        {
            // The current search text is passed along, so changing the type filter keeps the text
            // filter applied.
            _uiService.RadioButtonHandler(sender as RadioButton, _view.TextBox_GlobalSearch.Text, _view.List_GlobalResources, _globalSearchCache);
        }
        private void CheckedChangedRadioButtonLocal_Common(object sender, EventArgs e)
        {
            _uiService.RadioButtonHandler(sender as RadioButton, _view.TextBox_LocalSearch.Text, _view.List_LocalResources, _localSearchCache);
        }

        private void ColumnClick_ListViewGlobal(object sender, EventArgs e)
        {
            // The same handler serves both lists. Only the target list view differs.
            _uiService.ColumnClickHandler(sender, e as ColumnClickEventArgs, _view.List_GlobalResources);
        }
        private void ColumnClick_ListViewLocal(object sender, EventArgs e)
        {
            _uiService.ColumnClickHandler(sender, e as ColumnClickEventArgs, _view.List_LocalResources);
        }

        private void SelectionChanged_ListViewGlobal(object sender, EventArgs e)
        {
            // Button state depends on the selections in both lists. The item handler then acts on
            // the list that raised the event.
            _uiService.ListSelectionButtonHandler(_view.List_LocalResources, sender as ListView);
            _uiService.ListSelectionItemHandler(e as ListViewItemSelectionChangedEventArgs, sender as ListView);
        }
        private void SelectionChanged_ListViewLocal(object sender, EventArgs e)
        {
            _uiService.ListSelectionButtonHandler(sender as ListView, _view.List_GlobalResources);
            _uiService.ListSelectionItemHandler(e as ListViewItemSelectionChangedEventArgs, sender as ListView);
        }
        #endregion Event Handler(s)        
    }
}

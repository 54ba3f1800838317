/*
 * Drives the project selection dialog. On load it fetches the environment's projects once through
 * the connection service, sorts them by name and builds one list item per project. After that, the
 * search box and the unavailable checkbox only refilter those cached items. Selecting an enabled
 * project enables Connect, which links the active project and closes the dialog with OK once its
 * controller reports a connection. Change environment closes the dialog with Retry, while Cancel
 * closes it without setting a result.
 */
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Services;
using Veltebex.AddIn.Utils;
using Microsoft.PowerPlatform.Dataverse.Client;
using Microsoft.Xrm.Sdk;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Veltebex.AddIn.Presenters
{
    public class ProjectSelectionPresenter
    {
        private readonly IProjectSelectionView _view;

        private readonly IConnectionService _service;

        private readonly ServiceClient _client;

        /// <summary>
        /// The raw entities are kept so Connect can find the selected project's entity by id;
        /// _projectItems holds the built list items in name order.
        /// </summary>
        private EntityCollection _projects = new EntityCollection();

        private List<ListViewItem> _projectItems = new List<ListViewItem>();

        public ProjectSelectionPresenter(IProjectSelectionView view, IConnectionService Service, ServiceClient Client)
        {
            _view = view;
            _service = Service;
            _client = Client;

            _view.Form_OnLoad += Form_OnLoad;
            _view.ChangeEnvironment_OnClick += ChangeEnvironment_OnClick;
            _view.Connect_OnClick += Connect_OnClick;
            _view.Cancel_OnClick += Cancel_OnClick;
            _view.Checkbox_CheckStateChanged += (sender, e) => DisplayProjects();
            _view.TextBox_TextChanged += (sender, e) => DisplayProjects();
            _view.ListView_ItemSelectionChanged += ListView_ItemSelectionChanged;
        }

        /// <summary>
        /// The Tag of the first selected item, or null when nothing is selected or the tag is not a
        /// ProjectListItem.
        /// </summary>
        private ProjectListItem SelectedItem => _view.List_Projects.SelectedItems.Count > 0 ? _view.List_Projects.SelectedItems[0].Tag as ProjectListItem : null;

        private async void Form_OnLoad()
        {
            _view.Label_EnvironmentName.Text = _client.OrganizationDetail?.FriendlyName;
            _view.Label_EnvironmentUrl.Text = _client.OrganizationDetail?.Endpoints[Microsoft.Xrm.Sdk.Discovery.EndpointType.WebApplication];
            _view.SetLoadingLabelVisibility(true, "Loading projects...");
            try
            {
                _projects = await _service.GetProjectsForEnvironment(_client);
                // Items are built once here; later filtering reuses them instead of querying
                // again.
                _projectItems = _projects.Entities.OrderBy(project => project.GetAttributeValue<string>("sensei_name")).Select(CreateProjectItem).ToList();
                DisplayProjects();
                // The empty message reflects all loaded projects, not the filtered ones.
                _view.SetLoadingLabelVisibility(_projectItems.Count == 0, "No projects to show.");
            }
            catch (Exception ex)
            {
                // On failure the label stays visible but with no text.
                _view.SetLoadingLabelVisibility(true, string.Empty);
                ExceptionHandlerService.HandleException(ex, nameof(ProjectSelectionPresenter), nameof(Form_OnLoad), ex.Message, Properties.Resources.ProjectSelectionPresenter_Error_ProjectLoadTitle, logAppInsights: true);
            }
        }

        private static ListViewItem CreateProjectItem(Entity project)
        {
            var listItem = new ProjectListItem
            {
                ProjectId = project.GetAttributeValue<Guid>("sensei_projectid"),
                Enabled = project.GetAttributeValue<bool>("Enabled"),
                ExternalSystemName = project.GetAttributeValue<string>("sensei_externalsystem_name"),
                ExternalSystemId = project.GetAttributeValue<Guid>("sensei_externalsystemid")
            };
            // The columns are name, description and external system name. The ProjectListItem in
            // Tag carries the id and the Enabled flag that are read later.
            var item = new ListViewItem(new[] { project.GetAttributeValue<string>("sensei_name"), project.GetAttributeValue<string>("sensei_description"), listItem.ExternalSystemName }) { Tag = listItem };
            // GetAttributeValue returns the type's default for a missing attribute. A project
            // without Enabled therefore counts as disabled and is greyed out.
            if (!listItem.Enabled)
            {
                item.BackColor = Constants.ListItemDisabled_BackColor;
                item.ForeColor = Constants.ListItemDisabled_ForeColor;
            }
            return item;
        }

        /// <summary>
        /// Shows the projects whose name holds the search text; unavailable ones only when "show unavailable" is checked.
        /// </summary>
        private void DisplayProjects()
        {
            _view.ClearProjectItems();
            // Unavailable items appear only while the checkbox is checked. An empty search matches
            // every name, since IndexOf of an empty string returns 0.
            _view.List_Projects.Items.AddRange(_projectItems
                .Where(item => (_view.Checkbox_Unavailable.Checked || ((ProjectListItem)item.Tag).Enabled)
                    && item.Text.IndexOf(_view.TextBox_Search.Text, StringComparison.OrdinalIgnoreCase) >= 0)
                .ToArray());
            // Refilling drops the selection, so Connect stays disabled until a new enabled item is
            // selected.
            _view.Button_Connect.Enabled = false;
        }

        private void ListView_ItemSelectionChanged(object sender, EventArgs e)
        {
            _view.Button_Connect.Enabled = SelectedItem?.Enabled == true;
        }

        private async void Connect_OnClick(object sender, EventArgs e)
        {
            // Ignores a click made without an enabled selection.
            if (SelectedItem?.Enabled != true)
            {
                return;
            }

            // Active controls are disabled and their prior states saved; the finally block
            // restores them whatever the outcome.
            Dictionary<Control, bool> controlStates = Utilities.DisableActiveFormControls(_view.GetForm());
            _view.SetCursor(Cursors.WaitCursor);
            _view.ToggleProgressBar(true, "Linking the plan to the Veltebex project...");
            try
            {
                // First throws if no loaded entity has the id, and the catch below handles that
                // like any other failure.
                _service.SelectedProject = _projects.Entities.First(project => project.GetAttributeValue<Guid>("sensei_projectid") == SelectedItem.ProjectId);
                var activeProject = Globals.VeltebexAddIn.Application.ActiveProject;
                await _service.Link(activeProject);
                // The dialog closes with OK only if the link left the project connected; otherwise
                // it stays open for another attempt.
                if (Globals.VeltebexAddIn.GetProjectController(activeProject).IsConnected)
                {
                    _view.GetForm().DialogResult = DialogResult.OK;
                    _view.CloseForm();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandlerService.HandleException(ex, nameof(ProjectSelectionPresenter), nameof(Connect_OnClick), logAppInsights: true);
            }
            finally
            {
                Utilities.RestoreControls(controlStates);
                _view.ToggleProgressBar(false, string.Empty);
                _view.SetCursor(Cursors.Default);
            }
        }

        private void ChangeEnvironment_OnClick(object sender, EventArgs e)
        {
            // Retry lets the caller tell this apart from Cancel, which closes without setting
            // DialogResult here.
            _view.GetForm().DialogResult = DialogResult.Retry;
            _view.CloseForm();
        }

        private void Cancel_OnClick(object sender, EventArgs e)
        {
            _view.CloseForm();
        }
    }
}

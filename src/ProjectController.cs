/*
 * Drives the add-in's ribbon for one MS Project plan and runs its commands against a Dataverse
 * environment through the injected IDataverseService. Most connection details are read and written
 * through DataCache.Instance rather than fields, so any other code using that cache sees the same
 * values. Setting IsConnected, IsBusy or CurrentUser calls Update, which recomputes the ribbon
 * buttons from the two flags. The publish, timesheet-import and team-building commands return
 * early unless the plan is connected and not busy. They hold the busy flag while their modal form
 * runs and clear it in a finally block. UpdateProjectInfoDocuProps refreshes the linked details
 * from Dataverse.
 */
using Veltebex.AddIn.Components.Forms;
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Services;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Identity.Client;
using Microsoft.Office.Interop.MSProject;
using Microsoft.PowerPlatform.Dataverse.Client;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Veltebex.AddIn
{
    public class ProjectController : IProjectController
    {
        private readonly VeltebexRibbon veltebexRibbon;
        private readonly IDataverseService dataverseService;

        #region Local Variables

        /// <summary>
        /// These properties pass straight through to DataCache.Instance, so reads here see writes
        /// made by any other code using the cache, and setting them does not refresh the ribbon.
        /// </summary>
        public Project Project
        {
            get => DataCache.Instance.Project;
            set => DataCache.Instance.Project = value;
        }
        public string ConnectedConnectionId
        {
            get => DataCache.Instance.ConnectedConnectionId; set => DataCache.Instance.ConnectedConnectionId = value;
        }
        public string ConnectedProjectId
        {
            get => DataCache.Instance.ConnectedProjectId; set => DataCache.Instance.ConnectedProjectId = value;
        }
        public string ConnectedProjectName
        {
            get => DataCache.Instance.ConnectedProjectName; set => DataCache.Instance.ConnectedProjectName = value;
        }
        public string ConnectedProjectDescription
        {
            get => DataCache.Instance.ConnectedProjectDescription; set => DataCache.Instance.ConnectedProjectDescription = value;
        }
        public string ConnectedProjectLastSyncDate
        {
            get => DataCache.Instance.ConnectedProjectLastSyncDate; set => DataCache.Instance.ConnectedProjectLastSyncDate = value;
        }
        public string ConnectedEnvironmentSolutionVersion
        {
            get => DataCache.Instance.ConnectedEnvironmentSolutionVersion; set => DataCache.Instance.ConnectedEnvironmentSolutionVersion = value;
        }
        public string ConnectedEnvironmentName
        {
            get => DataCache.Instance.ConnectedEnvironmentName; set => DataCache.Instance.ConnectedEnvironmentName = value;
        }
        /// <summary>
        /// This is a plain field kept on this instance only; unlike its neighbours, it is not
        /// stored in DataCache.
        /// </summary>
        public string ConnectedEnvironmentId;

        public string ProjectId
        {
            get => DataCache.Instance.ProjectId;
            set => DataCache.Instance.ProjectId = value;
        }

        private bool _isConnected;

        /// <summary>
        /// This needs a Project in the cache; with none, reading it throws.
        /// </summary>
        public string LocalProjectName { get => DataCache.Instance.Project.Name; }

        /// <summary>
        /// The setter redraws the ribbon through Update, so assign this property rather than
        /// _isConnected when the button states should follow.
        /// </summary>
        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                _isConnected = value;
                Update();
            }
        }

        private bool _isBusy;

        /// <summary>
        /// The button handlers below set _isBusy directly, which blocks re-entry without calling
        /// Update; only assigning IsBusy also greys out the ribbon.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                Update();
            }
        }

        private Guid _connectedUser;
        private string currentUser;
        #endregion Local Variables

        /// <summary>
        /// Both client handles forward to the injected IDataverseService, so get and set act on
        /// that service's own values.
        /// </summary>
        public IOrganizationService OrgService
        {
            get => dataverseService.OrgService;
            set => dataverseService.OrgService = value;
        }

        public ServiceClient ServiceClient
        {
            get => dataverseService.ServiceClient;
            set => dataverseService.ServiceClient = value;
        }

        public Guid UserId
        {
            get => _connectedUser;
        }
        /// <summary>
        /// This is filled from the Dataverse user's domain name in UpdateProjectInfoDocuProps, and
        /// its setter refreshes the ribbon.
        /// </summary>
        public string CurrentUser
        {
            get => currentUser;
            set
            {
                currentUser = value;
                Update();
            }
        }
        public IDataverseService DataverseService
        {
            get => dataverseService;
        }

        public ProjectController(Project projectToControl, VeltebexRibbon veltebexRibbon, IDataverseService dataverseService)
        {
            // Initialize the cache with the project object
            DataCache.Instance.Project = projectToControl;
            // Every cache-backed property reads whatever DataCache.Instance returns, so a later
            // write to its Project changes what this controller sees too.
            this.veltebexRibbon = veltebexRibbon;
            this.dataverseService = dataverseService;
        }

        public void Update()
        {
            // The connect button depends only on IsBusy, so it stays clickable both for linking
            // and for unlinking.
            veltebexRibbon.btnConnect.Enabled = !IsBusy;
            // The label, the built-in Office icon and the tooltips swap between the unlink and the
            // link wording.
            if (IsConnected)
            {
                veltebexRibbon.btnConnect.Label = "Disconnect from Veltebex";
                veltebexRibbon.btnConnect.OfficeImageId = "GanttTaskUnlink";
                veltebexRibbon.btnConnect.SuperTip = "Unlink this project from Veltebex.";
                veltebexRibbon.btnOpenLinkedInformation.SuperTip = "Find out more about the linked project.";
                veltebexRibbon.btnOpenInVeltebex.SuperTip = "Open your project in Veltebex.";
            }
            else
            {
                veltebexRibbon.btnConnect.Label = "Connect to Veltebex";
                veltebexRibbon.btnConnect.OfficeImageId = "GanttTaskLink";
                veltebexRibbon.btnConnect.SuperTip = "Link this MS Project Plan to an Veltebex Project.\r\nTo use this command, you must be configured within Veltebex.";
                veltebexRibbon.btnOpenLinkedInformation.SuperTip = "Find out more about the linked project.\r\nTo use this command, your project must be linked to Veltebex.";
                veltebexRibbon.btnOpenInVeltebex.SuperTip = "Open your project in Veltebex.\r\nTo use this command, your project must be linked to Veltebex.";
            }

            // Linked information stays available even when the plan isn't connected; its handler
            // then opens the form without refreshing from Dataverse.
            veltebexRibbon.btnOpenLinkedInformation.Enabled = true;

            // These four commands need a link and no running operation; for example, a plan that
            // is connected but busy has all four disabled.
            veltebexRibbon.btnResourceRequests.Enabled = IsConnected && !IsBusy;
            veltebexRibbon.btnFinance.Enabled = IsConnected && !IsBusy;
            veltebexRibbon.btnOpenInVeltebex.Enabled = IsConnected && !IsBusy;
            veltebexRibbon.btnBuildTeam.Enabled = IsConnected && !IsBusy;
        }

        internal void BtnConnect_Click()
        {
            try
            {
                // A new ConnectionService is built for each click, so no connection-service object
                // carries over between clicks.
                ConnectionService connectService = new ConnectionService(new EnvironmentService());
                connectService.LinkUnlink();
                return;
            }
            catch (AggregateException ex)
            {
                StringBuilder messages = new StringBuilder();
                foreach (var innerException in ex.Flatten().InnerExceptions)
                {
                    messages.AppendLine(innerException.Message);
                }
                // Only AggregateException is caught here, and the report passed on is a new
                // exception with the fixed ProjectController_ProjectProcessingError key; any other
                // exception type leaves this method.
                ExceptionHandlerService.HandleException(new VeltebexCustomException("ProjectController_ProjectProcessingError"), GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Reconnects a plan linked before to its environment from the saved connection, without any dialog (when the add-in first sees the plan).
        /// </summary>
        internal async void Reconnect()
        {
            // Without a saved connection id, this returns without contacting any environment.
            if (string.IsNullOrEmpty(ConnectedConnectionId)) return;
            try
            {
                // Because this method is async void, the caller can't await it, so failures must
                // be caught here; they are logged without a message so the reconnect stays silent.
                await new ConnectionService(new EnvironmentService()).PseudoConnect(ConnectedConnectionId);
            }
            catch (System.Exception ex)
            {
                ExceptionHandlerService.HandleException(ex, GetType().Name, nameof(Reconnect), displayMessage: false, logAppInsights: true);
            }
        }

        internal void BtnPublish_Click()
        {
            // The early return happens before _isBusy is touched, so a rejected click leaves the
            // running operation's flag intact.
            if (!IsConnected || _isBusy) return;
            _isBusy = true;
            try
            {
                LaunchProcessingForm();
            }
            finally
            {
                // Clearing the flag in finally runs even if the form or PublishService throws;
                // without it, every guarded command would stay blocked.
                _isBusy = false;
            }
        }

        public void LaunchProcessingForm()
        {
            // The form gets a PublishService bound to the current ProjectId, and using disposes
            // the form once the modal dialog closes.
            using (ProcessingForm displayForm = new ProcessingForm(new PublishService(DataverseService, ProjectId)))
            {
                displayForm.ShowDialog();
            }
        }

        public static int GenerateProjectId(Microsoft.Office.Interop.MSProject.Project project)
        {
            // Builds one string from seven plan properties; concatenating a null appends nothing,
            // so a plan with no ServerPath hashes the same as one whose ServerPath is empty.
            String strProjectHash = String.Empty;
            strProjectHash += project.Project;
            strProjectHash += (string)project.Title;
            strProjectHash += project.Name;
            strProjectHash += project.FullName;
            strProjectHash += project.Path;
            strProjectHash += project.ServerPath;
            strProjectHash += project.ServerURL;

            // Equal text gives an equal number within one process, but as a 32-bit hash two
            // different plans can share an id.
            return strProjectHash.GetHashCode();
        }

        internal void BtnUpdate_Click()
        {
            if (!IsConnected || _isBusy) return;
            _isBusy = true;
            try
            {
                // One ResourceMappingService instance is shared by the local, remote and combined
                // timesheet services, so all three work from the same mapping.
                ResourceMappingService resourceMappingService = new ResourceMappingService(DataverseService);
                ILocalTimesheetService localTimesheetService = new LocalTimesheetService(resourceMappingService);
                IRemoteTimesheetService remoteTimesheetService = new RemoteTimesheetService(resourceMappingService);
                using (TimesheetActualsImportForm displayForm = new TimesheetActualsImportForm(new TimesheetService(resourceMappingService, localTimesheetService, remoteTimesheetService)))
                {
                    displayForm.ShowDialog();
                }
            }
            finally
            {
                _isBusy = false;
            }
        }

        internal void BtnBuildTeam_Click()
        {
            if (!IsConnected || _isBusy) return;
            _isBusy = true;
            try
            {
                // The team form works from a new ResourceMappingService bound to the same
                // Dataverse service.
                using (BuildTeamForm displayForm = new BuildTeamForm(new ResourceMappingService(DataverseService)))
                {
                    displayForm.ShowDialog();
                }
            }
            finally
            {
                _isBusy = false;
            }
        }

        internal void BtnOpenLinkedInformation_Click()
        {
            try
            {
                // The refresh runs only when linked, because its lookups need the Dataverse
                // project; the form opens either way, showing whatever the cache holds.
                if (IsConnected) UpdateProjectInfoDocuProps(this);
                using (LinkedInformationForm displayForm = new LinkedInformationForm(this))
                {
                    displayForm.ShowDialog();
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandlerService.HandleException(ex, GetType().Name, nameof(BtnOpenLinkedInformation_Click), true, true);
            }
        }

        /// <summary>
        /// The area becomes the URL's tab parameter; null opens the record with no tab parameter.
        /// </summary>
        internal void BtnOpenInVeltebex_Click() => OpenInVeltebex(null);

        internal void BtnResourceRequests_Click() => OpenInVeltebex("resourcerequests");

        internal void BtnFinance_Click() => OpenInVeltebex("finance");

        /// <summary>
        /// The linked Veltebex project's record in the environment's web application, optionally on one of its areas.
        /// </summary>
        public string GetProjectRecordUrl(string area = null)
        {
            // For example, area "finance" appends &tab=finance after id=ConnectedProjectId, and
            // area null appends nothing. The id is inserted as it stands, so an unset id leaves
            // id= empty.
            return $"{DataverseService.GetOrganizationURL()}/main.aspx?pagetype=entityrecord&etn=sensei_project&id={ConnectedProjectId}" + (area == null ? string.Empty : $"&tab={area}");
        }

        private void OpenInVeltebex(string area)
        {
            // Does nothing when the plan isn't connected; Update already disables these buttons
            // then.
            if (!IsConnected) return;
            try
            {
                string url = GetProjectRecordUrl(area);
                ApplicationInsights.TrackEvent("Open in Veltebex", new System.Collections.Generic.Dictionary<string, string> { { "Url", url } });
                // Process.Start with a URL hands it to the shell's default handler. The URL is
                // tracked first, so it is recorded even if the launch throws.
                System.Diagnostics.Process.Start(url);
            }
            catch (System.Exception ex)
            {
                ExceptionHandlerService.HandleException(ex, GetType().Name, nameof(OpenInVeltebex), true, true);
            }
        }

        /// <summary>
        /// This works on the controller passed in, but every write goes through cache-backed
        /// properties, so the refreshed values land in the same DataCache.Instance whichever
        /// controller is given.
        /// </summary>
        public void UpdateProjectInfoDocuProps(ProjectController projectController)
        {
            // Without a ProjectId nothing is fetched, including the current user.
            if (projectController.ProjectId == null) return;
            Entity externalProject = projectController.DataverseService.GetProjectInfo(projectController.ProjectId);
            Entity organizationInfo = projectController.DataverseService.GetOrganizationInfo();
            // Both lookups must return a row; if either is null, the cached details keep their
            // previous values, but the user lookup below still runs.
            if (externalProject != null && organizationInfo != null)
            {
                // When an aliased value is missing, the name keeps its previous value, while the
                // description and the solution version fall back to empty.
                projectController.ConnectedProjectName = externalProject.GetAttributeValue<AliasedValue>("Project.sensei_name") != null ? (string)externalProject.GetAttributeValue<AliasedValue>("Project.sensei_name").Value : projectController.ConnectedProjectName;
                projectController.ConnectedProjectDescription = externalProject.GetAttributeValue<AliasedValue>("Project.sensei_description") != null ? (string)externalProject.GetAttributeValue<AliasedValue>("Project.sensei_description").Value : String.Empty;
                // A missing or null sync date becomes DateTime.MinValue, which the next line shows
                // as "Never"; any other value is converted from UTC to local time and shown day
                // first with a 12-hour clock.
                DateTime lastSyncDate = externalProject.GetAttributeValue<AliasedValue>("Project.sensei_lastsyncdate")?.Value != null ? (DateTime)externalProject.GetAttributeValue<AliasedValue>("Project.sensei_lastsyncdate").Value : DateTime.MinValue;
                projectController.ConnectedProjectLastSyncDate = lastSyncDate.Equals(DateTime.MinValue) ? "Never" : TimeZoneInfo.ConvertTimeFromUtc(lastSyncDate, TimeZoneInfo.Local).ToString("dd/MM/yyyy h:mm tt");
                projectController.ConnectedEnvironmentSolutionVersion = organizationInfo.GetAttributeValue<AliasedValue>("Solution.version") != null ? (string)organizationInfo.GetAttributeValue<AliasedValue>("Solution.version").Value : String.Empty;
                projectController.ConnectedEnvironmentName = organizationInfo.GetAttributeValue<string>("name") ?? String.Empty;
            }

            // The user reference from WhoAmI selects the system user row; that row's domainname
            // becomes CurrentUser, whose setter calls Update.
            EntityReference me = projectController.DataverseService.WhoAmI();
            Entity systemUser = projectController.DataverseService.GetSystemUserInfo(me.Id);

            if (systemUser != null)
            {
                projectController.CurrentUser = systemUser.GetAttributeValue<string>("domainname");
            }
        }

    }


}

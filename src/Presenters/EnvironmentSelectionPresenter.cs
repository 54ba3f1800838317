/*
 * Drives an environment picker dialog: it lists the usable environments from an organization
 * discovery result and, on Next, connects to the one chosen and stores it for the active project.
 * The constructor wires four view events to private handlers, so the view calls into the presenter
 * from then on. On load, the discovery result is filtered into list items for the view. On Next,
 * the selected item is matched back to its organization by environment ID, validated into a
 * client, persisted and attached to the project controller, with timings for each step sent as
 * telemetry.
 */
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Services;
using Veltebex.AddIn.Utils;
using Microsoft.PowerPlatform.Dataverse.Client.Model;
using Microsoft.Xrm.Sdk.Discovery;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Windows.Forms;

namespace Veltebex.AddIn.Presenters
{
    public class EnvironmentSelectionPresenter
    {
        private readonly IEnvironmentSelectionView _view;

        /// <summary>
        /// Discovery result shared by the load and Next handlers. It may be null, in which case
        /// loading shows nothing.
        /// </summary>
        private DiscoverOrganizationsResult _environments;

        private readonly IConnectionService _service;

        /// <summary>
        /// Write-only, so the result can be replaced after construction; only later loads or Next
        /// clicks see the new value.
        /// </summary>
        public DiscoverOrganizationsResult DiscoverOrganizationsResult
        {
            set => _environments = value;
        }

        public EnvironmentSelectionPresenter(IEnvironmentSelectionView view, IConnectionService Service, DiscoverOrganizationsResult Environments)
        {
            _view = view;
            _environments = Environments;
            _service = Service;

            _view.OnLoad_EnvironmentSelection += OnLoad_EnvironmentSelection;
            _view.OnSelect_ListViewEnvironments += OnSelect_ListViewEnvironments;
            _view.OnClick_NextButton += OnClick_NextButton;
            _view.OnClick_CancelButton += OnClick_CancelButton;
        }



        /// <summary>
        /// Keeps enabled organizations of seven listed types, in the order discovery returned them.
        /// Each becomes an item with its friendly name, its organization data service endpoint and
        /// its environment ID. The environment ID is the key OnClick_NextButton later uses to find
        /// the organization again.
        /// </summary>
        private List<EnvironmentListItem> CreateOrganizationList(DiscoverOrganizationsResult Environments)
        {
            var orgsToAdd = Environments.OrganizationDetailCollection.Where(org =>
                              (org.OrganizationType == Microsoft.Xrm.Sdk.Organization.OrganizationType.Secondary ||
                              org.OrganizationType == Microsoft.Xrm.Sdk.Organization.OrganizationType.CustomerTest ||
                              org.OrganizationType == Microsoft.Xrm.Sdk.Organization.OrganizationType.CustomerFreeTest ||
                              org.OrganizationType == Microsoft.Xrm.Sdk.Organization.OrganizationType.Trial ||
                              org.OrganizationType == Microsoft.Xrm.Sdk.Organization.OrganizationType.Default ||
                              org.OrganizationType == Microsoft.Xrm.Sdk.Organization.OrganizationType.Developer ||
                              org.OrganizationType == Microsoft.Xrm.Sdk.Organization.OrganizationType.Customer)
                          && org.State == OrganizationState.Enabled)
                .ToList();
            List<EnvironmentListItem> environments = new List<EnvironmentListItem>();
            foreach (OrganizationDetail org in orgsToAdd)
            {
                environments.Add(new EnvironmentListItem { Name = org.FriendlyName, Url = org.Endpoints[Microsoft.Xrm.Sdk.Discovery.EndpointType.OrganizationDataService], EnvironmentId = org.EnvironmentId });
            }

            return environments;
        }


        private void OnClick_CancelButton(object sender, EventArgs e)
        {
            _view.CloseForm(CloseAction.Cancel);
        }

        /// <summary>
        /// Order matters here: the connection and the environment ID are saved before the client is
        /// set on the controller of the currently active project. Each metric is the time since the
        /// previous step, got by subtracting a running offset from the stopwatch. totalSeconds is
        /// the whole span.
        /// </summary>
        private void SetupEnvironment(DiscoverOrganizationsResult DiscoveryResult, OrganizationDetail OrgDetail, Microsoft.PowerPlatform.Dataverse.Client.ServiceClient Client)
        {
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
            Dictionary<string, double> metrics = new Dictionary<string, double>();
            double offset = 0;

            _service.EnvironmentService.AddConnectionToFile(DiscoveryResult, OrgDetail);
            metrics.Add("AddConnectionToFile", sw.Elapsed.TotalSeconds);
            // Offset becomes the end time of the first step, so the next metric holds only its own
            // duration.
            offset = metrics["AddConnectionToFile"];

            Utilities.WriteEnvironmentId(OrgDetail.EnvironmentId);
            metrics.Add("writeConnectionToFile", sw.Elapsed.TotalSeconds - offset);
            offset += metrics["writeConnectionToFile"];

            ProjectController projectController = Globals.VeltebexAddIn.GetProjectController(Globals.VeltebexAddIn.Application.ActiveProject);
            metrics.Add("GetProjectController", sw.Elapsed.TotalSeconds - offset);


            // The same client instance serves as both the service client and the organization
            // service of the project.
            projectController.ServiceClient = Client;
            projectController.OrgService = Client;

            sw.Stop();
            metrics.Add("totalSeconds", sw.Elapsed.TotalSeconds);

            Services.ApplicationInsights.TrackEvent("EnvironmentPresenter:SetupEnvironment", metrics: metrics);
        }

        /// <summary>
        /// Event handler declared async void, so every failure has to be caught here; nothing
        /// outside can observe it. Each metric is the step's own duration. For example, if
        /// selectItem is 0.2 and the stopwatch reads 0.5 after the lookup, selectEnvironment is 0.3
        /// and offset becomes 0.5.
        /// </summary>
        private async void OnClick_NextButton(object sender, EventArgs e)
        {
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
            Dictionary<string, double> metric = new Dictionary<string, double>();

            double offset = 0;

            // Empty until the disable call succeeds, so the finally block can always pass it to
            // RestoreControls.
            Dictionary<Control, bool> controlStates = new Dictionary<Control, bool>();

            try
            {
                // Disable all controls on the active form
                controlStates = Utilities.DisableActiveFormControls(_view.GetForm());

                _view.SetCursor(Cursors.WaitCursor);
                // With no selection this returns inside try, so finally still restores the
                // controls and cursor and records totalSeconds.
                if (_view.ListView_Environments.Items.Count == 0 || _view.ListView_Environments.SelectedItems.Count == 0)
                {
                    return;
                }
                // Only the first selected item is used. Its Tag holds the EnvironmentListItem
                // built at load time.
                var selectedItem = _view.ListView_Environments.SelectedItems[0].Tag as EnvironmentListItem;
                metric.Add("selectItem", sw.Elapsed.TotalSeconds);
                offset = metric["selectItem"];

                //FIRST get the environment 
                OrganizationDetail selectedEnvironment = _environments.OrganizationDetailCollection
                    .Where(item => item.EnvironmentId == selectedItem.EnvironmentId)
                    .FirstOrDefault();
                metric.Add("selectEnvironment", sw.Elapsed.TotalSeconds - offset);
                offset += metric["selectEnvironment"];

                //SECOND get the connection to the environment and check for ALL the special roles
                var client = await _service.EnvironmentService.IsValidEnvironment(_environments, selectedEnvironment);
                metric.Add("validateEnvironment", sw.Elapsed.TotalSeconds - offset);
                offset += metric["validateEnvironment"];

                //THIRD Add the connection to the file
                SetupEnvironment(_environments, selectedEnvironment, client);
                metric.Add("setupEnvironment", sw.Elapsed.TotalSeconds - offset);

                // Reached only when validation and setup both finish without throwing. Any
                // exception leaves the form open for another try.
                _view.CloseForm(CloseAction.Save);
            }
            catch (AggregateException aex)
            {
                // Every inner exception is logged without showing a message. The user then sees
                // one message, based on the first.
                foreach (var exception in aex.InnerExceptions)
                {
                    ExceptionHandlerService.HandleException(exception, component: "EnvironmentSelectionPresenter", method: "OnClick_NextButton", displayMessage: false);
                }

                var firstInnerException = aex.InnerExceptions.FirstOrDefault();

                if (firstInnerException != null)
                {
                    // Same error-code mapping as the direct fault handler below. Known codes are
                    // wrapped in a custom exception under a resource-style key, and other codes
                    // are reported as they are.
                    if (firstInnerException is FaultException<Microsoft.Xrm.Sdk.OrganizationServiceFault> fex)
                    {
                        switch (fex.Detail.ErrorCode)
                        {
                            case -2147209463: //Missing Role Exception
                                ExceptionHandlerService.HandleException(new VeltebexCustomException("ConnectionService_NoRoles", fex), component: "EnvironmentSelectionPresenter", method: "OnClick_NextButton");
                                break;

                            case -2147167669: // No Dynamics License Exception
                                ExceptionHandlerService.HandleException(new VeltebexCustomException("ConnectionService_NoLicense", fex), component: "EnvironmentSelectionPresenter", method: "OnClick_NextButton");
                                break;

                            default: // Fallback for unknown error codes
                                ExceptionHandlerService.HandleException(fex, component: "EnvironmentSelectionPresenter", method: "OnClick_NextButton");
                                break;
                        }
                    }
                    else
                    {
                        ExceptionHandlerService.HandleException(firstInnerException, component: "EnvironmentSelectionPresenter", method: "OnClick_NextButton");
                    }
                }
            }
            catch (FaultException<Microsoft.Xrm.Sdk.OrganizationServiceFault> fex)
            {
                // Known codes become custom exceptions with specific message keys, and unknown
                // codes fall through with the original fault.
                switch (fex.Detail.ErrorCode)
                {
                    case -2147209463: //Missing Role Exception
                        ExceptionHandlerService.HandleException(new VeltebexCustomException("ConnectionService_NoRoles", fex), component: "EnvironmentSelectionPresenter", method: "OnClick_NextButton");
                        break;

                    case -2147167669: // No Dynamics License Exception
                        ExceptionHandlerService.HandleException(new VeltebexCustomException("ConnectionService_NoLicense", fex), component: "EnvironmentSelectionPresenter", method: "OnClick_NextButton");
                        break;

                    default: // Fallback for unknown error codes
                        ExceptionHandlerService.HandleException(fex, component: "EnvironmentSelectionPresenter", method: "OnClick_NextButton");
                        break;
                }
            }
            catch (VeltebexCustomException cex)
            {
                ExceptionHandlerService.HandleException(cex, "EnvironmentSelectionPresenter", "OnClick_NextButton");
            }
            catch (Exception ex)
            {
                // Any other failure is shown as a generic cannot-connect message, with the
                // original exception message passed along.
                ExceptionHandlerService.HandleException(new VeltebexCustomException("EnvironmentSelectionPresenter_CannotConnect"), GetType().Name, MethodBase.GetCurrentMethod().Name, true, true, ex.Message);
            }
            finally
            {
                // Runs on every path, so each click sends exactly one telemetry event. After a
                // failure the metrics hold only the steps that completed, plus totalSeconds.
                sw.Stop();
                metric.Add("totalSeconds", sw.Elapsed.TotalSeconds);
                Services.ApplicationInsights.TrackEvent("EnvironmentPresenter:OnClick_NextButton", metrics: metric);

                // Restore states
                Utilities.RestoreControls(controlStates);
                _view.SetCursor(Cursors.Default);
            }
        }

        private void OnSelect_ListViewEnvironments(object sender, EventArgs e)
        {
            // Next is enabled only when the sender really is a ListView with at least one selected
            // item. Any other sender disables it.
            _view.Button_Next.Enabled = (sender as ListView) != null && (sender as ListView).SelectedItems.Count > 0;
        }

        /// <summary>
        /// Items are added to the view one by one, and the columns are resized after all of them
        /// are in, so the widths fit the full content.
        /// </summary>
        private void OnLoad_EnvironmentSelection()
        {
            try
            {
                //only refresh if a successful connection has been made
                if (_environments is null)
                {
                    return;
                }
                List<EnvironmentListItem> environmentlist = CreateOrganizationList(_environments);

                //Add an Environment to the view
                foreach (EnvironmentListItem item in environmentlist)
                {
                    _view.DisplayEnvironmentItem(item);
                }

                _view.AutoResize_ListView_Environments(ColumnHeaderAutoResizeStyle.ColumnContent);

                // With items present, the status label is hidden and the view applies its default
                // selection, which can in turn enable Next. With none, the label explains that
                // nothing is available.
                if (environmentlist.Count > 0)
                {
                    _view.SetEnvironmentListViewLabelState(visible: false, text: "Loading Environments...");
                    _view.DefaultSelection_ListView_Environments();
                }
                else
                {
                    _view.SetEnvironmentListViewLabelState(visible: true, text: "No Environments to show. Please contact your administrator for access");
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}

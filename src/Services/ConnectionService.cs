/*
 * Links the active Microsoft Project plan to a Veltebex project in a Dataverse environment,
 * reconnects a linked plan, and unlinks it. LinkUnlink chooses between Unlink and a loop of
 * environment and project selection dialogs, each form given this service. Link checks security,
 * aligns currency, writes the link, updates the project controller and saves the file;
 * PseudoConnect builds a ServiceClient from the saved connection file. In headless mode Link
 * reconnects instead, and currency is aligned without asking. SelectedProject must be set before
 * an interactive Link, and ActiveController resolves the active plan's controller anew on each
 * read.
 */
using Microsoft.Office.Interop.MSProject;
using Exception = System.Exception;
using Microsoft.PowerPlatform.Dataverse.Client;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Discovery;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows.Forms;
using Task = System.Threading.Tasks.Task;
using System.Threading.Tasks;
using Veltebex.AddIn.Components.Forms;
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Utils;

namespace Veltebex.AddIn.Services
{
    public class ConnectionService : IConnectionService
    {
        /// <summary>
        /// Optional; read only with a null check, when headless currency alignment is reported.
        /// </summary>
        private readonly IProgressService progressService;
        /// <summary>
        /// When true, Link reconnects instead of linking and AlignCurrency never asks the user.
        /// </summary>
        private readonly bool headless;

        public Interfaces.IEnvironmentService EnvironmentService { get; }

        /// <summary>
        /// The Veltebex project (as ValidateProjects returns it) that Link links the plan to.
        /// </summary>
        public Entity SelectedProject { get; set; }

        public ConnectionService(Interfaces.IEnvironmentService environmentService, IProgressService progressService = null, bool headless = false)
        {
            EnvironmentService = environmentService;
            this.progressService = progressService;
            this.headless = headless;
        }

        /// <summary>
        /// Evaluated on every access, so it follows whichever plan is active at that moment.
        /// </summary>
        private static ProjectController ActiveController => Globals.VeltebexAddIn.GetProjectController(Globals.VeltebexAddIn.Application.ActiveProject);

        public void LinkUnlink()
        {
            if (ActiveController.IsConnected)
                Unlink();
            else
                EnvironmentDiscoveryProcess();
        }

        /// <summary>
        /// Lists the environments to choose from, then the projects of the chosen one; "Change environment" goes back to the environments.
        /// </summary>
        public async void EnvironmentDiscoveryProcess()
        {
            try
            {
                var environments = await EnvironmentService.GetEnvironments();
                DialogResult result;
                do
                {
                    // Any result other than Save from the environment dialog ends the whole
                    // process.
                    using (var environmentForm = new EnvironmentSelectionForm(this, environments))
                    {
                        environmentForm.ShowDialog();
                        if (environmentForm.CloseAction != CloseAction.Save)
                            return;
                    }
                    // The project form gets the active controller's ServiceClient as it stands
                    // after the environment dialog closes.
                    using (var projectForm = new ProjectSelectionForm(this, ActiveController.ServiceClient))
                    {
                        // Retry loops back to the environment dialog with the list fetched once at
                        // the start, not fetched again.
                        result = projectForm.ShowDialog();
                    }
                } while (result == DialogResult.Retry);
            }
            catch (Exception ex)
            {
                // Every failure is shown as the cannot-connect message, with the original
                // exception text passed along.
                ExceptionHandlerService.HandleException(new VeltebexCustomException("EnvironmentSelectionPresenter_CannotConnect"), nameof(ConnectionService), nameof(EnvironmentDiscoveryProcess), true, true, ex.ToString());
            }
        }

        public async Task<EntityCollection> GetProjectsForEnvironment(ServiceClient client)
        {
            // The one client serves as both ServiceClient and OrgService.
            var dataverseService = new DataverseService { ServiceClient = client, OrgService = client };
            var projects = await dataverseService.GetProjects();
            // The fetched projects are validated against the plan's currently connected project
            // id.
            return await new BusinessValidationService(dataverseService).ValidateProjects(projects, ActiveController.ConnectedProjectId);
        }

        public async Task Link(Project activeProject)
        {
            var projectController = Globals.VeltebexAddIn.GetProjectController(activeProject);
            // Headless mode skips the security check, the link write and the file save,
            // reconnecting with the saved environment id.
            if (headless)
            {
                await PseudoConnect(projectController.ConnectedConnectionId);
                return;
            }

            // Read from SelectedProject, which must already be set; a null value fails here before
            // anything is written.
            string veltebexProjectId = SelectedProject.GetAttributeValue<Guid>("sensei_projectid").ToString();
            var securityValidationService = new SecurityValidationService(projectController.DataverseService);
            int securityValidationError = await securityValidationService.CanLink(veltebexProjectId);
            if (securityValidationError != securityValidationService.OPERATION_OK)
            {
                // Maps each error code to its resource-name suffix; a code missing from this map
                // throws KeyNotFoundException instead.
                var errors = new Dictionary<int, string>
                {
                    { securityValidationService.OPERATION_ERROR_ENABLED_FLAG_OFF, "ENABLED_FLAG_OFF" },
                    { securityValidationService.OPERATION_ERROR_NO_WRITE_ACCESS, "NO_WRITE_ACCESS" },
                    { securityValidationService.OPERATION_ERROR_NO_SECURITY_ROLE, "NO_SECURITY_ROLE" },
                    { securityValidationService.OPERATION_ERROR_MISSING_PROJECT_DESKTOP_ACCESS, "MISSING_PROJECT_DESKTOP_ACCESS" },
                    { securityValidationService.OPERATION_ERROR_MISSING_EXTERNAL_PROJECT_ACCESS, "MISSING_EXTERNAL_PROJECT_ACCESS" }
                };
                // For example, the no-write-access code produces
                // "SecurityValidationService_OPERATION_ERROR_NO_WRITE_ACCESS".
                throw new VeltebexCustomException("SecurityValidationService_OPERATION_ERROR_" + errors[securityValidationError]);
            }

            // A cancelled currency choice ends the link before anything is written.
            if (!await AlignCurrency(projectController, veltebexProjectId, activeProject))
                return;

            string projectId = Utilities.GetProjectId(activeProject);
            // The link is written in Dataverse before any controller property changes, so a
            // failure here leaves the controller as it was.
            await projectController.DataverseService.LinkProject(new Guid(veltebexProjectId), projectId, activeProject);

            projectController.ProjectId = projectId;
            projectController.ConnectedProjectId = veltebexProjectId;
            projectController.ConnectedProjectName = SelectedProject.GetAttributeValue<string>("sensei_name");
            projectController.ConnectedConnectionId = Utilities.ReadEnvironmentId();
            projectController.UpdateProjectInfoDocuProps(projectController);
            // Set last, after the document properties are updated.
            projectController.IsConnected = true;

            //Save project file for connection to persist
            Globals.VeltebexAddIn.Application.FileSave();
        }

        /// <summary>
        /// Reconnects a linked plan to its environment from the saved connection, without any dialog.
        /// </summary>
        public async Task PseudoConnect(string connectionId)
        {
            var activeProject = Globals.VeltebexAddIn.Application.ActiveProject;
            var projectController = Globals.VeltebexAddIn.GetProjectController(activeProject);
            // A missing or unreadable file (null) and a file without this environment id both end
            // in InvalidOperationException.
            var connection = Utilities.ReadFromJsonFile<List<Connection>>(Services.EnvironmentService.ConnectionFilePath)?.FirstOrDefault(c => c.EnvironmentId == connectionId)
                ?? throw new InvalidOperationException($"No saved connection for environment {connectionId}.");

            // The connection string is parsed as key/value pairs; TenantId, Url and Username must
            // be present, or the indexer throws.
            var settings = new DbConnectionStringBuilder { ConnectionString = connection.ConnectionString };
            var orgDetail = new OrganizationDetail { EnvironmentId = connection.EnvironmentId, TenantId = (string)settings["TenantId"] };
            orgDetail.Endpoints.Add(EndpointType.WebApplication, (string)settings["Url"]);

            var client = await EnvironmentService.CreateServiceClient(orgDetail, (string)settings["Username"]);
            // Checked before assignment, so a failure leaves the controller's existing clients in
            // place.
            await EnvironmentService.CheckIfEnvironmentHasVeltebex(client);
            projectController.ServiceClient = client;
            projectController.OrgService = client;

            // In headless mode AlignCurrency returns true or throws, so its result is not checked.
            if (headless)
                await AlignCurrency(projectController, projectController.ConnectedProjectId, activeProject);

            projectController.IsConnected = true;
        }

        /// <summary>
        /// Asks whether to keep or delete the published tasks, then unlinks the plan showing the progress.
        /// </summary>
        public void Unlink()
        {
            // Captured once, so the unlink acts on the plan that was active when the dialog
            // opened.
            var projectController = ActiveController;
            using (var unlinkForm = new UnlinkForm())
            {
                unlinkForm.OnClick_UnlinkButton += async (sender, e) =>
                {
                    try
                    {
                        projectController.IsBusy = true;
                        // Progress reports go to the form's ShowProgress, which shows the bar and
                        // message.
                        var unlinkService = new UnlinkService(projectController.DataverseService, new Progress<LoadingInput>(unlinkForm.ShowProgress));
                        // DeleteTasks is read at click time from the radio buttons.
                        await unlinkService.UnlinkProjectAsync(projectController, unlinkForm.DeleteTasks);
                    }
                    catch (VeltebexCustomException)
                    {
                        // UnlinkService has shown it
                    }
                    catch (Exception ex)
                    {
                        // Other exceptions are shown with the failure message built from the
                        // exception's own message.
                        ExceptionHandlerService.HandleException(ex, nameof(ConnectionService), nameof(Unlink), string.Format(Properties.Resources.UnlinkDialogue_Failure, ex.Message), "Unlink Project");
                    }
                    finally
                    {
                        // Runs on every outcome; closing the form ends ShowDialog, after which the
                        // using block disposes it.
                        projectController.IsBusy = false;
                        unlinkForm.Close();
                    }
                };
                unlinkForm.ShowDialog();
            }
        }

        /// <summary>
        /// Aligns the plan's currency with the Veltebex project's: headless without asking, else as the user chooses. False when the user cancels.
        /// </summary>
        private async Task<bool> AlignCurrency(ProjectController projectController, string veltebexProjectId, Project activeProject)
        {
            var currencyService = new CurrencyService(projectController.DataverseService);
            // isAligned true means nothing to change; otherwise currency holds the Veltebex
            // currency record.
            var (isAligned, currency) = await currencyService.IsCurrencyAligned(veltebexProjectId, activeProject);
            if (isAligned)
                return true;

            // The ISO code comes from an aliased attribute on the currency record.
            string veltebexCode = (string)currency.GetAttributeValue<AliasedValue>("Currency.isocurrencycode").Value;
            if (headless)
            {
                // Adds a progress row naming the plan's and the Veltebex currency codes before
                // aligning.
                progressService?.UpdateProgressBars(new ProcessTask { Id = Constants.PublishService_CurrencyAlignmentId, Operation = ProcessTaskOperation.Add },
                    string.Format(Properties.Resources.PublishService_ProcessTask_AlignCurrency, activeProject.CurrencyCode, veltebexCode), Properties.Resources.PublishService_Status_Completed);
                currencyService.AlignLocalCurrency(currency, activeProject);
                return true;
            }

            // Stays false unless the confirm callback runs; the cancel callback leaves it
            // unchanged, so cancelling yields false.
            bool aligned = false;
            await currencyService.ProcessCurrencyMismatch(Properties.Resources.CurrencyCheck_LinkAction, Properties.Resources.CurrencyCheck_LinkActionRelationship, veltebexCode, activeProject.CurrencyCode,
                async () => { currencyService.AlignLocalCurrency(currency, activeProject); aligned = true; }, () => { });
            return aligned;
        }
    }
}

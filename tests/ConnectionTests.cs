/*
 * Drives the ribbon's connect button from end to end. A timer polls the open forms and answers
 * each modal dialog, and the test waits for the controller to report a connection. It then checks
 * the ribbon labels, the document properties written into the plan and the rows in the store. Next
 * it reopens the saved file to show that the link comes back without any dialog, and clicks the
 * button again to disconnect. Last, it checks that the connected id property and the linking rows
 * are gone.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Veltebex.AddIn.Components.Forms;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Utils;
using Veltebex.Stubs.Dataverse;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace Veltebex.AddIn.Tests
{
    public class ConnectionTests
    {
        /// <summary>
        /// Id of the seeded project that the dialogs pick by name; the test compares it with the
        /// ConnectedProjectId property after connecting.
        /// </summary>
        private const string OfficeRelocation = "d0000001-0000-4000-8000-000000000200";

        // Plays the user in the dialogs the ribbon shows modally: the environment, the project, OK to the currency check, Unlink.
        internal static Timer DriveDialogs(string environment, string project)
        {
            // A Windows Forms timer ticks on the UI thread through the message loop that a modal
            // dialog runs, so it can click controls while the ribbon's PerformClick has not yet
            // returned. Every 100 ms each open form is checked again.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // The forms are copied with ToArray because a click can close a form and change
                // Application.OpenForms while the loop runs.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    // Waiting for Button_Next to be enabled leaves a form that is still loading
                    // alone until a later tick. Selecting by the Tag's Name also deselects every
                    // other environment.
                    if (form is EnvironmentSelectionForm environments && environments.Button_Next.Enabled)
                    {
                        foreach (ListViewItem item in environments.ListView_Environments.Items)
                            item.Selected = ((EnvironmentListItem)item.Tag).Name == environment;
                        environments.Button_Next.PerformClick();
                    }
                    else if (form is ProjectSelectionForm projects && projects.Enabled && projects.List_Projects.SelectedItems.Count == 0)
                        foreach (ListViewItem item in projects.List_Projects.Items.Cast<ListViewItem>().Where(i => i.Text == project))
                        {
                            // The outer check for an empty selection keeps a later tick from
                            // clicking Connect a second time. If no item's text equals the
                            // project, nothing is clicked.
                            item.Selected = true;
                            projects.Button_Connect.PerformClick();
                        }
                    else if (form is UnlinkForm unlink && unlink.Controls["ButtonUnlink"].Enabled)
                        ((Button)unlink.Controls["ButtonUnlink"]).PerformClick();
                    else if (form.GetType().Name == "MessageBoxForm")
                        form.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
                }
            };
            // Ticks go on until the caller disposes the returned timer.
            timer.Start();
            // Returned so that the caller's using block stops and disposes it once its wait
            // completes.
            return timer;
        }

        // Whether the stand-in's working copy holds a row of the table with that value
        private static bool HasRow(string table, string attribute, string value) =>
            new DataverseStore().GetEnvironment("https://contoso-projects.crm4.dynamics.com").Rows(table).Any(row => row.TryGetValue(attribute, out var v) && v?.ToString() == value);

        [Fact]
        public void RibbonConnectsThePlanReopensItLinkedAndDisconnectsIt() => Ui.Run(() =>
        {
            // Works on a copy of the sample path, so writing the link into the file leaves the
            // sample unchanged.
            string path = TestPlans.CopyOfSample();
            var host = ProjectHost.ProjectHost.Open(path);
            var plan = host.Application.Active;
            var controller = host.AddIn.GetProjectController(plan);

            using (DriveDialogs("Contoso Projects", "Office Relocation"))
            {
                host.Ribbon.btnConnect.PerformClick();
                // Connecting completes after the click returns, so the test polls IsConnected
                // before the dialog driver is disposed.
                Ui.WaitFor(() => controller.IsConnected);
            }

            Assert.Equal("Disconnect from Veltebex", host.Ribbon.btnConnect.Label);
            Assert.True(host.Ribbon.btnBuildTeam.Enabled && host.Ribbon.btnFinance.Enabled);
            Assert.Equal(OfficeRelocation, Utilities.ReadDocumentProperty("ConnectedProjectId", plan));
            Assert.Equal("Office Relocation", Utilities.ReadDocumentProperty("ConnectedProjectName", plan));
            Assert.Equal("Contoso Projects", Utilities.ReadDocumentProperty("ConnectedEnvironmentName", plan));
            // Besides the link ids, connecting records the environment's solution version and sets
            // the plan's currency code.
            Assert.Equal("2024.11.04.1", Utilities.ReadDocumentProperty("ConnectedEnvironmentSolutionVersion", plan));
            Assert.Equal("GBP", plan.CurrencyCode);
            // ProjectId is the plan's own id, distinct from ConnectedProjectId; each of the three
            // tables must hold a row that references it.
            string projectId = Utilities.ReadDocumentProperty("ProjectId", plan);
            Assert.True(HasRow("sensei_project", "sensei_externalprojectid", projectId));
            Assert.True(HasRow("sensei_externalproject", "sensei_externalprojectidentifier", projectId));
            Assert.True(HasRow("sensei_projectdesktop_project", "sensei_projectdesktop_projectid_key", projectId));

            // The saved plan opens linked, without any dialog
            var reopened = ProjectHost.ProjectHost.Open(path);
            var reopenedController = reopened.AddIn.GetProjectController(reopened.Application.Active);
            Ui.WaitFor(() => reopenedController.IsConnected);
            Assert.Equal("Disconnect from Veltebex", reopened.Ribbon.btnConnect.Label);

            // With null names, no list item matches; when disconnecting, only the Unlink button
            // and the OK confirmation need answering.
            using (DriveDialogs(null, null))
            {
                reopened.Ribbon.btnConnect.PerformClick();
                Ui.WaitFor(() => !reopenedController.IsConnected);
            }

            Assert.Equal("Connect to Veltebex", reopened.Ribbon.btnConnect.Label);
            Assert.Null(Utilities.ReadDocumentProperty("ConnectedProjectId", reopened.Application.Active));
            // After disconnecting, neither the external project row nor the project row that
            // carried the plan's id remains.
            Assert.False(HasRow("sensei_externalproject", "sensei_externalprojectidentifier", projectId));
            Assert.False(HasRow("sensei_project", "sensei_externalprojectid", projectId));
        });
    }
}

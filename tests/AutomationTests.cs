using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.MSProject;
using Veltebex.AddIn.Components.Forms;
using Veltebex.AddIn.Services;
using Veltebex.Stubs.Dataverse;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Utils;
using Xunit;

namespace Veltebex.AddIn.Tests
{
    public class AutomationTests
    {
        // What another program does through COM: COMAddIns.Item(...).Object, then PublishProject on the active plan
        private static AutomationPublishResult PublishThroughAutomation(ProjectHost.ProjectHost host) =>
            (AutomationPublishResult)((dynamic)host.AddIn.GetAutomationObject()).PublishProject();

        [Fact]
        public void AutomationPublishesALinkedPlanAndRefusesAnUnlinkedOne() => Ui.Run(() =>
        {
            // With no active plan the publish fails, and the next one is not turned away as busy
            var empty = ProjectHost.ProjectHost.Open();
            Assert.False(PublishThroughAutomation(empty).Success);
            Assert.NotEqual("Publish already in progress.", PublishThroughAutomation(empty).Error);

            // Later steps save the plan and reopen it from this path, so the test works on the
            // path it is given here.
            string path = TestPlans.CopyOfSample();
            var host = ProjectHost.ProjectHost.Open(path);

            var unlinked = PublishThroughAutomation(host);
            Assert.False(unlinked.Success);
            // The error names the active plan by its name, here the sample's file name.
            Assert.Equal("SamplePlan.json is not linked to Veltebex.", unlinked.Error);

            var controller = host.AddIn.GetProjectController(host.Application.Active);
            // The Connect click and the wait for the controller to report IsConnected both happen
            // while the object from ConnectionTests.DriveDialogs is in scope, and it is disposed
            // once the plan is connected.
            using (ConnectionTests.DriveDialogs("Contoso Projects", "Warehouse Fit-out"))
            {
                host.Ribbon.btnConnect.PerformClick();
                Ui.WaitFor(() => controller.IsConnected);
            }

            // Build Team maps the plan's Carol Diaz to Veltebex's Megan Bowen, as a user does before publishing headlessly
            var team = new BuildTeamForm(new ResourceMappingService(controller.DataverseService));
            team.Show();
            // The global list fills after Show returns, so selecting before all four of the
            // environment's resources are listed would find no Megan Bowen.
            Ui.WaitFor(() => team.List_GlobalResources.Items.Count == 4);
            team.List_GlobalResources.Items.Cast<ListViewItem>().Single(i => i.Text == "Megan Bowen").Selected = true;
            team.List_LocalResources.Items.Cast<ListViewItem>().Single(i => i.Text == "Carol Diaz").Selected = true;
            team.Button_Replace.PerformClick();
            ((Button)team.Controls["ButtonOk"]).PerformClick();
            // The test goes on only once OK has closed and disposed the form.
            Ui.WaitFor(() => team.IsDisposed);
            // The reopened host below reads the plan from the path, so what the first host changed
            // reaches it only through this save.
            host.Application.FileSave();

            // A separate host over the same file gives the publish a freshly started add-in.
            var reopened = ProjectHost.ProjectHost.Open(path);
            var linked = PublishThroughAutomation(reopened);
            Assert.True(linked.Success, linked.Error);
            Assert.Equal(path, linked.ProjectPath);
            Assert.Contains(linked.Logs, log => log.Contains(Properties.Resources.PublishService_Status_Completed));
            Assert.Contains("RemoteResourceGuid", linked.ResourceConfig);
            Assert.NotNull(Utilities.ReadDocumentProperty("ConnectedProjectId", host.Application.Active));
            var plan = reopened.Application.Active;
            // Carol Diaz's assignments now carry Megan Bowen, so three are expected. Their guids
            // are lower-cased to match the stored external assignment ids whatever their case.
            var megan = plan.AllTasks.SelectMany(t => t.Assignments.Cast<Assignment>()).Where(a => a.ResourceName == "Megan Bowen").Select(a => a.Guid.ToLower()).ToList();
            Assert.Equal(3, megan.Count);
            // Only resource assignment rows whose external assignment id is one of Megan's
            // assignment guids are kept, read through a new DataverseStore.
            var rows = new DataverseStore().GetEnvironment(LinkedPlan.Environment).Rows("sensei_resourceassignment").Where(r => megan.Contains(r["sensei_externalassignmentid"]?.ToString().ToLower()));
            // Every kept row must reference the Veltebex resource whose id the plan holds in
            // Megan's Text30, compared upper-case and in sequence order.
            Assert.Equal(megan.Select(a => plan.Resources["Megan Bowen"].Text30), rows.Select(r => ((Microsoft.Xrm.Sdk.EntityReference)r["sensei_resource"]).Id.ToString().ToUpper()));
        });
    }
}

using System.Linq;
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
            string path = TestPlans.CopyOfSample();
            var host = ProjectHost.ProjectHost.Open(path);

            var unlinked = PublishThroughAutomation(host);
            Assert.False(unlinked.Success);
            Assert.Equal("SamplePlan.json is not linked to Veltebex.", unlinked.Error);

            var controller = host.AddIn.GetProjectController(host.Application.Active);
            using (ConnectionTests.DriveDialogs("Contoso Projects", "Warehouse Fit-out"))
            {
                host.Ribbon.btnConnect.PerformClick();
                Ui.WaitFor(() => controller.IsConnected);
            }

            var reopened = ProjectHost.ProjectHost.Open(path);
            var linked = PublishThroughAutomation(reopened);
            Assert.True(linked.Success, linked.Error);
            Assert.Equal(path, linked.ProjectPath);
            Assert.Contains(linked.Logs, log => log.Contains(Properties.Resources.PublishService_Status_Completed));
            Assert.Contains("RemoteResourceGuid", linked.ResourceConfig);
            Assert.NotNull(Utilities.ReadDocumentProperty("ConnectedProjectId", host.Application.Active));
        });
    }
}

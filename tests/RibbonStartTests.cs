/*
 * Checks that the ribbon's connect button and the enabled state of the other buttons follow the
 * link state of whichever plan is active, and that clicking every button while no plan is open
 * throws nothing.
 */
using Xunit;

namespace Veltebex.AddIn.Tests
{
    public class RibbonStartTests
    {
        [Fact]
        public void RibbonShowsTheActivePlansLinkState() => Ui.Run(() =>
        {
            // Two copies are opened so the test can switch between a linked plan and one that
            // never was linked.
            var host = TestPlans.OpenSample(2);
            var ribbon = host.Ribbon;

            Assert.True(ribbon.btnConnect.Enabled);
            Assert.Equal("Connect to Veltebex", ribbon.btnConnect.Label);
            Assert.StartsWith("Link this MS Project Plan to an Veltebex Project.", ribbon.btnConnect.SuperTip);
            Assert.False(ribbon.btnBuildTeam.Enabled);
            Assert.False(ribbon.btnOpenInVeltebex.Enabled);
            Assert.False(ribbon.btnResourceRequests.Enabled);
            Assert.False(ribbon.btnFinance.Enabled);

            // Setting IsConnected on the active plan's controller is enough to change the label
            // and enable the buttons; no click is involved.
            host.AddIn.GetProjectController(host.Application.ActiveProject).IsConnected = true;
            Assert.Equal("Disconnect from Veltebex", ribbon.btnConnect.Label);
            Assert.True(ribbon.btnBuildTeam.Enabled);

            // Activating the unlinked copy brings back the connect state, and activating index 0,
            // the copy that was linked, restores the disconnect state.
            host.Activate(1);
            Assert.Equal("Connect to Veltebex", ribbon.btnConnect.Label);
            Assert.False(ribbon.btnBuildTeam.Enabled);

            host.Activate(0);
            Assert.Equal("Disconnect from Veltebex", ribbon.btnConnect.Label);
            Assert.True(ribbon.btnFinance.Enabled);
        });

        [Fact]
        public void RibbonButtonsDoNothingWhileNoPlanIsOpen() => Ui.Run(() =>
        {
            var ribbon = ProjectHost.ProjectHost.Open().Ribbon;

            // The test passes only if no click handler throws while there is no active plan.
            foreach (var button in new[] { ribbon.btnConnect, ribbon.btnPublish, ribbon.btnUpdate, ribbon.btnBuildTeam, ribbon.btnOpenLinkedInformation, ribbon.btnOpenInVeltebex, ribbon.btnResourceRequests, ribbon.btnFinance })
                button.PerformClick();
        });
    }
}

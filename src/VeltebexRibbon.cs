/*
 * Sends each ribbon button's click to the controller for the project active in Microsoft Project,
 * and asks the add-in to refresh the ribbon when the ribbon loads. When no project is active, the
 * controller lookup yields null and the click does nothing.
 */
using Microsoft.Office.Tools.Ribbon;

namespace Veltebex.AddIn
{
    public partial class VeltebexRibbon
    {
        /// <summary>
        /// This is looked up again on every access, so a click acts on whichever project is active
        /// at that moment.
        /// </summary>
        private ProjectController ActiveController => Globals.VeltebexAddIn.Application.ActiveProject == null ? null : Globals.VeltebexAddIn.GetProjectController(Globals.VeltebexAddIn.Application.ActiveProject);

        private void VeltebexRibbon_Load(object sender, RibbonUIEventArgs e)
        {
            // The null check lets a load that comes while Globals.VeltebexAddIn is still unset
            // pass without a refresh.
            Globals.VeltebexAddIn?.RefreshRibbon();
        }

        private void btnConnect_Click(object sender, RibbonControlEventArgs e)
        {
            ActiveController?.BtnConnect_Click();
        }

        private void btnPublish_Click(object sender, RibbonControlEventArgs e)
        {
            ActiveController?.BtnPublish_Click();
        }

        private void btnUpdate_Click(object sender, RibbonControlEventArgs e)
        {
            ActiveController?.BtnUpdate_Click();
        }

        private void btnBuildTeam_Click(object sender, RibbonControlEventArgs e)
        {
            ActiveController?.BtnBuildTeam_Click();
        }

        private void btnOpenLinkedInformation_Click(object sender, RibbonControlEventArgs e)
        {
            ActiveController?.BtnOpenLinkedInformation_Click();
        }

        private void btnOpenInVeltebex_Click(object sender, RibbonControlEventArgs e)
        {
            ActiveController?.BtnOpenInVeltebex_Click();
        }

        private void btnResourceRequests_Click(object sender, RibbonControlEventArgs e)
        {
            ActiveController?.BtnResourceRequests_Click();
        }

        private void btnFinance_Click(object sender, RibbonControlEventArgs e)
        {
            ActiveController?.BtnFinance_Click();
        }
    }
}

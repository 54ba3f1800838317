/*
 * Read-only dialog that shows the link details of a ProjectController. When the controller is
 * connected every control is visible; otherwise only the not-linked label and the Close button
 * are.
 */
using System;
using System.Windows.Forms;

namespace Veltebex.AddIn.Components.Forms
{
    public partial class LinkedInformationForm : Form
    {
        public LinkedInformationForm(ProjectController controller)
        {
            InitializeComponent();
            // This loop runs before the next line, which hides LabelNotLinked again when
            // connected. The value labels below are filled either way.
            foreach (Control control in Controls)
                control.Visible = controller.IsConnected || control == LabelNotLinked || control == ButtonClose;
            LabelNotLinked.Visible = !controller.IsConnected;

            LabelProjectNameValue.Text = controller.ConnectedProjectName;
            LabelDescriptionValue.Text = controller.ConnectedProjectDescription;
            LabelLastSyncDateValue.Text = controller.ConnectedProjectLastSyncDate;
            LabelEnvironmentNameValue.Text = controller.ConnectedEnvironmentName;
            LabelVeltebexVersionValue.Text = controller.ConnectedEnvironmentSolutionVersion;
            LabelCurrentUserValue.Text = controller.CurrentUser;
            LabelProjectIdValue.Text = controller.ProjectId;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
        }

        private void ButtonClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}

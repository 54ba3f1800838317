using Veltebex.AddIn.Models;
using System;
using System.Windows.Forms;

namespace Veltebex.AddIn.Components.Forms
{
    /// <summary>
    /// Asks whether the published tasks stay in Veltebex or are deleted, and shows the progress of the unlink.
    /// </summary>
    public partial class UnlinkForm : Form
    {
        public event EventHandler OnClick_UnlinkButton;
        public bool DeleteTasks => RadioButtonDeleteTasks.Checked;

        public UnlinkForm()
        {
            InitializeComponent();
        }

        private void ButtonUnlink_Click(object sender, EventArgs e)
        {
            ButtonUnlink.Enabled = false;
            ButtonCancel.Enabled = false;
            OnClick_UnlinkButton?.Invoke(sender, e);
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        public void ShowProgress(LoadingInput input)
        {
            ProgressBarUnlink.Visible = input.Visible;
            LabelProgress.Visible = input.Visible;
            LabelProgress.Text = input.Message;
        }
    }
}

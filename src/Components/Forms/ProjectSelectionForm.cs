/*
 * View for picking a project in a Dataverse environment. It shows the environment name and URL, a
 * searchable project list with a checkbox for unavailable projects, and Connect, Change
 * environment and Cancel buttons. Control events are relayed to public events. The
 * ProjectSelectionPresenter built in the constructor, with the connection service and the
 * ServiceClient, handles those events and drives the form through the exposed controls and helper
 * methods.
 */
using Microsoft.PowerPlatform.Dataverse.Client;
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Presenters;
using Veltebex.AddIn.Utils;
using System;
using System.Windows.Forms;

namespace Veltebex.AddIn.Components.Forms
{
    public partial class ProjectSelectionForm : Form, IProjectSelectionView
    {
        /// <summary>
        /// Held only as a field. Its constructor subscribes to the events below, so the form needs
        /// no other reference to it.
        /// </summary>
        private readonly ProjectSelectionPresenter presenter;
        public event Action Form_OnLoad;
        public event EventHandler ChangeEnvironment_OnClick;
        public event EventHandler Connect_OnClick;
        public event EventHandler Cancel_OnClick;
        public event EventHandler Checkbox_CheckStateChanged;
        public event EventHandler TextBox_TextChanged;
        public event EventHandler ListView_ItemSelectionChanged;
        public Button Button_Connect => ButtonConnect;
        public CheckBox Checkbox_Unavailable => CheckBoxUnavailable;
        public TextBox TextBox_Search => TextBoxSearch;
        public Label Label_EnvironmentName => LabelEnvironmentName;
        public Label Label_EnvironmentUrl => LabelEnvironmentUrl;
        public ListView List_Projects => ListViewProjects;
        public GroupBox GroupBox_Projects => GroupBoxProjects;

        public ProjectSelectionForm(IConnectionService service, ServiceClient client)
        {
            InitializeComponent();
            this.presenter = new ProjectSelectionPresenter(this, service, client);
        }

        private void ProjectSelectionForm_Load(object sender, EventArgs e)
        {
            // Raised with no arguments; the presenter starts loading the environment's projects
            // from it.
            Form_OnLoad?.Invoke();
        }

        private void ButtonChangeEnvironment_Click(object sender, EventArgs e)
        {
            ChangeEnvironment_OnClick?.Invoke(sender, e);
        }

        private void ButtonConnect_Click(object sender, EventArgs e)
        {
            Connect_OnClick?.Invoke(sender, e);
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            Cancel_OnClick?.Invoke(sender, e);
        }

        private void CheckBoxUnavailable_CheckStateChanged(object sender, EventArgs e)
        {
            Checkbox_CheckStateChanged?.Invoke(sender, e);
        }

        private void TextBoxSearch_TextChanged(object sender, EventArgs e)
        {
            TextBox_TextChanged?.Invoke(sender, e);
        }

        private void ListViewProjects_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Relays SelectedIndexChanged, so subscribers get plain EventArgs and must read the
            // selection from the list itself.
            ListView_ItemSelectionChanged?.Invoke(sender, e);
        }

        public void ClearProjectItems()
        {
            ListViewProjects.Items.Clear();
        }

        public void SetLoadingLabelVisibility(bool visible, string text)
        {
            LabelLoading.Visible = visible;
            LabelLoading.Text = text;
        }

        public void ToggleProgressBar(bool visible, string text)
        {
            ProgressBarLink.Visible = visible;
            LabelProgress.Visible = visible;
            LabelProgress.Text = text;
        }

        public void CloseForm()
        {
            this.Close();
        }

        /// <summary>
        /// Applies the cursor through Utilities.SetCursor with this form as the target.
        /// </summary>
        public void SetCursor(Cursor cursor)
        {
            Utilities.SetCursor(this, cursor);
        }

        /// <summary>
        /// Returns the form itself so the presenter can set DialogResult and disable or restore its
        /// controls.
        /// </summary>
        public Form GetForm()
        {
            return this;
        }
    }
}

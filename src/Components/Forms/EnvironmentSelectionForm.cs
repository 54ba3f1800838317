/*
 * Passes the dialog's load, button and list-selection events to a presenter made in the
 * constructor, and offers the methods that presenter uses to fill the environment list, show a
 * status label, set the cursor and close the form. The presenter is built after
 * InitializeComponent, so the controls it can reach already exist. It receives the connection
 * service and the discovered organizations as given.
 */
using Microsoft.PowerPlatform.Dataverse.Client.Model;
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Presenters;
using Veltebex.AddIn.Utils;
using System;
using System.Windows.Forms;

namespace Veltebex.AddIn.Components.Forms
{
    public partial class EnvironmentSelectionForm : Form, IEnvironmentSelectionView
    {
        private readonly EnvironmentSelectionPresenter presenter;
        public event EventHandler OnClick_CancelButton;
        public event EventHandler OnClick_NextButton;
        public event Action OnLoad_EnvironmentSelection;
        public event EventHandler OnSelect_ListViewEnvironments;
        /// <summary>
        /// Holds the value passed to CloseForm, which stores it before calling Close.
        /// </summary>
        public CloseAction CloseAction { get; set; }
        public ListView ListView_Environments => ListViewEnvironments;
        public Button Button_Next => ButtonNext;

        public EnvironmentSelectionForm(IConnectionService service, DiscoverOrganizationsResult environments)
        {
            InitializeComponent();
            this.presenter = new EnvironmentSelectionPresenter(this, service, environments);
        }

        private void EnvironmentSelectionForm_Load(object sender, EventArgs e)
        {
            OnLoad_EnvironmentSelection?.Invoke();
        }

        private void ButtonNext_Click(object sender, EventArgs e)
        {
            OnClick_NextButton?.Invoke(sender, e);
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            OnClick_CancelButton?.Invoke(sender, e);
        }

        private void ListViewEnvironments_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnSelect_ListViewEnvironments?.Invoke(sender, e);
        }

        public void CloseForm(CloseAction closeAction)
        {
            CloseAction = closeAction;
            this.Close();
        }

        public void DisplayEnvironmentItem(EnvironmentListItem listItem)
        {
            // Tag keeps the whole EnvironmentListItem, so a selected row gives back the item and
            // not only its name and URL.
            ListViewEnvironments.Items.Add(new ListViewItem(new[] { listItem.Name, listItem.Url }) { Tag = listItem });
        }

        public void SetEnvironmentListViewLabelState(bool visible, string text)
        {
            LabelEnvironmentState.Visible = visible;
            LabelEnvironmentState.Text = text;
        }

        public void AutoResize_ListView_Environments(ColumnHeaderAutoResizeStyle autoResizeStyle)
        {
            ListViewEnvironments.AutoResizeColumns(autoResizeStyle);
        }

        public void DefaultSelection_ListView_Environments()
        {
            // Requires at least one item added by DisplayEnvironmentItem; on an empty list
            // Items[0] throws ArgumentOutOfRangeException.
            ListViewEnvironments.Items[0].Selected = true;
        }

        public void SetCursor(Cursor cursor)
        {
            Utilities.SetCursor(this, cursor);
        }

        public Form GetForm()
        {
            return this;
        }
    }
}

/*
 * View with a tri-state tree of periods, a list of timesheets and Apply/Close buttons. Control
 * events are relayed to public events for the TimesheetActualsImportPresenter, and the timesheet
 * service is also handed this view.
 */
using Veltebex.AddIn.Components.Controls;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Presenters;
using Veltebex.AddIn.Services;
using System;
using System.Windows.Forms;

namespace Veltebex.AddIn.Components.Forms
{
    public partial class TimesheetActualsImportForm : Form, ITimesheetView
    {
        private readonly TimesheetActualsImportPresenter presenter;
        public event EventHandler OnClick_ApplyButton;
        public event Action OnClick_CloseButton;
        public event Action OnLoad_TimesheetActualsImportForm;
        public event EventHandler<TreeViewEventArgs> OnAfterSelect_TreeView;
        /// <summary>
        /// TriStateTreeView raises AfterCheck only for the node the user changed, after its
        /// children and parents are updated. As a result, this fires once per click rather than
        /// once per cascaded node.
        /// </summary>
        public event EventHandler<TreeViewEventArgs> OnAfterCheck_TreeView;
        public event EventHandler<FormClosingEventArgs> OnFormClosing_FormClosing;
        public TriStateTreeView TreeView_Periods => TreeViewPeriods;
        public ListView ListView_Timesheets => ListViewTimesheets;
        public Button Button_Apply => ButtonApply;
        public Button Button_Close => ButtonClose;
        /// <summary>
        /// The form itself, for code that needs a Form rather than the view interface.
        /// </summary>
        public Form Form_Timesheet => this;
        public TimesheetActualsImportForm(ITimesheetService timesheetService)
        {
            InitializeComponent();
            // The service is given the view before the presenter is created, so it is already set
            // up when the presenter's constructor runs.
            timesheetService.Initialise(this);
            this.presenter = new TimesheetActualsImportPresenter(this, timesheetService);

            // The title comes from resources, and the window is centred on its owner.
            Text = Veltebex.Properties.Resources.TimesheetService_Import;
            StartPosition = FormStartPosition.CenterParent;
        }
        private void ButtonApply_Click(object sender, EventArgs e)
        {
            OnClick_ApplyButton?.Invoke(sender, e);
        }

        private void ButtonClose_Click(object sender, EventArgs e)
        {
            OnClick_CloseButton?.Invoke();
        }

        private void TimesheetActualsImportForm_Load(object sender, EventArgs e)
        {
            OnLoad_TimesheetActualsImportForm?.Invoke();
        }

        private void TreeViewPeriods_AfterSelect(object sender, TreeViewEventArgs e)
        {
            OnAfterSelect_TreeView?.Invoke(sender, e);
        }

        private void TreeViewPeriods_AfterCheck(object sender, TreeViewEventArgs e)
        {
            OnAfterCheck_TreeView?.Invoke(sender, e);
        }

        private void TimesheetActualsImportForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            OnFormClosing_FormClosing?.Invoke(sender, e);
        }

        public void ToggleProgressBarState(LoadingInput input)
        {
            ProgressBarLoading.Visible = input.Visible;
            LabelProgress.Visible = input.Visible;
            LabelProgress.Text = input.Message;
        }

        public void CloseForm()
        {
            this.Close();
        }
    }
}

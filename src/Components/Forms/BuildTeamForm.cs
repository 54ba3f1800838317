/*
 * Dialog view with two resource lists, one global and one local, each paired with three filter
 * radio buttons (All, Named, Generic) and a search box, plus Add, Replace, Remove, Help, OK and
 * Cancel buttons. The form itself holds no logic. Each control handler re-raises a matching public
 * event. The BuildTeamPresenter built in the constructor, with this view and the resource mapping
 * service, does the work through those events and the control properties exposed below. That
 * presenter can also call back into the form to show progress, lock the controls or close the
 * dialog.
 */
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Presenters;
using System;
using System.Windows.Forms;

namespace Veltebex.AddIn.Components.Forms
{
    public partial class BuildTeamForm : Form, IBuildTeamView
    {
        /// <summary>
        /// Kept only as a field, because the form calls none of its members; all interaction runs
        /// through the events and view methods.
        /// </summary>
        private readonly BuildTeamPresenter presenter;
        /// <summary>
        /// Each public event mirrors one control event, and subscribers receive the original sender
        /// and event args.
        /// </summary>
        public event EventHandler CheckedChanged_RadioButtonGlobalAll;
        public event EventHandler CheckedChanged_RadioButtonGlobalGeneric;
        public event EventHandler CheckedChanged_RadioButtonGlobalNamed;
        public event EventHandler CheckedChanged_RadioButtonLocalAll;
        public event EventHandler CheckedChanged_RadioButtonLocalGeneric;
        public event EventHandler CheckedChanged_RadioButtonLocalNamed;
        public event EventHandler OnClick_ButtonAdd;
        public event EventHandler OnClick_ButtonCancel;
        public event EventHandler OnClick_ButtonHelp;
        public event EventHandler OnClick_ButtonOk;
        public event EventHandler OnClick_ButtonRemove;
        public event EventHandler OnClick_ButtonReplace;
        /// <summary>
        /// Raised with no arguments when the form loads, before it is first shown.
        /// </summary>
        public event Action OnLoad_BuildTeamForm;
        public event EventHandler OnTextChange_TextBoxGlobalSearch;
        public event EventHandler OnTextChange_TextBoxLocalSearch;
        /// <summary>
        /// The ListViewItemSelectionChangedEventArgs are passed on typed as EventArgs, so a
        /// subscriber must cast to read the item or its selected state. The ColumnClick events
        /// below likewise carry ColumnClickEventArgs.
        /// </summary>
        public event EventHandler SelectionChanged_ListViewGlobal;
        public event EventHandler SelectionChanged_ListViewLocal;
        public event EventHandler ColumnClick_ListViewGlobal;
        public event EventHandler ColumnClick_ListViewLocal;
        /// <summary>
        /// Designer controls exposed read-only, so the presenter can fill the lists, read the
        /// filters and enable buttons without reaching into the form's private fields.
        /// </summary>
        public ListView List_GlobalResources => ListViewGlobal;
        public ListView List_LocalResources => ListViewLocal;
        public RadioButton RadioButton_GlobalAll => RadioButtonGlobalAll;
        public RadioButton RadioButton_GlobalNamed => RadioButtonGlobalNamed;
        public RadioButton RadioButton_GlobalGeneric => RadioButtonGlobalGeneric;
        public RadioButton RadioButton_LocalAll => RadioButtonLocalAll;
        public RadioButton RadioButton_LocalNamed => RadioButtonLocalNamed;
        public RadioButton RadioButton_LocalGeneric => RadioButtonLocalGeneric;
        public TextBox TextBox_GlobalSearch => TextBoxGlobalSearch;
        public TextBox TextBox_LocalSearch => TextBoxLocalSearch;
        public Button Button_Add => ButtonAdd;
        public Button Button_Replace => ButtonReplace;
        public Button Button_Remove => ButtonRemove;
        public BuildTeamForm(IResourceMappingService service)
        {
            InitializeComponent();
            // The controls exist only after InitializeComponent, so the presenter is built after
            // it. The dialog is then made fixed-size and centred on its owner.
            this.presenter = new BuildTeamPresenter(this, service);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
        }
        /// <summary>
        /// Each handler below only relays to its event. The null-conditional Invoke makes an event
        /// with no subscriber a no-op.
        /// </summary>
        private void BuildTeamForm_Load(object sender, EventArgs e) => OnLoad_BuildTeamForm?.Invoke();
        private void RadioButtonGlobalAll_CheckedChanged(object sender, EventArgs e) => CheckedChanged_RadioButtonGlobalAll?.Invoke(sender, e);
        private void RadioButtonGlobalNamed_CheckedChanged(object sender, EventArgs e) => CheckedChanged_RadioButtonGlobalNamed?.Invoke(sender, e);
        private void RadioButtonGlobalGeneric_CheckedChanged(object sender, EventArgs e) => CheckedChanged_RadioButtonGlobalGeneric?.Invoke(sender, e);
        private void RadioButtonLocalAll_CheckedChanged(object sender, EventArgs e) => CheckedChanged_RadioButtonLocalAll?.Invoke(sender, e);
        private void RadioButtonLocalNamed_CheckedChanged(object sender, EventArgs e) => CheckedChanged_RadioButtonLocalNamed?.Invoke(sender, e);
        private void RadioButtonLocalGeneric_CheckedChanged(object sender, EventArgs e) => CheckedChanged_RadioButtonLocalGeneric?.Invoke(sender, e);
        private void TextBoxGlobalSearch_TextChanged(object sender, EventArgs e) => OnTextChange_TextBoxGlobalSearch?.Invoke(sender, e);
        private void TextBoxLocalSearch_TextChanged(object sender, EventArgs e) => OnTextChange_TextBoxLocalSearch?.Invoke(sender, e);
        private void ListViewGlobal_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e) => SelectionChanged_ListViewGlobal?.Invoke(sender, e);
        private void ListViewLocal_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e) => SelectionChanged_ListViewLocal?.Invoke(sender, e);
        private void ListViewGlobal_ColumnClick(object sender, ColumnClickEventArgs e) => ColumnClick_ListViewGlobal?.Invoke(sender, e);
        private void ListViewLocal_ColumnClick(object sender, ColumnClickEventArgs e) => ColumnClick_ListViewLocal?.Invoke(sender, e);
        private void ButtonAdd_Click(object sender, EventArgs e) => OnClick_ButtonAdd?.Invoke(sender, e);
        private void ButtonReplace_Click(object sender, EventArgs e) => OnClick_ButtonReplace?.Invoke(sender, e);
        private void ButtonRemove_Click(object sender, EventArgs e) => OnClick_ButtonRemove?.Invoke(sender, e);
        private void ButtonHelp_Click(object sender, EventArgs e) => OnClick_ButtonHelp?.Invoke(sender, e);
        private void ButtonCancel_Click(object sender, EventArgs e) => OnClick_ButtonCancel?.Invoke(sender, e);
        private void ButtonOk_Click(object sender, EventArgs e) => OnClick_ButtonOk?.Invoke(sender, e);

        /// <summary>
        /// Shows or hides the progress bar and its label together, and sets the label text even
        /// when hiding.
        /// </summary>
        public void ToggleProgressBarState(LoadingInput input)
        {
            ProgressBarLoading.Visible = input.Visible;
            LabelProgress.Visible = input.Visible;
            LabelProgress.Text = input.Message;
        }

        /// <summary>
        /// Enables or disables every top-level control except the progress bar and its label, so
        /// progress stays readable while the form is locked. Child controls inside a disabled
        /// container are disabled along with it.
        /// </summary>
        public void ToggleFormState(bool FormState)
        {
            foreach (Control control in Controls)
            {
                if (control != ProgressBarLoading && control != LabelProgress)
                    control.Enabled = FormState;
            }
        }

        public void CloseForm()
        {
            this.Close();
        }
    }
}

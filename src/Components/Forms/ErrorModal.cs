/*
 * Shows an error dialog for an Error<T>. The constructor fills the texts from the error and
 * creates a presenter with this form and the error. Load and button clicks are only re-raised as
 * view events, and a close choice is held in _CloseAction, which other code can read or write
 * through the explicit IErrorModalView.CloseAction property.
 */
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Presenters;
using Veltebex.AddIn.Utils;
using System;
using System.Windows.Forms;

namespace Veltebex.AddIn.Components.Forms
{
    public partial class ErrorModal<T> : Form, IErrorModalView
    {
        private readonly IErrorModalPresenter presenter;
        public event Action OnLoad_ErrorModal;
        public event EventHandler OnClick_ContinueButton;
        public event EventHandler OnClick_CancelButton;
        public event EventHandler OnClick_LinkLabel;
        public CloseAction _CloseAction { get; private set; }
        public DataGridView Grid_Errors => DataGridViewErrors;
        public Button Button_Continue => ButtonContinue;
        public Button Button_Cancel => ButtonCancel;
        public ErrorModal(Error<T> error)
        {
            InitializeComponent();
            this.presenter = new ErrorModalPresenter<T>(this, error);

            LabelDescription.Text = error.ErrorDescription;
            LabelTitle.Text = error.ErrorTitle;
            LabelNote.Text = error.ErrorNote;
            Text = error.ErrorFormTitle;
            // The grid's Name becomes the form title, so it no longer matches the designer name.
            DataGridViewErrors.Name = error.ErrorFormTitle;
            // This replaces the designer's FixedSingle border. CenterParent takes effect when the
            // form is shown as a modal dialog.
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
        }
        private void ButtonContinue_Click(object sender, EventArgs e)
        {
            // With no subscriber, the click does nothing.
            OnClick_ContinueButton?.Invoke(sender, e);
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            OnClick_CancelButton?.Invoke(sender, e);
        }

        private void LinkLabelDownload_Click(object sender, EventArgs e)
        {
            OnClick_LinkLabel?.Invoke(sender, e);
        }

        private void ErrorModal_Load(object sender, EventArgs e)
        {
            OnLoad_ErrorModal?.Invoke();
        }

        /// <summary>
        /// Closes the form without reading closeAction. _CloseAction keeps whatever value was last
        /// set through CloseAction.
        /// </summary>
        public void CloseForm(CloseAction closeAction)
        {
            this.Close();
        }
        CloseAction IErrorModalView.CloseAction
        {
            get { return _CloseAction; }
            set { _CloseAction = value; }
        }
    }

}

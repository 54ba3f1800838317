/*
 * Describes the error modal form: Cancel and Continue buttons, an error grid, and a settable
 * CloseAction. Load is a parameterless Action, and the click events are EventHandlers that match
 * the presenter's handler signatures.
 */
using Veltebex.AddIn.Utils;
using System;
using System.Windows.Forms;

namespace Veltebex.AddIn.Interfaces
{
    public interface IErrorModalView
    {
        Button Button_Cancel { get; }
        Button Button_Continue { get; }
        DataGridView Grid_Errors { get; }
        CloseAction CloseAction { get; set; }

        event Action OnLoad_ErrorModal;
        event EventHandler OnClick_CancelButton;
        event EventHandler OnClick_ContinueButton;
        event EventHandler OnClick_LinkLabel;
        void CloseForm(CloseAction closeAction);
    }
}

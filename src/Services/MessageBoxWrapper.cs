/*
 * Forwards Show to an injected IMessageBox when one is set, and otherwise to the standard Windows
 * Forms MessageBox.
 */
using Veltebex.AddIn.Interfaces;
using System.Windows.Forms;

namespace Veltebex.AddIn.Services
{
    public class MessageBoxWrapper : IMessageBox
    {
        private IMessageBox _messageBox;
        /// <summary>
        /// Leaves the target null, so every call uses the standard dialog.
        /// </summary>
        public MessageBoxWrapper() { }
        public MessageBoxWrapper(IMessageBox messageBox)
        {
            _messageBox = messageBox;
        }

        public DialogResult Show(string message, string title, MessageBoxButtons messageBoxButtons, MessageBoxIcon messageBoxIcon)
        {
            if (_messageBox != null)
            {
                return this._messageBox.Show(message, title, messageBoxButtons, messageBoxIcon);
            }
            
            return MessageBox.Show(message, title, messageBoxButtons, messageBoxIcon);
        }
    }
}

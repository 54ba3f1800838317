/*
 * Exposes one Show call with the same four arguments as MessageBox.Show, returning the
 * DialogResult.
 */
using System.Windows.Forms;

namespace Veltebex.AddIn.Interfaces
{
    public interface IMessageBox
    {
        DialogResult Show(string message, string title, MessageBoxButtons messageBoxButtons, MessageBoxIcon messageBoxIcon);
    }
}

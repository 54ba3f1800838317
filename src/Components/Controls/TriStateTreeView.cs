using System.Windows.Forms;

namespace Veltebex.AddIn.Components.Controls
{
    public class TriStateTreeView : TreeView
    {
    }
}

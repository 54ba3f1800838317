using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace Veltebex.AddIn.Components.Controls
{
    /// <summary>
    /// A TreeView whose check boxes carry a checked, unchecked or mixed state (the node's StateImageIndex).
    /// Checking a node checks its children; a parent is mixed when only some of its children are checked.
    /// </summary>
    public class TriStateTreeView : TreeView
    {
        public enum CheckedState
        {
            Unchecked,
            Checked,
            Mixed
        }

        private bool _updating;

        public TriStateTreeView()
        {
            StateImageList = new ImageList();
            foreach (var state in new[] { CheckBoxState.UncheckedNormal, CheckBoxState.CheckedNormal, CheckBoxState.MixedNormal })
            {
                var image = new Bitmap(16, 16);
                using (var graphics = Graphics.FromImage(image))
                {
                    CheckBoxRenderer.DrawCheckBox(graphics, new Point(2, 2), state);
                }
                StateImageList.Images.Add(image);
            }
        }

        /// <summary>
        /// Passes the node's state down to its children and up to its parents; only the node the user checked raises AfterCheck.
        /// </summary>
        protected override void OnAfterCheck(TreeViewEventArgs e)
        {
            if (_updating) return;

            _updating = true;
            SetState(e.Node, e.Node.Checked ? CheckedState.Checked : CheckedState.Unchecked, true);
            for (var parent = e.Node.Parent; parent != null; parent = parent.Parent)
            {
                var states = parent.Nodes.Cast<TreeNode>().Select(child => (CheckedState)child.StateImageIndex).Distinct().ToList();
                SetState(parent, states.Count == 1 ? states[0] : CheckedState.Mixed, false);
            }
            _updating = false;

            base.OnAfterCheck(e);
        }

        private void SetState(TreeNode node, CheckedState state, bool children)
        {
            node.Checked = state == CheckedState.Checked;
            node.StateImageIndex = (int)state;
            if (children)
            {
                foreach (TreeNode child in node.Nodes) SetState(child, state, true);
            }
        }

        /// <summary>
        /// A click on a node's check box checks it, or unchecks it when it is already checked.
        /// </summary>
        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            base.OnNodeMouseClick(e);
            if (e.Button == MouseButtons.Left && e.X < e.Node.Bounds.Left && e.X >= e.Node.Bounds.Left - StateImageList.ImageSize.Width)
            {
                e.Node.Checked = e.Node.StateImageIndex != (int)CheckedState.Checked;
            }
        }
    }
}

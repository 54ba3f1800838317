/*
 * Describes the environment picker form: a list of environments, a Next button, and load, select
 * and click events. The presenter adds rows with DisplayEnvironmentItem, toggles the list label,
 * resizes columns, makes a default selection, sets the cursor, and closes the form with a
 * CloseAction that is also exposed as a property.
 */
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Utils;
using System;
using System.Windows.Forms;

namespace Veltebex.AddIn.Interfaces
{
    public interface IEnvironmentSelectionView
    {
        event EventHandler OnClick_CancelButton;
        event EventHandler OnClick_NextButton;
        event Action OnLoad_EnvironmentSelection;
        event EventHandler OnSelect_ListViewEnvironments;
        CloseAction CloseAction { get; set; }
        ListView ListView_Environments { get; }
        Button Button_Next { get; }

        void CloseForm(CloseAction CloseAction);
        void DisplayEnvironmentItem(EnvironmentListItem ListItem);
        void SetEnvironmentListViewLabelState(bool visible, string text);
        void AutoResize_ListView_Environments(ColumnHeaderAutoResizeStyle AutoResizeStyle);
        void DefaultSelection_ListView_Environments();
        void SetCursor(Cursor Cursor);
        /// <summary>
        /// GetForm hands out the concrete Form for callers that need the Windows Forms object
        /// itself.
        /// </summary>
        Form GetForm();
    }
}

/*
 * Describes the project picker form: a project list with a search box and a checkbox for
 * unavailable projects, environment name and URL labels, and Connect and change-environment
 * actions. The presenter can clear the list, show a loading label or progress bar with text, set
 * the cursor, close the form, or get the Form itself.
 */
using Veltebex.AddIn.Models;
using System;
using System.Windows.Forms;

namespace Veltebex.AddIn.Interfaces
{
    public interface IProjectSelectionView
    {
        /// <summary>
        /// Load is a parameterless Action, while every other event here is an EventHandler.
        /// </summary>
        event Action Form_OnLoad;

        event EventHandler ChangeEnvironment_OnClick;

        event EventHandler Connect_OnClick;

        event EventHandler Cancel_OnClick;

        event EventHandler Checkbox_CheckStateChanged;

        event EventHandler TextBox_TextChanged;

        event EventHandler ListView_ItemSelectionChanged;

        Button Button_Connect { get; }

        CheckBox Checkbox_Unavailable { get; }

        TextBox TextBox_Search { get; }

        Label Label_EnvironmentName { get; }

        Label Label_EnvironmentUrl { get; }

        ListView List_Projects { get; }

        GroupBox GroupBox_Projects { get; }

        void ClearProjectItems();

        /// <summary>
        /// The loading label and the progress bar are both controlled by a visibility flag plus a
        /// text to show.
        /// </summary>
        void SetLoadingLabelVisibility(bool Visible, string Text);

        void ToggleProgressBar(bool Visible, string Text);

        void CloseForm();

        void SetCursor(Cursor Cursor);

        Form GetForm();
    }
}

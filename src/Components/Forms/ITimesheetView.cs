/*
 * Declares what a timesheet form exposes to the code that drives it. That code gets the period
 * tree, the timesheet list and the buttons as controls. It subscribes to the load, click, tree
 * select and check, and closing events, and it calls back to show loading progress or close the
 * form.
 */
using Veltebex.AddIn.Components.Controls;
using Veltebex.AddIn.Models;
using System;
using System.Windows.Forms;

namespace Veltebex.AddIn.Components.Forms
{
    public interface ITimesheetView
    {
        TriStateTreeView TreeView_Periods { get; }
        ListView ListView_Timesheets { get; }
        Button Button_Apply { get; }

        Button Button_Close { get; }

        Form Form_Timesheet { get; }

        event EventHandler OnClick_ApplyButton;
        event Action OnClick_CloseButton;
        event Action OnLoad_TimesheetActualsImportForm;
        event EventHandler<TreeViewEventArgs> OnAfterSelect_TreeView;
        event EventHandler<TreeViewEventArgs> OnAfterCheck_TreeView;
        /// <summary>
        /// FormClosingEventArgs lets a subscriber set Cancel to keep the form open.
        /// </summary>
        event EventHandler<FormClosingEventArgs> OnFormClosing_FormClosing;
        void ToggleProgressBarState(LoadingInput input);
        void CloseForm();
    }
}

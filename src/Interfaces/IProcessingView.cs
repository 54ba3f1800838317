/*
 * Describes the processing form, which shows a list of ProcessTask rows with per-task and overall
 * progress. It raises start, close, cancel and closing events. It lets its caller toggle the close
 * button, resize the list, show a warning and switch to an error state.
 */
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Utils;
using System;
using System.Windows.Forms;

namespace Veltebex.AddIn.Interfaces
{
    public interface IProcessingView
    {
        /// <summary>
        /// state defaults to true, so a call with no argument turns the warning on.
        /// </summary>
        void Display300TasksWarning(bool state = true);
        void DisplayTask(ProcessTask Task);
        void UpdateTask(ProcessTask Task);
        void UpdateTaskProgress(ProgressInput Input);
        void UpdateOverallProgress(int Progress);
        event Action StartProcessing;
        event Action CloseButtonOnClick;
        event Action CancelButtonOnClick;

        /// <summary>
        /// FormClosingEventArgs lets a subscriber cancel closing, for example while work is still
        /// running.
        /// </summary>
        event EventHandler<FormClosingEventArgs> OnFormClosing_Custom;
        void CloseForm();
        void ResizeListView();
        void ToggleCloseButton(bool Enabled);
        void SetFormToErrorState(string errorMessage);
    }
}

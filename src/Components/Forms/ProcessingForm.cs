/*
 * View for a run of processing tasks: a task list with status, a per-task and an overall progress
 * bar, a warning label and Close/Cancel buttons. Processing begins through StartProcessing only
 * once the form has been shown. From then on, the ProcessingPresenter built in the constructor
 * drives the form through the display and update methods. CloseForm and SetFormToErrorState
 * marshal themselves to the UI thread; the other methods expect to be called on it.
 */
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Presenters;
using System;
using System.Windows.Forms;

namespace Veltebex.AddIn.Components.Forms
{
    public partial class ProcessingForm : Form, IProcessingView
    {
        private readonly ProcessingPresenter presenter;
        /// <summary>
        /// The last item touched by UpdateTask, so that an error message can be written into that
        /// task's status column.
        /// </summary>
        private ListViewItem runningItem;
        public event Action StartProcessing;
        public event Action CloseButtonOnClick;
        public event Action CancelButtonOnClick;
        public event EventHandler<FormClosingEventArgs> OnFormClosing_Custom;

        public ProcessingForm(ITaskService taskService)
        {
            InitializeComponent();
            this.presenter = new ProcessingPresenter(this, taskService);
            ResizeListView();
        }

        private void ProcessingForm_Shown(object sender, EventArgs e)
        {
            StartProcessing?.Invoke();
        }

        private void ButtonClose_Click(object sender, EventArgs e)
        {
            CloseButtonOnClick?.Invoke();
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            CancelButtonOnClick?.Invoke();
        }

        private void ProcessingForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            OnFormClosing_Custom?.Invoke(sender, e);
        }

        public void Display300TasksWarning(bool state = true)
        {
            LabelWarning.Visible = state;
        }

        public void DisplayTask(ProcessTask Task)
        {
            // The item's key is the task id, which UpdateTask uses to find it again. The columns
            // are name, then status.
            ListViewTasks.Items.Add(new ListViewItem(new[] { Task.Name, Task.Status }) { Name = Task.Id.ToString() });
        }

        public void UpdateTask(ProcessTask Task)
        {
            // Lookup by key returns null for an unknown id, in which case the task is added
            // instead of updated.
            ListViewItem item = ListViewTasks.Items[Task.Id.ToString()];
            if (item == null)
            {
                DisplayTask(Task);
                return;
            }
            item.SubItems[0].Text = Task.Name;
            item.SubItems[1].Text = Task.Status;
            runningItem = item;
            LabelTask.Text = Task.Name;
            item.EnsureVisible();
        }

        public void UpdateTaskProgress(ProgressInput Input)
        {
            ProgressBarTask.Maximum = Input.Max;
            // Value is clamped to 0..Max because ProgressBar rejects out-of-range values. For
            // example, Value 120 with Max 100 shows 100.
            ProgressBarTask.Value = Math.Max(0, Math.Min(Input.Value, Input.Max));
        }

        public void UpdateOverallProgress(int Progress)
        {
            ProgressBarOverall.Value = Math.Max(0, Math.Min(Progress, ProgressBarOverall.Maximum));
            // Reaching the maximum enables Close and disables Cancel.
            if (Progress >= ProgressBarOverall.Maximum)
                ToggleCloseButton(true);
        }

        public void CloseForm()
        {
            if (InvokeRequired)
            {
                Invoke(new Action(CloseForm));
                return;
            }
            Close();
        }

        public void ResizeListView()
        {
            // The status column takes the rest of the list width. For example, a client width of
            // 400 and a task column of 250 give 150.
            ColumnStatus.Width = ListViewTasks.ClientSize.Width - ColumnTask.Width;
        }

        public void ToggleCloseButton(bool Enabled)
        {
            ButtonClose.Enabled = Enabled;
            ButtonCancel.Enabled = !Enabled;
        }

        public void SetFormToErrorState(string errorMessage)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => SetFormToErrorState(errorMessage)));
                return;
            }
            if (runningItem != null)
                runningItem.SubItems[1].Text = errorMessage;
            LabelTask.Text = errorMessage;
            ToggleCloseButton(true);
        }

        public void ShowFailedMappings(Error<PublishError> errors)
        {
            using (var errorModal = new ErrorModal<PublishError>(PublishError.GenerateErrorForModal(errors)))
            {
                errorModal.ShowDialog(this);
            }
        }
    }
}

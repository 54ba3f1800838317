using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Veltebex.AddIn.Services
{
    /// <summary>
    /// Service to communicate with dialog boxes for showing progress bars.
    /// </summary>
    public class ProgressService : IProgressService
    {
        /// <summary>
        /// Receives each ProgressInput, both the per-task values and the pseudo loading values from
        /// PseudoProgressTaskBar.
        /// </summary>
        private readonly IProgress<ProgressInput> taskProgress;
        private readonly IProgress<ProcessTask> processTaskProgress;
        private readonly IProgress<int> overallProgress;
        private const int defaultProgressMax = 100;
        private int loadingCounter;
        private int defaultLoadingValue = 25;
        /// <summary>
        /// Keys are task ids. Their position in enumeration order decides each task's share of the
        /// overall bar in UpdateProgressBars.
        /// </summary>
        private Dictionary<int, ProcessTask> taskDictionary = new Dictionary<int, ProcessTask>();
        /// <summary>
        /// Highest overall value reported since the last reset. UpdateProgressBars compares against
        /// it so the overall bar only moves forward.
        /// </summary>
        private ProgressInput lastProgressInput;

        /// <summary>
        /// Constructor for Progress service, requires IProgress objects data to report progress.
        /// </summary>
        /// <param name="taskProgress"></param>
        /// <param name="task"></param>
        /// <param name="overallProgress"></param>
        public ProgressService(IProgress<ProgressInput> taskProgress, IProgress<ProcessTask> task, IProgress<int> overallProgress)
        {
            this.taskProgress = taskProgress ?? throw new ArgumentNullException(nameof(taskProgress));
            processTaskProgress = task ?? throw new ArgumentNullException(nameof(task));
            this.overallProgress = overallProgress ?? throw new ArgumentNullException(nameof(overallProgress));
        }

        /// <summary>
        /// Allow to update task dictionary with updated values.
        /// </summary>
        /// <param name="taskDictionary"></param>
        public void UpdateTaskDictionary(Dictionary<int, ProcessTask> taskDictionary)
        {
            // The caller's dictionary is kept by reference, not copied, so later changes the
            // caller makes to it are seen here.
            this.taskDictionary = taskDictionary ?? throw new ArgumentNullException(nameof(taskDictionary));
        }

        /// <summary>
        /// This will set up all the progress bars with the tasks already defined with id's
        /// </summary>
        public void SetupTasks()
        {
            // Add the processes to the dialog
            foreach (KeyValuePair<int, ProcessTask> reportingId in taskDictionary)
            {
                processTaskProgress.Report(reportingId.Value);
            }

            // Resets the overall baseline to 0 so the forward-only check in UpdateProgressBars
            // starts fresh for the new task set.
            ReportProgress(0, 0);
        }

        /// <summary>
        /// This method reports processes as traceTask
        /// </summary>
        /// <param name="taskId">task Id - provide task Id</param>
        /// <param name="status">Provide status text e.g. "completed"</param>
        /// <returns>ProcessTask with updated details</returns>
        /// <exception cref="KeyNotFoundException"></exception>
        public ProcessTask InitialiseProcessTask(int taskId, string status)
        {
            if (!taskDictionary.TryGetValue(taskId, out ProcessTask task))
            {
                // Only ids present in the dictionary passed to UpdateTaskDictionary are accepted.
                throw new KeyNotFoundException($"Task with ID {taskId} not found.");
            }

            ProcessTask updateTask = (ProcessTask)task.Clone();
            updateTask.Status = status;
            updateTask.Operation = ProcessTaskOperation.Update;
            // Also resets the task bar to 0 for this task.
            ReportTask(updateTask, 0);
            return updateTask;
        }

        /// <summary>
        /// Update progress bars for particular updateTask.
        /// Overall progress bar will be updated based on updateOverallProgress value.
        /// </summary>
        /// <param name="updateTask"></param>
        /// <param name="name"></param>
        /// <param name="status"></param>
        /// <param name="updateTaskProgress"></param>
        /// <param name="updateOverallProgress"></param>
        public void UpdateProgressBars(ProcessTask updateTask, string name, string status, int updateTaskProgress = int.MinValue, bool updateOverallProgress = false)
        {
            // The passed task is changed in place before being reported.
            updateTask.Name = name;
            updateTask.Status = status;

            processTaskProgress.Report(updateTask);

            // int.MinValue means no progress value was given. Only name and status are sent, and
            // neither bar moves.
            if (updateTaskProgress != int.MinValue)
            {
                taskProgress.Report(new ProgressInput(updateTaskProgress));
                // Reset and calculate new overall progress
                // Calculate the overall progress value
                double perTaskProgress = (double)updateTaskProgress / (taskDictionary.Count * 100);
                // Each task owns an equal slice of the overall bar. Tasks before it count as
                // finished. With 4 tasks and this task at index 2 reporting 50: 50 / 400 = 0.125,
                // plus 2 * 0.25 = 0.5, giving 62.
                double progressForPreviousTask = taskDictionary.Keys.ToList().IndexOf(updateTask.Id) * (1.0 / taskDictionary.Count);
                int NewValue = (int)((perTaskProgress + progressForPreviousTask) * 100);

                // Report overall progress as int
                if (NewValue > (lastProgressInput?.Value ?? 0))
                {
                    // Only values above the last reported one get here.
                    lastProgressInput = new ProgressInput(NewValue);
                    overallProgress.Report(NewValue);
                }
            }
        }

        /// <summary>
        /// Used report the Task Details
        /// </summary>
        /// <param name="task">Current ProcessTask</param>
        /// <param name="taskProgressValue">Task progress value</param>
        private void ReportTask(ProcessTask task, int taskProgressValue)
        {
            processTaskProgress.Report(task);
            taskProgress.Report(new ProgressInput(taskProgressValue));
        }

        /// <summary>
        ///  Used to report Process Task
        /// </summary>
        /// <param name="taskProgressValue">Task Progress</param>
        /// <param name="overallProgressValue">Overall Progress</param>
        private void ReportProgress(int taskProgressValue, int overallProgressValue)
        {
            // Lets a lower overall value be reported afterwards, since the stored baseline is
            // replaced.
            lastProgressInput = new ProgressInput(overallProgressValue);
            overallProgress.Report(overallProgressValue);
        }

        /// <summary>
        /// Pseudo service to increment progress bar during parsing phase.
        /// </summary>
        public void PseudoProgressTaskBar(object sender, EventArgs e)
        {
            // Use Interlocked.Increment to safely increment loadingValue
            Interlocked.Increment(ref defaultLoadingValue);

            // Calculate the decimal places based on the loadingCounter
            int decimalPlaces = (int)Math.Pow(10, loadingCounter);

            // Create the progress input
            ProgressInput progress = new ProgressInput(defaultLoadingValue);

            // Check and adjust defaultLoadingValue if it exceeds the current threshold, while the next maximum still fits an int
            if (defaultLoadingValue >= defaultProgressMax * decimalPlaces && (long)defaultProgressMax * decimalPlaces * 10 <= int.MaxValue)
            {
                // Increment the loadingCounter safely
                Interlocked.Increment(ref loadingCounter);
                // Each rollover makes the maximum ten times larger. At value 100 with counter 0,
                // Max becomes 1000 and the value 99 * 10 + 1 = 991, so the bar stays near the same
                // fraction and then advances ten times slower.
                decimalPlaces = (int)Math.Pow(10, loadingCounter);

                // Set new progress values
                progress.Value = ((defaultLoadingValue - 1) * 10) + 1;
                // Rollovers stop once Max reaches 1,000,000,000, because a further tenfold step
                // would overflow int.
                progress.Max = defaultProgressMax * decimalPlaces;

                // Use Interlocked.Exchange to safely update defaultLoadingValue
                Interlocked.Exchange(ref defaultLoadingValue, progress.Value);
            }

            // Report progress
            taskProgress.Report(progress);
        }
    }
}

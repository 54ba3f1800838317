/*
 * Declares how ProcessTask entries are created, stored in an int-keyed dictionary, set up, and
 * pushed into progress bars.
 */
using Veltebex.AddIn.Models;
using System;
using System.Collections.Generic;

namespace Veltebex.AddIn.Interfaces
{
    public interface IProgressService
    {
        ProcessTask InitialiseProcessTask(int taskId, string status);
        void UpdateTaskDictionary(Dictionary<int, ProcessTask> taskDictionary);
        /// <summary>
        /// The (object, EventArgs) signature matches EventHandler, so this method can be attached
        /// directly to an event of that type.
        /// </summary>
        void PseudoProgressTaskBar(object sender, EventArgs e);
        void SetupTasks();
        /// <summary>
        /// updateTaskProgress defaults to int.MinValue, so a call that omits it passes a value no
        /// real progress figure takes.
        /// </summary>
        void UpdateProgressBars(ProcessTask updateTask, string name, string status, int updateTaskProgress = int.MinValue, bool updateOverallProgress = false);
    }
}

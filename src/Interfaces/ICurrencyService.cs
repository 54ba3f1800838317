/*
 * Reads a project's currency from Dataverse, compares it with the active local project, realigns
 * the local one, and runs a mismatch prompt with callbacks.
 */
using Microsoft.Office.Interop.MSProject;
using Microsoft.Xrm.Sdk;
using System;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace Veltebex.AddIn.Interfaces
{
    public interface ICurrencyService
    {
        Task<Entity> GetCurrency(string veltebexProjectId);
        /// <summary>
        /// The returned Entity has the same type that AlignLocalCurrency takes.
        /// </summary>
        Task<(bool, Entity)> IsCurrencyAligned(string veltebexProjectId, Project activeProject);
        void AlignLocalCurrency(Entity currency, Project activeProject);
        /// <summary>
        /// onOkAction is awaited as a Func&lt;Task&gt;, while onCancelAction is a synchronous
        /// Action.
        /// </summary>
        Task ProcessCurrencyMismatch(string action, string actionRelationship, string veltebexCode, string localCode, Func<Task> onOkAction, Action onCancelAction);
    }
}

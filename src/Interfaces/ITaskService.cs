/*
 * Declares running the whole task asynchronously, returning an Error of PublishError, and setting
 * up services with a progress service and a fuzzyMatch flag that defaults to false.
 */
using Veltebex.AddIn.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Veltebex.AddIn.Interfaces
{
    public interface ITaskService
    {
        /// <summary>
        /// The CancellationToken comes first here, followed by a close-button callback.
        /// </summary>
        Task<Error<PublishError>> ExecuteTaskAsync(CancellationToken cancellationToken, Action onCloseButtonOnClick);
        Task InitializeServices(IProgressService progressService, bool fuzzyMatch = false);
    }
}

/*
 * Drives the processing form. When the view raises its start event, the presenter connects
 * progress reporters to the view, initializes the task service and warns about large projects. It
 * then runs the service's work on a worker thread and reports any failed mappings or errors back
 * to the form. The close button, the cancel button and the form-closing handler share one
 * cancellation token source, and _validatedClose decides whether a close still needs the user's
 * confirmation.
 */
using Veltebex.AddIn.Components.Forms;
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Services;
using Veltebex.AddIn.Utils;
using Veltebex.Properties;
using Microsoft.PowerPlatform.Dataverse.Client;
using Microsoft.Xrm.Sdk;
using System;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using static Veltebex.AddIn.Services.PublishService;
using MSProject = Microsoft.Office.Interop.MSProject;

namespace Veltebex.AddIn.Presenters
{
    public class ProcessingPresenter
    {
        private readonly IProcessingView _view;
        private readonly ITaskService _taskService;
        /// <summary>
        /// Created once per presenter and never replaced, so after any cancellation the token stays
        /// cancelled; a repeated Cancel has no further effect.
        /// </summary>
        private readonly CancellationTokenSource _tokenSource;

        /// <summary>
        /// The same object as the view, cast to the concrete form so the worker-thread continuation
        /// can reach ShowFailedMappings through Invoke.
        /// </summary>
        private readonly ProcessingForm _owner;

        /// <summary>
        /// True while a close still needs the user's confirmation; the close button and an accepted
        /// cancel set it false so a later closing event cancels without asking again.
        /// </summary>
        private bool _validatedClose;

        public ProcessingPresenter(IProcessingView view, ITaskService taskService)
        {
            _view = view;
            _view.StartProcessing += OnStartProcessing;
            _view.CloseButtonOnClick += CloseButton_OnClick;
            _view.CancelButtonOnClick += CancelButtonOnClick;
            _view.OnFormClosing_Custom += OnFormClosing_Custom;
            _taskService = taskService;
            _validatedClose = true;
            _tokenSource = new CancellationTokenSource();
            _owner = (ProcessingForm)view;
        }

        /// <summary>
        ///     Determines the action to perform based on the operation type specified in the given
        ///     <see cref="ProcessTask"/>.
        /// </summary>
        /// <param name="task">
        ///     The process task to display or update.
        /// </param>
        public void UpdateTask(ProcessTask task)
        {
            // Serves as the callback of the ProcessTask progress reporter: Add shows the task
            // through DisplayTask, Update refreshes it, and any other operation is ignored.
            switch (task.Operation)
            {
                case ProcessTaskOperation.Add:
                    _view.DisplayTask(task);
                    break;
                case ProcessTaskOperation.Update:
                    _view.UpdateTask(task);
                    break;
                default:
                    break;
            }
        }

        #region Cancellation

        /// <summary>
        /// If Windows is shutting down or the close has already been confirmed, cancel the processing.
        /// Otherwise, prompt the user to confirm the cancellation and keep the form open if it is declined
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFormClosing_Custom(object sender, FormClosingEventArgs e)
        {
            // A Windows shutdown cancels the work without prompting and leaves e.Cancel unset, so
            // no dialog blocks the shutdown.
            if (e.CloseReason == CloseReason.WindowsShutDown)
            {
                _tokenSource.Cancel();
            }
            else
            {
                if (!_validatedClose)
                {
                    _tokenSource.Cancel();
                }
                else
                {
                    // Otherwise the user is asked; declining sets e.Cancel so the form stays open
                    // and processing continues.
                    if (!CancellationHandler())
                    {
                        e.Cancel = true;
                    }
                }
            }
        }

        /// <summary>
        /// Method with the cancel button logic
        /// </summary>
        private void CancelButtonOnClick()
        {
            // The result is not needed: on Yes the handler has already cancelled and closed the
            // form, and on No nothing changes.
            CancellationHandler();
        }

        /// <summary>
        /// When a cancellation is triggered prompt the user to confirm the cancellation
        /// </summary>
        /// <returns>True: canceled -- False: not cancelled</returns>
        private bool CancellationHandler()
        {
            if (Utilities.ResourceMessageBoxHandler("ProcessingPresenter_CancelTaskPublish",
              MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // Cleared before CloseForm so a closing event raised from it takes the no-prompt
                // branch instead of asking a second time.
                _validatedClose = false;
                _tokenSource.Cancel();
                _view.CloseForm();
                return true;
            }
            return false;
        }

        #endregion Cancellation

        /// <summary>
        ///     Asynchronous method that starts the processing of the tasks.
        /// </summary>
        private async void OnStartProcessing()
        {
            try
            {
                //Sets the progression callbacks
                IProgress<ProgressInput> taskProgress = new Progress<ProgressInput>(item => _view.UpdateTaskProgress(item));
                // Progress<T> posts each report to the synchronization context captured when it is
                // built, so reports from the worker thread reach the view on the thread that ran
                // this handler.
                IProgress<int> overallProgress = new Progress<int>(item => _view.UpdateOverallProgress(item));

                IProgress<ProcessTask> processTaskProgress = new Progress<ProcessTask>(UpdateTask);

                var progressService = new ProgressService(taskProgress, processTaskProgress, overallProgress);

                await _taskService.InitializeServices(progressService, false); //Create all dependant objects

                var activeProject = Globals.VeltebexAddIn.Application.ActiveProject;
                string projectName = activeProject.Project;
                // Example: 301 primary tasks shows the warning, while exactly 300 does not.
                if (PublishService.GetPrimaryTaskCount(projectName) > 300)
                    _view.Display300TasksWarning(true);

                // Task.Run moves the work off the UI thread, and ConfigureAwait(false) lets the
                // rest of this method resume on a pool thread, which is why the form is reached
                // through Invoke. The service receives the shared token and the close method as
                // its callback.
                var errors = await Task.Run(() => _taskService.ExecuteTaskAsync(_tokenSource.Token, CloseButton_OnClick)).ConfigureAwait(false);

                // A null result or null error list compares as false here, so nothing is shown;
                // Invoke waits until the form has shown the mappings.
                if (errors?.Errors?.Count > 0)
                    _owner.Invoke(new Action(() => { _owner.ShowFailedMappings(errors); }));
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation is only logged; the form is not put into the error state.
                ApplicationInsights.TrackException(nameof(ProcessingPresenter), "OnStartProcessing - Cancelled By User", ex);
            }
            catch (AggregateException ex)
            {
                // Reached when the awaited work itself throws an AggregateException, because await
                // rethrows a faulted task's first exception unwrapped.
                var message = $"Number of exceptions: {ex.InnerExceptions.Count}";
                foreach (var exce in ex.InnerExceptions)
                {
                    // Each inner exception and its direct inner exception are checked. The order
                    // matters: FaultException<T> derives from CommunicationException, so service
                    // faults must be tested before the generic connection check.
                    if (exce is TimeoutException || (exce.InnerException != null && exce.InnerException is TimeoutException))
                    {
                        ExceptionHandlerService.HandleException(new VeltebexCustomException("ProcessingPresenter_ConnectionTimeout"),GetType().Name,nameof(OnStartProcessing));
                    }
                    else if (exce is FaultException<OrganizationServiceFault> || (exce.InnerException != null && exce.InnerException is FaultException<OrganizationServiceFault>))
                    {
                        ExceptionHandlerService.HandleException(exce,GetType().Name,nameof(OnStartProcessing));
                    }
                    else if (exce is CommunicationException || (exce.InnerException != null && exce.InnerException is CommunicationException))
                    {
                        ExceptionHandlerService.HandleException(new VeltebexCustomException("ProcessingPresenter_ConnectionInterrupted"),GetType().Name,nameof(OnStartProcessing));
                    }
                    else
                    {
                        // message is shared across the loop, so each unexpected exception's report
                        // carries the count header plus details of every earlier unexpected
                        // exception.
                        message += "\n--- Exception Details ---\n";
                        message += $"Exception Type: {exce.GetType().FullName}\n";
                        message += $"Message: {exce.Message}\n";
                        message += $"Source: {exce.Source}\n";
                        message += $"StackTrace:\n{exce.StackTrace}\n";

                        // If there's an inner exception, include it.
                        if (exce.InnerException != null)
                        {
                            message += "\n--- Inner Exception Details ---\n";
                            message += $"Inner Exception Type: {exce.InnerException.GetType().FullName}\n";
                            message += $"Inner Exception Message: {exce.InnerException.Message}\n";
                            message += $"Inner Exception StackTrace:\n{exce.InnerException.StackTrace}\n";
                        }

                        // Check if the exception is a WebException and extract useful details.
                        if (exce is WebException webEx)
                        {
                            message += $"WebException Status: {webEx.Status}\n";
                            if (webEx.Response is HttpWebResponse response)
                            {
                                message += $"HTTP Status Code: {response.StatusCode}\n";
                            }
                        }
                        else if (exce is IOException ioEx)
                        {
                            // If an IOException occurs, include HResult.
                            message += $"IOException HResult: {ioEx.HResult}\n";
                        }
                        ExceptionHandlerService.HandleException(new VeltebexCustomException("ProcessingPresenter_UnexpectedError"), GetType().Name, nameof(OnStartProcessing), true, true, message);
                    }
                }

                _view.SetFormToErrorState(Resources.ProcessingPresenter_FailedFormStatus);

            }
            catch (Exception ex)
            {
                // The catch-all keeps any other exception from escaping this async void handler,
                // where no caller could observe it.
                ExceptionHandlerService.HandleException(ex, nameof(ProcessingPresenter), nameof(OnStartProcessing), "Unexpected error occurred.\r\nPlease try again or contact your administrator for assistance if the issue persists.", "Unexpected Error", MessageBoxIcon.Warning);

                _view.SetFormToErrorState(Resources.ProcessingPresenter_FailedFormStatus);
            }
        }

        /// <summary>
        ///     Method for closing the processing form
        /// </summary>
        private void CloseButton_OnClick()
        {
            // Same shutdown as an accepted cancel, but without a prompt; ExecuteTaskAsync also
            // receives this method as its callback.
            _validatedClose = false;
            _tokenSource.Cancel();
            _view.CloseForm();
        }
    }
}

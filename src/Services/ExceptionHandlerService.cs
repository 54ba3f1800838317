/*
 * Turns exceptions into message boxes and optional Application Insights telemetry. The main
 * overload looks for a resource-backed message in a fixed order: the exception's message, then the
 * inner exception's message, then the outer fault's Dataverse error code, then the inner fault's
 * code. If none of these matches, it shows the raw exception message. Two other overloads show
 * caller-supplied text directly with the standard MessageBox. Every overload returns the dialog
 * result, or None when nothing was shown or the handling itself failed.
 */
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Utils;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Windows.Forms;

namespace Veltebex.AddIn.Services
{
    public class ExceptionHandlerService
    {
        /// <summary>
        /// iMessageBox may be null. Telemetry is sent before the displayMessage check, so a call
        /// that shows nothing can still log the exception.
        /// </summary>
        public static DialogResult HandleException(IMessageBox iMessageBox, Exception exception, string component, string method, bool displayMessage = true, bool logAppInsights = false, string log = "")
        {

            var messageBox = new MessageBoxWrapper(iMessageBox);
            try
            {
                if (logAppInsights)
                {
                    ApplicationInsights.TrackException(component, method, exception, log);
                }

                //Prevents user from seeing messages such as NoRecordFoundException
                if (displayMessage == false)
                {
                    // None tells the caller that no dialog was displayed.
                    return DialogResult.None;
                }

                //Check if resource is available for exception
                var (message, caption, messageBoxIcon) = Utilities.GetResourceMessageBoxConfig(exception.Message);
                // A lookup counts as found only when both message and caption are non-empty. Each
                // later check runs only while nothing has been found, so the first match in the
                // chain wins and the others are skipped.
                bool isExceptionResource = message != "" && caption != "";


                //Check exception inner exception
                if (!isExceptionResource && exception.InnerException != null)
                {
                    (isExceptionResource, (message, caption, messageBoxIcon)) = FindExceptionMessage(exception.InnerException.Message);
                }

                //Check if exception code has a specific resource
                if (!isExceptionResource && exception is FaultException<OrganizationServiceFault> fault)
                {
                    (isExceptionResource, (message, caption, messageBoxIcon)) = FindErrorCodeMessage(fault.Detail.ErrorCode);
                }

                //Check if inner exception code has a specific resource
                if (!isExceptionResource && exception.InnerException is FaultException<OrganizationServiceFault> innerFault)
                {
                    (isExceptionResource, (message, caption, messageBoxIcon)) = FindErrorCodeMessage(innerFault.Detail.ErrorCode);
                }


                //Check if exists
                if (isExceptionResource)
                {
                    // The icon comes from whichever lookup matched. An error-code match always
                    // carries Warning and the fixed Dataverse caption.
                    return messageBox.Show(message, caption, MessageBoxButtons.OK, messageBoxIcon);
                }
                else
                {
                    // Fallback when no resource exists: the raw exception text with a generic
                    // caption and a Warning icon.
                    return messageBox.Show(exception.Message, "Error Occurred", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }


            }
            //Incase we receive exception on get/printing resource message
            catch (Exception err)
            {
                // Reached when telemetry, the resource lookups or the dialog itself throws. A
                // generic resource-backed message is shown in place of the one that failed.
                var (unexpectedErrorMessage, unexpectedErrorCaption, unexpectedErrorIcon) = Utilities.GetResourceMessageBoxConfig("HandleException_Unexpected_Error");
                messageBox.Show(unexpectedErrorMessage, unexpectedErrorCaption, MessageBoxButtons.OK, unexpectedErrorIcon);

                // Logging the handler's own failure is best-effort. A second failure here is
                // swallowed, and the result is None either way.
                try
                {
                    ApplicationInsights.TrackException("ExceptionHandlerService", "HandleException", err);
                }
                catch
                {
                    //Suppress any exceptions that may happen from ApplicationInsights
                    return DialogResult.None;
                }

                return DialogResult.None;
            }
        }

        public static DialogResult HandleException(Exception exception, string component, string method, bool displayMessage = true, bool logAppInsights = false, string log = "")
        {
            // Passing null makes the wrapper fall back to the standard Windows Forms MessageBox.
            return HandleException(null, exception, component, method, displayMessage, logAppInsights, log);
        }

        /// <summary>
        /// Skips the resource lookup and the wrapper, so the text, caption and icon come straight
        /// from the caller.
        /// </summary>
        public static DialogResult HandleException(Exception exception, string component, string method, string displayText, string displayCaption, MessageBoxIcon iconType = MessageBoxIcon.Warning, bool logAppInsights = false, string log = "")
        {
            if (logAppInsights)
            {
                // Log the exception to Application Insights
                ApplicationInsights.TrackException(component, method, exception, log);
            }

            // Display the message box
            return MessageBox.Show(displayText, displayCaption, MessageBoxButtons.OK, iconType);
        }

        /// <summary>
        /// No exception is involved here. With logging on, it records an event named after the
        /// title, carrying the message as a property.
        /// </summary>
        public static DialogResult HandleException(string message, string title, MessageBoxButtons buttonType = MessageBoxButtons.OK, MessageBoxIcon iconType = MessageBoxIcon.Warning, bool logAppInsights = false)
        {
            if (logAppInsights)
                ApplicationInsights.TrackEvent(title, new Dictionary<string, string> { { "message", message } });

            return MessageBox.Show(message, title, buttonType, iconType);
        }

        private static (bool, (string, string, MessageBoxIcon)) FindExceptionMessage(string resourceName)
        {
            //Check if exception message has a specific resource and return the message box configuration containing {message, title, icon}
            var resource = Utilities.GetResourceMessageBoxConfig(resourceName);
            // Uses the same found rule as the main overload: message and caption must both be
            // non-empty.
            bool isExceptionResource = resource.Item1 != "" && resource.Item2 != "";
            return (isExceptionResource, resource);
        }

        private static (bool, (string, string, MessageBoxIcon)) FindErrorCodeMessage(int errorCode)
        {
            //Check if exception error code has a specific resource and returns message box configuration containing {message, title, icon}.
            string errorResourceMessage = CrmSdk.ErrorCodes.GetErrorMessage(errorCode);
            string caption = "Unexpected Dataverse Error";
            MessageBoxIcon messageBoxIcon = MessageBoxIcon.Warning;

            // Found whenever the error-code lookup returns non-empty text. For example, a code
            // with known text yields (true, (text, "Unexpected Dataverse Error", Warning)). Null
            // or empty text yields false, and the chain falls through to the next check.
            return (!string.IsNullOrEmpty(errorResourceMessage), (errorResourceMessage, caption, messageBoxIcon));
        }
    }
}

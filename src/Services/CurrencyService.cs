/*
 * Compares the currency of a Veltebex project, read through the Dataverse service, with the
 * currency code of the open Project plan, and can copy the Veltebex code onto the plan.
 * GetCurrency supplies the currency entity. IsCurrencyAligned compares its aliased ISO code,
 * AlignLocalCurrency writes that code to the plan, and ProcessCurrencyMismatch lets the user
 * choose which of two callbacks runs.
 */
using Microsoft.Office.Interop.MSProject;
using Microsoft.Xrm.Sdk;
using System;
using System.Linq;
using System.Windows.Forms;
using Task = System.Threading.Tasks.Task;
using System.Threading.Tasks;
using Veltebex.AddIn.Interfaces;

namespace Veltebex.AddIn.Services
{
    public class CurrencyService : ICurrencyService
    {
        private readonly IDataverseService dataverseService;
        private readonly IMessageBox messageBox;

        public CurrencyService(IDataverseService dataverseService, IMessageBox messageBox = null)
        {
            this.dataverseService = dataverseService;
            // The argument is always wrapped, even when it is null, so this field is never null.
            this.messageBox = new MessageBoxWrapper(messageBox);
        }

        /// <summary>
        /// The currency of the Veltebex project, or the organization's base currency when the project has none.
        /// </summary>
        public async Task<Entity> GetCurrency(string veltebexProjectId)
        {
            var projectCurrency = (await dataverseService.GetCurrencyForProject(veltebexProjectId)).Entities.FirstOrDefault();
            // A project row without the aliased code counts as having no currency, so the
            // organization's base currency is used instead; that result is null when the
            // organization query returns no rows.
            if (projectCurrency != null && projectCurrency.Contains("Currency.isocurrencycode"))
                return projectCurrency;

            return (await dataverseService.GetCurrencyForOrganization()).Entities.FirstOrDefault();
        }

        public async Task<(bool, Entity)> IsCurrencyAligned(string veltebexProjectId, Project activeProject)
        {
            var currency = await GetCurrency(veltebexProjectId);
            var code = currency?.GetAttributeValue<AliasedValue>("Currency.isocurrencycode")?.Value as string;
            // A missing currency or code counts as aligned, so no prompt follows. A plan in "EUR"
            // against a Veltebex project in "USD" gives (false, currency).
            return (code == null || code == activeProject.CurrencyCode, currency);
        }

        public void AlignLocalCurrency(Entity currency, Project activeProject)
        {
            // Expects a currency from GetCurrency with the aliased code present; a null currency
            // or a missing alias throws here.
            activeProject.CurrencyCode = (string)currency.GetAttributeValue<AliasedValue>("Currency.isocurrencycode").Value;
        }

        /// <summary>
        /// Asks whether the plan takes the Veltebex currency: OK runs onOkAction, Cancel runs onCancelAction.
        /// </summary>
        public async Task ProcessCurrencyMismatch(string action, string actionRelationship, string veltebexCode, string localCode, Func<Task> onOkAction, Action onCancelAction)
        {
            string message = $"The currency of this plan ({localCode}) differs from the currency of the Veltebex project ({veltebexCode}) for the {actionRelationship}.\n\n" +
                $"Press OK to change the plan's currency to {veltebexCode} and continue the {action}, or Cancel to stop the {action}.";

            if (messageBox.Show(message, Properties.Resources.CurrencyCheck_Title, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
                await onOkAction();
            else
                onCancelAction();
        }
    }
}

using Microsoft.Office.Interop.MSProject;
using Microsoft.Xrm.Sdk;
using System;
using Task = System.Threading.Tasks.Task;
using System.Threading.Tasks;
using Veltebex.AddIn.Interfaces;

namespace Veltebex.AddIn.Services
{
    public class CurrencyService : ICurrencyService
    {
        public CurrencyService(IDataverseService dataverseService)
        {
        }

        public Task<Entity> GetCurrency(string veltebexProjectId) => throw new NotImplementedException();
        public Task<(bool, Entity)> IsCurrencyAligned(string veltebexProjectId, Project activeProject) => throw new NotImplementedException();
        public void AlignLocalCurrency(Entity currency, Project activeProject) => throw new NotImplementedException();
        public Task ProcessCurrencyMismatch(string action, string actionRelationship, string veltebexCode, string localCode, Func<Task> onOkAction, Action onCancelAction) => throw new NotImplementedException();
    }
}

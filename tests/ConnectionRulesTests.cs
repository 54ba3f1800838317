using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Xrm.Sdk;
using Veltebex.AddIn.Interfaces;
using Veltebex.AddIn.Services;
using Xunit;

namespace Veltebex.AddIn.Tests
{
    public class ConnectionRulesTests
    {
        private const string ProjectDesktop = "4213f44c-0830-ee11-bdf4-000d3ae1af9d";

        // A row of DataverseService.GetProjects: a project, its link to an external system if any, and its task count
        private static Entity ProjectRow(Guid id, string externalSystem, int tasks)
        {
            var row = new Entity("sensei_project", id);
            row["id"] = new AliasedValue("sensei_project", "sensei_projectid", id);
            row["name"] = new AliasedValue("sensei_project", "sensei_name", "Project");
            row["task_count"] = new AliasedValue("sensei_task", "sensei_taskid", tasks);
            if (externalSystem != null)
            {
                row["ext_proj_id"] = new AliasedValue("sensei_externalproject", "sensei_externalprojectidentifier", "ProjectDesktop_1");
                row["ext_system_id"] = new AliasedValue("sensei_externalsystem", "sensei_externalsystemid", new Guid(externalSystem));
            }
            return row;
        }

        [Theory]
        [InlineData(null, 0, false, true)]            // neither linked nor published to
        [InlineData(null, 3, false, false)]           // has tasks published from elsewhere
        [InlineData(ProjectDesktop, 3, false, false)] // linked to another plan
        [InlineData(ProjectDesktop, 3, true, true)]   // linked to this plan
        [InlineData("11111111-2222-3333-4444-555555555555", 0, true, false)] // linked to another system
        public async Task ProjectsCanBeLinkedOnlyWhenFreeOrLinkedToThisPlan(string externalSystem, int tasks, bool thisPlansProject, bool enabled)
        {
            var id = Guid.NewGuid();
            var projects = await new BusinessValidationService(null).ValidateProjects(new EntityCollection { Entities = { ProjectRow(id, externalSystem, tasks) } },
                thisPlansProject ? id.ToString() : Guid.NewGuid().ToString());

            Assert.Equal(enabled, projects.Entities.Single().GetAttributeValue<bool>("Enabled"));
        }

        [Theory]
        [InlineData("Contoso Projects", null)]
        [InlineData("Contoso Sales", nameof(Veltebex.Properties.Resources.EnvironmentService_VeltebexNotInstalled))]
        [InlineData("Contoso Legacy PMO", nameof(Veltebex.Properties.Resources.EnvironmentService_VeltebexMinimumRequirement))]
        public async Task EnvironmentNeedsVeltebexAtTheManifestsMinimumVersion(string environmentName, string error)
        {
            TestPlans.OpenSample();
            var service = new EnvironmentService();
            var environments = await service.GetEnvironments();
            var environment = environments.OrganizationDetailCollection.Single(e => e.FriendlyName == environmentName);

            if (error == null)
                Assert.True((await service.IsValidEnvironment(environments, environment)).IsReady);
            else
                Assert.Equal(Veltebex.Properties.Resources.ResourceManager.GetString(error),
                    (await Assert.ThrowsAsync<VeltebexCustomException>(() => service.IsValidEnvironment(environments, environment))).Message);
        }

        private sealed class Answer : IMessageBox
        {
            private readonly DialogResult result;
            public Answer(DialogResult result) { this.result = result; }
            public DialogResult Show(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon) => result;
        }

        [Theory]
        [InlineData(DialogResult.OK, "GBP")]
        [InlineData(DialogResult.Cancel, "USD")]
        public async Task CurrencyMismatchAlignsThePlanOnOkAndStopsOnCancel(DialogResult answer, string planCurrency)
        {
            var plan = TestPlans.OpenSample().Application.Active;
            var service = new EnvironmentService();
            var environments = await service.GetEnvironments();
            var client = await service.CreateServiceClient(environments.OrganizationDetailCollection.Single(e => e.FriendlyName == "Contoso Projects"), null);
            var currencyService = new CurrencyService(new DataverseService { ServiceClient = client, OrgService = client }, new Answer(answer));

            // ERP Upgrade is in US dollars like the plan; a project without a currency takes the organization's pounds
            Assert.True((await currencyService.IsCurrencyAligned("d0000001-0000-4000-8000-000000000202", plan)).Item1);
            var (aligned, currency) = await currencyService.IsCurrencyAligned(Guid.NewGuid().ToString(), plan);
            Assert.False(aligned);

            bool cancelled = false;
            await currencyService.ProcessCurrencyMismatch("Link", "Link Relationship", "GBP", plan.CurrencyCode,
                async () => currencyService.AlignLocalCurrency(currency, plan), () => cancelled = true);

            Assert.Equal(planCurrency, plan.CurrencyCode);
            Assert.Equal(answer == DialogResult.Cancel, cancelled);
        }
    }
}

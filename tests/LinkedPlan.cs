/*
 * Builds a linked-plan fixture. It opens a copy of the sample plan, points the plan's controller
 * at a DataverseStore loaded from a json file beside that copy, and links the two through
 * DataverseService as the add-in does. It can also write a bookable resource id into each
 * resource's Text30. Publish then runs PublishService on a worker thread and waits for the overall
 * progress to reach 100. Rows and Tasks query the same store through the controller's OrgService,
 * so tests can check what publishing wrote.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Services;
using Veltebex.AddIn.Utils;
using Veltebex.ProjectHost;
using Veltebex.Stubs.Dataverse;
using Xunit;

namespace Veltebex.AddIn.Tests
{
    /// <summary>
    /// A copy of the sample plan open in the host, linked as DataverseService.LinkProject links it to a project of a fresh
    /// working copy of the Dataverse stand-in (by default the seed's "Office Relocation"), its resources mapped to bookable
    /// resources as Build Team maps them unless mapResources is false.
    /// </summary>
    public sealed class LinkedPlan
    {
        /// <summary>
        /// Default environment key, passed both to the service client and to Store.GetEnvironment.
        /// </summary>
        public const string Environment = "unq7c1e0a2b";
        public readonly HostProject Plan;
        public readonly DataverseStore Store;
        public readonly ProjectController Controller;
        public readonly Guid ProjectId;

        public LinkedPlan(string environment = Environment, string projectId = "d0000001-0000-4000-8000-000000000200", string currency = "GBP", bool mapResources = true)
        {
            var planPath = TestPlans.CopyOfSample();
            // The store file sits in this plan copy's directory, so writes from publishing land in
            // the data kept beside this copy.
            Store = new DataverseStore(Path.Combine(Path.GetDirectoryName(planPath), "dataverse.json"));
            Plan = Veltebex.ProjectHost.ProjectHost.Open(planPath).Application.Active;
            Plan.CurrencyCode = currency;
            ProjectId = new Guid(projectId);

            Controller = Globals.VeltebexAddIn.GetProjectController(Plan);
            // Both service fields share one client, signed in as the store's first user.
            Controller.OrgService = Controller.ServiceClient = DataverseStandIn.CreateServiceClient(Store, environment, Store.Users[0].UserPrincipalName);
            // Task.Run with Wait runs the async check off the forms' thread. Blocking on it there
            // directly could deadlock a continuation that needs that thread.
            Task.Run(() => Controller.DataverseService.CheckIfEnvironmentHasVeltebex()).Wait();
            // The plan's own id and the connected project id go into both the controller and the
            // document properties before LinkProject runs.
            Controller.ProjectId = Utilities.GetProjectId(Plan);
            Controller.ConnectedProjectId = projectId;
            Utilities.SetDocumentProperty("ProjectId", Plan, Controller.ProjectId);
            Utilities.SetDocumentProperty("ConnectedProjectId", Plan, projectId);
            Task.Run(() => Controller.DataverseService.LinkProject(ProjectId, Controller.ProjectId, Plan)).Wait();
            // Set by hand, since the ribbon's connect flow is skipped here.
            Controller.IsConnected = true;
            if (!mapResources)
                return;

            // The ids are upper-cased, and resources take them in turn with the modulo wrapping
            // round. With 2 bookable resources and 3 plan resources, the third gets the first id
            // again. With none, the modulo throws DivideByZeroException.
            var bookable = Store.GetEnvironment(environment).Rows("sensei_bookableresource").Select(r => r["sensei_bookableresourceid"].ToString().ToUpper()).ToList();
            int i = 0;
            foreach (Microsoft.Office.Interop.MSProject.Resource resource in Plan.Resources)
                resource.Text30 = bookable[i++ % bookable.Count];
        }

        /// <summary>Publishes as ProcessingPresenter does and waits for the plan file's upload, the run's last step (off the test's thread, which stays the forms' thread).</summary>
        public Error<PublishError> Publish() => Task.Run(PublishAsync).GetAwaiter().GetResult();

        /// <summary>
        /// Runs one publish on pool threads and returns the mapping errors it collected.
        /// </summary>
        async Task<Error<PublishError>> PublishAsync()
        {
            // Completed by the overall progress handler when it sees 100 or more; that report can
            // arrive after ExecuteTaskAsync returns, because Progress<T> posts its reports.
            var done = new TaskCompletionSource<bool>();
            var progress = new ProgressService(new Progress<ProgressInput>(), new Progress<ProcessTask>(), new Progress<int>(p => { if (p >= 100) done.TrySetResult(true); }));
            var service = new PublishService(Controller.DataverseService, Controller.ProjectId);
            await service.InitializeServices(progress, false).ConfigureAwait(false);
            // The second delegate throws if the publish tries to close its window.
            var errors = await Task.Run(() => service.ExecuteTaskAsync(CancellationToken.None, () => throw new InvalidOperationException("Publish closed"))).ConfigureAwait(false);
            // Fails the test if 100 is not reported within 30 seconds.
            Assert.Same(done.Task, await Task.WhenAny(done.Task, Task.Delay(30000)).ConfigureAwait(false));
            return errors;
        }

        /// <summary>
        /// Fetches every column of every row in the table, then filters on the client.
        /// </summary>
        public Entity[] Rows(string table, Func<Entity, bool> where) =>
            Controller.OrgService.RetrieveMultiple(new QueryExpression(table) { ColumnSet = new ColumnSet(true) }).Entities.Where(where).ToArray();

        /// <summary>
        /// Keeps only tasks whose sensei_project reference is this fixture's project.
        /// </summary>
        public Entity[] Tasks() => Rows("sensei_task", t => t.GetAttributeValue<EntityReference>("sensei_project")?.Id == ProjectId);
    }
}

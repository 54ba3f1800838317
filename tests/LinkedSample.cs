using System;
using System.IO;
using Veltebex.AddIn.Utils;
using Veltebex.Stubs.Dataverse;
using Xunit;

namespace Veltebex.AddIn.Tests
{
    /// <summary>
    /// The sample plan linked to the seed's "Office Relocation" project: the rows DataverseService.LinkProject writes,
    /// and the document properties and connection the link leaves on the plan's controller.
    /// </summary>
    public class LinkedSample
    {
        public const string Environment = "unq7c1e0a2b", VeltebexProjectId = "d0000001-0000-4000-8000-000000000200";
        public ProjectHost.ProjectHost Host { get; }
        public DataverseStore Store { get; }
        public ProjectController Controller { get; }

        public LinkedSample()
        {
            Host = TestPlans.OpenSample();
            Store = new DataverseStore(Path.Combine(Path.GetDirectoryName(TestPlans.CopyOfSample()), "dataverse-working.json"), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json"));
            var project = Host.Application.ActiveProject;
            Controller = Host.AddIn.GetProjectController(project);
            Controller.ServiceClient = DataverseStandIn.CreateServiceClient(Store, Environment, "megan@contoso.example");
            Controller.OrgService = Controller.ServiceClient;
            string projectId = Utilities.GetProjectId(project);
            Controller.DataverseService.LinkProject(new Guid(VeltebexProjectId), projectId, project).Wait();
            Controller.ProjectId = projectId;
            Controller.ConnectedProjectId = VeltebexProjectId;
            Controller.ConnectedProjectName = "Office Relocation";
            Controller.IsConnected = true;
        }
    }
}

// Stand-in for the VSTO runtime's part in Microsoft Project: opens the plans, creates the add-in with the application,
// raises its Startup, builds its ribbon and raises the ribbon's Load, and switches the active plan as the user would.
using System;
using System.Linq;
using Veltebex.AddIn;
using Veltebex.AddIn.Services;
using Veltebex.AddIn.Utils;
using Veltebex.Stubs.Dataverse;

namespace Veltebex.ProjectHost
{
    public class ProjectHost
    {
        public HostApplication Application { get; private set; }
        public VeltebexAddIn AddIn { get; private set; }
        public VeltebexRibbon Ribbon { get; private set; }

        public static ProjectHost Open(params string[] paths)
        {
            var host = new ProjectHost { Application = new HostApplication() };
            foreach (string path in paths)
                host.Application.Open(path);
            host.AddIn = new VeltebexAddIn(host.Application);
            host.Ribbon = new VeltebexRibbon();
            UseVeltebexStandIns();
            host.AddIn.RaiseStartup();
            host.Ribbon.RaiseLoad();
            return host;
        }

        // The Dataverse and sign-in stand-ins are put in place here, before the add-in starts; the release manifest is the one next to the host.
        static void UseVeltebexStandIns()
        {
            var store = new DataverseStore();
            EnvironmentService.Authentication = new StandInAuthenticationService(new SignInStandIn(store));
            EnvironmentService.DiscoverOrganizations = async (tokenProvider, uri) => DataverseStandIn.DiscoverOrganizations(store, await tokenProvider(uri.ToString()));
            EnvironmentService.CreateClient = (url, tokenProvider) => DataverseStandIn.CreateServiceClient(store, url.ToString(), tokenProvider(url.ToString()).Result);
            Utilities.ManifestBaseUrl = new Uri(AppDomain.CurrentDomain.BaseDirectory).AbsoluteUri;
        }

        public void Activate(HostProject project) => Application.Activate(project);

        public void Activate(int index) => Activate(Application.Projects.ElementAt(index));
    }
}

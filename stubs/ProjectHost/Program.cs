// Stand-in for Microsoft Project's executable: `Veltebex.ProjectHost.exe plan.json [other-plan.json ...]` opens the plans
// (the first one active), loads the add-in and shows its ribbon over the active plan.
// `Veltebex.ProjectHost.exe --publish plan.json` does what another program does through COM: it asks for the add-in's
// automation object (COMAddIns.Item(...).Object), calls PublishProject on the active plan, prints the result as JSON
// and exits with 0 on success.
using System;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace Veltebex.ProjectHost
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (args.FirstOrDefault() == "--publish")
            {
                var publishHost = ProjectHost.Open(args.Skip(1).ToArray());
                dynamic automation = publishHost.AddIn.GetAutomationObject();
                object result = automation.PublishProject();
                Console.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented));
                return ((dynamic)result).Success ? 0 : 1;
            }
            var host = ProjectHost.Open(args);
            Application.Run(new HostForm(host));
            return 0;
        }
    }
}

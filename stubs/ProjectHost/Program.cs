// Stand-in for Microsoft Project's executable: `Veltebex.ProjectHost.exe plan.json [other-plan.json ...]` opens the plans
// (the first one active), loads the add-in and shows its ribbon over the active plan.
using System;
using System.Windows.Forms;

namespace Veltebex.ProjectHost
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            var host = ProjectHost.Open(args);
            Application.Run(new HostForm(host));
        }
    }
}

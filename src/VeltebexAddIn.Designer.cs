namespace Veltebex.AddIn
{
    public sealed partial class VeltebexAddIn : Microsoft.Office.Tools.AddInBase
    {
        internal Microsoft.Office.Interop.MSProject.Application Application;

        public VeltebexAddIn(Microsoft.Office.Interop.MSProject.Application application)
        {
            Application = application;
            Globals.VeltebexAddIn = this;
            this.Startup += new System.EventHandler(VeltebexAddIn_Startup);
            this.Shutdown += new System.EventHandler(VeltebexAddIn_Shutdown);
        }
    }

    internal sealed partial class Globals
    {
        private Globals()
        {
        }

        internal static VeltebexAddIn VeltebexAddIn { get; set; }

        internal static VeltebexRibbon VeltebexRibbon { get; set; }
    }
}

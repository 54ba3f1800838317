/*
 * Starts the add-in inside Project. It captures a UI synchronization context, records the assembly
 * version, and keeps one ProjectController per open Project, created lazily and updated when a
 * project is created or a window is activated. The COM automation object is created once, on the
 * first request for it.
 */
using Microsoft.Office.Interop.MSProject;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Veltebex.AddIn.Services;

namespace Veltebex.AddIn
{
    public partial class VeltebexAddIn
    {
        private readonly Dictionary<Project, ProjectController> projectControllers = new Dictionary<Project, ProjectController>();
        private VeltebexAutomation automation;

        public string MyVersion { get; set; }

        public SynchronizationContext SyncContext { get; set; }

        private void VeltebexAddIn_Startup(object sender, EventArgs e)
        {
            // Installs a WinForms context when none exists before capturing it, so SyncContext is
            // not null after startup.
            if (SynchronizationContext.Current == null)
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            SyncContext = SynchronizationContext.Current;
            MyVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            Application.NewProject += project => GetProjectController(project).Update();
            Application.WindowActivate += window => RefreshRibbon();
            RefreshRibbon();
        }

        private void VeltebexAddIn_Shutdown(object sender, EventArgs e)
        {
        }

        protected override object RequestComAddInAutomationService()
        {
            return automation ?? (automation = new VeltebexAutomation(Application));
        }

        internal void RefreshRibbon()
        {
            if (Application.ActiveProject != null)
                GetProjectController(Application.ActiveProject).Update();
        }

        public ProjectController GetProjectController(Project project)
        {
            // The first request for a project builds its controller and calls Reconnect once;
            // later requests reuse that controller. This class never removes entries from the
            // dictionary.
            if (!projectControllers.TryGetValue(project, out ProjectController controller))
            {
                controller = new ProjectController(project, Globals.VeltebexRibbon, new DataverseService());
                projectControllers.Add(project, controller);
                controller.Reconnect();
            }
            return controller;
        }
    }
}

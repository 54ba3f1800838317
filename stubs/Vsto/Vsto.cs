// Stand-in for the Visual Studio Tools for Office runtime (Microsoft.Office.Tools and Microsoft.Office.Tools.Ribbon):
// the add-in base and the ribbon controls that the add-in's classes use. stubs/ProjectHost plays the runtime's part.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Tools
{
    public abstract class AddInBase
    {
        public event EventHandler Startup;
        /// <summary>
        /// Nothing here raises Shutdown, though the VSTO runtime raises it when the add-in unloads;
        /// only Startup can be raised, through RaiseStartup.
        /// </summary>
        public event EventHandler Shutdown;

        protected virtual object RequestComAddInAutomationService() => null;

        // What the VSTO runtime does when Microsoft Project loads the add-in.
        public void RaiseStartup() => Startup?.Invoke(this, EventArgs.Empty);
        public object GetAutomationObject() => RequestComAddInAutomationService();
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public class RibbonControlEventArgs : EventArgs
    {
        public RibbonControlEventArgs(RibbonControl control) { Control = control; }
        public RibbonControl Control { get; }
    }

    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public abstract class RibbonControl
    {
        private bool enabled = true;
        private string label;
        public string Name { get; set; }
        public string Label { get => label; set { label = value; OnChanged(); } }
        public bool Enabled { get => enabled; set { enabled = value; OnChanged(); } }
        public event EventHandler Changed;
        protected void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }

    public class RibbonButton : RibbonControl
    {
        private string superTip;
        public string OfficeImageId { get; set; }
        public string SuperTip { get => superTip; set { superTip = value; OnChanged(); } }
        public event RibbonControlEventHandler Click;
        public void PerformClick() => Click?.Invoke(this, new RibbonControlEventArgs(this));
    }

    public class RibbonGroup : RibbonControl
    {
        public List<RibbonControl> Items { get; } = new List<RibbonControl>();
    }

    public class RibbonTab : RibbonControl
    {
        public List<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
    }

    public class RibbonBase
    {
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
        public event RibbonUIEventHandler Load;
        public void RaiseLoad() => Load?.Invoke(this, new RibbonUIEventArgs());
    }

    public class RibbonUIEventArgs : EventArgs { }

    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);
}

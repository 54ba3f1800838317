namespace Veltebex.AddIn
{
    partial class VeltebexRibbon : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        public VeltebexRibbon()
        {
            InitializeComponent();
            Globals.VeltebexRibbon = this;
        }

        private void InitializeComponent()
        {
            this.tabVeltebex = new Microsoft.Office.Tools.Ribbon.RibbonTab();
            this.grpVeltebex = new Microsoft.Office.Tools.Ribbon.RibbonGroup();
            this.btnConnect = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.btnPublish = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.btnUpdate = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.btnBuildTeam = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.btnOpenLinkedInformation = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.btnOpenInVeltebex = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.btnResourceRequests = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            this.btnFinance = new Microsoft.Office.Tools.Ribbon.RibbonButton();
            // 
            // tabVeltebex
            // 
            this.tabVeltebex.Groups.Add(this.grpVeltebex);
            this.tabVeltebex.Label = "Veltebex";
            this.tabVeltebex.Name = "tabVeltebex";
            // 
            // grpVeltebex
            // 
            this.grpVeltebex.Items.Add(this.btnConnect);
            this.grpVeltebex.Items.Add(this.btnPublish);
            this.grpVeltebex.Items.Add(this.btnUpdate);
            this.grpVeltebex.Items.Add(this.btnBuildTeam);
            this.grpVeltebex.Items.Add(this.btnOpenLinkedInformation);
            this.grpVeltebex.Items.Add(this.btnOpenInVeltebex);
            this.grpVeltebex.Items.Add(this.btnResourceRequests);
            this.grpVeltebex.Items.Add(this.btnFinance);
            this.grpVeltebex.Label = "Veltebex";
            this.grpVeltebex.Name = "grpVeltebex";
            // 
            // btnConnect
            // 
            this.btnConnect.Label = "Connect to Veltebex";
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.OfficeImageId = "GanttTaskLink";
            this.btnConnect.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnConnect_Click);
            // 
            // btnPublish
            // 
            this.btnPublish.Label = "Publish";
            this.btnPublish.Name = "btnPublish";
            this.btnPublish.OfficeImageId = "FilePublish";
            this.btnPublish.SuperTip = "Publish the plan's tasks, assignments and dependencies to the linked Veltebex project.";
            this.btnPublish.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnPublish_Click);
            // 
            // btnUpdate
            // 
            this.btnUpdate.Label = "Import Actuals";
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.SuperTip = "Import approved Veltebex timesheets into the plan's actual work.";
            this.btnUpdate.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnUpdate_Click);
            // 
            // btnBuildTeam
            // 
            this.btnBuildTeam.Label = "Build Team";
            this.btnBuildTeam.Name = "btnBuildTeam";
            this.btnBuildTeam.OfficeImageId = "ResourceSheet";
            this.btnBuildTeam.SuperTip = "Bring Veltebex's bookable resources into the plan.";
            this.btnBuildTeam.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnBuildTeam_Click);
            // 
            // btnOpenLinkedInformation
            // 
            this.btnOpenLinkedInformation.Label = "Linked Information";
            this.btnOpenLinkedInformation.Name = "btnOpenLinkedInformation";
            this.btnOpenLinkedInformation.OfficeImageId = "Info";
            this.btnOpenLinkedInformation.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnOpenLinkedInformation_Click);
            // 
            // btnOpenInVeltebex
            // 
            this.btnOpenInVeltebex.Label = "Open in Veltebex";
            this.btnOpenInVeltebex.Name = "btnOpenInVeltebex";
            this.btnOpenInVeltebex.OfficeImageId = "OpenInBrowser";
            this.btnOpenInVeltebex.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnOpenInVeltebex_Click);
            // 
            // btnResourceRequests
            // 
            this.btnResourceRequests.Label = "Resource Requests";
            this.btnResourceRequests.Name = "btnResourceRequests";
            this.btnResourceRequests.SuperTip = "Open the linked project's resource requests in Veltebex.";
            this.btnResourceRequests.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnResourceRequests_Click);
            // 
            // btnFinance
            // 
            this.btnFinance.Label = "Finance";
            this.btnFinance.Name = "btnFinance";
            this.btnFinance.SuperTip = "Open the linked project's finance in Veltebex.";
            this.btnFinance.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnFinance_Click);
            // 
            // VeltebexRibbon
            // 
            this.Tabs.Add(this.tabVeltebex);
            this.Load += new Microsoft.Office.Tools.Ribbon.RibbonUIEventHandler(this.VeltebexRibbon_Load);
        }

        internal Microsoft.Office.Tools.Ribbon.RibbonTab tabVeltebex;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpVeltebex;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnConnect;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnPublish;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnUpdate;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnBuildTeam;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnOpenLinkedInformation;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnOpenInVeltebex;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnResourceRequests;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnFinance;
    }
}

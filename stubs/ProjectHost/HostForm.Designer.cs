namespace Veltebex.ProjectHost
{
    partial class HostForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.PanelRibbon = new System.Windows.Forms.FlowLayoutPanel();
            this.PanelPlans = new System.Windows.Forms.FlowLayoutPanel();
            this.LabelPlans = new System.Windows.Forms.Label();
            this.ComboBoxPlans = new System.Windows.Forms.ComboBox();
            this.TabControlPlan = new System.Windows.Forms.TabControl();
            this.ToolTipRibbon = new System.Windows.Forms.ToolTip(this.components);
            this.PanelPlans.SuspendLayout();
            this.SuspendLayout();
            // 
            // PanelRibbon
            // 
            this.PanelRibbon.AutoSize = true;
            this.PanelRibbon.BackColor = System.Drawing.Color.WhiteSmoke;
            this.PanelRibbon.Dock = System.Windows.Forms.DockStyle.Top;
            this.PanelRibbon.Name = "PanelRibbon";
            this.PanelRibbon.Padding = new System.Windows.Forms.Padding(6);
            // 
            // PanelPlans
            // 
            this.PanelPlans.AutoSize = true;
            this.PanelPlans.Controls.Add(this.LabelPlans);
            this.PanelPlans.Controls.Add(this.ComboBoxPlans);
            this.PanelPlans.Dock = System.Windows.Forms.DockStyle.Top;
            this.PanelPlans.Name = "PanelPlans";
            this.PanelPlans.Padding = new System.Windows.Forms.Padding(6, 3, 6, 3);
            // 
            // LabelPlans
            // 
            this.LabelPlans.AutoSize = true;
            this.LabelPlans.Margin = new System.Windows.Forms.Padding(3, 7, 3, 0);
            this.LabelPlans.Name = "LabelPlans";
            this.LabelPlans.Text = "Active plan:";
            // 
            // ComboBoxPlans
            // 
            this.ComboBoxPlans.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComboBoxPlans.Name = "ComboBoxPlans";
            this.ComboBoxPlans.Size = new System.Drawing.Size(320, 21);
            this.ComboBoxPlans.SelectedIndexChanged += new System.EventHandler(this.ComboBoxPlans_SelectedIndexChanged);
            // 
            // TabControlPlan
            // 
            this.TabControlPlan.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TabControlPlan.Name = "TabControlPlan";
            this.TabControlPlan.SelectedIndexChanged += new System.EventHandler(this.TabControlPlan_SelectedIndexChanged);
            // 
            // HostForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1260, 760);
            this.Controls.Add(this.TabControlPlan);
            this.Controls.Add(this.PanelPlans);
            this.Controls.Add(this.PanelRibbon);
            this.Name = "HostForm";
            this.Text = "Microsoft Project (stand-in)";
            this.PanelPlans.ResumeLayout(false);
            this.PanelPlans.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.FlowLayoutPanel PanelRibbon;
        private System.Windows.Forms.FlowLayoutPanel PanelPlans;
        private System.Windows.Forms.Label LabelPlans;
        private System.Windows.Forms.ComboBox ComboBoxPlans;
        private System.Windows.Forms.TabControl TabControlPlan;
        private System.Windows.Forms.ToolTip ToolTipRibbon;
    }
}

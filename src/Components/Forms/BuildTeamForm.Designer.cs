namespace Veltebex.AddIn.Components.Forms
{
    partial class BuildTeamForm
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
            this.LabelGlobal = new System.Windows.Forms.Label();
            this.PanelGlobalFilter = new System.Windows.Forms.Panel();
            this.RadioButtonGlobalAll = new System.Windows.Forms.RadioButton();
            this.RadioButtonGlobalNamed = new System.Windows.Forms.RadioButton();
            this.RadioButtonGlobalGeneric = new System.Windows.Forms.RadioButton();
            this.TextBoxGlobalSearch = new System.Windows.Forms.TextBox();
            this.ListViewGlobal = new System.Windows.Forms.ListView();
            this.ColumnGlobalName = new System.Windows.Forms.ColumnHeader();
            this.ColumnGlobalRole = new System.Windows.Forms.ColumnHeader();
            this.LabelLocal = new System.Windows.Forms.Label();
            this.PanelLocalFilter = new System.Windows.Forms.Panel();
            this.RadioButtonLocalAll = new System.Windows.Forms.RadioButton();
            this.RadioButtonLocalNamed = new System.Windows.Forms.RadioButton();
            this.RadioButtonLocalGeneric = new System.Windows.Forms.RadioButton();
            this.TextBoxLocalSearch = new System.Windows.Forms.TextBox();
            this.ListViewLocal = new System.Windows.Forms.ListView();
            this.ColumnLocalName = new System.Windows.Forms.ColumnHeader();
            this.ColumnLocalRole = new System.Windows.Forms.ColumnHeader();
            this.ButtonAdd = new System.Windows.Forms.Button();
            this.ButtonReplace = new System.Windows.Forms.Button();
            this.ButtonRemove = new System.Windows.Forms.Button();
            this.ProgressBarLoading = new System.Windows.Forms.ProgressBar();
            this.LabelProgress = new System.Windows.Forms.Label();
            this.ButtonHelp = new System.Windows.Forms.Button();
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.ButtonOk = new System.Windows.Forms.Button();
            this.PanelGlobalFilter.SuspendLayout();
            this.PanelLocalFilter.SuspendLayout();
            this.SuspendLayout();
            // 
            // LabelGlobal
            // 
            this.LabelGlobal.AutoSize = true;
            this.LabelGlobal.Location = new System.Drawing.Point(12, 12);
            this.LabelGlobal.Name = "LabelGlobal";
            this.LabelGlobal.Size = new System.Drawing.Size(100, 13);
            this.LabelGlobal.TabIndex = 0;
            this.LabelGlobal.Text = "Veltebex resources";
            // 
            // PanelGlobalFilter
            // 
            this.PanelGlobalFilter.Controls.Add(this.RadioButtonGlobalAll);
            this.PanelGlobalFilter.Controls.Add(this.RadioButtonGlobalNamed);
            this.PanelGlobalFilter.Controls.Add(this.RadioButtonGlobalGeneric);
            this.PanelGlobalFilter.Location = new System.Drawing.Point(12, 30);
            this.PanelGlobalFilter.Name = "PanelGlobalFilter";
            this.PanelGlobalFilter.Size = new System.Drawing.Size(360, 24);
            this.PanelGlobalFilter.TabIndex = 1;
            // 
            // RadioButtonGlobalAll
            // 
            this.RadioButtonGlobalAll.AutoSize = true;
            this.RadioButtonGlobalAll.Checked = true;
            this.RadioButtonGlobalAll.Location = new System.Drawing.Point(0, 3);
            this.RadioButtonGlobalAll.Name = "RadioButtonGlobalAll";
            this.RadioButtonGlobalAll.Size = new System.Drawing.Size(36, 17);
            this.RadioButtonGlobalAll.TabIndex = 2;
            this.RadioButtonGlobalAll.TabStop = true;
            this.RadioButtonGlobalAll.Text = "All";
            this.RadioButtonGlobalAll.UseVisualStyleBackColor = true;
            this.RadioButtonGlobalAll.CheckedChanged += new System.EventHandler(this.RadioButtonGlobalAll_CheckedChanged);
            // 
            // RadioButtonGlobalNamed
            // 
            this.RadioButtonGlobalNamed.AutoSize = true;
            this.RadioButtonGlobalNamed.Location = new System.Drawing.Point(70, 3);
            this.RadioButtonGlobalNamed.Name = "RadioButtonGlobalNamed";
            this.RadioButtonGlobalNamed.Size = new System.Drawing.Size(78, 17);
            this.RadioButtonGlobalNamed.TabIndex = 3;
            this.RadioButtonGlobalNamed.TabStop = true;
            this.RadioButtonGlobalNamed.Text = "Named only";
            this.RadioButtonGlobalNamed.UseVisualStyleBackColor = true;
            this.RadioButtonGlobalNamed.CheckedChanged += new System.EventHandler(this.RadioButtonGlobalNamed_CheckedChanged);
            // 
            // RadioButtonGlobalGeneric
            // 
            this.RadioButtonGlobalGeneric.AutoSize = true;
            this.RadioButtonGlobalGeneric.Location = new System.Drawing.Point(170, 3);
            this.RadioButtonGlobalGeneric.Name = "RadioButtonGlobalGeneric";
            this.RadioButtonGlobalGeneric.Size = new System.Drawing.Size(83, 17);
            this.RadioButtonGlobalGeneric.TabIndex = 4;
            this.RadioButtonGlobalGeneric.TabStop = true;
            this.RadioButtonGlobalGeneric.Text = "Generic only";
            this.RadioButtonGlobalGeneric.UseVisualStyleBackColor = true;
            this.RadioButtonGlobalGeneric.CheckedChanged += new System.EventHandler(this.RadioButtonGlobalGeneric_CheckedChanged);
            // 
            // TextBoxGlobalSearch
            // 
            this.TextBoxGlobalSearch.Location = new System.Drawing.Point(12, 58);
            this.TextBoxGlobalSearch.Name = "TextBoxGlobalSearch";
            this.TextBoxGlobalSearch.Size = new System.Drawing.Size(360, 20);
            this.TextBoxGlobalSearch.TabIndex = 5;
            this.TextBoxGlobalSearch.TextChanged += new System.EventHandler(this.TextBoxGlobalSearch_TextChanged);
            // 
            // ListViewGlobal
            // 
            this.ListViewGlobal.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ColumnGlobalName,
            this.ColumnGlobalRole});
            this.ListViewGlobal.FullRowSelect = true;
            this.ListViewGlobal.HideSelection = false;
            this.ListViewGlobal.Location = new System.Drawing.Point(12, 86);
            this.ListViewGlobal.Name = "ListViewGlobal";
            this.ListViewGlobal.Size = new System.Drawing.Size(360, 362);
            this.ListViewGlobal.TabIndex = 6;
            this.ListViewGlobal.UseCompatibleStateImageBehavior = false;
            this.ListViewGlobal.View = System.Windows.Forms.View.Details;
            this.ListViewGlobal.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.ListViewGlobal_ColumnClick);
            this.ListViewGlobal.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.ListViewGlobal_ItemSelectionChanged);
            // 
            // ColumnGlobalName
            // 
            this.ColumnGlobalName.Text = "Name";
            // 
            // ColumnGlobalRole
            // 
            this.ColumnGlobalRole.Text = "Role";
            // 
            // ButtonAdd
            // 
            this.ButtonAdd.Enabled = false;
            this.ButtonAdd.Location = new System.Drawing.Point(384, 190);
            this.ButtonAdd.Name = "ButtonAdd";
            this.ButtonAdd.Size = new System.Drawing.Size(100, 25);
            this.ButtonAdd.TabIndex = 7;
            this.ButtonAdd.Text = "Add >";
            this.ButtonAdd.UseVisualStyleBackColor = true;
            this.ButtonAdd.Click += new System.EventHandler(this.ButtonAdd_Click);
            // 
            // ButtonReplace
            // 
            this.ButtonReplace.Enabled = false;
            this.ButtonReplace.Location = new System.Drawing.Point(384, 225);
            this.ButtonReplace.Name = "ButtonReplace";
            this.ButtonReplace.Size = new System.Drawing.Size(100, 25);
            this.ButtonReplace.TabIndex = 8;
            this.ButtonReplace.Text = "Replace >";
            this.ButtonReplace.UseVisualStyleBackColor = true;
            this.ButtonReplace.Click += new System.EventHandler(this.ButtonReplace_Click);
            // 
            // ButtonRemove
            // 
            this.ButtonRemove.Enabled = false;
            this.ButtonRemove.Location = new System.Drawing.Point(384, 260);
            this.ButtonRemove.Name = "ButtonRemove";
            this.ButtonRemove.Size = new System.Drawing.Size(100, 25);
            this.ButtonRemove.TabIndex = 9;
            this.ButtonRemove.Text = "< Remove";
            this.ButtonRemove.UseVisualStyleBackColor = true;
            this.ButtonRemove.Click += new System.EventHandler(this.ButtonRemove_Click);
            // 
            // LabelLocal
            // 
            this.LabelLocal.AutoSize = true;
            this.LabelLocal.Location = new System.Drawing.Point(496, 12);
            this.LabelLocal.Name = "LabelLocal";
            this.LabelLocal.Size = new System.Drawing.Size(100, 13);
            this.LabelLocal.TabIndex = 10;
            this.LabelLocal.Text = "Plan resources";
            // 
            // PanelLocalFilter
            // 
            this.PanelLocalFilter.Controls.Add(this.RadioButtonLocalAll);
            this.PanelLocalFilter.Controls.Add(this.RadioButtonLocalNamed);
            this.PanelLocalFilter.Controls.Add(this.RadioButtonLocalGeneric);
            this.PanelLocalFilter.Location = new System.Drawing.Point(496, 30);
            this.PanelLocalFilter.Name = "PanelLocalFilter";
            this.PanelLocalFilter.Size = new System.Drawing.Size(360, 24);
            this.PanelLocalFilter.TabIndex = 11;
            // 
            // RadioButtonLocalAll
            // 
            this.RadioButtonLocalAll.AutoSize = true;
            this.RadioButtonLocalAll.Checked = true;
            this.RadioButtonLocalAll.Location = new System.Drawing.Point(0, 3);
            this.RadioButtonLocalAll.Name = "RadioButtonLocalAll";
            this.RadioButtonLocalAll.Size = new System.Drawing.Size(36, 17);
            this.RadioButtonLocalAll.TabIndex = 12;
            this.RadioButtonLocalAll.TabStop = true;
            this.RadioButtonLocalAll.Text = "All";
            this.RadioButtonLocalAll.UseVisualStyleBackColor = true;
            this.RadioButtonLocalAll.CheckedChanged += new System.EventHandler(this.RadioButtonLocalAll_CheckedChanged);
            // 
            // RadioButtonLocalNamed
            // 
            this.RadioButtonLocalNamed.AutoSize = true;
            this.RadioButtonLocalNamed.Location = new System.Drawing.Point(70, 3);
            this.RadioButtonLocalNamed.Name = "RadioButtonLocalNamed";
            this.RadioButtonLocalNamed.Size = new System.Drawing.Size(78, 17);
            this.RadioButtonLocalNamed.TabIndex = 13;
            this.RadioButtonLocalNamed.TabStop = true;
            this.RadioButtonLocalNamed.Text = "Named only";
            this.RadioButtonLocalNamed.UseVisualStyleBackColor = true;
            this.RadioButtonLocalNamed.CheckedChanged += new System.EventHandler(this.RadioButtonLocalNamed_CheckedChanged);
            // 
            // RadioButtonLocalGeneric
            // 
            this.RadioButtonLocalGeneric.AutoSize = true;
            this.RadioButtonLocalGeneric.Location = new System.Drawing.Point(170, 3);
            this.RadioButtonLocalGeneric.Name = "RadioButtonLocalGeneric";
            this.RadioButtonLocalGeneric.Size = new System.Drawing.Size(83, 17);
            this.RadioButtonLocalGeneric.TabIndex = 14;
            this.RadioButtonLocalGeneric.TabStop = true;
            this.RadioButtonLocalGeneric.Text = "Generic only";
            this.RadioButtonLocalGeneric.UseVisualStyleBackColor = true;
            this.RadioButtonLocalGeneric.CheckedChanged += new System.EventHandler(this.RadioButtonLocalGeneric_CheckedChanged);
            // 
            // TextBoxLocalSearch
            // 
            this.TextBoxLocalSearch.Location = new System.Drawing.Point(496, 58);
            this.TextBoxLocalSearch.Name = "TextBoxLocalSearch";
            this.TextBoxLocalSearch.Size = new System.Drawing.Size(360, 20);
            this.TextBoxLocalSearch.TabIndex = 15;
            this.TextBoxLocalSearch.TextChanged += new System.EventHandler(this.TextBoxLocalSearch_TextChanged);
            // 
            // ListViewLocal
            // 
            this.ListViewLocal.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ColumnLocalName,
            this.ColumnLocalRole});
            this.ListViewLocal.FullRowSelect = true;
            this.ListViewLocal.HideSelection = false;
            this.ListViewLocal.Location = new System.Drawing.Point(496, 86);
            this.ListViewLocal.Name = "ListViewLocal";
            this.ListViewLocal.Size = new System.Drawing.Size(360, 362);
            this.ListViewLocal.TabIndex = 16;
            this.ListViewLocal.UseCompatibleStateImageBehavior = false;
            this.ListViewLocal.View = System.Windows.Forms.View.Details;
            this.ListViewLocal.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.ListViewLocal_ColumnClick);
            this.ListViewLocal.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.ListViewLocal_ItemSelectionChanged);
            // 
            // ColumnLocalName
            // 
            this.ColumnLocalName.Text = "Name";
            // 
            // ColumnLocalRole
            // 
            this.ColumnLocalRole.Text = "Role";
            // 
            // ProgressBarLoading
            // 
            this.ProgressBarLoading.Location = new System.Drawing.Point(12, 462);
            this.ProgressBarLoading.Name = "ProgressBarLoading";
            this.ProgressBarLoading.Size = new System.Drawing.Size(200, 20);
            this.ProgressBarLoading.TabIndex = 17;
            this.ProgressBarLoading.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // LabelProgress
            // 
            this.LabelProgress.AutoSize = true;
            this.LabelProgress.Location = new System.Drawing.Point(220, 466);
            this.LabelProgress.Name = "LabelProgress";
            this.LabelProgress.Size = new System.Drawing.Size(54, 13);
            this.LabelProgress.TabIndex = 18;
            this.LabelProgress.Text = "Loading...";
            // 
            // ButtonHelp
            // 
            this.ButtonHelp.Location = new System.Drawing.Point(532, 460);
            this.ButtonHelp.Name = "ButtonHelp";
            this.ButtonHelp.Size = new System.Drawing.Size(100, 25);
            this.ButtonHelp.TabIndex = 19;
            this.ButtonHelp.Text = "Help";
            this.ButtonHelp.UseVisualStyleBackColor = true;
            this.ButtonHelp.Click += new System.EventHandler(this.ButtonHelp_Click);
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.Location = new System.Drawing.Point(644, 460);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(100, 25);
            this.ButtonCancel.TabIndex = 20;
            this.ButtonCancel.Text = "Cancel";
            this.ButtonCancel.UseVisualStyleBackColor = true;
            this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // ButtonOk
            // 
            this.ButtonOk.Location = new System.Drawing.Point(756, 460);
            this.ButtonOk.Name = "ButtonOk";
            this.ButtonOk.Size = new System.Drawing.Size(100, 25);
            this.ButtonOk.TabIndex = 21;
            this.ButtonOk.Text = "OK";
            this.ButtonOk.UseVisualStyleBackColor = true;
            this.ButtonOk.Click += new System.EventHandler(this.ButtonOk_Click);
            // 
            // BuildTeamForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(868, 497);
            this.Controls.Add(this.ButtonOk);
            this.Controls.Add(this.ButtonCancel);
            this.Controls.Add(this.ButtonHelp);
            this.Controls.Add(this.LabelProgress);
            this.Controls.Add(this.ProgressBarLoading);
            this.Controls.Add(this.ButtonRemove);
            this.Controls.Add(this.ButtonReplace);
            this.Controls.Add(this.ButtonAdd);
            this.Controls.Add(this.ListViewLocal);
            this.Controls.Add(this.TextBoxLocalSearch);
            this.Controls.Add(this.PanelLocalFilter);
            this.Controls.Add(this.LabelLocal);
            this.Controls.Add(this.ListViewGlobal);
            this.Controls.Add(this.TextBoxGlobalSearch);
            this.Controls.Add(this.PanelGlobalFilter);
            this.Controls.Add(this.LabelGlobal);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BuildTeamForm";
            this.Text = "Build Team";
            this.Load += new System.EventHandler(this.BuildTeamForm_Load);
            this.PanelGlobalFilter.ResumeLayout(false);
            this.PanelGlobalFilter.PerformLayout();
            this.PanelLocalFilter.ResumeLayout(false);
            this.PanelLocalFilter.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label LabelGlobal;
        private System.Windows.Forms.Panel PanelGlobalFilter;
        private System.Windows.Forms.RadioButton RadioButtonGlobalAll;
        private System.Windows.Forms.RadioButton RadioButtonGlobalNamed;
        private System.Windows.Forms.RadioButton RadioButtonGlobalGeneric;
        private System.Windows.Forms.TextBox TextBoxGlobalSearch;
        private System.Windows.Forms.ListView ListViewGlobal;
        private System.Windows.Forms.ColumnHeader ColumnGlobalName;
        private System.Windows.Forms.ColumnHeader ColumnGlobalRole;
        private System.Windows.Forms.Label LabelLocal;
        private System.Windows.Forms.Panel PanelLocalFilter;
        private System.Windows.Forms.RadioButton RadioButtonLocalAll;
        private System.Windows.Forms.RadioButton RadioButtonLocalNamed;
        private System.Windows.Forms.RadioButton RadioButtonLocalGeneric;
        private System.Windows.Forms.TextBox TextBoxLocalSearch;
        private System.Windows.Forms.ListView ListViewLocal;
        private System.Windows.Forms.ColumnHeader ColumnLocalName;
        private System.Windows.Forms.ColumnHeader ColumnLocalRole;
        private System.Windows.Forms.Button ButtonAdd;
        private System.Windows.Forms.Button ButtonReplace;
        private System.Windows.Forms.Button ButtonRemove;
        private System.Windows.Forms.ProgressBar ProgressBarLoading;
        private System.Windows.Forms.Label LabelProgress;
        private System.Windows.Forms.Button ButtonHelp;
        private System.Windows.Forms.Button ButtonCancel;
        private System.Windows.Forms.Button ButtonOk;
    }
}

namespace Veltebex.AddIn.Components.Forms
{
    partial class ProjectSelectionForm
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
            this.LabelEnvironmentName = new System.Windows.Forms.Label();
            this.LabelEnvironmentUrl = new System.Windows.Forms.Label();
            this.ButtonChangeEnvironment = new System.Windows.Forms.Button();
            this.TextBoxSearch = new System.Windows.Forms.TextBox();
            this.CheckBoxUnavailable = new System.Windows.Forms.CheckBox();
            this.GroupBoxProjects = new System.Windows.Forms.GroupBox();
            this.LabelLoading = new System.Windows.Forms.Label();
            this.ListViewProjects = new System.Windows.Forms.ListView();
            this.ColumnName = new System.Windows.Forms.ColumnHeader();
            this.ColumnDescription = new System.Windows.Forms.ColumnHeader();
            this.ColumnLinkedTo = new System.Windows.Forms.ColumnHeader();
            this.ProgressBarLink = new System.Windows.Forms.ProgressBar();
            this.LabelProgress = new System.Windows.Forms.Label();
            this.ButtonConnect = new System.Windows.Forms.Button();
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.GroupBoxProjects.SuspendLayout();
            this.SuspendLayout();
            // 
            // LabelEnvironmentName
            // 
            this.LabelEnvironmentName.AutoSize = true;
            this.LabelEnvironmentName.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelEnvironmentName.Location = new System.Drawing.Point(24, 17);
            this.LabelEnvironmentName.Name = "LabelEnvironmentName";
            this.LabelEnvironmentName.Size = new System.Drawing.Size(120, 13);
            this.LabelEnvironmentName.TabIndex = 0;
            this.LabelEnvironmentName.Text = "Environment";
            // 
            // LabelEnvironmentUrl
            // 
            this.LabelEnvironmentUrl.AutoSize = true;
            this.LabelEnvironmentUrl.Location = new System.Drawing.Point(24, 36);
            this.LabelEnvironmentUrl.Name = "LabelEnvironmentUrl";
            this.LabelEnvironmentUrl.Size = new System.Drawing.Size(120, 13);
            this.LabelEnvironmentUrl.TabIndex = 1;
            this.LabelEnvironmentUrl.Text = "https://";
            // 
            // ButtonChangeEnvironment
            // 
            this.ButtonChangeEnvironment.Location = new System.Drawing.Point(584, 17);
            this.ButtonChangeEnvironment.Name = "ButtonChangeEnvironment";
            this.ButtonChangeEnvironment.Size = new System.Drawing.Size(137, 25);
            this.ButtonChangeEnvironment.TabIndex = 2;
            this.ButtonChangeEnvironment.Text = "Change environment";
            this.ButtonChangeEnvironment.UseVisualStyleBackColor = true;
            this.ButtonChangeEnvironment.Click += new System.EventHandler(this.ButtonChangeEnvironment_Click);
            // 
            // TextBoxSearch
            // 
            this.TextBoxSearch.Location = new System.Drawing.Point(24, 62);
            this.TextBoxSearch.Name = "TextBoxSearch";
            this.TextBoxSearch.Size = new System.Drawing.Size(300, 20);
            this.TextBoxSearch.TabIndex = 3;
            this.TextBoxSearch.TextChanged += new System.EventHandler(this.TextBoxSearch_TextChanged);
            // 
            // CheckBoxUnavailable
            // 
            this.CheckBoxUnavailable.AutoSize = true;
            this.CheckBoxUnavailable.Location = new System.Drawing.Point(344, 64);
            this.CheckBoxUnavailable.Name = "CheckBoxUnavailable";
            this.CheckBoxUnavailable.Size = new System.Drawing.Size(160, 17);
            this.CheckBoxUnavailable.TabIndex = 4;
            this.CheckBoxUnavailable.Text = "Show unavailable projects";
            this.CheckBoxUnavailable.UseVisualStyleBackColor = true;
            this.CheckBoxUnavailable.CheckStateChanged += new System.EventHandler(this.CheckBoxUnavailable_CheckStateChanged);
            // 
            // GroupBoxProjects
            // 
            this.GroupBoxProjects.Controls.Add(this.LabelLoading);
            this.GroupBoxProjects.Controls.Add(this.ListViewProjects);
            this.GroupBoxProjects.Location = new System.Drawing.Point(24, 92);
            this.GroupBoxProjects.Name = "GroupBoxProjects";
            this.GroupBoxProjects.Size = new System.Drawing.Size(697, 290);
            this.GroupBoxProjects.TabIndex = 5;
            this.GroupBoxProjects.TabStop = false;
            this.GroupBoxProjects.Text = "Veltebex projects";
            // 
            // LabelLoading
            // 
            this.LabelLoading.AutoSize = true;
            this.LabelLoading.Location = new System.Drawing.Point(20, 50);
            this.LabelLoading.Name = "LabelLoading";
            this.LabelLoading.Size = new System.Drawing.Size(100, 13);
            this.LabelLoading.TabIndex = 1;
            this.LabelLoading.Text = "Loading projects...";
            // 
            // ListViewProjects
            // 
            this.ListViewProjects.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.ColumnName, this.ColumnDescription, this.ColumnLinkedTo });
            this.ListViewProjects.FullRowSelect = true;
            this.ListViewProjects.HideSelection = false;
            this.ListViewProjects.Location = new System.Drawing.Point(10, 20);
            this.ListViewProjects.MultiSelect = false;
            this.ListViewProjects.Name = "ListViewProjects";
            this.ListViewProjects.Size = new System.Drawing.Size(677, 260);
            this.ListViewProjects.TabIndex = 0;
            this.ListViewProjects.View = System.Windows.Forms.View.Details;
            this.ListViewProjects.SelectedIndexChanged += new System.EventHandler(this.ListViewProjects_SelectedIndexChanged);
            // 
            // ColumnName
            // 
            this.ColumnName.Text = "Project";
            this.ColumnName.Width = 240;
            // 
            // ColumnDescription
            // 
            this.ColumnDescription.Text = "Description";
            this.ColumnDescription.Width = 280;
            // 
            // ColumnLinkedTo
            // 
            this.ColumnLinkedTo.Text = "Linked to";
            this.ColumnLinkedTo.Width = 140;
            // 
            // ProgressBarLink
            // 
            this.ProgressBarLink.Location = new System.Drawing.Point(24, 398);
            this.ProgressBarLink.Name = "ProgressBarLink";
            this.ProgressBarLink.Size = new System.Drawing.Size(200, 20);
            this.ProgressBarLink.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.ProgressBarLink.TabIndex = 6;
            this.ProgressBarLink.Visible = false;
            // 
            // LabelProgress
            // 
            this.LabelProgress.AutoSize = true;
            this.LabelProgress.Location = new System.Drawing.Point(234, 402);
            this.LabelProgress.Name = "LabelProgress";
            this.LabelProgress.Size = new System.Drawing.Size(100, 13);
            this.LabelProgress.TabIndex = 7;
            this.LabelProgress.Visible = false;
            // 
            // ButtonConnect
            // 
            this.ButtonConnect.Enabled = false;
            this.ButtonConnect.Location = new System.Drawing.Point(468, 396);
            this.ButtonConnect.Name = "ButtonConnect";
            this.ButtonConnect.Size = new System.Drawing.Size(117, 25);
            this.ButtonConnect.TabIndex = 8;
            this.ButtonConnect.Text = "Connect";
            this.ButtonConnect.UseVisualStyleBackColor = true;
            this.ButtonConnect.Click += new System.EventHandler(this.ButtonConnect_Click);
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.Location = new System.Drawing.Point(604, 396);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(117, 25);
            this.ButtonCancel.TabIndex = 9;
            this.ButtonCancel.Text = "Cancel";
            this.ButtonCancel.UseVisualStyleBackColor = true;
            this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // ProjectSelectionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(745, 436);
            this.Controls.Add(this.ButtonCancel);
            this.Controls.Add(this.ButtonConnect);
            this.Controls.Add(this.LabelProgress);
            this.Controls.Add(this.ProgressBarLink);
            this.Controls.Add(this.GroupBoxProjects);
            this.Controls.Add(this.CheckBoxUnavailable);
            this.Controls.Add(this.TextBoxSearch);
            this.Controls.Add(this.ButtonChangeEnvironment);
            this.Controls.Add(this.LabelEnvironmentUrl);
            this.Controls.Add(this.LabelEnvironmentName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProjectSelectionForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select a Veltebex project";
            this.Load += new System.EventHandler(this.ProjectSelectionForm_Load);
            this.GroupBoxProjects.ResumeLayout(false);
            this.GroupBoxProjects.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label LabelEnvironmentName;
        private System.Windows.Forms.Label LabelEnvironmentUrl;
        private System.Windows.Forms.Button ButtonChangeEnvironment;
        private System.Windows.Forms.TextBox TextBoxSearch;
        private System.Windows.Forms.CheckBox CheckBoxUnavailable;
        private System.Windows.Forms.GroupBox GroupBoxProjects;
        private System.Windows.Forms.Label LabelLoading;
        private System.Windows.Forms.ListView ListViewProjects;
        private System.Windows.Forms.ColumnHeader ColumnName;
        private System.Windows.Forms.ColumnHeader ColumnDescription;
        private System.Windows.Forms.ColumnHeader ColumnLinkedTo;
        private System.Windows.Forms.ProgressBar ProgressBarLink;
        private System.Windows.Forms.Label LabelProgress;
        private System.Windows.Forms.Button ButtonConnect;
        private System.Windows.Forms.Button ButtonCancel;
    }
}

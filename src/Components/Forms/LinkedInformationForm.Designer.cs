namespace Veltebex.AddIn.Components.Forms
{
    partial class LinkedInformationForm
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
            this.LabelNotLinked = new System.Windows.Forms.Label();
            this.LabelProjectName = new System.Windows.Forms.Label();
            this.LabelProjectNameValue = new System.Windows.Forms.Label();
            this.LabelDescription = new System.Windows.Forms.Label();
            this.LabelDescriptionValue = new System.Windows.Forms.Label();
            this.LabelLastSyncDate = new System.Windows.Forms.Label();
            this.LabelLastSyncDateValue = new System.Windows.Forms.Label();
            this.LabelEnvironmentName = new System.Windows.Forms.Label();
            this.LabelEnvironmentNameValue = new System.Windows.Forms.Label();
            this.LabelVeltebexVersion = new System.Windows.Forms.Label();
            this.LabelVeltebexVersionValue = new System.Windows.Forms.Label();
            this.LabelCurrentUser = new System.Windows.Forms.Label();
            this.LabelCurrentUserValue = new System.Windows.Forms.Label();
            this.LabelProjectId = new System.Windows.Forms.Label();
            this.LabelProjectIdValue = new System.Windows.Forms.Label();
            this.ButtonClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // LabelNotLinked
            // 
            this.LabelNotLinked.AutoSize = true;
            this.LabelNotLinked.Visible = false;
            this.LabelNotLinked.Location = new System.Drawing.Point(24, 17);
            this.LabelNotLinked.Name = "LabelNotLinked";
            this.LabelNotLinked.Size = new System.Drawing.Size(233, 13);
            this.LabelNotLinked.TabIndex = 0;
            this.LabelNotLinked.Text = "This plan is not linked to a Veltebex project.";
            // 
            // LabelProjectName
            // 
            this.LabelProjectName.AutoSize = true;
            this.LabelProjectName.Location = new System.Drawing.Point(24, 17);
            this.LabelProjectName.Name = "LabelProjectName";
            this.LabelProjectName.Size = new System.Drawing.Size(100, 13);
            this.LabelProjectName.TabIndex = 1;
            this.LabelProjectName.Text = "Veltebex project:";
            // 
            // LabelProjectNameValue
            // 
            this.LabelProjectNameValue.AutoSize = true;
            this.LabelProjectNameValue.MaximumSize = new System.Drawing.Size(340, 40);
            this.LabelProjectNameValue.Location = new System.Drawing.Point(140, 17);
            this.LabelProjectNameValue.Name = "LabelProjectNameValue";
            this.LabelProjectNameValue.Size = new System.Drawing.Size(40, 13);
            this.LabelProjectNameValue.TabIndex = 2;
            this.LabelProjectNameValue.Text = "-";
            // 
            // LabelDescription
            // 
            this.LabelDescription.AutoSize = true;
            this.LabelDescription.Location = new System.Drawing.Point(24, 41);
            this.LabelDescription.Name = "LabelDescription";
            this.LabelDescription.Size = new System.Drawing.Size(100, 13);
            this.LabelDescription.TabIndex = 3;
            this.LabelDescription.Text = "Description:";
            // 
            // LabelDescriptionValue
            // 
            this.LabelDescriptionValue.AutoSize = true;
            this.LabelDescriptionValue.MaximumSize = new System.Drawing.Size(340, 40);
            this.LabelDescriptionValue.Location = new System.Drawing.Point(140, 41);
            this.LabelDescriptionValue.Name = "LabelDescriptionValue";
            this.LabelDescriptionValue.Size = new System.Drawing.Size(40, 13);
            this.LabelDescriptionValue.TabIndex = 4;
            this.LabelDescriptionValue.Text = "-";
            // 
            // LabelLastSyncDate
            // 
            this.LabelLastSyncDate.AutoSize = true;
            this.LabelLastSyncDate.Location = new System.Drawing.Point(24, 81);
            this.LabelLastSyncDate.Name = "LabelLastSyncDate";
            this.LabelLastSyncDate.Size = new System.Drawing.Size(100, 13);
            this.LabelLastSyncDate.TabIndex = 5;
            this.LabelLastSyncDate.Text = "Last sync date:";
            // 
            // LabelLastSyncDateValue
            // 
            this.LabelLastSyncDateValue.AutoSize = true;
            this.LabelLastSyncDateValue.MaximumSize = new System.Drawing.Size(340, 40);
            this.LabelLastSyncDateValue.Location = new System.Drawing.Point(140, 81);
            this.LabelLastSyncDateValue.Name = "LabelLastSyncDateValue";
            this.LabelLastSyncDateValue.Size = new System.Drawing.Size(40, 13);
            this.LabelLastSyncDateValue.TabIndex = 6;
            this.LabelLastSyncDateValue.Text = "-";
            // 
            // LabelEnvironmentName
            // 
            this.LabelEnvironmentName.AutoSize = true;
            this.LabelEnvironmentName.Location = new System.Drawing.Point(24, 105);
            this.LabelEnvironmentName.Name = "LabelEnvironmentName";
            this.LabelEnvironmentName.Size = new System.Drawing.Size(100, 13);
            this.LabelEnvironmentName.TabIndex = 7;
            this.LabelEnvironmentName.Text = "Environment:";
            // 
            // LabelEnvironmentNameValue
            // 
            this.LabelEnvironmentNameValue.AutoSize = true;
            this.LabelEnvironmentNameValue.MaximumSize = new System.Drawing.Size(340, 40);
            this.LabelEnvironmentNameValue.Location = new System.Drawing.Point(140, 105);
            this.LabelEnvironmentNameValue.Name = "LabelEnvironmentNameValue";
            this.LabelEnvironmentNameValue.Size = new System.Drawing.Size(40, 13);
            this.LabelEnvironmentNameValue.TabIndex = 8;
            this.LabelEnvironmentNameValue.Text = "-";
            // 
            // LabelVeltebexVersion
            // 
            this.LabelVeltebexVersion.AutoSize = true;
            this.LabelVeltebexVersion.Location = new System.Drawing.Point(24, 129);
            this.LabelVeltebexVersion.Name = "LabelVeltebexVersion";
            this.LabelVeltebexVersion.Size = new System.Drawing.Size(100, 13);
            this.LabelVeltebexVersion.TabIndex = 9;
            this.LabelVeltebexVersion.Text = "Veltebex version:";
            // 
            // LabelVeltebexVersionValue
            // 
            this.LabelVeltebexVersionValue.AutoSize = true;
            this.LabelVeltebexVersionValue.MaximumSize = new System.Drawing.Size(340, 40);
            this.LabelVeltebexVersionValue.Location = new System.Drawing.Point(140, 129);
            this.LabelVeltebexVersionValue.Name = "LabelVeltebexVersionValue";
            this.LabelVeltebexVersionValue.Size = new System.Drawing.Size(40, 13);
            this.LabelVeltebexVersionValue.TabIndex = 10;
            this.LabelVeltebexVersionValue.Text = "-";
            // 
            // LabelCurrentUser
            // 
            this.LabelCurrentUser.AutoSize = true;
            this.LabelCurrentUser.Location = new System.Drawing.Point(24, 153);
            this.LabelCurrentUser.Name = "LabelCurrentUser";
            this.LabelCurrentUser.Size = new System.Drawing.Size(100, 13);
            this.LabelCurrentUser.TabIndex = 11;
            this.LabelCurrentUser.Text = "Signed in as:";
            // 
            // LabelCurrentUserValue
            // 
            this.LabelCurrentUserValue.AutoSize = true;
            this.LabelCurrentUserValue.MaximumSize = new System.Drawing.Size(340, 40);
            this.LabelCurrentUserValue.Location = new System.Drawing.Point(140, 153);
            this.LabelCurrentUserValue.Name = "LabelCurrentUserValue";
            this.LabelCurrentUserValue.Size = new System.Drawing.Size(40, 13);
            this.LabelCurrentUserValue.TabIndex = 12;
            this.LabelCurrentUserValue.Text = "-";
            // 
            // LabelProjectId
            // 
            this.LabelProjectId.AutoSize = true;
            this.LabelProjectId.Location = new System.Drawing.Point(24, 177);
            this.LabelProjectId.Name = "LabelProjectId";
            this.LabelProjectId.Size = new System.Drawing.Size(100, 13);
            this.LabelProjectId.TabIndex = 13;
            this.LabelProjectId.Text = "Plan ProjectId:";
            // 
            // LabelProjectIdValue
            // 
            this.LabelProjectIdValue.AutoSize = true;
            this.LabelProjectIdValue.MaximumSize = new System.Drawing.Size(340, 40);
            this.LabelProjectIdValue.Location = new System.Drawing.Point(140, 177);
            this.LabelProjectIdValue.Name = "LabelProjectIdValue";
            this.LabelProjectIdValue.Size = new System.Drawing.Size(40, 13);
            this.LabelProjectIdValue.TabIndex = 14;
            this.LabelProjectIdValue.Text = "-";
            // 
            // ButtonClose
            // 
            this.ButtonClose.Location = new System.Drawing.Point(384, 209);
            this.ButtonClose.Name = "ButtonClose";
            this.ButtonClose.Size = new System.Drawing.Size(80, 25);
            this.ButtonClose.TabIndex = 15;
            this.ButtonClose.Text = "Close";
            this.ButtonClose.UseVisualStyleBackColor = true;
            this.ButtonClose.Click += new System.EventHandler(this.ButtonClose_Click);
            // 
            // LinkedInformationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(488, 246);
            this.Controls.Add(this.ButtonClose);
            this.Controls.Add(this.LabelProjectIdValue);
            this.Controls.Add(this.LabelProjectId);
            this.Controls.Add(this.LabelCurrentUserValue);
            this.Controls.Add(this.LabelCurrentUser);
            this.Controls.Add(this.LabelVeltebexVersionValue);
            this.Controls.Add(this.LabelVeltebexVersion);
            this.Controls.Add(this.LabelEnvironmentNameValue);
            this.Controls.Add(this.LabelEnvironmentName);
            this.Controls.Add(this.LabelLastSyncDateValue);
            this.Controls.Add(this.LabelLastSyncDate);
            this.Controls.Add(this.LabelDescriptionValue);
            this.Controls.Add(this.LabelDescription);
            this.Controls.Add(this.LabelProjectNameValue);
            this.Controls.Add(this.LabelProjectName);
            this.Controls.Add(this.LabelNotLinked);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LinkedInformationForm";
            this.Text = "Linked Information";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label LabelNotLinked;
        private System.Windows.Forms.Label LabelProjectName;
        private System.Windows.Forms.Label LabelProjectNameValue;
        private System.Windows.Forms.Label LabelDescription;
        private System.Windows.Forms.Label LabelDescriptionValue;
        private System.Windows.Forms.Label LabelLastSyncDate;
        private System.Windows.Forms.Label LabelLastSyncDateValue;
        private System.Windows.Forms.Label LabelEnvironmentName;
        private System.Windows.Forms.Label LabelEnvironmentNameValue;
        private System.Windows.Forms.Label LabelVeltebexVersion;
        private System.Windows.Forms.Label LabelVeltebexVersionValue;
        private System.Windows.Forms.Label LabelCurrentUser;
        private System.Windows.Forms.Label LabelCurrentUserValue;
        private System.Windows.Forms.Label LabelProjectId;
        private System.Windows.Forms.Label LabelProjectIdValue;
        private System.Windows.Forms.Button ButtonClose;
    }
}

namespace Veltebex.AddIn.Components.Forms
{
    partial class EnvironmentSelectionForm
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
            this.LabelTitle = new System.Windows.Forms.Label();
            this.ListViewEnvironments = new System.Windows.Forms.ListView();
            this.ColumnName = new System.Windows.Forms.ColumnHeader();
            this.ColumnUrl = new System.Windows.Forms.ColumnHeader();
            this.LabelEnvironmentState = new System.Windows.Forms.Label();
            this.ButtonNext = new System.Windows.Forms.Button();
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // LabelTitle
            // 
            this.LabelTitle.AutoSize = true;
            this.LabelTitle.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelTitle.Location = new System.Drawing.Point(24, 17);
            this.LabelTitle.Name = "LabelTitle";
            this.LabelTitle.Size = new System.Drawing.Size(240, 13);
            this.LabelTitle.TabIndex = 0;
            this.LabelTitle.Text = "Select the Veltebex environment to connect to.";
            // 
            // ListViewEnvironments
            // 
            this.ListViewEnvironments.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.ColumnName, this.ColumnUrl });
            this.ListViewEnvironments.FullRowSelect = true;
            this.ListViewEnvironments.HideSelection = false;
            this.ListViewEnvironments.Location = new System.Drawing.Point(24, 42);
            this.ListViewEnvironments.MultiSelect = false;
            this.ListViewEnvironments.Name = "ListViewEnvironments";
            this.ListViewEnvironments.Size = new System.Drawing.Size(537, 260);
            this.ListViewEnvironments.TabIndex = 1;
            this.ListViewEnvironments.View = System.Windows.Forms.View.Details;
            this.ListViewEnvironments.SelectedIndexChanged += new System.EventHandler(this.ListViewEnvironments_SelectedIndexChanged);
            // 
            // ColumnName
            // 
            this.ColumnName.Text = "Environment";
            this.ColumnName.Width = 200;
            // 
            // ColumnUrl
            // 
            this.ColumnUrl.Text = "URL";
            this.ColumnUrl.Width = 320;
            // 
            // LabelEnvironmentState
            // 
            this.LabelEnvironmentState.AutoSize = true;
            this.LabelEnvironmentState.Location = new System.Drawing.Point(36, 80);
            this.LabelEnvironmentState.Name = "LabelEnvironmentState";
            this.LabelEnvironmentState.Size = new System.Drawing.Size(120, 13);
            this.LabelEnvironmentState.TabIndex = 2;
            this.LabelEnvironmentState.Text = "Loading Environments...";
            // 
            // ButtonNext
            // 
            this.ButtonNext.Enabled = false;
            this.ButtonNext.Location = new System.Drawing.Point(308, 318);
            this.ButtonNext.Name = "ButtonNext";
            this.ButtonNext.Size = new System.Drawing.Size(117, 25);
            this.ButtonNext.TabIndex = 3;
            this.ButtonNext.Text = "Next";
            this.ButtonNext.UseVisualStyleBackColor = true;
            this.ButtonNext.Click += new System.EventHandler(this.ButtonNext_Click);
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.Location = new System.Drawing.Point(444, 318);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(117, 25);
            this.ButtonCancel.TabIndex = 4;
            this.ButtonCancel.Text = "Cancel";
            this.ButtonCancel.UseVisualStyleBackColor = true;
            this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // EnvironmentSelectionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 360);
            this.Controls.Add(this.LabelEnvironmentState);
            this.Controls.Add(this.ButtonCancel);
            this.Controls.Add(this.ButtonNext);
            this.Controls.Add(this.ListViewEnvironments);
            this.Controls.Add(this.LabelTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EnvironmentSelectionForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Connect to Veltebex";
            this.Load += new System.EventHandler(this.EnvironmentSelectionForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label LabelTitle;
        private System.Windows.Forms.ListView ListViewEnvironments;
        private System.Windows.Forms.ColumnHeader ColumnName;
        private System.Windows.Forms.ColumnHeader ColumnUrl;
        private System.Windows.Forms.Label LabelEnvironmentState;
        private System.Windows.Forms.Button ButtonNext;
        private System.Windows.Forms.Button ButtonCancel;
    }
}

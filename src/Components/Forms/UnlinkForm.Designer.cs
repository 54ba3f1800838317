namespace Veltebex.AddIn.Components.Forms
{
    partial class UnlinkForm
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
            this.LabelDescription = new System.Windows.Forms.Label();
            this.RadioButtonKeepTasks = new System.Windows.Forms.RadioButton();
            this.RadioButtonDeleteTasks = new System.Windows.Forms.RadioButton();
            this.ProgressBarUnlink = new System.Windows.Forms.ProgressBar();
            this.LabelProgress = new System.Windows.Forms.Label();
            this.ButtonUnlink = new System.Windows.Forms.Button();
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // LabelDescription
            // 
            this.LabelDescription.AutoSize = true;
            this.LabelDescription.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelDescription.Location = new System.Drawing.Point(24, 17);
            this.LabelDescription.Name = "LabelDescription";
            this.LabelDescription.Size = new System.Drawing.Size(300, 13);
            this.LabelDescription.TabIndex = 0;
            this.LabelDescription.Text = "Unlink this plan from its Veltebex project. The tasks published to Veltebex:";
            // 
            // RadioButtonKeepTasks
            // 
            this.RadioButtonKeepTasks.AutoSize = true;
            this.RadioButtonKeepTasks.Checked = true;
            this.RadioButtonKeepTasks.Location = new System.Drawing.Point(36, 44);
            this.RadioButtonKeepTasks.Name = "RadioButtonKeepTasks";
            this.RadioButtonKeepTasks.Size = new System.Drawing.Size(200, 17);
            this.RadioButtonKeepTasks.TabIndex = 1;
            this.RadioButtonKeepTasks.TabStop = true;
            this.RadioButtonKeepTasks.Text = "Keep them in Veltebex";
            this.RadioButtonKeepTasks.UseVisualStyleBackColor = true;
            // 
            // RadioButtonDeleteTasks
            // 
            this.RadioButtonDeleteTasks.AutoSize = true;
            this.RadioButtonDeleteTasks.Location = new System.Drawing.Point(36, 68);
            this.RadioButtonDeleteTasks.Name = "RadioButtonDeleteTasks";
            this.RadioButtonDeleteTasks.Size = new System.Drawing.Size(200, 17);
            this.RadioButtonDeleteTasks.TabIndex = 2;
            this.RadioButtonDeleteTasks.Text = "Delete them from Veltebex";
            this.RadioButtonDeleteTasks.UseVisualStyleBackColor = true;
            // 
            // ProgressBarUnlink
            // 
            this.ProgressBarUnlink.Location = new System.Drawing.Point(24, 100);
            this.ProgressBarUnlink.Name = "ProgressBarUnlink";
            this.ProgressBarUnlink.Size = new System.Drawing.Size(417, 16);
            this.ProgressBarUnlink.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.ProgressBarUnlink.TabIndex = 3;
            this.ProgressBarUnlink.Visible = false;
            // 
            // LabelProgress
            // 
            this.LabelProgress.Location = new System.Drawing.Point(24, 122);
            this.LabelProgress.Name = "LabelProgress";
            this.LabelProgress.Size = new System.Drawing.Size(417, 30);
            this.LabelProgress.TabIndex = 4;
            this.LabelProgress.Visible = false;
            // 
            // ButtonUnlink
            // 
            this.ButtonUnlink.Location = new System.Drawing.Point(188, 160);
            this.ButtonUnlink.Name = "ButtonUnlink";
            this.ButtonUnlink.Size = new System.Drawing.Size(117, 25);
            this.ButtonUnlink.TabIndex = 5;
            this.ButtonUnlink.Text = "Unlink";
            this.ButtonUnlink.UseVisualStyleBackColor = true;
            this.ButtonUnlink.Click += new System.EventHandler(this.ButtonUnlink_Click);
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.Location = new System.Drawing.Point(324, 160);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(117, 25);
            this.ButtonCancel.TabIndex = 6;
            this.ButtonCancel.Text = "Cancel";
            this.ButtonCancel.UseVisualStyleBackColor = true;
            this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // UnlinkForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(465, 200);
            this.Controls.Add(this.ButtonCancel);
            this.Controls.Add(this.ButtonUnlink);
            this.Controls.Add(this.LabelProgress);
            this.Controls.Add(this.ProgressBarUnlink);
            this.Controls.Add(this.RadioButtonDeleteTasks);
            this.Controls.Add(this.RadioButtonKeepTasks);
            this.Controls.Add(this.LabelDescription);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UnlinkForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Disconnect from Veltebex";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label LabelDescription;
        private System.Windows.Forms.RadioButton RadioButtonKeepTasks;
        private System.Windows.Forms.RadioButton RadioButtonDeleteTasks;
        private System.Windows.Forms.ProgressBar ProgressBarUnlink;
        private System.Windows.Forms.Label LabelProgress;
        private System.Windows.Forms.Button ButtonUnlink;
        private System.Windows.Forms.Button ButtonCancel;
    }
}

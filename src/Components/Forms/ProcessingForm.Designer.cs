namespace Veltebex.AddIn.Components.Forms
{
    partial class ProcessingForm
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
            System.ComponentModel.ComponentResourceManager resources = new Veltebex.AddIn.Utils.CustomComponentResourceManager(typeof(ProcessingForm), "ProcessingForm");
            this.ListViewTasks = new System.Windows.Forms.ListView();
            this.ColumnTask = new System.Windows.Forms.ColumnHeader();
            this.ColumnStatus = new System.Windows.Forms.ColumnHeader();
            this.LabelTask = new System.Windows.Forms.Label();
            this.ProgressBarTask = new System.Windows.Forms.ProgressBar();
            this.LabelOverall = new System.Windows.Forms.Label();
            this.ProgressBarOverall = new System.Windows.Forms.ProgressBar();
            this.LabelWarning = new System.Windows.Forms.Label();
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.ButtonClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // ListViewTasks
            // 
            this.ListViewTasks.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ColumnTask,
            this.ColumnStatus});
            this.ListViewTasks.FullRowSelect = true;
            this.ListViewTasks.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.ListViewTasks.HideSelection = false;
            this.ListViewTasks.Location = new System.Drawing.Point(24, 17);
            this.ListViewTasks.MultiSelect = false;
            this.ListViewTasks.Name = "ListViewTasks";
            this.ListViewTasks.Size = new System.Drawing.Size(737, 250);
            this.ListViewTasks.TabIndex = 0;
            this.ListViewTasks.UseCompatibleStateImageBehavior = false;
            this.ListViewTasks.View = System.Windows.Forms.View.Details;
            // 
            // ColumnTask
            // 
            this.ColumnTask.Text = "Process";
            this.ColumnTask.Width = 420;
            // 
            // ColumnStatus
            // 
            this.ColumnStatus.Text = "Status";
            this.ColumnStatus.Width = 300;
            // 
            // LabelTask
            // 
            this.LabelTask.AutoEllipsis = true;
            this.LabelTask.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelTask.Location = new System.Drawing.Point(24, 278);
            this.LabelTask.Name = "LabelTask";
            this.LabelTask.Size = new System.Drawing.Size(737, 13);
            this.LabelTask.TabIndex = 1;
            this.LabelTask.Text = "Current process";
            // 
            // ProgressBarTask
            // 
            this.ProgressBarTask.Location = new System.Drawing.Point(24, 294);
            this.ProgressBarTask.Name = "ProgressBarTask";
            this.ProgressBarTask.Size = new System.Drawing.Size(737, 18);
            this.ProgressBarTask.TabIndex = 2;
            // 
            // LabelOverall
            // 
            this.LabelOverall.AutoSize = true;
            this.LabelOverall.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelOverall.Location = new System.Drawing.Point(24, 322);
            this.LabelOverall.Name = "LabelOverall";
            this.LabelOverall.Size = new System.Drawing.Size(87, 13);
            this.LabelOverall.TabIndex = 3;
            this.LabelOverall.Text = "Overall progress";
            // 
            // ProgressBarOverall
            // 
            this.ProgressBarOverall.Location = new System.Drawing.Point(24, 338);
            this.ProgressBarOverall.Name = "ProgressBarOverall";
            this.ProgressBarOverall.Size = new System.Drawing.Size(737, 18);
            this.ProgressBarOverall.TabIndex = 4;
            // 
            // LabelWarning
            // 
            this.LabelWarning.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelWarning.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(131)))), ((int)(((byte)(20)))), ((int)(((byte)(14)))));
            this.LabelWarning.Location = new System.Drawing.Point(24, 368);
            this.LabelWarning.Name = "LabelWarning";
            this.LabelWarning.Size = new System.Drawing.Size(470, 30);
            this.LabelWarning.TabIndex = 5;
            this.LabelWarning.Text = "This project has more than 300 tasks, publishing may take several minutes.";
            this.LabelWarning.Visible = false;
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.Location = new System.Drawing.Point(508, 368);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(117, 25);
            this.ButtonCancel.TabIndex = 6;
            this.ButtonCancel.Text = "Cancel";
            this.ButtonCancel.UseVisualStyleBackColor = true;
            this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // ButtonClose
            // 
            this.ButtonClose.Enabled = false;
            this.ButtonClose.Location = new System.Drawing.Point(644, 368);
            this.ButtonClose.Name = "ButtonClose";
            this.ButtonClose.Size = new System.Drawing.Size(117, 25);
            this.ButtonClose.TabIndex = 7;
            this.ButtonClose.Text = "Close";
            this.ButtonClose.UseVisualStyleBackColor = true;
            this.ButtonClose.Click += new System.EventHandler(this.ButtonClose_Click);
            // 
            // ProcessingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 414);
            this.Controls.Add(this.ButtonClose);
            this.Controls.Add(this.ButtonCancel);
            this.Controls.Add(this.LabelWarning);
            this.Controls.Add(this.ProgressBarOverall);
            this.Controls.Add(this.LabelOverall);
            this.Controls.Add(this.ProgressBarTask);
            this.Controls.Add(this.LabelTask);
            this.Controls.Add(this.ListViewTasks);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProcessingForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Publish to Veltebex";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ProcessingForm_FormClosing);
            this.Shown += new System.EventHandler(this.ProcessingForm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ListView ListViewTasks;
        private System.Windows.Forms.ColumnHeader ColumnTask;
        private System.Windows.Forms.ColumnHeader ColumnStatus;
        private System.Windows.Forms.Label LabelTask;
        private System.Windows.Forms.ProgressBar ProgressBarTask;
        private System.Windows.Forms.Label LabelOverall;
        private System.Windows.Forms.ProgressBar ProgressBarOverall;
        private System.Windows.Forms.Label LabelWarning;
        private System.Windows.Forms.Button ButtonCancel;
        private System.Windows.Forms.Button ButtonClose;
    }
}

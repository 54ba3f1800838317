namespace Veltebex.AddIn.Components.Forms
{
    partial class TimesheetActualsImportForm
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
            this.TreeViewPeriods = new Veltebex.AddIn.Components.Controls.TriStateTreeView();
            this.ListViewTimesheets = new System.Windows.Forms.ListView();
            this.ColumnTask = new System.Windows.Forms.ColumnHeader();
            this.ColumnResource = new System.Windows.Forms.ColumnHeader();
            this.ColumnTotal = new System.Windows.Forms.ColumnHeader();
            this.ColumnCompleted = new System.Windows.Forms.ColumnHeader();
            this.ColumnChange = new System.Windows.Forms.ColumnHeader();
            this.ColumnRemaining = new System.Windows.Forms.ColumnHeader();
            this.ColumnPeriod = new System.Windows.Forms.ColumnHeader();
            this.ColumnNote = new System.Windows.Forms.ColumnHeader();
            this.ProgressBarLoading = new System.Windows.Forms.ProgressBar();
            this.LabelProgress = new System.Windows.Forms.Label();
            this.ButtonApply = new System.Windows.Forms.Button();
            this.ButtonClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // TreeViewPeriods
            // 
            this.TreeViewPeriods.HideSelection = false;
            this.TreeViewPeriods.Location = new System.Drawing.Point(12, 12);
            this.TreeViewPeriods.Name = "TreeViewPeriods";
            this.TreeViewPeriods.Size = new System.Drawing.Size(240, 400);
            this.TreeViewPeriods.TabIndex = 0;
            this.TreeViewPeriods.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.TreeViewPeriods_AfterCheck);
            this.TreeViewPeriods.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.TreeViewPeriods_AfterSelect);
            // 
            // ListViewTimesheets
            // 
            this.ListViewTimesheets.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ColumnTask,
            this.ColumnResource,
            this.ColumnTotal,
            this.ColumnCompleted,
            this.ColumnChange,
            this.ColumnRemaining,
            this.ColumnPeriod,
            this.ColumnNote});
            this.ListViewTimesheets.FullRowSelect = true;
            this.ListViewTimesheets.HideSelection = false;
            this.ListViewTimesheets.Location = new System.Drawing.Point(264, 12);
            this.ListViewTimesheets.Name = "ListViewTimesheets";
            this.ListViewTimesheets.Size = new System.Drawing.Size(708, 400);
            this.ListViewTimesheets.TabIndex = 1;
            this.ListViewTimesheets.UseCompatibleStateImageBehavior = false;
            this.ListViewTimesheets.View = System.Windows.Forms.View.Details;
            // 
            // ColumnTask
            // 
            this.ColumnTask.Text = "Task";
            this.ColumnTask.Width = 150;
            // 
            // ColumnResource
            // 
            this.ColumnResource.Text = "Resource";
            this.ColumnResource.Width = 110;
            // 
            // ColumnTotal
            // 
            this.ColumnTotal.Text = "Total";
            this.ColumnTotal.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // ColumnCompleted
            // 
            this.ColumnCompleted.Text = "Completed";
            this.ColumnCompleted.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.ColumnCompleted.Width = 70;
            // 
            // ColumnChange
            // 
            this.ColumnChange.Text = "Change";
            this.ColumnChange.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // ColumnRemaining
            // 
            this.ColumnRemaining.Text = "Remaining";
            this.ColumnRemaining.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.ColumnRemaining.Width = 70;
            // 
            // ColumnPeriod
            // 
            this.ColumnPeriod.Text = "Period";
            this.ColumnPeriod.Width = 90;
            // 
            // ColumnNote
            // 
            this.ColumnNote.Text = "Note";
            this.ColumnNote.Width = 200;
            // 
            // ProgressBarLoading
            // 
            this.ProgressBarLoading.Location = new System.Drawing.Point(12, 426);
            this.ProgressBarLoading.MarqueeAnimationSpeed = 30;
            this.ProgressBarLoading.Name = "ProgressBarLoading";
            this.ProgressBarLoading.Size = new System.Drawing.Size(160, 20);
            this.ProgressBarLoading.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.ProgressBarLoading.TabIndex = 2;
            this.ProgressBarLoading.Visible = false;
            // 
            // LabelProgress
            // 
            this.LabelProgress.AutoEllipsis = true;
            this.LabelProgress.Location = new System.Drawing.Point(180, 429);
            this.LabelProgress.Name = "LabelProgress";
            this.LabelProgress.Size = new System.Drawing.Size(540, 13);
            this.LabelProgress.TabIndex = 3;
            this.LabelProgress.Visible = false;
            // 
            // ButtonApply
            // 
            this.ButtonApply.Enabled = false;
            this.ButtonApply.Location = new System.Drawing.Point(736, 424);
            this.ButtonApply.Name = "ButtonApply";
            this.ButtonApply.Size = new System.Drawing.Size(117, 25);
            this.ButtonApply.TabIndex = 4;
            this.ButtonApply.Text = "Apply";
            this.ButtonApply.UseVisualStyleBackColor = true;
            this.ButtonApply.Click += new System.EventHandler(this.ButtonApply_Click);
            // 
            // ButtonClose
            // 
            this.ButtonClose.Location = new System.Drawing.Point(855, 424);
            this.ButtonClose.Name = "ButtonClose";
            this.ButtonClose.Size = new System.Drawing.Size(117, 25);
            this.ButtonClose.TabIndex = 5;
            this.ButtonClose.Text = "Close";
            this.ButtonClose.UseVisualStyleBackColor = true;
            this.ButtonClose.Click += new System.EventHandler(this.ButtonClose_Click);
            // 
            // TimesheetActualsImportForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(984, 461);
            this.Controls.Add(this.ButtonClose);
            this.Controls.Add(this.ButtonApply);
            this.Controls.Add(this.LabelProgress);
            this.Controls.Add(this.ProgressBarLoading);
            this.Controls.Add(this.ListViewTimesheets);
            this.Controls.Add(this.TreeViewPeriods);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TimesheetActualsImportForm";
            this.Text = "Import Actuals";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TimesheetActualsImportForm_FormClosing);
            this.Load += new System.EventHandler(this.TimesheetActualsImportForm_Load);
            this.ResumeLayout(false);
        }

        private Veltebex.AddIn.Components.Controls.TriStateTreeView TreeViewPeriods;
        private System.Windows.Forms.ListView ListViewTimesheets;
        private System.Windows.Forms.ColumnHeader ColumnTask;
        private System.Windows.Forms.ColumnHeader ColumnResource;
        private System.Windows.Forms.ColumnHeader ColumnTotal;
        private System.Windows.Forms.ColumnHeader ColumnCompleted;
        private System.Windows.Forms.ColumnHeader ColumnChange;
        private System.Windows.Forms.ColumnHeader ColumnRemaining;
        private System.Windows.Forms.ColumnHeader ColumnPeriod;
        private System.Windows.Forms.ColumnHeader ColumnNote;
        private System.Windows.Forms.ProgressBar ProgressBarLoading;
        private System.Windows.Forms.Label LabelProgress;
        private System.Windows.Forms.Button ButtonApply;
        private System.Windows.Forms.Button ButtonClose;
    }
}

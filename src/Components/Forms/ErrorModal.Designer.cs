namespace Veltebex.AddIn.Components.Forms
{
    partial class ErrorModal<T>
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
            System.ComponentModel.ComponentResourceManager resources = new Veltebex.AddIn.Utils.CustomComponentResourceManager(typeof(ErrorModal<T>), "ErrorModal");
            this.LabelTitle = new System.Windows.Forms.Label();
            this.LabelDescription = new System.Windows.Forms.Label();
            this.DataGridViewErrors = new System.Windows.Forms.DataGridView();
            this.LabelNote = new System.Windows.Forms.Label();
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.ButtonContinue = new System.Windows.Forms.Button();
            this.LinkLabelDownload = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.DataGridViewErrors)).BeginInit();
            this.SuspendLayout();
            // 
            // LabelTitle
            // 
            this.LabelTitle.AutoSize = true;
            this.LabelTitle.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelTitle.Location = new System.Drawing.Point(24, 25);
            this.LabelTitle.MaximumSize = new System.Drawing.Size(700, 24);
            this.LabelTitle.Name = "LabelTitle";
            this.LabelTitle.Size = new System.Drawing.Size(129, 13);
            this.LabelTitle.TabIndex = 0;
            this.LabelTitle.Text = "Title Text To Be Replaced";
            this.LabelTitle.Visible = false;
            // 
            // LabelDescription
            // 
            this.LabelDescription.AutoSize = true;
            this.LabelDescription.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelDescription.Location = new System.Drawing.Point(24, 17);
            this.LabelDescription.MaximumSize = new System.Drawing.Size(750, 40);
            this.LabelDescription.Name = "LabelDescription";
            this.LabelDescription.Size = new System.Drawing.Size(162, 26);
            this.LabelDescription.TabIndex = 1;
            this.LabelDescription.Text = "Description Text To Be Replaced\r\nSecond Line";
            // 
            // DataGridViewErrors
            // 
            this.DataGridViewErrors.AllowUserToAddRows = false;
            this.DataGridViewErrors.AllowUserToDeleteRows = false;
            this.DataGridViewErrors.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DataGridViewErrors.Location = new System.Drawing.Point(24, 60);
            this.DataGridViewErrors.Name = "DataGridViewErrors";
            this.DataGridViewErrors.ReadOnly = true;
            this.DataGridViewErrors.RowHeadersVisible = false;
            this.DataGridViewErrors.Size = new System.Drawing.Size(737, 281);
            this.DataGridViewErrors.TabIndex = 2;
            // 
            // LabelNote
            // 
            this.LabelNote.AutoSize = true;
            this.LabelNote.Location = new System.Drawing.Point(24, 368);
            this.LabelNote.Name = "LabelNote";
            this.LabelNote.Size = new System.Drawing.Size(132, 13);
            this.LabelNote.TabIndex = 3;
            this.LabelNote.Text = "Note Text To be Replaced";
            this.LabelNote.Visible = false;
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.Location = new System.Drawing.Point(644, 368);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(117, 25);
            this.ButtonCancel.TabIndex = 4;
            this.ButtonCancel.Text = "Cancel";
            this.ButtonCancel.UseVisualStyleBackColor = true;
            this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // ButtonContinue
            // 
            this.ButtonContinue.Location = new System.Drawing.Point(508, 368);
            this.ButtonContinue.Name = "ButtonContinue";
            this.ButtonContinue.Size = new System.Drawing.Size(117, 25);
            this.ButtonContinue.TabIndex = 5;
            this.ButtonContinue.Text = "Continue";
            this.ButtonContinue.UseVisualStyleBackColor = true;
            this.ButtonContinue.Click += new System.EventHandler(this.ButtonContinue_Click);
            // 
            // LinkLabelDownload
            // 
            this.LinkLabelDownload.AutoSize = true;
            this.LinkLabelDownload.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LinkLabelDownload.Location = new System.Drawing.Point(24, 368);
            this.LinkLabelDownload.Name = "LinkLabelDownload";
            this.LinkLabelDownload.Size = new System.Drawing.Size(134, 13);
            this.LinkLabelDownload.TabIndex = 6;
            this.LinkLabelDownload.TabStop = true;
            this.LinkLabelDownload.Text = "Download Tasks List (.csv)";
            this.LinkLabelDownload.Click += new System.EventHandler(this.LinkLabelDownload_Click);
            // 
            // ErrorModal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 414);
            this.Controls.Add(this.LinkLabelDownload);
            this.Controls.Add(this.ButtonContinue);
            this.Controls.Add(this.ButtonCancel);
            this.Controls.Add(this.LabelNote);
            this.Controls.Add(this.DataGridViewErrors);
            this.Controls.Add(this.LabelDescription);
            this.Controls.Add(this.LabelTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ErrorModal";
            this.Text = "Error Modal";
            this.Load += new System.EventHandler(this.ErrorModal_Load);
            ((System.ComponentModel.ISupportInitialize)(this.DataGridViewErrors)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label LabelTitle;
        private System.Windows.Forms.Label LabelDescription;
        private System.Windows.Forms.DataGridView DataGridViewErrors;
        private System.Windows.Forms.Label LabelNote;
        private System.Windows.Forms.Button ButtonCancel;
        private System.Windows.Forms.Button ButtonContinue;
        private System.Windows.Forms.LinkLabel LinkLabelDownload;
    }
}

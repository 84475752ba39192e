namespace AutoUpdate
{
    partial class frmMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.txtLog = new System.Windows.Forms.TextBox();
            this.PBDownload = new System.Windows.Forms.ProgressBar();
            this.lblStatus = new System.Windows.Forms.Label();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.cmdStartWebcafe = new System.Windows.Forms.Button();
            this.cmdApplyUpdate = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // txtLog
            // 
            this.txtLog.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtLog.Location = new System.Drawing.Point(30, 79);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtLog.Size = new System.Drawing.Size(510, 185);
            this.txtLog.TabIndex = 1;
            // 
            // PBDownload
            // 
            this.PBDownload.Location = new System.Drawing.Point(30, 51);
            this.PBDownload.Name = "PBDownload";
            this.PBDownload.Size = new System.Drawing.Size(439, 21);
            this.PBDownload.TabIndex = 2;
            this.PBDownload.Visible = false;
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStatus.Location = new System.Drawing.Point(27, 26);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(17, 14);
            this.lblStatus.TabIndex = 3;
            this.lblStatus.Text = "#";
            // 
            // cmdCancel
            // 
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdCancel.Location = new System.Drawing.Point(475, 49);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(65, 24);
            this.cmdCancel.TabIndex = 4;
            this.cmdCancel.Text = "Close";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // cmdStartWebcafe
            // 
            this.cmdStartWebcafe.Enabled = false;
            this.cmdStartWebcafe.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdStartWebcafe.Location = new System.Drawing.Point(30, 270);
            this.cmdStartWebcafe.Name = "cmdStartWebcafe";
            this.cmdStartWebcafe.Size = new System.Drawing.Size(182, 29);
            this.cmdStartWebcafe.TabIndex = 5;
            this.cmdStartWebcafe.Text = "Start Webcafe Server";
            this.cmdStartWebcafe.UseVisualStyleBackColor = true;
            this.cmdStartWebcafe.Click += new System.EventHandler(this.cmdStartWebcafe_Click);
            // 
            // cmdApplyUpdate
            // 
            this.cmdApplyUpdate.Enabled = false;
            this.cmdApplyUpdate.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdApplyUpdate.Location = new System.Drawing.Point(427, 267);
            this.cmdApplyUpdate.Name = "cmdApplyUpdate";
            this.cmdApplyUpdate.Size = new System.Drawing.Size(113, 29);
            this.cmdApplyUpdate.TabIndex = 6;
            this.cmdApplyUpdate.Text = "Apply Update";
            this.cmdApplyUpdate.UseVisualStyleBackColor = true;
            this.cmdApplyUpdate.Visible = false;
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(561, 308);
            this.Controls.Add(this.cmdApplyUpdate);
            this.Controls.Add(this.cmdStartWebcafe);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.PBDownload);
            this.Controls.Add(this.txtLog);
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Webcafe V3 Update";
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox txtLog;
        private System.Windows.Forms.ProgressBar PBDownload;
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.Button cmdStartWebcafe;
        private System.Windows.Forms.Button cmdApplyUpdate;
        public System.Windows.Forms.Label lblStatus;
    }
}

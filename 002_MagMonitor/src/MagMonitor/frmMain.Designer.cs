namespace MagMonitor
{
    partial class frmMain
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.TextBox txtPort;
        private System.Windows.Forms.Label lblFile;
        private System.Windows.Forms.TextBox txtFile;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnRawData;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Timer tmrReadings;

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
            this.lblPort = new System.Windows.Forms.Label();
            this.txtPort = new System.Windows.Forms.TextBox();
            this.lblFile = new System.Windows.Forms.Label();
            this.txtFile = new System.Windows.Forms.TextBox();
            this.btnStart = new System.Windows.Forms.Button();
            this.btnRawData = new System.Windows.Forms.Button();
            this.lblStatus = new System.Windows.Forms.Label();
            this.tmrReadings = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lblPort
            // 
            this.lblPort.Location = new System.Drawing.Point(12, 15);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(60, 13);
            this.lblPort.Text = "Port:";
            // 
            // txtPort
            // 
            this.txtPort.Location = new System.Drawing.Point(78, 12);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new System.Drawing.Size(270, 20);
            this.txtPort.TabIndex = 0;
            // 
            // lblFile
            // 
            this.lblFile.Location = new System.Drawing.Point(12, 41);
            this.lblFile.Name = "lblFile";
            this.lblFile.Size = new System.Drawing.Size(60, 13);
            this.lblFile.Text = "Data file:";
            // 
            // txtFile
            // 
            this.txtFile.Location = new System.Drawing.Point(78, 38);
            this.txtFile.Name = "txtFile";
            this.txtFile.Size = new System.Drawing.Size(270, 20);
            this.txtFile.TabIndex = 1;
            this.txtFile.Text = "mag_<sn>_<dt>.txt";
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(78, 64);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(75, 23);
            this.btnStart.TabIndex = 2;
            this.btnStart.Text = "Start";
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnRawData
            // 
            this.btnRawData.Location = new System.Drawing.Point(159, 64);
            this.btnRawData.Name = "btnRawData";
            this.btnRawData.Size = new System.Drawing.Size(75, 23);
            this.btnRawData.TabIndex = 3;
            this.btnRawData.Text = "Raw Data";
            this.btnRawData.Click += new System.EventHandler(this.btnRawData_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(12, 96);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(336, 40);
            // 
            // tmrReadings
            // 
            this.tmrReadings.Interval = 250;
            this.tmrReadings.Tick += new System.EventHandler(this.tmrReadings_Tick);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(360, 145);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.txtPort);
            this.Controls.Add(this.lblFile);
            this.Controls.Add(this.txtFile);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.btnRawData);
            this.Controls.Add(this.lblStatus);
            this.Name = "frmMain";
            this.Text = "MagMonitor";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.Validating += new System.ComponentModel.CancelEventHandler(this.frmMain_Validating);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

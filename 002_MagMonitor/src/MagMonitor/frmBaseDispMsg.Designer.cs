namespace MagMonitor
{
    partial class frmBaseDispMsg
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox txtDiag;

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
            this.txtDiag = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // txtDiag
            // 
            this.txtDiag.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtDiag.Location = new System.Drawing.Point(0, 0);
            this.txtDiag.Multiline = true;
            this.txtDiag.Name = "txtDiag";
            this.txtDiag.ReadOnly = true;
            this.txtDiag.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtDiag.Size = new System.Drawing.Size(387, 390);
            this.txtDiag.TabIndex = 1;
            // 
            // frmBaseDispMsg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(387, 390);
            this.Controls.Add(this.txtDiag);
            this.Name = "frmBaseDispMsg";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

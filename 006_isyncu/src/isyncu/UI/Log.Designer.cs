namespace isyncu.UI
{
    partial class Log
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
            this.components = new System.ComponentModel.Container();
            this.tlog = new System.Windows.Forms.TextBox();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // tlog
            // 
            this.tlog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlog.Multiline = true;
            this.tlog.Name = "tlog";
            this.tlog.ReadOnly = true;
            this.tlog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tlog.TabIndex = 0;
            // 
            // timer
            // 
            this.timer.Enabled = true;
            this.timer.Interval = 1000;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // Log
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(600, 350);
            this.Controls.Add(this.tlog);
            this.Name = "Log";
            this.Text = "Debug Log";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.TextBox tlog;
        private System.Windows.Forms.Timer timer;
    }
}

namespace isyncu.UI
{
    partial class LogFile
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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tlog = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // tlog
            // 
            this.tlog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlog.Location = new System.Drawing.Point(0, 0);
            this.tlog.Multiline = true;
            this.tlog.Name = "tlog";
            this.tlog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tlog.Size = new System.Drawing.Size(555, 328);
            this.tlog.TabIndex = 0;
            this.tlog.TextChanged += new System.EventHandler(this.tlog_TextChanged);
            // 
            // LogFile
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(555, 328);
            this.Controls.Add(this.tlog);
            this.Name = "LogFile";
            this.Text = "LogFile";
            this.Load += new System.EventHandler(this.LogFile_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox tlog;
    }
}

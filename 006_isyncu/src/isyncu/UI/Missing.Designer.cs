namespace isyncu.UI
{
    partial class Missing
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
            this.label1 = new System.Windows.Forms.Label();
            this.redownload = new System.Windows.Forms.Button();
            this.erase_all = new System.Windows.Forms.Button();
            this.shutdown = new System.Windows.Forms.Button();
            this.l_path = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(40, 29);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(212, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Local path missing? Please specify action...";
            // 
            // redownload
            // 
            this.redownload.BackColor = System.Drawing.Color.Lime;
            this.redownload.Location = new System.Drawing.Point(43, 102);
            this.redownload.Name = "redownload";
            this.redownload.Size = new System.Drawing.Size(185, 23);
            this.redownload.TabIndex = 1;
            this.redownload.Text = "Redownload All Files";
            this.redownload.UseVisualStyleBackColor = false;
            this.redownload.Click += new System.EventHandler(this.redownload_Click);
            // 
            // erase_all
            // 
            this.erase_all.Location = new System.Drawing.Point(43, 141);
            this.erase_all.Name = "erase_all";
            this.erase_all.Size = new System.Drawing.Size(185, 23);
            this.erase_all.TabIndex = 2;
            this.erase_all.Text = "Erase all files upstream";
            this.erase_all.UseVisualStyleBackColor = true;
            this.erase_all.Click += new System.EventHandler(this.erase_all_Click);
            // 
            // shutdown
            // 
            this.shutdown.Location = new System.Drawing.Point(43, 182);
            this.shutdown.Name = "shutdown";
            this.shutdown.Size = new System.Drawing.Size(185, 23);
            this.shutdown.TabIndex = 3;
            this.shutdown.Text = "Stop/Shutdown";
            this.shutdown.UseVisualStyleBackColor = true;
            this.shutdown.Click += new System.EventHandler(this.shutdown_Click);
            // 
            // l_path
            // 
            this.l_path.AutoSize = true;
            this.l_path.Location = new System.Drawing.Point(68, 64);
            this.l_path.Name = "l_path";
            this.l_path.Size = new System.Drawing.Size(53, 13);
            this.l_path.TabIndex = 4;
            this.l_path.Text = "local path";
            // 
            // Missing
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.l_path);
            this.Controls.Add(this.shutdown);
            this.Controls.Add(this.erase_all);
            this.Controls.Add(this.redownload);
            this.Controls.Add(this.label1);
            this.Name = "Missing";
            this.Text = "Missing";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button redownload;
        private System.Windows.Forms.Button erase_all;
        private System.Windows.Forms.Button shutdown;
        private System.Windows.Forms.Label l_path;
    }
}

namespace isyncu.UI
{
    partial class Config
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
            this.c_autosync_off = new System.Windows.Forms.CheckBox();
            this.c_automodify = new System.Windows.Forms.CheckBox();
            this.c_bad_modified = new System.Windows.Forms.CheckBox();
            this.save = new System.Windows.Forms.Button();
            this.cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // c_autosync_off
            // 
            this.c_autosync_off.AutoSize = true;
            this.c_autosync_off.Location = new System.Drawing.Point(12, 12);
            this.c_autosync_off.Name = "c_autosync_off";
            this.c_autosync_off.TabIndex = 0;
            this.c_autosync_off.Text = "Turn off automatic syncing (only Sync Now syncs)";
            // 
            // c_automodify
            // 
            this.c_automodify.AutoSize = true;
            this.c_automodify.Location = new System.Drawing.Point(12, 38);
            this.c_automodify.Name = "c_automodify";
            this.c_automodify.TabIndex = 1;
            this.c_automodify.Text = "Delete local files removed on the server without asking";
            // 
            // c_bad_modified
            // 
            this.c_bad_modified.AutoSize = true;
            this.c_bad_modified.Location = new System.Drawing.Point(12, 64);
            this.c_bad_modified.Name = "c_bad_modified";
            this.c_bad_modified.TabIndex = 2;
            this.c_bad_modified.Text = "Server cannot set file dates (store them as xgetlastmodified)";
            // 
            // save
            // 
            this.save.Location = new System.Drawing.Point(256, 100);
            this.save.Name = "save";
            this.save.Size = new System.Drawing.Size(75, 23);
            this.save.TabIndex = 3;
            this.save.Text = "Save";
            this.save.UseVisualStyleBackColor = true;
            this.save.Click += new System.EventHandler(this.save_Click);
            // 
            // cancel
            // 
            this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel.Location = new System.Drawing.Point(337, 100);
            this.cancel.Name = "cancel";
            this.cancel.Size = new System.Drawing.Size(75, 23);
            this.cancel.TabIndex = 4;
            this.cancel.Text = "Cancel";
            this.cancel.UseVisualStyleBackColor = true;
            // 
            // Config
            // 
            this.AcceptButton = this.save;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancel;
            this.ClientSize = new System.Drawing.Size(424, 135);
            this.Controls.Add(this.c_autosync_off);
            this.Controls.Add(this.c_automodify);
            this.Controls.Add(this.c_bad_modified);
            this.Controls.Add(this.save);
            this.Controls.Add(this.cancel);
            this.Name = "Config";
            this.Text = "Settings";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.CheckBox c_autosync_off;
        private System.Windows.Forms.CheckBox c_automodify;
        private System.Windows.Forms.CheckBox c_bad_modified;
        private System.Windows.Forms.Button save;
        private System.Windows.Forms.Button cancel;
    }
}

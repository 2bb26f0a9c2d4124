namespace isyncu.UI
{
    partial class AddWebdav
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
            this.l_url = new System.Windows.Forms.Label();
            this.t_url = new System.Windows.Forms.TextBox();
            this.b_browse_url = new System.Windows.Forms.Button();
            this.l_user = new System.Windows.Forms.Label();
            this.t_user = new System.Windows.Forms.TextBox();
            this.l_pass = new System.Windows.Forms.Label();
            this.t_pass = new System.Windows.Forms.TextBox();
            this.l_rem_path = new System.Windows.Forms.Label();
            this.c_rem_path = new System.Windows.Forms.ComboBox();
            this.l_lclpath = new System.Windows.Forms.Label();
            this.t_lclpath = new System.Windows.Forms.TextBox();
            this.b_browse = new System.Windows.Forms.Button();
            this.l_exclude = new System.Windows.Forms.Label();
            this.t_exclude = new System.Windows.Forms.TextBox();
            this.c_send_only = new System.Windows.Forms.CheckBox();
            this.c_backintime = new System.Windows.Forms.CheckBox();
            this.l_status = new System.Windows.Forms.Label();
            this.test = new System.Windows.Forms.Button();
            this.save = new System.Windows.Forms.Button();
            this.cancel = new System.Windows.Forms.Button();
            this.folddlg = new System.Windows.Forms.FolderBrowserDialog();
            this.SuspendLayout();
            // 
            // l_url
            // 
            this.l_url.AutoSize = true;
            this.l_url.Location = new System.Drawing.Point(12, 15);
            this.l_url.Name = "l_url";
            this.l_url.Text = "WebDAV URL";
            // 
            // t_url
            // 
            this.t_url.Location = new System.Drawing.Point(110, 12);
            this.t_url.Name = "t_url";
            this.t_url.Size = new System.Drawing.Size(300, 20);
            // 
            // b_browse_url
            // 
            this.b_browse_url.Location = new System.Drawing.Point(416, 11);
            this.b_browse_url.Name = "b_browse_url";
            this.b_browse_url.Size = new System.Drawing.Size(75, 23);
            this.b_browse_url.Text = "Browse";
            this.b_browse_url.UseVisualStyleBackColor = true;
            this.b_browse_url.Visible = false;
            this.b_browse_url.Click += new System.EventHandler(this.browse_Click);
            // 
            // l_user
            // 
            this.l_user.AutoSize = true;
            this.l_user.Location = new System.Drawing.Point(12, 41);
            this.l_user.Name = "l_user";
            this.l_user.Text = "User";
            // 
            // t_user
            // 
            this.t_user.Location = new System.Drawing.Point(110, 38);
            this.t_user.Name = "t_user";
            this.t_user.Size = new System.Drawing.Size(300, 20);
            // 
            // l_pass
            // 
            this.l_pass.AutoSize = true;
            this.l_pass.Location = new System.Drawing.Point(12, 67);
            this.l_pass.Name = "l_pass";
            this.l_pass.Text = "Password";
            // 
            // t_pass
            // 
            this.t_pass.Location = new System.Drawing.Point(110, 64);
            this.t_pass.Name = "t_pass";
            this.t_pass.Size = new System.Drawing.Size(300, 20);
            this.t_pass.UseSystemPasswordChar = true;
            // 
            // l_rem_path
            // 
            this.l_rem_path.AutoSize = true;
            this.l_rem_path.Location = new System.Drawing.Point(12, 93);
            this.l_rem_path.Name = "l_rem_path";
            this.l_rem_path.Text = "Remote folder";
            // 
            // c_rem_path
            // 
            this.c_rem_path.Location = new System.Drawing.Point(110, 90);
            this.c_rem_path.Name = "c_rem_path";
            this.c_rem_path.Size = new System.Drawing.Size(300, 20);
            // 
            // l_lclpath
            // 
            this.l_lclpath.AutoSize = true;
            this.l_lclpath.Location = new System.Drawing.Point(12, 119);
            this.l_lclpath.Name = "l_lclpath";
            this.l_lclpath.Text = "Local folder";
            // 
            // t_lclpath
            // 
            this.t_lclpath.Location = new System.Drawing.Point(110, 116);
            this.t_lclpath.Name = "t_lclpath";
            this.t_lclpath.Size = new System.Drawing.Size(300, 20);
            // 
            // b_browse
            // 
            this.b_browse.Location = new System.Drawing.Point(416, 115);
            this.b_browse.Name = "b_browse";
            this.b_browse.Size = new System.Drawing.Size(75, 23);
            this.b_browse.Text = "Browse";
            this.b_browse.UseVisualStyleBackColor = true;
            this.b_browse.Click += new System.EventHandler(this.browse_Click);
            // 
            // l_exclude
            // 
            this.l_exclude.AutoSize = true;
            this.l_exclude.Location = new System.Drawing.Point(12, 145);
            this.l_exclude.Name = "l_exclude";
            this.l_exclude.Text = "Exclude";
            // 
            // t_exclude
            // 
            this.t_exclude.Location = new System.Drawing.Point(110, 142);
            this.t_exclude.Name = "t_exclude";
            this.t_exclude.Size = new System.Drawing.Size(300, 20);
            // 
            // c_send_only
            // 
            this.c_send_only.AutoSize = true;
            this.c_send_only.Location = new System.Drawing.Point(110, 168);
            this.c_send_only.Name = "c_send_only";
            this.c_send_only.Text = "Send only (one way, to the remote)";
            // 
            // c_backintime
            // 
            this.c_backintime.AutoSize = true;
            this.c_backintime.Location = new System.Drawing.Point(110, 191);
            this.c_backintime.Name = "c_backintime";
            this.c_backintime.Text = "Keep replaced and deleted files (BackInTime)";
            // 
            // l_status
            // 
            this.l_status.AutoSize = true;
            this.l_status.Location = new System.Drawing.Point(12, 218);
            this.l_status.Name = "l_status";
            // 
            // test
            // 
            this.test.Location = new System.Drawing.Point(12, 240);
            this.test.Name = "test";
            this.test.Size = new System.Drawing.Size(75, 23);
            this.test.Text = "Test";
            this.test.UseVisualStyleBackColor = true;
            this.test.Click += new System.EventHandler(this.test_Click);
            // 
            // save
            // 
            this.save.Location = new System.Drawing.Point(335, 240);
            this.save.Name = "save";
            this.save.Size = new System.Drawing.Size(75, 23);
            this.save.Text = "Save";
            this.save.UseVisualStyleBackColor = true;
            this.save.Click += new System.EventHandler(this.save_Click);
            // 
            // cancel
            // 
            this.cancel.Location = new System.Drawing.Point(416, 240);
            this.cancel.Name = "cancel";
            this.cancel.Size = new System.Drawing.Size(75, 23);
            this.cancel.Text = "Cancel";
            this.cancel.UseVisualStyleBackColor = true;
            this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            // 
            // AddWebdav
            // 
            this.AcceptButton = this.save;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancel;
            this.ClientSize = new System.Drawing.Size(503, 275);
            this.Controls.Add(this.l_url);
            this.Controls.Add(this.t_url);
            this.Controls.Add(this.b_browse_url);
            this.Controls.Add(this.l_user);
            this.Controls.Add(this.t_user);
            this.Controls.Add(this.l_pass);
            this.Controls.Add(this.t_pass);
            this.Controls.Add(this.l_rem_path);
            this.Controls.Add(this.c_rem_path);
            this.Controls.Add(this.l_lclpath);
            this.Controls.Add(this.t_lclpath);
            this.Controls.Add(this.b_browse);
            this.Controls.Add(this.l_exclude);
            this.Controls.Add(this.t_exclude);
            this.Controls.Add(this.c_send_only);
            this.Controls.Add(this.c_backintime);
            this.Controls.Add(this.l_status);
            this.Controls.Add(this.test);
            this.Controls.Add(this.save);
            this.Controls.Add(this.cancel);
            this.Name = "AddWebdav";
            this.Text = "WebDAV Folder";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label l_url;
        private System.Windows.Forms.TextBox t_url;
        private System.Windows.Forms.Button b_browse_url;
        private System.Windows.Forms.Label l_user;
        private System.Windows.Forms.TextBox t_user;
        private System.Windows.Forms.Label l_pass;
        private System.Windows.Forms.TextBox t_pass;
        private System.Windows.Forms.Label l_rem_path;
        private System.Windows.Forms.ComboBox c_rem_path;
        private System.Windows.Forms.Label l_lclpath;
        private System.Windows.Forms.TextBox t_lclpath;
        private System.Windows.Forms.Button b_browse;
        private System.Windows.Forms.Label l_exclude;
        private System.Windows.Forms.TextBox t_exclude;
        private System.Windows.Forms.CheckBox c_send_only;
        private System.Windows.Forms.CheckBox c_backintime;
        private System.Windows.Forms.Label l_status;
        private System.Windows.Forms.Button test;
        private System.Windows.Forms.Button save;
        private System.Windows.Forms.Button cancel;
        private System.Windows.Forms.FolderBrowserDialog folddlg;
    }
}

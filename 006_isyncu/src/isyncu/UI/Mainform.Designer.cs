namespace isyncu.UI
{
    partial class Mainform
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Mainform));
            this.folddlg = new System.Windows.Forms.FolderBrowserDialog();
            this.list = new System.Windows.Forms.ListBox();
            this.rmenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.propertiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.syncNowToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.removeFromListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.debugLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.exploreFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lpercent = new System.Windows.Forms.Label();
            this.lstate = new System.Windows.Forms.Label();
            this.lfiles = new System.Windows.Forms.Label();
            this.taskbar = new System.Windows.Forms.NotifyIcon(this.components);
            this.taskmenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.openISyncUToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.syncNowToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.cpause = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.ltosync = new System.Windows.Forms.Label();
            this.lfolder = new System.Windows.Forms.Label();
            this.lremote = new System.Windows.Forms.Label();
            this.lnetwork = new System.Windows.Forms.Label();
            this.m_add_folder = new System.Windows.Forms.Button();
            this.m_settings = new System.Windows.Forms.Button();
            this.m_upgrade = new System.Windows.Forms.Button();
            this.m_sync = new System.Windows.Forms.Button();
            this.m_shutdown = new System.Windows.Forms.Button();
            this.m_help = new System.Windows.Forms.Button();
            this.pause = new System.Windows.Forms.Button();
            this.m_add = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.webDavSyncToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ftpSyncToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.localOrMappedDriveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pausethis = new System.Windows.Forms.ToolStripMenuItem();
            this.rmenu.SuspendLayout();
            this.taskmenu.SuspendLayout();
            this.m_add.SuspendLayout();
            this.SuspendLayout();
            // 
            // folddlg
            // 
            this.folddlg.HelpRequest += new System.EventHandler(this.folddlg_HelpRequest);
            // 
            // list
            // 
            this.list.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.list.ContextMenuStrip = this.rmenu;
            this.list.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.list.ItemHeight = 18;
            this.list.Location = new System.Drawing.Point(0, 51);
            this.list.Name = "list";
            this.list.Size = new System.Drawing.Size(712, 76);
            this.list.TabIndex = 1;
            this.list.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.list_MouseDoubleClick);
            this.list.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.list_DrawItem);
            this.list.MouseClick += new System.Windows.Forms.MouseEventHandler(this.list_MouseClick);
            this.list.SelectedIndexChanged += new System.EventHandler(this.list_SelectedIndexChanged);
            this.list.MouseDown += new System.Windows.Forms.MouseEventHandler(this.list_MouseDown);
            // 
            // rmenu
            // 
            this.rmenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.propertiesToolStripMenuItem,
            this.syncNowToolStripMenuItem1,
            this.removeFromListToolStripMenuItem,
            this.debugLogToolStripMenuItem,
            this.toolStripMenuItem1,
            this.exploreFolderToolStripMenuItem,
            this.pausethis});
            this.rmenu.Name = "rmenu";
            this.rmenu.Size = new System.Drawing.Size(207, 180);
            this.rmenu.Opened += new System.EventHandler(this.rmenu_Opened);
            this.rmenu.Opening += new System.ComponentModel.CancelEventHandler(this.rmenu_Opening);
            this.rmenu.Closing += new System.Windows.Forms.ToolStripDropDownClosingEventHandler(this.rmenu_Closing);
            // 
            // propertiesToolStripMenuItem
            // 
            this.propertiesToolStripMenuItem.Name = "propertiesToolStripMenuItem";
            this.propertiesToolStripMenuItem.Size = new System.Drawing.Size(206, 22);
            this.propertiesToolStripMenuItem.Text = "Properties";
            this.propertiesToolStripMenuItem.Click += new System.EventHandler(this.propertiesToolStripMenuItem_Click);
            // 
            // syncNowToolStripMenuItem1
            // 
            this.syncNowToolStripMenuItem1.Name = "syncNowToolStripMenuItem1";
            this.syncNowToolStripMenuItem1.Size = new System.Drawing.Size(206, 22);
            this.syncNowToolStripMenuItem1.Text = "Sync Now";
            this.syncNowToolStripMenuItem1.Click += new System.EventHandler(this.syncNowToolStripMenuItem1_Click);
            // 
            // removeFromListToolStripMenuItem
            // 
            this.removeFromListToolStripMenuItem.Name = "removeFromListToolStripMenuItem";
            this.removeFromListToolStripMenuItem.Size = new System.Drawing.Size(206, 22);
            this.removeFromListToolStripMenuItem.Text = "Remove from list to Sync";
            this.removeFromListToolStripMenuItem.Click += new System.EventHandler(this.removeFromListToolStripMenuItem_Click);
            // 
            // debugLogToolStripMenuItem
            // 
            this.debugLogToolStripMenuItem.Name = "debugLogToolStripMenuItem";
            this.debugLogToolStripMenuItem.Size = new System.Drawing.Size(206, 22);
            this.debugLogToolStripMenuItem.Text = "Debug Log";
            this.debugLogToolStripMenuItem.Click += new System.EventHandler(this.debugLogToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(206, 22);
            this.toolStripMenuItem1.Text = "Event Log";
            this.toolStripMenuItem1.Click += new System.EventHandler(this.toolStripMenuItem1_Click);
            // 
            // exploreFolderToolStripMenuItem
            // 
            this.exploreFolderToolStripMenuItem.Name = "exploreFolderToolStripMenuItem";
            this.exploreFolderToolStripMenuItem.Size = new System.Drawing.Size(206, 22);
            this.exploreFolderToolStripMenuItem.Text = "Explore Folder";
            this.exploreFolderToolStripMenuItem.Click += new System.EventHandler(this.exploreFolderToolStripMenuItem_Click);
            // 
            // lpercent
            // 
            this.lpercent.AutoSize = true;
            this.lpercent.Location = new System.Drawing.Point(223, 34);
            this.lpercent.Name = "lpercent";
            this.lpercent.Size = new System.Drawing.Size(15, 13);
            this.lpercent.TabIndex = 4;
            this.lpercent.Text = "%";
            // 
            // lstate
            // 
            this.lstate.AutoSize = true;
            this.lstate.Location = new System.Drawing.Point(121, 34);
            this.lstate.Name = "lstate";
            this.lstate.Size = new System.Drawing.Size(32, 13);
            this.lstate.TabIndex = 5;
            this.lstate.Text = "State";
            // 
            // lfiles
            // 
            this.lfiles.AutoSize = true;
            this.lfiles.Location = new System.Drawing.Point(7, 34);
            this.lfiles.Name = "lfiles";
            this.lfiles.Size = new System.Drawing.Size(53, 13);
            this.lfiles.TabIndex = 6;
            this.lfiles.Text = "Files/Size";
            this.lfiles.Click += new System.EventHandler(this.lfiles_Click);
            // 
            // taskbar
            // 
            this.taskbar.ContextMenuStrip = this.taskmenu;
            this.taskbar.Icon = ((System.Drawing.Icon)(resources.GetObject("taskbar.Icon")));
            this.taskbar.Text = "ISyncU Text";
            this.taskbar.Visible = true;
            this.taskbar.Click += new System.EventHandler(this.taskbar_Click);
            this.taskbar.DoubleClick += new System.EventHandler(this.taskbar_DoubleClick);
            this.taskbar.MouseDown += new System.Windows.Forms.MouseEventHandler(this.taskbar_MouseDown);
            this.taskbar.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.taskbar_MouseDoubleClick);
            // 
            // taskmenu
            // 
            this.taskmenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openISyncUToolStripMenuItem,
            this.syncNowToolStripMenuItem2,
            this.cpause,
            this.exitToolStripMenuItem});
            this.taskmenu.Name = "taskmenu";
            this.taskmenu.Size = new System.Drawing.Size(143, 92);
            // 
            // openISyncUToolStripMenuItem
            // 
            this.openISyncUToolStripMenuItem.Name = "openISyncUToolStripMenuItem";
            this.openISyncUToolStripMenuItem.Size = new System.Drawing.Size(142, 22);
            this.openISyncUToolStripMenuItem.Text = "Open ISyncU";
            this.openISyncUToolStripMenuItem.Click += new System.EventHandler(this.openISyncUToolStripMenuItem_Click);
            // 
            // syncNowToolStripMenuItem2
            // 
            this.syncNowToolStripMenuItem2.Name = "syncNowToolStripMenuItem2";
            this.syncNowToolStripMenuItem2.Size = new System.Drawing.Size(142, 22);
            this.syncNowToolStripMenuItem2.Text = "Sync Now";
            this.syncNowToolStripMenuItem2.Click += new System.EventHandler(this.syncNowToolStripMenuItem2_Click);
            // 
            // cpause
            // 
            this.cpause.Name = "cpause";
            this.cpause.Size = new System.Drawing.Size(142, 22);
            this.cpause.Text = "Pause";
            this.cpause.Click += new System.EventHandler(this.stopSyncingToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(142, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // timer
            // 
            this.timer.Enabled = true;
            this.timer.Interval = 500;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // ltosync
            // 
            this.ltosync.AutoSize = true;
            this.ltosync.Location = new System.Drawing.Point(68, 34);
            this.ltosync.Name = "ltosync";
            this.ltosync.Size = new System.Drawing.Size(47, 13);
            this.ltosync.TabIndex = 13;
            this.ltosync.Text = "To Sync";
            // 
            // lfolder
            // 
            this.lfolder.AutoSize = true;
            this.lfolder.Location = new System.Drawing.Point(255, 34);
            this.lfolder.Name = "lfolder";
            this.lfolder.Size = new System.Drawing.Size(36, 13);
            this.lfolder.TabIndex = 14;
            this.lfolder.Text = "Folder";
            this.lfolder.Click += new System.EventHandler(this.lfolder_Click);
            // 
            // lremote
            // 
            this.lremote.AutoSize = true;
            this.lremote.Location = new System.Drawing.Point(426, 34);
            this.lremote.Name = "lremote";
            this.lremote.Size = new System.Drawing.Size(44, 13);
            this.lremote.TabIndex = 16;
            this.lremote.Text = "Remote";
            this.lremote.Click += new System.EventHandler(this.lremote_Click);
            // 
            // lnetwork
            // 
            this.lnetwork.AutoSize = true;
            this.lnetwork.Location = new System.Drawing.Point(633, 34);
            this.lnetwork.Name = "lnetwork";
            this.lnetwork.Size = new System.Drawing.Size(81, 13);
            this.lnetwork.TabIndex = 19;
            this.lnetwork.Text = "Network In/Out";
            // 
            // m_add_folder
            // 
            this.m_add_folder.Location = new System.Drawing.Point(0, 0);
            this.m_add_folder.Name = "m_add_folder";
            this.m_add_folder.Size = new System.Drawing.Size(75, 23);
            this.m_add_folder.TabIndex = 20;
            this.m_add_folder.Text = "Add Folder";
            this.m_add_folder.UseVisualStyleBackColor = true;
            this.m_add_folder.Click += new System.EventHandler(this.m_addfolder_Click_1);
            // 
            // m_settings
            // 
            this.m_settings.Location = new System.Drawing.Point(75, 0);
            this.m_settings.Name = "m_settings";
            this.m_settings.Size = new System.Drawing.Size(75, 23);
            this.m_settings.TabIndex = 21;
            this.m_settings.Text = "Settings";
            this.m_settings.UseVisualStyleBackColor = true;
            this.m_settings.Click += new System.EventHandler(this.m_settings_Click);
            // 
            // m_upgrade
            // 
            this.m_upgrade.BackColor = System.Drawing.Color.Chartreuse;
            this.m_upgrade.Location = new System.Drawing.Point(499, 0);
            this.m_upgrade.Name = "m_upgrade";
            this.m_upgrade.Size = new System.Drawing.Size(101, 23);
            this.m_upgrade.TabIndex = 22;
            this.m_upgrade.Text = "Update ISyncU";
            this.m_upgrade.UseVisualStyleBackColor = false;
            this.m_upgrade.Click += new System.EventHandler(this.m_upgrade_Click);
            // 
            // m_sync
            // 
            this.m_sync.Location = new System.Drawing.Point(150, 0);
            this.m_sync.Name = "m_sync";
            this.m_sync.Size = new System.Drawing.Size(75, 23);
            this.m_sync.TabIndex = 24;
            this.m_sync.Text = "Sync Now";
            this.m_sync.UseVisualStyleBackColor = true;
            this.m_sync.Click += new System.EventHandler(this.m_syncnow_Click);
            // 
            // m_shutdown
            // 
            this.m_shutdown.Location = new System.Drawing.Point(225, 0);
            this.m_shutdown.Name = "m_shutdown";
            this.m_shutdown.Size = new System.Drawing.Size(75, 23);
            this.m_shutdown.TabIndex = 25;
            this.m_shutdown.Text = "Shutdown";
            this.m_shutdown.UseVisualStyleBackColor = true;
            this.m_shutdown.Click += new System.EventHandler(this.m_shutdown_Click);
            // 
            // m_help
            // 
            this.m_help.Location = new System.Drawing.Point(639, 0);
            this.m_help.Name = "m_help";
            this.m_help.Size = new System.Drawing.Size(75, 23);
            this.m_help.TabIndex = 26;
            this.m_help.Text = "Help";
            this.m_help.UseVisualStyleBackColor = true;
            this.m_help.Click += new System.EventHandler(this.m_help_Click);
            // 
            // pause
            // 
            this.pause.Location = new System.Drawing.Point(300, 0);
            this.pause.Name = "pause";
            this.pause.Size = new System.Drawing.Size(98, 23);
            this.pause.TabIndex = 27;
            this.pause.Text = "Pause";
            this.pause.UseVisualStyleBackColor = true;
            this.pause.Click += new System.EventHandler(this.pause_Click);
            // 
            // m_add
            // 
            this.m_add.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.webDavSyncToolStripMenuItem,
            this.ftpSyncToolStripMenuItem,
            this.localOrMappedDriveToolStripMenuItem});
            this.m_add.Name = "m_add";
            this.m_add.Size = new System.Drawing.Size(372, 70);
            // 
            // webDavSyncToolStripMenuItem
            // 
            this.webDavSyncToolStripMenuItem.Name = "webDavSyncToolStripMenuItem";
            this.webDavSyncToolStripMenuItem.Size = new System.Drawing.Size(371, 22);
            this.webDavSyncToolStripMenuItem.Text = "Sync local folder to WebDav Server";
            this.webDavSyncToolStripMenuItem.Click += new System.EventHandler(this.addwebdav_Click);
            // 
            // ftpSyncToolStripMenuItem
            // 
            this.ftpSyncToolStripMenuItem.Name = "ftpSyncToolStripMenuItem";
            this.ftpSyncToolStripMenuItem.Size = new System.Drawing.Size(371, 22);
            this.ftpSyncToolStripMenuItem.Text = "Sync local folder to FTP Server";
            this.ftpSyncToolStripMenuItem.Click += new System.EventHandler(this.addftp_Click);
            // 
            // localOrMappedDriveToolStripMenuItem
            // 
            this.localOrMappedDriveToolStripMenuItem.Name = "localOrMappedDriveToolStripMenuItem";
            this.localOrMappedDriveToolStripMenuItem.Size = new System.Drawing.Size(371, 22);
            this.localOrMappedDriveToolStripMenuItem.Text = "Sync local folder to another local folder or mapped drive";
            this.localOrMappedDriveToolStripMenuItem.Click += new System.EventHandler(this.addlocal_Click);
            // 
            // pausethis
            // 
            this.pausethis.Name = "pausethis";
            this.pausethis.Size = new System.Drawing.Size(206, 22);
            this.pausethis.Text = "Pause This One";
            this.pausethis.Click += new System.EventHandler(this.pausethis_Click);
            // 
            // Mainform
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(714, 148);
            this.Controls.Add(this.m_help);
            this.Controls.Add(this.m_shutdown);
            this.Controls.Add(this.m_sync);
            this.Controls.Add(this.m_upgrade);
            this.Controls.Add(this.m_settings);
            this.Controls.Add(this.lnetwork);
            this.Controls.Add(this.pause);
            this.Controls.Add(this.lremote);
            this.Controls.Add(this.ltosync);
            this.Controls.Add(this.lfolder);
            this.Controls.Add(this.lfiles);
            this.Controls.Add(this.lstate);
            this.Controls.Add(this.list);
            this.Controls.Add(this.lpercent);
            this.Controls.Add(this.m_add_folder);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Mainform";
            this.ShowInTaskbar = false;
            this.Text = "ISyncU 1.0";
            this.Load += new System.EventHandler(this.Mainform_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Mainform_FormClosing);
            this.rmenu.ResumeLayout(false);
            this.taskmenu.ResumeLayout(false);
            this.m_add.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.FolderBrowserDialog folddlg;
        private System.Windows.Forms.ListBox list;
        private System.Windows.Forms.Label lpercent;
        private System.Windows.Forms.Label lstate;
        private System.Windows.Forms.Label lfiles;
        private System.Windows.Forms.ContextMenuStrip rmenu;
        private System.Windows.Forms.ToolStripMenuItem syncNowToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem removeFromListToolStripMenuItem;
        private System.Windows.Forms.NotifyIcon taskbar;
        private System.Windows.Forms.ContextMenuStrip taskmenu;
        private System.Windows.Forms.ToolStripMenuItem syncNowToolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem cpause;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.Label ltosync;
        private System.Windows.Forms.Label lfolder;
        private System.Windows.Forms.ToolStripMenuItem propertiesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem exploreFolderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openISyncUToolStripMenuItem;
        private System.Windows.Forms.Label lremote;
        private System.Windows.Forms.ToolStripMenuItem debugLogToolStripMenuItem;
        private System.Windows.Forms.Label lnetwork;
        private System.Windows.Forms.Button m_add_folder;
        private System.Windows.Forms.Button m_settings;
        private System.Windows.Forms.Button m_upgrade;
        private System.Windows.Forms.Button m_sync;
        private System.Windows.Forms.Button m_shutdown;
        private System.Windows.Forms.Button m_help;
        private System.Windows.Forms.Button pause;
        private System.Windows.Forms.ContextMenuStrip m_add;
        private System.Windows.Forms.ToolStripMenuItem webDavSyncToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ftpSyncToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem localOrMappedDriveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pausethis;
    }
}

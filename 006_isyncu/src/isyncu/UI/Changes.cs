/*
 * Dialog that lists the relative name of every entry in a Tree and lets the user answer with one
 * of three buttons. Each button carries a DialogResult, so clicking it closes a modal dialog:
 * Delete Files gives OK, Reject Changes gives Abort and ReUpload gives Retry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FenneRo;

namespace isyncu.UI
{
  public class Changes : Form
  {
    private System.ComponentModel.IContainer components = null;
    private ListBox list;
    private Button accept;
    private Button reject;
    private Button reupload;

    public Changes(synclib.Tree x)
    {
      clib.imsg("Changes init function called");
      x.show("Showing list in 'changes' init function");
      InitializeComponent();
      // InitializeComponent must run before this loop, because list is null until then. The tree's
      // lock is held while the names are read.
      lock (x.tree)
      {
        foreach (KeyValuePair<string, synclib.Finfo> item in x.tree)
        {
          synclib.Finfo fi = item.Value;
          clib.imsg("Going through list in changes initialization... {0}", fi.relname);
          list.Items.Add(item.Value.relname);
        }
      }
      clib.imsg("Added all items to list {0}", x.tree.Count());
    }

    private void Changes_Load(object sender, EventArgs e)
    {
    }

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
      this.list = new System.Windows.Forms.ListBox();
      this.accept = new System.Windows.Forms.Button();
      this.reject = new System.Windows.Forms.Button();
      this.reupload = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // list
      // 
      this.list.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.list.FormattingEnabled = true;
      this.list.Location = new System.Drawing.Point(12, 12);
      this.list.Name = "list";
      this.list.Size = new System.Drawing.Size(480, 212);
      this.list.TabIndex = 0;
      // 
      // accept
      // 
      this.accept.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.accept.BackColor = System.Drawing.Color.LimeGreen;
      this.accept.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.accept.Location = new System.Drawing.Point(364, 238);
      this.accept.Name = "accept";
      this.accept.Size = new System.Drawing.Size(128, 39);
      this.accept.TabIndex = 1;
      this.accept.Text = "Delete Files";
      this.accept.UseVisualStyleBackColor = false;
      // 
      // reject
      // 
      this.reject.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.reject.BackColor = System.Drawing.SystemColors.Control;
      this.reject.DialogResult = System.Windows.Forms.DialogResult.Abort;
      this.reject.Location = new System.Drawing.Point(12, 238);
      this.reject.Name = "reject";
      this.reject.Size = new System.Drawing.Size(128, 39);
      this.reject.TabIndex = 2;
      this.reject.Text = "Reject Changes";
      this.reject.UseVisualStyleBackColor = false;
      // 
      // reupload
      // 
      this.reupload.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
      this.reupload.BackColor = System.Drawing.Color.Firebrick;
      this.reupload.DialogResult = System.Windows.Forms.DialogResult.Retry;
      this.reupload.Location = new System.Drawing.Point(179, 238);
      this.reupload.Name = "reupload";
      this.reupload.Size = new System.Drawing.Size(128, 39);
      this.reupload.TabIndex = 3;
      this.reupload.Text = "ReUpload";
      this.reupload.UseVisualStyleBackColor = false;
      // 
      // Changes
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(503, 288);
      this.Controls.Add(this.reupload);
      this.Controls.Add(this.reject);
      this.Controls.Add(this.accept);
      this.Controls.Add(this.list);
      this.Name = "Changes";
      this.Text = "Confirm deleting local files";
      this.Load += new System.EventHandler(this.Changes_Load);
      this.ResumeLayout(false);
    }
  }
}

namespace isyncu.UI
{
    partial class License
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
            this.web = new System.Windows.Forms.TextBox();
            this.agree = new System.Windows.Forms.Button();
            this.cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // web
            // 
            this.web.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.web.Location = new System.Drawing.Point(1, 2);
            this.web.Multiline = true;
            this.web.Name = "web";
            this.web.ReadOnly = true;
            this.web.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.web.Size = new System.Drawing.Size(661, 290);
            this.web.TabIndex = 0;
            this.web.TabStop = false;
            // 
            // agree
            // 
            this.agree.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.agree.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.agree.Location = new System.Drawing.Point(315, 298);
            this.agree.Name = "agree";
            this.agree.Size = new System.Drawing.Size(75, 23);
            this.agree.TabIndex = 1;
            this.agree.Text = "Agree";
            this.agree.UseVisualStyleBackColor = true;
            // 
            // cancel
            // 
            this.cancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel.Location = new System.Drawing.Point(396, 298);
            this.cancel.Name = "cancel";
            this.cancel.Size = new System.Drawing.Size(75, 23);
            this.cancel.TabIndex = 2;
            this.cancel.Text = "Cancel";
            this.cancel.UseVisualStyleBackColor = true;
            // 
            // License
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(674, 330);
            this.Controls.Add(this.cancel);
            this.Controls.Add(this.agree);
            this.Controls.Add(this.web);
            this.Name = "License";
            this.Text = "License";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TextBox web;
        private System.Windows.Forms.Button agree;
        private System.Windows.Forms.Button cancel;
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZALLATRA
{
    partial class CustomHelpTip
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private Label messagelabel;
        private RichTextBox richTextBox;
        private RoundedButton leftButton;
        private RoundedButton rightButton;
        private LinkLabel linkLabel;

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
            this.messagelabel = new System.Windows.Forms.Label();
            this.richTextBox = new System.Windows.Forms.RichTextBox();
            this.leftButton = new ZALLATRA.RoundedButton();
            this.rightButton = new ZALLATRA.RoundedButton();
            this.linkLabel = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.messagelabel.AutoSize = true;
            this.messagelabel.Location = new System.Drawing.Point(82, 42);
            this.messagelabel.Name = "label1";
            this.messagelabel.Size = new System.Drawing.Size(35, 13);
            this.messagelabel.TabIndex = 2;
            this.messagelabel.Text = "label1";
            // 
            // richTextBox1
            // 
            this.richTextBox.BackColor = System.Drawing.Color.White;
            this.richTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox.Location = new System.Drawing.Point(15, 15);
            this.richTextBox.Name = "richTextBox1";
            this.richTextBox.ReadOnly = true;
            this.richTextBox.Size = new System.Drawing.Size(466, 63);
            this.richTextBox.TabStop = false;
            this.richTextBox.Visible = false;
            // 
            // cancelButton
            // 
            this.leftButton.BackColor = System.Drawing.Color.Transparent;
            this.leftButton.BackgroundColor = System.Drawing.Color.Transparent;
            this.leftButton.BorderColor = System.Drawing.Color.Transparent;
            this.leftButton.BorderRadius = 4;
            this.leftButton.BorderSize = 0;
            this.leftButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.leftButton.ForeColor = System.Drawing.Color.Gray;
            this.leftButton.Location = new System.Drawing.Point(232, 125);
            this.leftButton.Name = "cancelButton";
            this.leftButton.Size = new System.Drawing.Size(93, 37);
            this.leftButton.TabIndex = 1;
            this.leftButton.Text = "Remind me later";
            this.leftButton.TextColor = System.Drawing.Color.Gray;
            this.leftButton.UseVisualStyleBackColor = false;
            this.leftButton.Click += new EventHandler(LeftButtonAction);
            // 
            // continueButton
            // 
            this.rightButton.BackColor = System.Drawing.Color.FromArgb(20, 124, 237);
            this.rightButton.BackgroundColor = System.Drawing.Color.FromArgb(20, 124, 237);
            this.rightButton.BorderColor = System.Drawing.Color.Transparent;
            this.rightButton.BorderRadius = 4;
            this.rightButton.BorderSize = 0;
            this.rightButton.FlatAppearance.BorderSize = 0;
            this.rightButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rightButton.ForeColor = System.Drawing.Color.White;
            this.rightButton.Location = new System.Drawing.Point(376, 125);
            this.rightButton.Name = "continueButton";
            this.rightButton.Size = new System.Drawing.Size(88, 37);
            this.rightButton.TabIndex = 0;
            this.rightButton.Text = "Continue";
            this.rightButton.TextColor = System.Drawing.Color.White;
            this.rightButton.UseVisualStyleBackColor = false;
            this.rightButton.Click += new EventHandler(RightButtonAction);
            this.linkLabel.AutoSize = true;
            this.linkLabel.Name = "linkLabel";
            this.linkLabel.Size = new System.Drawing.Size(35, 13);
            this.linkLabel.TabIndex = 15;
            this.linkLabel.TabStop = true;
            this.linkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(LinkLabel_LinkClicked);
            using (var bitmap = Properties.Resources.ic_title_bar)
            {
	            bitmap.MakeTransparent(System.Drawing.Color.White);
    	        
    	        IntPtr hIcon = bitmap.GetHicon();
                this.Icon = System.Drawing.Icon.FromHandle(hIcon);
            }
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.ClientSize = new System.Drawing.Size(520, 193);
            this.Controls.Add(this.rightButton);
            this.Controls.Add(this.leftButton);
            this.Controls.Add(this.messagelabel);
            this.Controls.Add(this.richTextBox);
            this.Controls.Add(this.linkLabel);
            this.Name = "CustomHelpTip";
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Load += new System.EventHandler(LoadHelpTip);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}

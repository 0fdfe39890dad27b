/*
 * Shows a small fixed-border dialog with a read-only rich text message, an Ok button and an
 * optional skip button, along with string and tick-count extension helpers. Callers set the public
 * fields or assign RTFElements, which builds an RTF string and calls RefreshContent. The Load
 * handler calls RefreshContent again and then enlarges the form. RefreshContent sizes the text
 * box, places the buttons below it and fits the form height to them. Each button click invokes its
 * handler and closes the form, and helpTipCloseAuto can close the form on a timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZALLATRA.Properties;

namespace ZALLATRA
{
    static class ExtensionClass
    {
        public static bool IsTimeDiffNotGreaterThan(this uint g, uint value)
        {
            // Unsigned subtraction wraps, so in unchecked arithmetic the elapsed time stays right
            // across a tick-count rollover: g = 4294967290 and now = 10 gives 16.
            return NativeUtils.GetTickCount() - g < value;
        }
        public static uint GetTimeDiff(this uint starttime, uint endtime)
        {
            // Returns the absolute difference whatever the argument order, so (100, 40) and (40,
            // 100) both give 60.
            return Math.Max(starttime, endtime) - Math.Min(starttime, endtime);
        }
        public static bool IsTimeDiffGreaterThan(this uint g, uint value)
        {
            return NativeUtils.GetTickCount() - g > value;
        }

        public static string SnakeCase(this string value)
        {
            return value.Replace(" ", "_");
        }

        public static string ReverseSnakeCase(this string value)
        {
            return value.Replace("_", " ");
        }

        public static bool IsNullOrEmpty(this string value)
        {
            // As an extension method this can be called on a null reference, and then it returns
            // true.
            return !IsNonNullNonEmpty(value);
        }

        public static bool IsNonNullNonEmpty(this string value)
        {
            return value != null && value.Length > 0;
        }

        public static bool IsNull(this object value)
        {
            return value == null;
        }
    }

    /// <summary>
    /// FontSize is written after the RTF \fs word, which counts half-points, so the default 22 is
    /// 11 pt. NewLine emits \line before this element's text.
    /// </summary>
    public class RTFElement
    {
        public string Text;
        public int FontSize = 22;
        public bool IsBold = false;
        public bool NewLine = false;
        public int maxsize = 0;
    }

    public class HelpTipForm : Form
    {
        // HelpTipForm is used for display help messages to the user

        public string RtfMessage;
        public int customHeight = 0;
        public EventHandler CloseHandler, SkipHandler, okButtonHandler;
        private IContainer components;
        private RichTextBox richTextBox1;
        private RoundedButton okButton;
        private RoundedButton skipButton;
        /// <summary>
        /// Write-only: assigning a list rebuilds RtfMessage and lays out the form at once.
        /// </summary>
        public List<RTFElement> RTFElements
        {
            set
            {
                // The header declares font f0 (regular) and f1 (semibold), a one-entry colour
                // table, and \qc to centre the paragraph.
                var rtfMessage = @"{\rtf1\ansi{\fonttbl\f0\fnil\fcharset0 Lato - Regular;\f1\fnil\fcharset0 Lato-Semibold;}{\colortbl;\red255\green255\blue255;}\qc";
                foreach (var rtfMessageIteam in value)
                {
                    if (rtfMessageIteam.IsBold)
                    {
                        rtfMessage += "\\f1\\b1";
                    }
                    else
                    {
                        rtfMessage += "\\f0\\b0";
                    }
                    if (rtfMessageIteam.NewLine)
                    {
                        rtfMessage += "\\line";
                    }
                    // The trailing space ends the \fs control word so the text that follows is not
                    // read as part of it.
                    rtfMessage += "\\fs" + rtfMessageIteam.FontSize.ToString() + " ";
                    // Text is added as it stands, so any backslashes or braces in it are read as
                    // RTF syntax.
                    rtfMessage += rtfMessageIteam.Text;
                }
                rtfMessage += "}";
                this.RtfMessage = rtfMessage;
                RefreshContent();
            }
        }

        public string OkButtonTitle = "Ok";
        public string SkipButtonTitle = "Don't show again";
        public string Title = "Evdeza RPA Agent - Info";
        public string Message = "Message";
        public Timer helpTipDismissTimer = new Timer();
        public bool ShowAtScreenCenter = true;
        public bool OKButtonEnabled = true;
        public HorizontalAlignment messageAlignment = HorizontalAlignment.Center;
        // To show skip button
        public bool ShowSkipButton = true;

        public HelpTipForm() { InitializeComponent(); }

        void RefreshContent()
        {
            okButton.Enabled = OKButtonEnabled;
            int padding = 15;
            double multiPleFactor = 1.5; // Default to handle multiLineTexbox(richTextBox),for few line messages.
            // A non-null RtfMessage takes precedence over Message; plain Message gets a fixed 10
            // pt font instead.
            if (this.RtfMessage != null)
            {
                multiPleFactor = 2; // To support textboxes font beyond 20.
                richTextBox1.Rtf = RtfMessage;
            }
            else
            {
                richTextBox1.Text = Message;
                richTextBox1.Font = LatoFont.Font(10, LatoFontStyle.Regular);
            }
            richTextBox1.SelectionAlignment = messageAlignment;
            int maxHeight = richTextBox1.PreferredSize.Height + padding;
            int numberOfLines = 0;
            // Example: a height of 30 becomes 40. With no customHeight, 250 becomes 120. With
            // customHeight 100 and 7 lines, customHeight becomes 140 and is kept for later calls.
            // numberOfLines is 0 unless the width branch below runs first.
            int NormalizedHeight(int height)
            {
                // The height should be in between 40(this 40 is the SkipButton height) and 200
                // 40 condition is used to satisfy skipButton height condition
                if (height < 40)
                    return 40;

                if (this.customHeight > 0 && this.customHeight < 200)
                {
                    // The number of lines come upto allowed line limit without increasing the height of the form.
                    // So use the default customHeight.
                    if (numberOfLines < 5)
                        return this.customHeight;

                    // To Increase the height of form when message content lines is more than allowed.
                    this.customHeight += (numberOfLines - 5) * 20;

                    return this.customHeight;
                }
                if (height > 200)
                    return 120;
                return height;
            }
            if (richTextBox1.PreferredSize.Width > this.Width)
            {
                // If preferredSize Textbox width greater than the HelpTipform preferred width, then to fetch the textbox height.
                numberOfLines = (int)(Math.Ceiling((decimal)richTextBox1.PreferredSize.Width / (decimal)(this.Width - 2 * padding)));
                maxHeight = (int)(richTextBox1.PreferredSize.Height * numberOfLines * multiPleFactor);
            }
            richTextBox1.Bounds = new Rectangle(padding, padding, this.Width - (2 * padding), NormalizedHeight(maxHeight));
            skipButton.Location = new Point(padding, richTextBox1.Bottom + padding);
            // A null or empty title hides the button even when ShowSkipButton is true.
            if (SkipButtonTitle.IsNullOrEmpty() || !ShowSkipButton)
            {
                skipButton.Hide();
            }
            else
            {
                skipButton.Text = SkipButtonTitle;
            }
            okButton.Text = OkButtonTitle;
            okButton.Location = new Point(this.Width - padding - okButton.Width, skipButton.Top);
            // Only the height is recomputed here, so a width added elsewhere is kept.
            this.Size = new Size(this.Width, okButton.Bottom + padding);
            if (ShowAtScreenCenter)
            {
                // StartPosition is Manual, so when ShowAtScreenCenter is false the form stays
                // wherever the caller placed it.
                CenterToScreen();
            }
            this.BringToFront();
        }

        private void HelpTipForm_Load(object sender, System.EventArgs e)
        {
            NativeUtils.SendMessage(this.Handle, Native.WM_SETICON, WPARAMS.ICON_BIG, Resources.SystemTrayApp.Handle);
            this.VisibleChanged += (aSender, aEvent) =>
            {
                // In uninstall mode the form closes each time it becomes visible, so no tip stays
                // on screen.
                if (ZALLATRAAutomation.agentStartMode.Equals("uninstall") && this.Visible)
                {
                    Close();
                }
            };
            LatoFont.Font(10, LatoFontStyle.SemiBold);
            okButton.Font = AgentConstants.Button_Font;
            RefreshContent();

            // To increase the height of form size to handle the secondary display distortion.
            this.Height += 45;
            // These sizes are added after RefreshContent so it does not overwrite them. A later
            // RefreshContent resets the height but keeps the added width.
            this.Width += 18;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // The auto-close timer is stopped only when some okButtonHandler is registered.
            if (okButtonHandler != null)
            {
                okButtonHandler.Invoke(sender, e);

                // To stop the helptipdismiss timer which has been started for auto close.
                // Since OkHandler invoked helptipDismissTimer not in the same scenario.
                helpTipDismissTimer.Stop();
            }
            this.Close();
        }

        private void skipButton_Click(object sender, EventArgs e)
        {
            SkipHandler?.Invoke(sender, e);
            Close();
        }

        private void barCloseButton_Click(object sender, EventArgs e)
        {
            CloseHandler?.Invoke(sender, e);
            Close();
        }

        public void helpTipCloseAuto(HelpTipForm helpTip, int interval)
        {
            // Need to close the helpTip form after few seconds while invoke.
            // This makes the form to close after few milliseconds.
            helpTipDismissTimer.Interval = interval;
            // Each call adds another Tick handler. The handler closes the helpTip argument, which
            // need not be this form.
            helpTipDismissTimer.Tick += (sender, e) =>
            {
                helpTipDismissTimer.Stop();
                helpTip?.Close();
            };
            // This empty handler only makes okButtonHandler non-null, so that okButton_Click stops
            // the timer.
            helpTip.okButtonHandler += (sender, e) =>
            {
                // An Ok handler is registered so that clicking the Ok button stops the helpTipDismiss Timer.
            };
            helpTipDismissTimer.Start();
        }

        // To stop HelpTipDismiss Timer if the other message box invoked after the HelpTipForm loaded.(Other message box gets stuck)
        public void StopHelpTipAutoCloseTimer()
        {
            helpTipDismissTimer.Stop();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the controls and builds the window icon from the title-bar bitmap with white
        /// made transparent.
        /// </summary>
        private void InitializeComponent()
        {
            this.richTextBox1 = new RichTextBox();
            this.okButton = new RoundedButton();
            this.skipButton = new RoundedButton();
            this.SuspendLayout();
            // 
            // richTextBox1
            // 
            this.richTextBox1.BackColor = Color.White;
            this.richTextBox1.BorderStyle = BorderStyle.None;
            this.richTextBox1.Location = new Point(15, 15);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.Size = new Size(466, 63);
            this.richTextBox1.TabStop = false;
            // 
            // okButton
            // 
            this.okButton.AutoSize = true;
            this.okButton.BackColor = Color.FromArgb(26, 176, 149);
            this.okButton.BackgroundColor = Color.FromArgb(20, 124, 237);
            this.okButton.BorderColor = Color.Transparent;
            this.okButton.BorderRadius = 4;
            this.okButton.BorderSize = 0;
            this.okButton.FlatAppearance.BorderSize = 0;
            this.okButton.FlatStyle = FlatStyle.Flat;
            this.okButton.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.okButton.ForeColor = Color.White;
            this.okButton.Location = new Point(398, 157);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(86, 35);
            this.okButton.TabIndex = 2;
            this.okButton.TextColor = Color.White;
            this.okButton.UseVisualStyleBackColor = false;
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // skipButton
            // 
            this.skipButton.AutoSize = true;
            this.skipButton.BackColor = Color.Transparent;
            this.skipButton.BackgroundColor = Color.Transparent;
            this.skipButton.BorderColor = Color.Transparent;
            this.skipButton.BorderRadius = 4;
            this.skipButton.BorderSize = 0;
            this.skipButton.FlatAppearance.BorderSize = 0;
            this.skipButton.FlatStyle = FlatStyle.Flat;
            this.skipButton.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.skipButton.ForeColor = Color.FromArgb(26, 176, 149);
            this.skipButton.Location = new Point(12, 157);
            this.skipButton.Name = "skipButton";
            this.skipButton.Size = new Size(50, 35);
            this.skipButton.TabIndex = 3;
            this.skipButton.TextAlign = ContentAlignment.MiddleLeft;
            this.skipButton.TextColor = Color.FromArgb(20, 124, 237);
            this.skipButton.UseVisualStyleBackColor = false;
            this.skipButton.Click += new EventHandler(this.skipButton_Click);
            // 
            // HelpTipForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(498, 215);
            this.Controls.Add(this.skipButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.richTextBox1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            using (Bitmap titleBarBitmap = Resources.ic_title_bar)
            {
                titleBarBitmap.MakeTransparent(Color.White);
                IntPtr iconHandle = titleBarBitmap.GetHicon();
                this.Icon = Icon.FromHandle(iconHandle);
            }
            this.Name = "HelpTipForm";
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Evdeza RPA Agent - Info";
            this.Load += new EventHandler(this.HelpTipForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

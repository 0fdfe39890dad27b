/*
 * Shows a 30-second countdown window that offers an agent update. The update starts when the user
 * presses Continue or when the countdown reaches zero; the user declines with Remind me later or
 * by closing the window. A one-second WinForms timer, started on Load, rewrites the number in the
 * label and calls StartUpdate at zero. StartUpdate and the decline paths each stop that timer,
 * then run the shared AgentUpdater work on a new thread. The manualClose flag separates closes
 * made by CloseForm from any other close, and only other closes run the decline path in OnClosing.
 * Declining either rolls back or closes the DMS connection, depending on
 * RPAUtils.isBelowMinimumSupportVersion.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;

namespace ZALLATRA
{
    public class AutoUpdateIntimator : System.Windows.Forms.Form
    {
        private static RPALogger logger = RPALogger.GetLogger();
        private static string classname = "AutoUpdateIntimator";
        private static AgentUpdater autoUpdate = AgentUpdater.GetInstance(); // No I18N
        private static ZALLATRAAutomation automation = ZALLATRAAutomation.GetInstance(); // No I18N

        /// <summary>
        /// Raises Tick on the UI thread once a second, so UpdateCheckTimer can change the label
        /// directly. It is created in the constructor but only started at the end of
        /// UpdateFormLoad.
        /// </summary>
        private System.Windows.Forms.Timer updateFormTimer;
        /// <summary>
        /// Counts ticks since the timer started and is never reset, so the countdown runs once per
        /// form instance.
        /// </summary>
        private int elapsedSeconds;
        /// <summary>
        /// Stays true unless CloseForm runs; OnClosing treats a true value as the user dismissing
        /// the window and runs the decline path.
        /// </summary>
        private bool manualClose = true;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label autoUpdateLabel;
        private RoundedButton remindMeLaterButton;
        private RoundedButton continueButton;
        private System.Windows.Forms.CheckBox dontShowAgain;
        /// <summary>
        /// Wires the timer before the controls are built, then reads this.Handle, which forces the
        /// native window to exist so the tray application's icon handle can be sent to it.
        /// </summary>
        public AutoUpdateIntimator()
        {
            updateFormTimer = new System.Windows.Forms.Timer();
            updateFormTimer.Interval = 1000;
            updateFormTimer.Tick += new System.EventHandler(UpdateCheckTimer);
            InitializeComponent();
            NativeUtils.SendMessage(this.Handle, 128, 1, ZALLATRA.Properties.Resources.SystemTrayApp.Handle);
        }

        private void ContinueUpdateButton(System.Object sender, System.EventArgs e)
        {
            string methodName = classname + ".ContinueUpdateButton"; // No I18N
            logger.Entry(methodName);
            StartUpdate();
        }

        private void RemindMeLaterButton(System.Object sender, System.EventArgs e)
        {
            string methodName = classname + ".RemindMeLaterButton"; // No I18N
            logger.Entry(methodName);
       // Below the minimum version, declining closes the DMS connection and only hides the window
       // instead of rolling back.
       if (RPAUtils.isBelowMinimumSupportVersion())
      {
        CloseDMSConnection();
      }
      else
      {
        // CloseForm clears manualClose first, so OnClosing does not start a second rollback.
        StopCountDownTimerAndRollBack();
        CloseForm();
      }

        }

        private void StartUpdate()
        {
            string methodName = classname + ".StartUpdate";
            logger.Entry(methodName);
            // Stopping the timer first keeps a later tick from calling StartUpdate again while the
            // download runs.
            updateFormTimer.Stop();
            // The download runs on a new foreground thread, so the UI thread is free to close the
            // form, and that thread can keep the process alive until it finishes.
            Thread updateThread = new Thread(() => {
                    autoUpdate.DownloadAgent(autoUpdate.downloadurl);
            });
            updateThread.Start();
            CloseForm();
        }

        private void StopCountDownTimerAndRollBack()
        {
            string methodName = classname + ".StopCountDownTimerAndRollBack"; // No I18N
            logger.Entry(methodName);
            updateFormTimer.Stop();
            Thread rollBackThread = new Thread(() => {
                    autoUpdate.InitiateRollBackActivity();
            });
            rollBackThread.Start();
        }

        private void UpdateFormLoad(System.Object sender, System.EventArgs e)
        {
            string methodName = classname + ".UpdateFormLoad";
            logger.Entry(methodName);
            System.Drawing.Font boldFont = LatoFont.Font(10, LatoFontStyle.SemiBold); // No I18N
            System.Drawing.Font regularFont = LatoFont.Font(10, LatoFontStyle.Regular); // No I18N
            System.Drawing.Font skipFont = LatoFont.Font(9, LatoFontStyle.SemiBold); // No I18N

            autoUpdateLabel.Font = boldFont;
            dontShowAgain.Font = skipFont;
            remindMeLaterButton.Font = AgentConstants.Button_Font;
            continueButton.Font = AgentConstants.Button_Font;

            int padding = 15; // No I18N
      // The text must contain "30" and no other two-digit number, because UpdateCheckTimer finds
      // the count by string replacement.
      if (RPAUtils.isBelowMinimumSupportVersion())
      {
        autoUpdateLabel.Text = "Mandatory agent update available. Auto-update will start in 30 seconds"; // No I18N
      }
      else
      {
        autoUpdateLabel.Text = "Latest agent update available. Auto-update will start in 30 seconds"; // No I18N
      }
            
            // Worked layout with padding 15: the checkbox sits at x 15 with width 100, so Remind
            // me later runs from 15 + 100 + 225 = 340 to 480, and Continue runs from 495 to 595.
            // The (-38 + height) / 2 offset lines a 38-pixel button up with the checkbox's middle,
            // and it is zero while the checkbox keeps height 38.
            autoUpdateLabel.Location = new System.Drawing.Point(padding, padding);
            dontShowAgain.Bounds = new System.Drawing.Rectangle(padding, autoUpdateLabel.Bottom + 2 * padding, 100, 38);
            remindMeLaterButton.Bounds = new System.Drawing.Rectangle(dontShowAgain.Right + 15 * padding, dontShowAgain.Top + (-38 + dontShowAgain.Height) / 2, 140, 38);
            continueButton.Bounds = new System.Drawing.Rectangle(remindMeLaterButton.Right + padding, dontShowAgain.Top + (-38 + dontShowAgain.Height) / 2, 100, 38);
            // The form is first sized to end 15 pixels past Continue (610 wide in the example),
            // then grown by 50 and 20 pixels, since Bounds includes the window frame while control
            // positions are client coordinates.
            System.Drawing.Rectangle updateFormBounds = this.Bounds;
            updateFormBounds.Height = continueButton.Bottom + padding;
            updateFormBounds.Width = continueButton.Right + padding;
            this.Bounds = updateFormBounds;
            this.Height = this.Height + 50;
            this.Width = this.Width + 20;
            remindMeLaterButton.BorderColor = Color.FromArgb(221, 221, 221);
            remindMeLaterButton.BorderSize = 1;
            updateFormTimer.Start();
        }

        private void UpdateCheckTimer(System.Object sender, System.EventArgs e)
        {
            // Worked count: the first tick gives 29 and turns "30" into "29"; D2 keeps two digits,
            // so "10" becomes "09", and the last tick turns "01" into "00" and starts the update.
            elapsedSeconds += 1;
            int remainingSeconds = 30 - elapsedSeconds;
            autoUpdateLabel.Text = autoUpdateLabel.Text.Replace((remainingSeconds + 1).ToString("D2"), remainingSeconds.ToString("D2"));
            if (remainingSeconds == 0)
            {
                StartUpdate();
            }
        }

        private void DontShowAgain(System.Object sender, System.EventArgs e)
        {
            string methodName = classname + ".DontShowAgain";
            logger.Entry(methodName);
            // Checking hides Remind me later and unchecking shows it again; each click stores the
            // current state as "true" or "false".
            remindMeLaterButton.Visible = !dontShowAgain.Checked;
            string skipValue = dontShowAgain.Checked ? "true" : "false";
            RPASettings.UpdateSettingsValue("autoUpdateIntimateFormSkipped", skipValue, true);
        }

        public void CloseForm()
        {
            // Clearing the flag before Close tells OnClosing that code made this close, so the
            // decline path is skipped.
            manualClose = false;
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // A true flag means the window closed some other way than CloseForm, such as its
            // title-bar button, and that is handled like Remind me later.
            if (manualClose)
            {
              if (RPAUtils.isBelowMinimumSupportVersion())
              {
                CloseDMSConnection();
              }
              else
              {
                StopCountDownTimerAndRollBack();
              }
            }

        }

        private void CloseDMSConnection()
        {
            string methodName = classname + ".CloseDMSConnection";
            logger.Entry(methodName);
            
            // The form is hidden, not closed. The timer is stopped so the countdown cannot start
            // the download afterwards, and updates are switched off on the shared AgentUpdater.
            this.Visible = false;
            StatusManager.manager.Status = ConnectivityStatus.BelowMinimumVersion;
            autoUpdate.updateFlagEnabled = false;
            updateFormTimer.Stop();
            WebSharpDMSConnector.GetInstance().CloseDMS();
            logger.Info(methodName, "Agent version is lower than min supported version. DMS connection is closed.", false); // No I18N           
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style construction. UpdateFormLoad later replaces the fonts, the label text,
        /// and the positions and sizes set here, so layout changes belong there. The bitmap is
        /// disposed by the using block once GetHicon has produced the icon handle.
        /// </summary>
        private void InitializeComponent()
        {
            this.autoUpdateLabel = new System.Windows.Forms.Label();
            this.continueButton = new ZALLATRA.RoundedButton();
            this.remindMeLaterButton = new ZALLATRA.RoundedButton();
            this.dontShowAgain = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // autoUpdateLabel
            // 
            this.autoUpdateLabel.AutoSize = true;
            this.autoUpdateLabel.Location = new System.Drawing.Point(190, 35);
            this.autoUpdateLabel.Name = "autoUpdateLabel";
            this.autoUpdateLabel.Size = new System.Drawing.Size(107, 13);
            this.autoUpdateLabel.TabIndex = 0;
            // 
            // continueButton
            // 
            this.continueButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(20)))), ((int)(((byte)(124)))), ((int)(((byte)(237)))));
            this.continueButton.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(20)))), ((int)(((byte)(124)))), ((int)(((byte)(237)))));
            this.continueButton.BorderColor = System.Drawing.Color.Transparent;
            this.continueButton.BorderRadius = 4;
            this.continueButton.BorderSize = 0;
            this.continueButton.FlatAppearance.BorderSize = 0;
            this.continueButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.continueButton.ForeColor = System.Drawing.Color.White;
            this.continueButton.Location = new System.Drawing.Point(376, 125);
            this.continueButton.Name = "continueButton";
            this.continueButton.Size = new System.Drawing.Size(88, 37);
            this.continueButton.TabIndex = 4;
            this.continueButton.Text = "Continue";
            this.continueButton.TextColor = System.Drawing.Color.White;
            this.continueButton.UseVisualStyleBackColor = false;
            this.continueButton.Click += new System.EventHandler(this.ContinueUpdateButton);
            // 
            // remindMeLaterButton
            // 
            this.remindMeLaterButton.BackColor = System.Drawing.Color.Transparent;
            this.remindMeLaterButton.BackgroundColor = System.Drawing.Color.Transparent;
            this.remindMeLaterButton.BorderColor = System.Drawing.Color.Transparent;
            this.remindMeLaterButton.BorderRadius = 4;
            this.remindMeLaterButton.BorderSize = 0;
            this.remindMeLaterButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.remindMeLaterButton.ForeColor = System.Drawing.Color.Gray;
            this.remindMeLaterButton.Location = new System.Drawing.Point(232, 125);
            this.remindMeLaterButton.Name = "cancelButton";
            this.remindMeLaterButton.Size = new System.Drawing.Size(93, 37);
            this.remindMeLaterButton.TabIndex = 3;
            this.remindMeLaterButton.Text = "Remind me later";
            this.remindMeLaterButton.TextColor = System.Drawing.Color.Gray;
            this.remindMeLaterButton.UseVisualStyleBackColor = false;
            this.remindMeLaterButton.Click += new System.EventHandler(this.RemindMeLaterButton);
            // 
            // dontShowAgain
            // 
            this.dontShowAgain.AutoSize = true;
            this.dontShowAgain.BackColor = System.Drawing.Color.Transparent;
            this.dontShowAgain.FlatAppearance.BorderSize = 0;
            this.dontShowAgain.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.dontShowAgain.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dontShowAgain.Location = new System.Drawing.Point(72, 154);
            this.dontShowAgain.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.dontShowAgain.Name = "skipButton";
            this.dontShowAgain.Size = new System.Drawing.Size(193, 24);
            this.dontShowAgain.TabIndex = 3;
            this.dontShowAgain.Text = "Don\'t show again";
            this.dontShowAgain.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.dontShowAgain.UseVisualStyleBackColor = false;
            this.dontShowAgain.Click += new System.EventHandler(this.DontShowAgain);
            //Setting form icon
            using (var bmp = ZALLATRA.Properties.Resources.ic_title_bar)
            {
                //Make a background color transparent for the bitmap
                bmp.MakeTransparent(Color.White);
                System.IntPtr Hicon = bmp.GetHicon();
                this.Icon = System.Drawing.Icon.FromHandle(Hicon);
            }
            // 
            // AutoUpdateIntimator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.ClientSize = new System.Drawing.Size(520, 193);
            this.Controls.Add(this.dontShowAgain);
            this.Controls.Add(this.continueButton);
            this.Controls.Add(this.remindMeLaterButton);
            this.Controls.Add(this.autoUpdateLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AutoUpdateIntimator";
            this.Text = "Evdeza RPA Agent - Update";
            this.Load += new System.EventHandler(this.UpdateFormLoad);

            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

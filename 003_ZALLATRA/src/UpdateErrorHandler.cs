/*
 * Shows the window that follows a failed agent update and offers Try again, which reruns the
 * manual update on a new thread, or Roll back, which runs AgentUpdater's rollback on a new thread.
 * The caller passes an HTTP status name, and on Load the value "NotFound" switches to a different
 * message with Try again hidden. The version check RPAUtils.isBelowMinimumSupportVersion decides
 * which buttons remain. manualClose separates CloseForm from a user close. A user close rolls back
 * on a supported version, and otherwise marks the agent as below minimum version and refreshes its
 * status.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using System.Net.Http.Headers;
using System.Net;

namespace ZALLATRA
{
    public class UpdateErrorHandler : System.Windows.Forms.Form
    {
        private static RPALogger logger = RPALogger.GetLogger();
        private static string classname = "UpdateErrorHandler";
        private static AgentUpdater autoUpdate = AgentUpdater.GetInstance(); // No I18N
        private static ZALLATRAAutomation automation = ZALLATRAAutomation.GetInstance(); // No I18N
        /// <summary>
        /// Compared with HttpStatusCode.NotFound.ToString(), the enum name "NotFound", so a numeric
        /// string such as "404" takes the generic path, and null skips the check.
        /// </summary>
        private string httpStatusCode;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label updateFailedTextLabel;
        private RoundedButton rollBackButton;
        private RoundedButton tryAginButton;
        /// <summary>
        /// Cleared by CloseForm; while true, OnClosing treats the close as a dismissal and starts
        /// rollback or status handling on its own thread.
        /// </summary>
        private bool manualClose = true;
        public UpdateErrorHandler(string httpStatusCode)
        {
            InitializeComponent();
            NativeUtils.SendMessage(this.Handle, 128, 1, ZALLATRA.Properties.Resources.SystemTrayApp.Handle);
            this.httpStatusCode = httpStatusCode;
        }

        private void UpdateRollBackFormLoad(System.Object sender, System.EventArgs e)
        {
            string methodName = classname + ".UpdateRollBackFormLoad";
            logger.Entry(methodName);

            System.Drawing.Font boldFont = LatoFont.Font(10, LatoFontStyle.SemiBold); // No I18N

            updateFailedTextLabel.Font = boldFont;
            tryAginButton.Font = AgentConstants.Button_Font;
            rollBackButton.Font = AgentConstants.Button_Font;

            // Setting Bounds
            int padding = 15; // No I18N

            updateFailedTextLabel.Location = new System.Drawing.Point(padding, padding);
            // Worked layout with padding 15: Try again keeps its designer width 88 and is
            // right-aligned 15 pixels inside the current window width, frame included. Roll back
            // starts 15 + 93 pixels left of it and is widened by 15 / 2 = 7 in integer division,
            // to 100, leaving an 8-pixel gap.
            tryAginButton.Bounds = new System.Drawing.Rectangle(this.Bounds.Width - padding - tryAginButton.Width, updateFailedTextLabel.Bottom + 2 * padding, tryAginButton.Width, 38);
            rollBackButton.Bounds = new System.Drawing.Rectangle(tryAginButton.Left - padding - rollBackButton.Width, tryAginButton.Top, rollBackButton.Width + padding / 2, tryAginButton.Height);
            System.Drawing.Rectangle updateFormBounds = this.Bounds;
            // The form is then sized to end 15 pixels past Try again and grown by 48 and 18
            // pixels, since Bounds includes the frame.
            updateFormBounds.Height = tryAginButton.Bottom + padding;
            updateFormBounds.Width = tryAginButton.Right + padding;
            this.Bounds = updateFormBounds;
            this.Height += 48;
            this.Width += 18;
            rollBackButton.BorderColor = Color.FromArgb(221, 221, 221);
            rollBackButton.BorderSize = 1;

            if(httpStatusCode != null)
            {
              // Only the "NotFound" name gets this message, and the return keeps the generic text
              // below from replacing it.
              if (httpStatusCode == HttpStatusCode.NotFound.ToString())
              {
                if (RPAUtils.isBelowMinimumSupportVersion())
                {
                  // No button remains here, so closing the window is the only action left, and
                  // OnClosing handles that by marking the version status.
                  rollBackButton.Visible = false;
                  tryAginButton.Visible = false;
                }
                else
                {
                  tryAginButton.Visible = false;
                  // Roll back takes the right-hand spot and the blue and white look of the hidden
                  // Try again button.
                  rollBackButton.Location = new Point(this.Width - (2 * padding) - rollBackButton.Width - 3, updateFailedTextLabel.Bottom + (2 * padding));
                  rollBackButton.BackColor = Color.FromArgb(20, 124, 237);
                  rollBackButton.BackgroundColor = Color.FromArgb(20, 124, 237);
                  rollBackButton.TextColor = Color.White;
                }

                updateFailedTextLabel.Text = "Failed to update Evdeza RPA agent. The latest version isn't available for download.\nPlease contact support for assistance."; // No I18N
                return;
              } 
            }
            

            // For other failures, below the minimum version only Try again stays; otherwise both
            // buttons stay.
            if (RPAUtils.isBelowMinimumSupportVersion() == true)
            {
              rollBackButton.Visible = false;
              updateFailedTextLabel.Text = "Failed to update Evdeza RPA Agent. Please try again.";  // No I18N
            }
            else
            {
              updateFailedTextLabel.Text = "Failed to update Evdeza RPA agent.\nPlease try again or roll back to an older version of the agent.";  // No I18N
            }
          
         
        }

        private void TryAgainButton(System.Object sender, System.EventArgs e)
        {
            string methodName = classname + ".TryAgainButton";
            logger.Entry(methodName);
            // The retry runs on a new thread, and CloseForm clears manualClose so OnClosing does
            // not also start a rollback.
            Thread tryAgainThread = new Thread(() => {
                autoUpdate.InitiateUpdatePreProcessingActivityAndUpdateIfRequired(UpdateType.MANUAL_UPDATE,false);
            });
            tryAgainThread.Start();
            CloseForm();
        }

        private void RollBackButton(System.Object sender, System.EventArgs e)
        {
            string methodName = classname + ".RollBackButton";
            logger.Entry(methodName);
            Thread rollBackThread = new Thread(() => {
                AgentUpdater.GetInstance().RollBackTheUpdate();
            });
            rollBackThread.Start();
            CloseForm();
        }

        public void CloseForm()
        {
            manualClose = false;
            // Invoke runs Close on the thread that owns the window, so CloseForm may be called
            // from other threads; on the UI thread it runs directly.
            this.Invoke((Action)delegate {
                Close();
            });
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            if (manualClose)
            {
                // The status or rollback work goes to a new thread, so the closing window is not
                // held up by it.
                Thread rollBackThread = new Thread(() => {
                   // Below the minimum version nothing is rolled back: updates are switched off,
                   // the status is set to BelowMinimumVersion, and the agent status is refreshed.
                   if (RPAUtils.isBelowMinimumSupportVersion() == true)
                    {
                        autoUpdate.updateFlagEnabled = false;
                        StatusManager.manager.Status = ConnectivityStatus.BelowMinimumVersion;
                        RPAUtils.RefreshAgentStatus();
                        return;
                        
                    }
                    AgentUpdater.GetInstance().RollBackTheUpdate();

                });
                rollBackThread.Start();
            }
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
        /// Designer-style construction. UpdateRollBackFormLoad replaces the fonts, label text and
        /// button placement, and the Try again width 88 and Roll back width 93 set here feed its
        /// layout arithmetic.
        /// </summary>
        private void InitializeComponent()
        {
            this.updateFailedTextLabel = new System.Windows.Forms.Label();
            this.rollBackButton = new ZALLATRA.RoundedButton();
            this.tryAginButton = new ZALLATRA.RoundedButton();
            this.SuspendLayout();
            // 
            // updateFailedTextLabel
            // 
            this.updateFailedTextLabel.MaximumSize = new System.Drawing.Size(600, 0);
            this.updateFailedTextLabel.AutoSize = true;
            this.updateFailedTextLabel.Location = new System.Drawing.Point(32, 44);
            this.updateFailedTextLabel.Name = "label1";
            this.updateFailedTextLabel.Size = new System.Drawing.Size(346, 13);
            this.updateFailedTextLabel.TabIndex = 0;
            // 
            // rollBackButton
            // 
            this.rollBackButton.BackColor = System.Drawing.Color.Transparent;
            this.rollBackButton.BackgroundColor = System.Drawing.Color.Transparent;
            this.rollBackButton.BorderColor = System.Drawing.Color.Transparent;
            this.rollBackButton.BorderRadius = 4;
            this.rollBackButton.BorderSize = 0;
            this.rollBackButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rollBackButton.ForeColor = System.Drawing.Color.Gray;
            this.rollBackButton.Location = new System.Drawing.Point(72, 154);
            this.rollBackButton.Name = "rollBackButton";
            this.rollBackButton.Size = new System.Drawing.Size(93, 37);
            this.rollBackButton.TabIndex = 3;
            this.rollBackButton.Text = "Roll back";
            this.rollBackButton.TextColor = System.Drawing.Color.Gray;
            this.rollBackButton.UseVisualStyleBackColor = false;
            this.rollBackButton.Click += new System.EventHandler(this.RollBackButton);
            // 
            // tryAginButton
            // 
            this.tryAginButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(20)))), ((int)(((byte)(124)))), ((int)(((byte)(237)))));
            this.tryAginButton.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(20)))), ((int)(((byte)(124)))), ((int)(((byte)(237)))));
            this.tryAginButton.BorderColor = System.Drawing.Color.Transparent;
            this.tryAginButton.BorderRadius = 4;
            this.tryAginButton.BorderSize = 0;
            this.tryAginButton.FlatAppearance.BorderSize = 0;
            this.tryAginButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.tryAginButton.ForeColor = System.Drawing.Color.White;
            this.tryAginButton.Location = new System.Drawing.Point(376, 125);
            this.tryAginButton.Name = "roundedButton2";
            this.tryAginButton.Size = new System.Drawing.Size(88, 37);
            this.tryAginButton.TabIndex = 4;
            this.tryAginButton.Text = "Try again";
            this.tryAginButton.TextColor = System.Drawing.Color.White;
            this.tryAginButton.UseVisualStyleBackColor = false;
            this.tryAginButton.Click += new System.EventHandler(this.TryAgainButton);
            //Setting form icon
            using (var bmp = ZALLATRA.Properties.Resources.ic_title_bar)
            {
                //Make a background color transparent for the bitmap
                bmp.MakeTransparent(Color.White);
                System.IntPtr Hicon = bmp.GetHicon();
                this.Icon = System.Drawing.Icon.FromHandle(Hicon);
            }
            // 
            // UpdateRollBackForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.ClientSize = new System.Drawing.Size(544, 150);
            this.Controls.Add(this.tryAginButton);
            this.Controls.Add(this.rollBackButton);
            this.Controls.Add(this.updateFailedTextLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Load += new System.EventHandler(this.UpdateRollBackFormLoad);
            this.Name = "UpdateRollBackForm";
            this.Text = "Evdeza RPA Agent - Update failed";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

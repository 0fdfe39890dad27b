/*
 * Shows a small dialog whose title, message, button texts, actions and optional link all come from
 * a CustomHelpTipConfig. The constructor stores the config before building the controls. The Load
 * handler then picks one of three text displays (plain label, rich text or link label), places the
 * buttons below it and sizes the form around them. Each button runs its optional configured action
 * and then closes the form. Clicking the link opens its target through the shell and closes the
 * form.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace ZALLATRA
{
    public partial class CustomHelpTip : Form
    {

        private static RPALogger logger = RPALogger.GetLogger();
        private static string classname = "AutoUpdateIntimator";
        /// <summary>
        /// Set only by the constructor and read by Load and both button handlers, so it must be
        /// non-null before the form is shown.
        /// </summary>
        CustomHelpTipConfig customHelpTipConfig;

        public CustomHelpTip(CustomHelpTipConfig customHelpTipConf)
        {
            this.customHelpTipConfig = customHelpTipConf;
            InitializeComponent();
            // Reading Handle here creates the window after InitializeComponent, and the message
            // passes it the handle of the tray application's icon.
            NativeUtils.SendMessage(Handle, 128, (IntPtr)(true ? 1 : 0), Properties.Resources.SystemTrayApp.Handle);
        }
        private void LoadHelpTip(object sender, EventArgs e)
        {
            Font font = LatoFont.Font(10, LatoFontStyle.SemiBold);
            messagelabel.Font = font;
            richTextBox.Font = LatoFont.Font(10, LatoFontStyle.Regular);
            rightButton.Font = AgentConstants.Button_Font;
            leftButton.Font = AgentConstants.Button_Font;
            messagelabel.Text = customHelpTipConfig.message;
            leftButton.Text = customHelpTipConfig.leftButtonText;
            rightButton.Text = customHelpTipConfig.rightButtonText;
            int padding = 15;
            // A non-empty rich text message fixes the form width at 700 and shows the RichTextBox
            // in place of the label.
            bool isRichMsg = !ExtensionClass.IsNullOrEmpty(customHelpTipConfig.richTextMessage);
            this.Width = isRichMsg ? 700 : messagelabel.Width + 2 * padding;
            messagelabel.Location = new Point(padding, padding);
            // y tracks the bottom of whichever text control is shown, so the buttons land 30
            // pixels below it.
            int y = messagelabel.Bottom;
            if (isRichMsg)
            {
                richTextBox.Visible = true;
                messagelabel.Visible = false;

                richTextBox.Rtf = customHelpTipConfig.richTextMessage;
                richTextBox.Bounds = new Rectangle(padding, padding, this.Width - (2 * padding), 50);
                y = richTextBox.Bottom;
            }
            // The right button is right-aligned 15 pixels inside the current width; the left
            // button sits 15 pixels to its left with the same top and height, and is 7 pixels
            // wider (15 / 2 in integer math).
            rightButton.Bounds = new Rectangle(this.Bounds.Width - padding - rightButton.Width, y + (2 * padding), rightButton.Width, 38);
            leftButton.Bounds = new Rectangle(rightButton.Left - padding - leftButton.Width, rightButton.Top, leftButton.Width + (padding / 2), rightButton.Height);
            this.Text = customHelpTipConfig.title;
            Rectangle rectangle = this.Bounds;
            // Example: a rich text box at y 15 with height 50 ends at 65, so the buttons span 95
            // to 133, the height becomes 148, and then 193 after the extra 45.
            rectangle.Height = rightButton.Bottom + padding;
            rectangle.Width = rightButton.Right + padding;
            this.Bounds = rectangle;
            this.Height += 45;
            this.Width += 18;
            // An empty text hides that button, but its position is still computed above.
            leftButton.Visible = !ExtensionClass.IsNullOrEmpty(customHelpTipConfig.leftButtonText);
            rightButton.Visible = !ExtensionClass.IsNullOrEmpty(customHelpTipConfig.rightButtonText);

            linkLabel.Enabled = true;
            bool hasLink = !ExtensionClass.IsNullOrEmpty(customHelpTipConfig.linkUrl);
            linkLabel.Visible = hasLink;
            if (hasLink)
            { 
                // The link layout gives back the 45 extra pixels of height.
                this.Height -= 45;
                messagelabel.Visible = false;
                linkLabel.Text = customHelpTipConfig.message;
                linkLabel.Font = font;
                linkLabel.Links[0].LinkData = "download and install it here";
                // Uses fixed character offsets, so the URL is attached to characters 113 to 141 of
                // the message text.
                linkLabel.Links.Add(113, 29, customHelpTipConfig.linkUrl);
                linkLabel.LinkBehavior = LinkBehavior.NeverUnderline;
                linkLabel.Location = new Point(padding, padding);
            }
            leftButton.BorderColor = Color.FromArgb(221, 221, 221);
            leftButton.BorderSize = 1;
            this.CenterToScreen();
        }

        private void RightButtonAction(object sender, EventArgs e)
        {
            string methodName = classname + "." + nameof(RightButtonAction);
            logger.Entry(methodName);
            if (customHelpTipConfig.rightButtonAction != null)
            {
                // Runs the configured delegate on the form's UI thread before closing.
                this.Invoke(customHelpTipConfig.rightButtonAction);
            }
            if (this != null)
            {
                this.Close();
            }

        }
        private void LeftButtonAction(object sender, EventArgs e)
        {
            string methodName = classname + "." + nameof(LeftButtonAction);
            logger.Entry(methodName);
            if (customHelpTipConfig.leftButtonAction != null)
            {
                this.Invoke(customHelpTipConfig.leftButtonAction);
            }
            if (this != null)
            {
                this.Close();
            }

        }

        private void LinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // UseShellExecute lets the shell open the link's data, such as a URL, with its default
            // handler.
            Process.Start(new ProcessStartInfo
            {
                FileName = (string)e.Link.LinkData,
                UseShellExecute = true
            });
            Close();
        }
    }
}

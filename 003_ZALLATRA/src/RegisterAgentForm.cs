/*
 * Shows a registration dialog that collects an agent name and an agent installation key, decrypts
 * the key into "##"-separated fields and passes them to Enrollment.Regsiter. The Load handler sets
 * the fonts and lays out every control by hand, and it prefills the fields from
 * ZALLATRAAutomation.keyArgs when they are present. Registration progress comes back through
 * RegisterationWebApICallBack, which turns the register button off and on. The proxy button
 * decrypts the same key to find a url field before it opens the proxy editor. If the form closes
 * while no key is registered, the whole application exits.
 */
using System;
using System.Drawing;
using System.Security.Principal;
using System.Windows.Forms;

namespace ZALLATRA
{
    public class RegisterAgentForm : Form
    {
        private RPALogger logger = RPALogger.GetLogger();
        private string className = "RegisterAgentForm";
        /// <summary>
        /// Proxy settings entered but not yet saved, stored by SetUnsavedProxy. The field is passed
        /// to enrollment and to the proxy editor, and while it is non-null OnActivated labels the
        /// button "Edit proxy".
        /// </summary>
        private ProxyInfo unsavedProxyInfo;
        /// <summary>
        /// Public flag set from outside the form. RestoreCheckBox reads it to untick auto-update
        /// after an elevation request.
        /// </summary>
        public bool elevationCancelled = false;

        private System.ComponentModel.IContainer components;
        private Button barCloseButton;
        private Label agentKeyLabel;
        private ZALLATRATextBox agentKeyField;
        private ZALLATRATextBox agentNameField;
        private Label agentNameLabel;
        private CheckBox autoUpdate;
        private Panel panel1;
        private PictureBox titleBarPictureBox;
        private PictureBox pictureBox;
        private Label titleLabel;
        private RoundedButton registerButton;
        private RoundedButton setProxyButton;
        private Label agentKeyStarLabel;
        private Label registerInfoLabel;

        public RegisterAgentForm()
        {
            InitializeComponent();
            // WM_SETICON with wParam 1 (ICON_BIG) sets the large window icon from the tray
            // resource.
            NativeUtils.SendMessage(Handle, NativeUtils.WM_SETICON, 1, Properties.Resources.SystemTrayApp.Handle);
            // InitializeComponent has already subscribed RegisterAgent_Load, so that handler runs
            // first and sizes the form before this one centers it.
            Load += RegisterAgentForm_Load;
        }

        private void RegisterAgentForm_Load(object sender, EventArgs e)
        {
            CenterToScreen();
        }
        private void RegisterButtonAction(object sender, EventArgs e)
        {
            var logComp = className + ".RegisterButtonAction";
            logger.Entry(logComp);
            // A null result means a help tip has already been shown, so nothing more happens here.
            string[] splitValues = ValidateAndGetSplittedAgentKeys();
            if (splitValues != null)
            {
                // The callback is handed over so that the enrollment code can disable and
                // re-enable the register button.
                Enrollment.Regsiter(splitValues, unsavedProxyInfo, agentNameField, autoUpdate.Checked, RegisterationWebApICallBack, agentKeyField);
            }
        }
        /// <summary>
        /// Only started and ended change anything: the button stays disabled while a registration
        /// is in flight. Any other state is ignored.
        /// </summary>
        public void RegisterationWebApICallBack(Registeration state) 
        {
            switch (state)
            {
                case Registeration.started:
                    registerButton.Enabled = false;
                    break;

                case Registeration.ended:
                    registerButton.Enabled = true;
                    break;
            }

        }

        public void SetUnsavedProxy(ProxyInfo info)
        {
            unsavedProxyInfo = info;
        }

        /// <summary>
        /// Closing the dialog before a key has been registered shuts down the whole application.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!RPAUtils.IsAgentKeyRegistered())
            {
                ZTrayApplicationContext.appContext.ExitApp(false);
            }
        }

        private string[] ValidateAndGetSplittedAgentKeys()
        {
            // An empty key field shows a help tip and returns null instead of trying to decrypt.
            if (agentKeyField.Text.Length < 1)
            {
                RPAUtils.ShowHelpTip("Copy and paste the agent installation key from your Evdeza RPA account.", 450, HorizontalAlignment.Left, false, true, true);
                return null;
            }
            // The master key has to be set before CryptUtil.GetInstance reads
            // ZALLATRAAutomation.MASTER_ENCRIPTION_KEY.
            ZALLATRAAutomation.SetMASTER_ENCRIPTION_KEY(RPAUtils.StringFromBase64String(Properties.Settings.Default.masterEncryptionKey));
            string[] splitNos = { "##" };
            string[] devKeys = agentKeyField.Text.Split(splitNos, StringSplitOptions.None);
            string decryptStr = null;
            // Production keys are decrypted whole. If any "##" segment is exactly "dev=t", the dev
            // master key is used instead, only the first segment is decrypted, and "##dev=t" is
            // added back so the flag survives the split. For example, "ABC##dev=t" becomes
            // decrypt("ABC") + "##dev=t".
            if (Array.IndexOf(devKeys, "dev=t") == -1)
            {
                decryptStr = CryptUtil.GetInstance(ZALLATRAAutomation.MASTER_ENCRIPTION_KEY, 1).decrypt(agentKeyField.Text);
            }
            else
            {
                //set dev key
                ZALLATRAAutomation.SetMASTER_ENCRIPTION_KEY(RPAUtils.StringFromBase64String(Properties.Settings.Default.devMasterEncryptionKey));
                decryptStr = CryptUtil.GetInstance(ZALLATRAAutomation.MASTER_ENCRIPTION_KEY, 1).decrypt(devKeys[0]) + "##dev=t";
            }
            
            string[] splitValues = decryptStr.Split(splitNos, StringSplitOptions.None);
            // A decrypted key needs at least 9 "##" fields. Anything shorter gets a format help
            // tip and null.
            if (splitValues == null || splitValues.Length < 9)
            {
                RPAUtils.ShowHelpTip("Agent installation key isn't in a proper format. Copy the key from your Evdeza RPA account and try again.", 500, HorizontalAlignment.Left, false, true, true);
                return null;
            }
            return splitValues;
        }

        private void AutoUpdateCheckBoxAction(object sender, EventArgs e)
        {
            var logComp = className + ".AutoUpdateCheckBoxAction";
            logger.Entry(logComp);
            // Elevation is requested only when the box is being ticked and auto-update isn't
            // already possible. The typed key and name are saved to registrationDetails first.
            if (autoUpdate.Checked && !RPAUtils.IsAutoUpdatable())
            {
                ZALLATRAAutomation.registrationDetails = new string[] { this.agentKeyField.Text, this.agentNameField.Text };
                RunAsAdmin();
            }
        }

        public void RestoreCheckBox()
        {
            var logComp = className + ".RestoreCheckBox";
            logger.Entry(logComp);

            // The box is unticked only when elevation was cancelled. Otherwise its state is left
            // as it is.
            if (elevationCancelled)
            {
                autoUpdate.Checked = false;
            }
        }

        private void RunAsAdmin()
        {
            var logComp = className + ".RunAsAdmin";
            logger.Entry(logComp);
            RPAUtils.ToggleAgentPrivileges("Elevated", true, true);
       }

        private void EditProxyButtonAction(object sender, EventArgs e)
        {
            var logComp = className + ".EditProxyButtonAction";
            logger.Entry(logComp);
            string[] splitValues = ValidateAndGetSplittedAgentKeys();

            if (splitValues == null) return;

            string url = null;

            // Takes the text after the first "=" in the first field that starts with "url", so
            // "url=x" gives "x". If no such field exists, url stays null. If a url field has no
            // "=", IndexOf returns -1 and Substring(0) keeps the whole field.
            for (int i = 0; i < splitValues.Length; i++)
            {
                if (splitValues[i].StartsWith("url"))
                {
                    int idx = splitValues[i].IndexOf("=");
                    url = splitValues[i].Substring(idx + 1);
                    break;
                }
            }

            // The HTTP request config is rebuilt from the decrypted fields before the proxy editor
            // opens.
            ZALLATRAAutomation.GetInstance().httpReqConfig = ZALLATRAAutomation.GetInstance().PopulateRPAConfig(splitValues);
            ZTrayApplicationContext.appContext.ShowEditProxyConfiguration(true, unsavedProxyInfo, url);
        }

        private void RegisterAgent_Load(object sender, EventArgs e)
        {
            // Bounds.Width below is read after this assignment, so the fields span 625 - 2*15 =
            // 595 pixels.
            this.Width = 625;
            Font latoBold10 = LatoFont.Font(10, LatoFontStyle.SemiBold);
            Font latoRegular10 = LatoFont.Font(10, LatoFontStyle.Regular);
            Font latoRegular9 = LatoFont.Font(9, LatoFontStyle.SemiBold);
            titleLabel.Font = latoBold10;
            agentKeyStarLabel.Font = latoBold10;
            autoUpdate.Font = latoRegular9;
            agentNameLabel.Font = latoBold10;
            agentNameField.Font = latoRegular10;
            setProxyButton.Font = AgentConstants.Button_Font;
            registerButton.Font = AgentConstants.Button_Font;
            agentKeyField.Font = latoRegular10;
            agentKeyLabel.Font = latoBold10;
            registerInfoLabel.Font = LatoFont.Font(8, LatoFontStyle.Regular);
            autoUpdate.Checked = RPAUtils.IsAutoUpdatable() ? true : false;

            var windowMarginPt = 15;

            // The header panel is given zero height and hidden. Its Bottom is therefore 1, which
            // puts the name label at 1 + 15 = 16.
            panel1.Bounds = new Rectangle(1, 1,
                Bounds.Width - 2, 0);
            panel1.Visible = false;

            // 15 >> 1 is 7, and 15 / 3 is 5 with integer division.
            titleBarPictureBox.Location = new Point(10, (windowMarginPt >> 1));
            titleLabel.Location = new Point(titleBarPictureBox.Right + windowMarginPt / 3, 12);

            barCloseButton.Bounds = new Rectangle(panel1.Right - windowMarginPt - 15,
                10, 15, 20);

            agentNameLabel.Bounds = new Rectangle(windowMarginPt,
                panel1.Bottom + windowMarginPt, 150, 20);
            // 15 / 5 = 3 pixels separate each label from its field.
            agentNameField.Bounds = new Rectangle(windowMarginPt,
                agentNameLabel.Bottom + (windowMarginPt / 5),
                Bounds.Width - 2 * windowMarginPt, 30);

            agentKeyLabel.Bounds = new Rectangle(windowMarginPt,
                agentNameField.Bottom + windowMarginPt, 150, 20);
            agentKeyStarLabel.Location = new Point(agentKeyLabel.Right, agentKeyLabel.Top);
            agentKeyField.Bounds = new Rectangle(windowMarginPt,
                agentKeyLabel.Bottom + (windowMarginPt / 5),
                Bounds.Width - 2 * windowMarginPt, 90);


            autoUpdate.Location = new Point(windowMarginPt, agentKeyField.Bottom + windowMarginPt);
            // The register button is right-aligned inside the margin. The proxy button sits one
            // margin to its left and is 7 pixels (15 / 2) wider than its own size.
            registerButton.Bounds = new Rectangle(Bounds.Width - windowMarginPt - registerButton.Width,
                    autoUpdate.Bottom, registerButton.Width, 38);
            setProxyButton.Bounds = new Rectangle(registerButton.Left - windowMarginPt - setProxyButton.Width,
                                                registerButton.Top, setProxyButton.Width + (windowMarginPt / 2), registerButton.Height);
            registerInfoLabel.Location = new Point(registerButton.Right - registerInfoLabel.Width, setProxyButton.Bottom + windowMarginPt);

            // The form height is cut to end one margin below the info label, then grown by 40 and
            // widened by 18.
            var newBounds = Bounds;
            newBounds.Height = registerInfoLabel.Bottom + windowMarginPt;
            Bounds = newBounds;

            Height += 40;
            Width += 18;

            // Places the help icon just right of the auto-update checkbox, slightly below its top
            // edge.
            pictureBox.Location = new Point(autoUpdate.Width + 8, agentKeyField.Bottom + windowMarginPt + 2);
            pictureBox.BringToFront();
            var toolTip = new ToolTip
            {
                IsBalloon = true,
                UseAnimation = true,
                UseFading = true
            };
            toolTip.SetToolTip(pictureBox, 
                "Enabling auto updates ensures your RPA agent\nalways has the latest version and updates.");


            //For automatic enrolment
            if (ZALLATRAAutomation.keyArgs != null)
            {
                // For automatic enrolment, placeholders are set and then removed before the
                // command-line values are assigned. Index 2 holds the key and index 3 holds the
                // name, and each is used only if the array is long enough.
                agentNameField.PlaceHolderText = "Enter the agent name.";
                agentKeyField.PlaceHolderText = "Copy and paste the agent installation key from your Evdeza RPA account.";
                agentKeyField.removePlaceHolder();
                agentNameField.removePlaceHolder();
                
                if (ZALLATRAAutomation.keyArgs.Length > 2)
                {
                    //enrol commandline arguments: agent key
                    agentKeyField.Text =  ZALLATRAAutomation.keyArgs[2];

                    if (ZALLATRAAutomation.keyArgs.Length > 3)
                    {
                        //enrol commandline arguments: agent name
                        agentNameField.Text = ZALLATRAAutomation.keyArgs[3]; 
                    }
                }
            }
            else
            {
                agentNameField.PlaceHolderText = "Enter the agent name.";
                agentKeyField.PlaceHolderText = "Copy and paste the agent installation key from your Evdeza RPA account.";
            }
                BringToFront();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Runs on every activation, so the button label reflects a proxy saved or left unsaved
            // while the proxy editor was open.
            if (ProxyDetails.GetInstance().IsProxyConfigured() || unsavedProxyInfo != null)
            {
                setProxyButton.Text = "Edit proxy";
            }
            else
            {
                setProxyButton.Text = "Set proxy";
            }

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
        /// Creates the controls with design-time positions, most of which RegisterAgent_Load
        /// overrides. It wires the Click, Load and FormClosing handlers and builds the form icon
        /// from the title-bar bitmap, with white made transparent.
        /// </summary>
        private void InitializeComponent()
        {
            this.agentKeyLabel = new Label();
            this.agentKeyField = new ZALLATRATextBox();
            this.registerButton = new RoundedButton();
            this.setProxyButton = new RoundedButton();
            this.agentNameField = new ZALLATRATextBox();
            this.agentNameLabel = new Label();
            this.autoUpdate = new CheckBox();
            this.panel1 = new Panel();
            this.barCloseButton = new Button();
            this.agentKeyStarLabel = new Label();
            this.titleLabel = new DisabledLabel();
            this.registerInfoLabel = new Label();
            this.titleBarPictureBox = new PictureBox();
            this.pictureBox = new PictureBox();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.titleBarPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // agentKeyStarLabel
            // 
            this.agentKeyStarLabel.AutoSize = true;
            this.agentKeyStarLabel.ForeColor = Color.Red;
            this.agentKeyStarLabel.Location = new Point(80, 120);
            this.agentKeyStarLabel.Margin = new Padding(1, 0, 1, 0);
            this.agentKeyStarLabel.Name = "AgentKeyStarLabel";
            this.agentKeyStarLabel.Size = new Size(75, 16);
            this.agentKeyStarLabel.TabIndex = 10;
            this.agentKeyStarLabel.Text = "*";
            // 
            // agentKeyLabel
            // 
            this.agentKeyLabel.AutoSize = true;
            this.agentKeyLabel.Location = new Point(15, 128);
            this.agentKeyLabel.Name = "label2";
            this.agentKeyLabel.Size = new Size(69, 16);
            this.agentKeyLabel.TabIndex = 3;
            this.agentKeyLabel.Text = "Agent key";
            // 
            // agentKeyField
            // 
            this.agentKeyField.Location = new Point(15, 156);
            this.agentKeyField.Multiline = true;
            this.agentKeyField.Name = "txtKey";
            this.agentKeyField.Size = new Size(500, 75);
            this.agentKeyField.TabIndex = 4;
            // 
            // registerButton
            // 
            this.registerButton.AutoSize = true;
            this.registerButton.DialogResult = DialogResult.OK;
            this.registerButton.FlatStyle = FlatStyle.Flat;
            this.registerButton.Location = new Point(413, 279);
            this.registerButton.Name = "buttonRegisterAgent";
            this.registerButton.Size = new Size(107, 26);
            this.registerButton.TabIndex = 6;
            this.registerButton.Text = "Register agent";
            this.registerButton.UseVisualStyleBackColor = false;
            this.registerButton.BackColor = Color.FromArgb(20, 124, 237);
            this.registerButton.ForeColor = Color.White;
            this.registerButton.UseVisualStyleBackColor = false;
            this.registerButton.Click += new EventHandler(this.RegisterButtonAction);
            // 
            // setProxyButton
            // 
            this.setProxyButton.BorderColor = Color.FromArgb(20, 124, 237);
            this.setProxyButton.BorderSize = 1;
            this.setProxyButton.AutoSize = true;
            this.setProxyButton.BackColor = Color.Transparent;
            this.setProxyButton.ForeColor = Color.FromArgb(20, 124, 237);
            this.setProxyButton.FlatStyle = FlatStyle.Flat;
            this.setProxyButton.Location = new Point(291, 279);
            this.setProxyButton.Name = "setProxy";
            this.setProxyButton.Size = new Size(80, 26);
            this.setProxyButton.TabIndex = 6;
            this.setProxyButton.Text = "Set proxy";
            this.setProxyButton.UseVisualStyleBackColor = false;
            this.setProxyButton.Click += new EventHandler(this.EditProxyButtonAction);
            // 
            // agentNameField
            // 
            this.agentNameField.Location = new Point(15, 87);
            this.agentNameField.Name = "agentName";
            this.agentNameField.Size = new Size(500, 20);
            this.agentNameField.TabIndex = 3;
            // 
            // agentNameLabel
            // 
            this.agentNameLabel.AutoSize = true;
            this.agentNameLabel.Location = new Point(15, 56);
            this.agentNameLabel.Name = "label3";
            this.agentNameLabel.Size = new Size(81, 16);
            this.agentNameLabel.TabIndex = 10;
            this.agentNameLabel.Text = "Agent name";
            // 
            // autoUpdate
            // 
            this.autoUpdate.AutoSize = true;
            this.autoUpdate.Location = new Point(15, 246);
            this.autoUpdate.Name = "autoUpdate";
            this.autoUpdate.TabIndex = 5;
            this.autoUpdate.Text = "Update agent automatically";
            this.autoUpdate.UseVisualStyleBackColor = false;
            this.autoUpdate.TextAlign = ContentAlignment.MiddleLeft;
            this.autoUpdate.Click += new EventHandler(this.AutoUpdateCheckBoxAction);
            // 
            // panel1
            // 
            this.panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.panel1.BackColor = Color.WhiteSmoke;
            this.panel1.Controls.Add(this.barCloseButton);
            this.panel1.Controls.Add(this.titleLabel);
            this.panel1.Controls.Add(this.titleBarPictureBox);
            this.panel1.Location = new Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(530, 40);
            this.panel1.TabIndex = 11;
            // 
            // titleBarPictureBox
            // 
            this.titleBarPictureBox.Image = Properties.Resources.ic_title_bar;
            this.titleBarPictureBox.Location = new Point(10, 12);
            this.titleBarPictureBox.Name = "pictureBox1";
            this.titleBarPictureBox.Size = new Size(21, 26);
            this.titleBarPictureBox.TabIndex = 2;
            this.titleBarPictureBox.TabStop = false;
            this.titleBarPictureBox.Enabled = false;
            // 
            // titleLabel
            // 
            this.titleLabel.Location = new Point(15, 0);
            this.titleLabel.Name = "label1";
            this.titleLabel.Size = new Size(100, 40);
            this.titleLabel.TextAlign = ContentAlignment.MiddleLeft;
            this.titleLabel.TabIndex = 11;
            this.titleLabel.Enabled = false;
            this.titleLabel.AutoSize = true;
            this.titleLabel.Text = "Evdeza RPA Agent - Register";
            // 
            // registerInfoLabel
            // 
            this.registerInfoLabel.Location = new Point(15, 400);
            this.registerInfoLabel.Name = "registerInfoLabel";
            this.registerInfoLabel.Size = new Size(100, 40);
            this.registerInfoLabel.TextAlign = ContentAlignment.MiddleRight;
            this.registerInfoLabel.TabIndex = 11;
            this.registerInfoLabel.AutoSize = true;
            this.registerInfoLabel.Text = "Please switch to the browser after registering the agent";
            // 
            // pictureBox
            // 
            this.pictureBox.InitialImage = Properties.Resources.bar_help;
            this.pictureBox.Image = Properties.Resources.bar_help;
            this.pictureBox.Location = new Point(189, 200);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new Size(12, 12);
            this.pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            this.pictureBox.TabIndex = 2;
            this.pictureBox.TabStop = false;
            // 
            // RegisterAgentForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ButtonHighlight;
            this.ClientSize = new Size(530, 322);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.autoUpdate);
            this.Controls.Add(this.agentNameLabel);
            this.Controls.Add(this.agentKeyStarLabel);
            this.Controls.Add(this.agentNameField);
            this.Controls.Add(this.setProxyButton);
            this.Controls.Add(this.registerButton);
            this.Controls.Add(this.agentKeyField);
            this.Controls.Add(this.agentKeyLabel);
            this.Controls.Add(this.registerInfoLabel);
            this.Controls.Add(this.pictureBox);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Evdeza RPA Agent";
            this.Text = "Evdeza RPA Agent - Register";
            using (Bitmap titleBitmap = Properties.Resources.ic_title_bar)
            {
                titleBitmap.MakeTransparent(Color.White);
                IntPtr iconHandle = titleBitmap.GetHicon();
                this.Icon = Icon.FromHandle(iconHandle);
            }
            this.Load += new EventHandler(this.RegisterAgent_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.titleBarPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.FormClosing += new FormClosingEventHandler(this.Form1_FormClosing);
            this.PerformLayout();
        }
    }
}

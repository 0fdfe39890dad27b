using System;
using System.Drawing;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ZALLATRA
{
    /// <summary>
    /// Set / Edit proxy dialog: proxy server and port (both required), and an optional username
    /// and password. Save first checks that the server URL answers through the proxy. Opened from
    /// the register window (callFromRegisterAgent), the proxy is handed back to that window and is
    /// saved with the registration; opened from the tray, it is saved at once in the agent's config
    /// file as "server#port[#user#password]" and the server connection is remade through it.
    /// Remove proxy clears it the same way.
    /// </summary>
    public class ProxyConfigForm : Form
    {
        private static RPALogger logger = RPALogger.GetLogger();
        private static string className = "ProxyConfigForm";

        private readonly bool callFromRegisterAgent;
        private readonly ProxyInfo unsavedProxyInfo;
        private readonly string serverUrl;

        private System.ComponentModel.IContainer components;
        private Label serverLabel;
        private Label serverStarLabel;
        private TextBox serverField;
        private Label portLabel;
        private Label portStarLabel;
        private TextBox portField;
        private Label usernameLabel;
        private TextBox usernameField;
        private Label passwordLabel;
        private TextBox passwordField;
        private RoundedButton removeProxyButton;
        private RoundedButton cancelButton;
        private RoundedButton saveButton;

        /// <param name="callFromRegisterAgent">true when opened from the register window, before the agent is registered</param>
        /// <param name="unsavedProxyInfo">a proxy entered earlier in the register window and not yet saved, or null</param>
        /// <param name="serverUrl">the server's HTTPS URL, through which the proxy is tested; null skips the test</param>
        public ProxyConfigForm(bool callFromRegisterAgent, ProxyInfo unsavedProxyInfo, string serverUrl)
        {
            string methodName = className + ".ProxyConfigForm";
            logger.Entry(methodName);
            this.callFromRegisterAgent = callFromRegisterAgent;
            this.unsavedProxyInfo = unsavedProxyInfo;
            this.serverUrl = serverUrl;
            InitializeComponent();
            try
            {
                // A wParam of 1 sets the large window icon.
                NativeUtils.SendMessage(Handle, NativeUtils.WM_SETICON, 1, Properties.Resources.SystemTrayApp.Handle);
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            FillCurrentProxy();
        }

        /// <summary>
        /// True when there is a proxy to edit: the unsaved one from the register window, or the
        /// saved one.
        /// </summary>
        private bool IsProxyPresent()
        {
            return unsavedProxyInfo != null || ProxyDetails.GetInstance().IsProxyConfigured();
        }

        private void FillCurrentProxy()
        {
            if (unsavedProxyInfo != null)
            {
                serverField.Text = unsavedProxyInfo.server;
                portField.Text = unsavedProxyInfo.port;
                usernameField.Text = unsavedProxyInfo.username;
                passwordField.Text = unsavedProxyInfo.password;
            }
            else if (ProxyDetails.GetInstance().IsProxyConfigured())
            {
                ProxyDetails proxyDetails = ProxyDetails.GetInstance();
                serverField.Text = proxyDetails.GetProxyServer();
                portField.Text = proxyDetails.GetProxyPort();
                usernameField.Text = proxyDetails.GetProxyUsername();
                passwordField.Text = proxyDetails.GetProxyPassword();
            }
            string action = IsProxyPresent() ? UITextConstants.EDIT_PROXY : UITextConstants.SET_PROXY;
            Text = AgentConstants.EVDEZA_RPA_AGENT + AgentConstants.HYPHEN + action;
            removeProxyButton.Visible = IsProxyPresent();
        }

        private void ProxyConfigForm_Load(object sender, EventArgs e)
        {
            Font semibold10 = LatoFont.Font(10, LatoFontStyle.SemiBold);
            Font regular10 = LatoFont.Font(10, LatoFontStyle.Regular);
            serverLabel.Font = semibold10;
            serverStarLabel.Font = semibold10;
            portLabel.Font = semibold10;
            portStarLabel.Font = semibold10;
            usernameLabel.Font = semibold10;
            passwordLabel.Font = semibold10;
            serverField.Font = regular10;
            portField.Font = regular10;
            usernameField.Font = regular10;
            passwordField.Font = regular10;
            removeProxyButton.Font = AgentConstants.Button_Font;
            cancelButton.Font = AgentConstants.Button_Font;
            saveButton.Font = AgentConstants.Button_Font;

            int padding = 15;
            int width = 500;
            int portWidth = 120;
            int halfWidth = (width - 3 * padding) / 2;

            // Server and port share the first row, username and password the second.
            serverLabel.Location = new Point(padding, padding);
            serverStarLabel.Location = new Point(serverLabel.Right, serverLabel.Top);
            serverField.Bounds = new Rectangle(padding, serverLabel.Bottom + padding / 5, width - 3 * padding - portWidth, 26);
            portLabel.Location = new Point(serverField.Right + padding, padding);
            portStarLabel.Location = new Point(portLabel.Right, portLabel.Top);
            portField.Bounds = new Rectangle(serverField.Right + padding, serverField.Top, portWidth, 26);

            usernameLabel.Location = new Point(padding, serverField.Bottom + padding);
            usernameField.Bounds = new Rectangle(padding, usernameLabel.Bottom + padding / 5, halfWidth, 26);
            passwordLabel.Location = new Point(usernameField.Right + padding, usernameLabel.Top);
            passwordField.Bounds = new Rectangle(usernameField.Right + padding, usernameField.Top, width - 3 * padding - halfWidth, 26);

            saveButton.Bounds = new Rectangle(width - padding - saveButton.Width, passwordField.Bottom + 2 * padding, saveButton.Width, 38);
            cancelButton.Bounds = new Rectangle(saveButton.Left - padding - cancelButton.Width, saveButton.Top, cancelButton.Width + padding / 2, saveButton.Height);
            removeProxyButton.Bounds = new Rectangle(padding, saveButton.Top, removeProxyButton.Width, saveButton.Height);

            ClientSize = new Size(width, saveButton.Bottom + padding);
            CenterToScreen();
        }

        private async void SaveButtonAction(object sender, EventArgs e)
        {
            string methodName = className + ".SaveButtonAction";
            logger.Entry(methodName);

            string server = serverField.Text.Trim();
            string port = portField.Text.Trim();
            string username = usernameField.Text.Trim();
            string password = passwordField.Text;
            if (server.Length == 0 || port.Length == 0)
            {
                RPAUtils.ShowHelpTip(UITextConstants.PROXY_EMPTY_FIELDS);
                return;
            }
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                RPAUtils.ShowHelpTip(UITextConstants.SET_PROXY_FAILED_DUE_TO_NO_INTERNET);
                return;
            }

            saveButton.Enabled = false;
            bool reachable = await IsServerReachableThroughProxy(server, port, username, password);
            if (IsDisposed)
            {
                // Closed while the proxy was being tested: nothing is saved.
                return;
            }
            saveButton.Enabled = true;
            if (!reachable)
            {
                RPAUtils.ShowHelpTip(UITextConstants.PROXY_NOT_CONNECTED);
                return;
            }

            ProxyInfo proxyInfo = new ProxyInfo
            {
                server = server,
                port = port,
                username = username.Length > 0 ? username : null,
                password = username.Length > 0 ? password : null
            };
            ApplyProxy(proxyInfo);
            Close();
        }

        private void RemoveProxyButtonAction(object sender, EventArgs e)
        {
            string methodName = className + ".RemoveProxyButtonAction";
            logger.Entry(methodName);
            ApplyProxy(null);
            Close();
        }

        private void CancelButtonAction(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Sends one request to the server URL through the proxy. Any answer that does not come from
        /// the proxy failing (authentication required, bad gateway, gateway timeout) counts as
        /// reachable; no answer within AgentConstants.PROXYTIMEOUT seconds does not.
        /// </summary>
        private async Task<bool> IsServerReachableThroughProxy(string server, string port, string username, string password)
        {
            string methodName = className + ".IsServerReachableThroughProxy";
            logger.Entry(methodName);
            if (serverUrl.IsNullOrEmpty())
            {
                logger.Info(methodName, "No server URL to test the proxy with.");
                return true;
            }
            try
            {
                // Built as ProxyDetails.CreateHttpClientInstance builds its proxy.
                HttpClientHandler handler = new HttpClientHandler()
                {
                    Proxy = new WebProxy(server + ":" + port),
                    UseProxy = true,
                    Credentials = new NetworkCredential(username, password),
                };
                using (HttpClient client = new HttpClient(handler))
                {
                    client.Timeout = TimeSpan.FromSeconds(AgentConstants.PROXYTIMEOUT);
                    using (HttpResponseMessage response = await client.GetAsync(serverUrl, HttpCompletionOption.ResponseHeadersRead))
                    {
                        logger.Info(methodName, "Proxy test answered with " + (int)response.StatusCode);
                        return response.StatusCode != HttpStatusCode.ProxyAuthenticationRequired
                            && response.StatusCode != HttpStatusCode.BadGateway
                            && response.StatusCode != HttpStatusCode.GatewayTimeout;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
                return false;
            }
        }

        /// <summary>
        /// Puts the proxy (null removes it) where the agent uses it. From the register window it is
        /// handed back unsaved; otherwise it goes into the loaded config, which ProxyDetails reads
        /// for every HTTP client and WebSocket, and into the config file, and an open server
        /// connection is remade so that it goes through the new proxy.
        /// </summary>
        private void ApplyProxy(ProxyInfo proxyInfo)
        {
            string methodName = className + ".ApplyProxy";
            logger.Entry(methodName);
            if (callFromRegisterAgent)
            {
                ZTrayApplicationContext.appContext.registerationScreen?.SetUnsavedProxy(proxyInfo);
                if (proxyInfo != null || !ProxyDetails.GetInstance().IsProxyConfigured())
                {
                    return;
                }
                // Removing in the register window also removes a proxy that is already saved.
            }

            RPA_Config config = ZALLATRAAutomation.GetInstance().GetRPAConfig();
            config.proxyConfigured = proxyInfo != null;
            config.proxyServer = proxyInfo?.server;
            config.proxyPort = proxyInfo?.port;
            config.proxyUsername = proxyInfo?.username;
            config.proxyPassword = proxyInfo?.password;

            string proxyDetails = "";
            if (config.proxyConfigured)
            {
                // Same layout as Enrollment stores at registration.
                proxyDetails = config.proxyServer + AgentConstants.STRING_SEPERATOR + config.proxyPort;
                if (config.proxyUsername != null && config.proxyUsername.Length > 0)
                {
                    proxyDetails = proxyDetails + AgentConstants.STRING_SEPERATOR + config.proxyUsername + AgentConstants.STRING_SEPERATOR + config.proxyPassword;
                }
            }
            if (RPAUtils.IsAgentKeyRegistered())
            {
                RPAUtils.WritePropertiesInConfFile(ConfigFields(config), proxyDetails);
                logger.Info(methodName, config.proxyConfigured ? "Proxy saved." : "Proxy removed.");
                if (WebSharpDMSConnector.GetInstance().IsConnected())
                {
                    // Off the UI thread, as the reconnect waits on the connection lock.
                    new Thread(() => WebSharpDMSConnector.GetInstance().ReconnectDMSWithNewSession(null, 0)).Start();
                }
            }
            ZTrayApplicationContext.appContext.RedefineMenus();
        }

        /// <summary>
        /// The config as the "name=value" fields that WritePropertiesInConfFile stores, the inverse
        /// of ZALLATRAAutomation.PopulateRPAConfig; fields without a value are left out.
        /// </summary>
        private static string[] ConfigFields(RPA_Config config)
        {
            var fields = new System.Collections.Generic.List<string>();
            void Add(string name, string value)
            {
                if (value != null)
                {
                    fields.Add(name + "=" + value);
                }
            }
            Add(AgentConstants.HTTPS_URL, config.https_url);
            Add(AgentConstants.DMS_URL, config.dms_url);
            Add(AgentConstants.PRODUCT_CODE, config.prd);
            Add(AgentConstants.AGENT_KEY, config.agentKey);
            Add(AgentConstants.AGENT_ID, config.agentId);
            Add(AgentConstants.DEVICE_ID, config.deviceId);
            Add(AgentConstants.ZUID, config.zuid);
            Add(AgentConstants.ZSOID, config.zsoid);
            Add(AgentConstants.ACCOUNT_URL, config.accountsUrl);
            Add(AgentConstants.CLIENT_ID, config.clientId);
            Add(AgentConstants.CLIENT_SECRET, config.clientSecret);
            Add(AgentConstants.REFRESH_TOKEN, config.refreshToken);
            Add(AgentConstants.KEYMASK, config.keyMask);
            Add(AgentConstants.DEV, config.dev);
            Add(AgentConstants.NATIVE_DLL, config.nativeDll);
            if (ZALLATRAAutomation.cluster.IsNonNullNonEmpty())
            {
                Add(AgentConstants.X_CLUSTER, ZALLATRAAutomation.cluster);
            }
            return fields.ToArray();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.serverLabel = new Label();
            this.serverStarLabel = new Label();
            this.serverField = new TextBox();
            this.portLabel = new Label();
            this.portStarLabel = new Label();
            this.portField = new TextBox();
            this.usernameLabel = new Label();
            this.usernameField = new TextBox();
            this.passwordLabel = new Label();
            this.passwordField = new TextBox();
            this.removeProxyButton = new RoundedButton();
            this.cancelButton = new RoundedButton();
            this.saveButton = new RoundedButton();
            this.SuspendLayout();
            // 
            // serverLabel
            // 
            this.serverLabel.AutoSize = true;
            this.serverLabel.Name = "serverLabel";
            this.serverLabel.Text = UITextConstants.SERVER;
            // 
            // serverStarLabel
            // 
            this.serverStarLabel.AutoSize = true;
            this.serverStarLabel.ForeColor = Color.Red;
            this.serverStarLabel.Margin = new Padding(1, 0, 1, 0);
            this.serverStarLabel.Name = "serverStarLabel";
            this.serverStarLabel.Text = "*";
            // 
            // serverField
            // 
            this.serverField.Name = "serverField";
            this.serverField.TabIndex = 0;
            // 
            // portLabel
            // 
            this.portLabel.AutoSize = true;
            this.portLabel.Name = "portLabel";
            this.portLabel.Text = UITextConstants.PORT;
            // 
            // portStarLabel
            // 
            this.portStarLabel.AutoSize = true;
            this.portStarLabel.ForeColor = Color.Red;
            this.portStarLabel.Margin = new Padding(1, 0, 1, 0);
            this.portStarLabel.Name = "portStarLabel";
            this.portStarLabel.Text = "*";
            // 
            // portField
            // 
            this.portField.Name = "portField";
            this.portField.TabIndex = 1;
            // 
            // usernameLabel
            // 
            this.usernameLabel.AutoSize = true;
            this.usernameLabel.Name = "usernameLabel";
            this.usernameLabel.Text = UITextConstants.USERNAME;
            // 
            // usernameField
            // 
            this.usernameField.Name = "usernameField";
            this.usernameField.TabIndex = 2;
            // 
            // passwordLabel
            // 
            this.passwordLabel.AutoSize = true;
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Text = UITextConstants.PASSWORD;
            // 
            // passwordField
            // 
            this.passwordField.Name = "passwordField";
            this.passwordField.TabIndex = 3;
            this.passwordField.UseSystemPasswordChar = true;
            // 
            // removeProxyButton
            // 
            this.removeProxyButton.AutoSize = true;
            this.removeProxyButton.BackColor = Color.Transparent;
            this.removeProxyButton.BackgroundColor = Color.Transparent;
            this.removeProxyButton.BorderColor = Color.Transparent;
            this.removeProxyButton.BorderRadius = 4;
            this.removeProxyButton.BorderSize = 0;
            this.removeProxyButton.FlatStyle = FlatStyle.Flat;
            this.removeProxyButton.Name = "removeProxyButton";
            this.removeProxyButton.Size = new Size(100, 38);
            this.removeProxyButton.TabIndex = 6;
            this.removeProxyButton.Text = UITextConstants.REMOVE_PROXY;
            this.removeProxyButton.TextAlign = ContentAlignment.MiddleLeft;
            this.removeProxyButton.TextColor = Color.FromArgb(20, 124, 237);
            this.removeProxyButton.UseVisualStyleBackColor = false;
            this.removeProxyButton.Click += new EventHandler(this.RemoveProxyButtonAction);
            // 
            // cancelButton
            // 
            this.cancelButton.AutoSize = true;
            this.cancelButton.BackColor = Color.Transparent;
            this.cancelButton.BackgroundColor = Color.Transparent;
            this.cancelButton.BorderColor = Color.FromArgb(221, 221, 221);
            this.cancelButton.BorderRadius = 4;
            this.cancelButton.BorderSize = 1;
            this.cancelButton.FlatStyle = FlatStyle.Flat;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(80, 38);
            this.cancelButton.TabIndex = 5;
            this.cancelButton.Text = UITextConstants.CANCEL;
            this.cancelButton.TextColor = Color.Gray;
            this.cancelButton.UseVisualStyleBackColor = false;
            this.cancelButton.Click += new EventHandler(this.CancelButtonAction);
            // 
            // saveButton
            // 
            this.saveButton.AutoSize = true;
            this.saveButton.BackColor = Color.FromArgb(20, 124, 237);
            this.saveButton.BackgroundColor = Color.FromArgb(20, 124, 237);
            this.saveButton.BorderColor = Color.Transparent;
            this.saveButton.BorderRadius = 4;
            this.saveButton.BorderSize = 0;
            this.saveButton.FlatStyle = FlatStyle.Flat;
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new Size(80, 38);
            this.saveButton.TabIndex = 4;
            this.saveButton.Text = UITextConstants.SAVE;
            this.saveButton.TextColor = Color.White;
            this.saveButton.UseVisualStyleBackColor = false;
            this.saveButton.Click += new EventHandler(this.SaveButtonAction);
            // 
            // ProxyConfigForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ButtonHighlight;
            this.ClientSize = new Size(500, 200);
            this.Controls.Add(this.serverLabel);
            this.Controls.Add(this.serverStarLabel);
            this.Controls.Add(this.serverField);
            this.Controls.Add(this.portLabel);
            this.Controls.Add(this.portStarLabel);
            this.Controls.Add(this.portField);
            this.Controls.Add(this.usernameLabel);
            this.Controls.Add(this.usernameField);
            this.Controls.Add(this.passwordLabel);
            this.Controls.Add(this.passwordField);
            this.Controls.Add(this.removeProxyButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.saveButton);
            this.AcceptButton = this.saveButton;
            this.CancelButton = this.cancelButton;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.Name = "ProxyConfigForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = AgentConstants.EVDEZA_RPA_AGENT + AgentConstants.HYPHEN + UITextConstants.SET_PROXY;
            using (Bitmap titleBitmap = Properties.Resources.ic_title_bar)
            {
                titleBitmap.MakeTransparent(Color.White);
                IntPtr iconHandle = titleBitmap.GetHicon();
                this.Icon = Icon.FromHandle(iconHandle);
            }
            this.Load += new EventHandler(this.ProxyConfigForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

/*
 * Drives agent registration and unregistration against the server. Regsiter validates the parsed
 * installation key, confirms auto-update and checks the network, then builds the request
 * configuration and form data and sends them through CallWeb. CallWeb turns known failure codes
 * and statuses into help tips and returns null, so Regsiter only has to stop. On an "ENABLED"
 * answer Regsiter creates a fresh dynamic encryption key and writes the config file. It then
 * stores the returned key, id and device id, opens the agent database and saves the encrypted
 * dynamic key there before starting the services. Unregister sends the uninstall request, and both
 * of its branches finish in CleanUpAndTerminate.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Input;
using ZALLATRA;
using ZALLATRA.Properties;

namespace ZALLATRA
{
    public class Enrollment
    {
        private static RPALogger logger = RPALogger.GetLogger();
        private static String className = "Enrollment";

        /// <summary>
        /// registerButtonstate receives started at entry and ended before each return, so the
        /// caller can disable and re-enable the register button around the whole flow.
        /// </summary>
        public static async Task Regsiter(string[] strParam, ProxyInfo unsavedProxyInfo, ZALLATRATextBox agentNameField, bool autoUpdateChecked, Action<Registeration> registerButtonstate, ZALLATRATextBox agentKeyField)
        {
            string loggername = className + ".Regsiter";
            logger.Entry(loggername);
            registerButtonstate.Invoke(Registeration.started);

            // strParam holds name=value entries from the installation key, and fewer than 9 are
            // rejected. The log pattern keeps only the names: ["a=1","b=2"] logs
            // "#a=value##b=value#". Entries that do not split into exactly two parts are left out.
            if (strParam.Length < 9)
            {
                string pattrn = "";
                var splitstring = "=";
                foreach (string uiLoc in strParam)
                {
                    string[] ss = uiLoc.Split(new string[] { splitstring }, StringSplitOptions.None);
                    if (ss.Length == 2)
                    {
                        pattrn += "#" + ss[0] + "=value#";
                    }
                }
                logger.Error(loggername, string.Format("Agent installation Key is not in proper format. Length = {0} Pattern = {1}", strParam.Length, pattrn));
                RPAUtils.ShowHelpTip("Agent installation key isn't in a proper format. Copy the key from your Evdeza RPA account and try again.");
                registerButtonstate.Invoke(Registeration.ended);
                return;
            }

            // Only the right-button action sets this to true. ShowDialog blocks until the tip
            // closes, so Cancel or closing the window leaves it false and ends registration.
            bool proceedRegistration = false;
            if (autoUpdateChecked)
            {
                CustomHelpTipConfig cConf = new CustomHelpTipConfig() { message = "'Auto update' is enabled. Your agent will be updated automatically when a new \nversion is available. Click Proceed to confirm.", rightButtonAction = () => { proceedRegistration = true; }, leftButtonText = "Cancel", rightButtonText = "Proceed" };
                CustomHelpTip chTip = new CustomHelpTip(cConf);
                chTip.ShowDialog();
                if (!proceedRegistration)
                {
                    registerButtonstate.Invoke(Registeration.ended);
                    return;
                }
            }

            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                RPAUtils.ShowHelpTip("Unable to complete registration due to no Internet connection. Please check your network settings and try again.", 550, System.Windows.Forms.HorizontalAlignment.Left);
                registerButtonstate.Invoke(Registeration.ended);
                return;
            }
            ZALLATRAAutomation zallatraInstance = ZALLATRAAutomation.GetInstance();
            // The parsed configuration is stored as httpReqConfig and kept locally; later edits to
            // conf change that same object.
            RPA_Config conf = zallatraInstance.httpReqConfig = zallatraInstance.PopulateRPAConfig(strParam);
            // A proxy entered on the registration screen overrides whatever proxy came from the
            // installation key.
            if (unsavedProxyInfo != null)
            {
                conf.proxyServer = unsavedProxyInfo.server;
                conf.proxyPort = unsavedProxyInfo.port;
                conf.proxyUsername = unsavedProxyInfo.username;
                conf.proxyPassword = unsavedProxyInfo.password;
                conf.proxyConfigured = true;
            }
            // Builds "server#port", adding "#user#password" only when a user name is set; server
            // "p", port 8080, user "u", password "x" gives "p#8080#u#x". The string is written to
            // the config file on success.
            string proxyDetails = "";
            if (conf.proxyConfigured)
            {
                proxyDetails = conf.proxyServer + "#" + conf.proxyPort;
                if (conf.proxyUsername != null && conf.proxyUsername.Length > 0)
                {
                    proxyDetails = proxyDetails + "#" + conf.proxyUsername + "#" + conf.proxyPassword;
                }
            }

            //check if agent is new or existing.
            string agent_key = conf.agentKey;
            string display_name = agentNameField.Text;
            // An installation key without an agent key means a new agent, which posts to the
            // register endpoint and needs a display name. An existing agent uses PUT and sends its
            // agent_key.
            Boolean newAgent = (agent_key == null || agent_key.Length == 0) ? true : false;
            if (newAgent && (display_name == null || display_name.Length == 0))
            {
                RPAUtils.WritePropertiesInConfFile(new String[] { }, "");
                RPAUtils.ShowHelpTip("Please provide an agent name");
                registerButtonstate.Invoke(Registeration.ended);
                return;
            }
            //Prepare data
            Version version = Assembly.GetEntryAssembly().GetName().Version;
            String os_name = OSandDependencies.GetOSName();
            if (os_name.IsNullOrEmpty()) os_name = "Windows";
            var formData = new Dictionary<String, String> {
                { "user_zuid", conf.zuid },
                { "platform", OSandDependencies.GetPlatformName() },
                { "version", String.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build) },
                { "arch", Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE") },
                { "os_name",  os_name},
                { "os_version", OSandDependencies.GetOSEdition() },
                { "host_name", Environment.MachineName },
                { "tz", TimeZone.CurrentTimeZone.StandardName },
                { "auto_update", autoUpdateChecked.ToString() ?? "" },
                { "type", "RPA" }
            };
            // A non-empty name is sent for existing agents too, not only for new ones.
            if (display_name?.Length > 0)
            {
                formData.Add("display_name", display_name);
            }
            if (!newAgent)
            {
                formData.Add("agent_key", conf.agentKey);
            }

            // CallWeb has already shown the reason for a null result, so this path only re-enables
            // the button.
            String respString = await CallWeb(newAgent, formData, conf);
            if (respString == null)
            {
                registerButtonstate.Invoke(Registeration.ended);
                return;
            }

            try
            {
                RegisterResponse bunch = RPAUtils.Deserialize<RegisterResponse>(respString);
                // A missing agent object or empty status is treated as a server error.
                if (bunch == null || bunch.agent == null || bunch.agent.status == null || bunch.agent.status.Length == 0)
                {
                    logger.Info(loggername, "Agent registration failed with response : " + respString);
                    RPAUtils.ShowHelpTip("Agent registration failed due to server error. Please try again in a few minutes.");
                    registerButtonstate.Invoke(Registeration.ended);
                    return;
                }
                else
                {
                    String status = bunch.agent.status;
                    // Only the exact status "ENABLED" completes registration; any other status
                    // clears rpaConfig.agentKey and shows the server-error tip.
                    if (status == "ENABLED")
                    {
                        string bunch_agent_key = bunch.agent.key;
                        if (bunch_agent_key != null)
                        {
                            string id = bunch.agent.id;
                            if (id == null)
                            {
                                logger.Info(loggername, "ID is not available");
                                RPAUtils.ShowHelpTip("Agent registration failed due to server error. Please try again in a few minutes.");
                                registerButtonstate.Invoke(Registeration.ended);
                                return;
                            }
                            string device_id = bunch.agent.device_id;
                            if (device_id == null)
                            {
                                logger.Info(loggername, "DeviceId is not available");
                                RPAUtils.ShowHelpTip("Agent registration failed due to server error. Please try again in a few minutes.");
                                registerButtonstate.Invoke(Registeration.ended);
                                return;
                            }
                            // A new dynamic key is generated on every successful registration, and
                            // cryptUtilDynamic is rebuilt from it before the config file is
                            // written.
                            ZALLATRAAutomation.dynamicCryptKey = CryptUtil.GenerateNewKey(20);
                            ZALLATRAAutomation.cryptUtilDynamic = CryptUtil.GetInstance(ZALLATRAAutomation.dynamicCryptKey, 1);
                            RPAUtils.WritePropertiesInConfFile(strParam, proxyDetails);
                            // Reloading replaces conf with what was just written; the server's
                            // key, id and device id are then saved separately and copied onto the
                            // reloaded object.
                            conf = RPAUtils.LoadConfigFile();
                            if (bunch_agent_key?.Length > 0)
                            {
                                RPAUtils.PutAgentKeyInConfigFile(bunch_agent_key.ToString(), id.ToString(), device_id.ToString());
                                conf.agentKey = bunch_agent_key.ToString();
                                conf.agentId = id.ToString();
                                conf.deviceId = device_id.ToString();
                                // The agent database file is named after the server-assigned id,
                                // and it must be open before GeneralMap is read or written.
                                DBConnector.GetInstance().CreateOrOpenAgentDBConnection(id);
                                // The "dynamic" entry holds the dynamic key encrypted with the
                                // master key; an existing entry is updated and a missing one
                                // inserted.
                                var encDyn = GeneralMap.GetKeyWithOutDecrypt("dynamic");
                                if (encDyn != null)
                                {
                                    GeneralMap.UpdateKey("dynamic", encDyn, CryptUtil.GetInstance(ZALLATRAAutomation.MASTER_ENCRIPTION_KEY, 1).encrypt(ZALLATRAAutomation.dynamicCryptKey));
                                }
                                else
                                {
                                    GeneralMap.InsertKey("dynamic", CryptUtil.GetInstance(ZALLATRAAutomation.MASTER_ENCRIPTION_KEY, 1).encrypt(ZALLATRAAutomation.dynamicCryptKey));
                                }
                            }

                            // The server's display name replaces the typed one in the text field,
                            // the updater and the static agentName.
                            display_name = bunch.agent.display_name;
                            agentNameField.Text = display_name;
                            AgentUpdater.GetInstance().AgentName = display_name;
                            ZALLATRAAutomation.agentName = display_name;
                        }
                        ZALLATRAAutomation.GetInstance().rpaConfig = conf;

                        ZALLATRAAutomation.GetInstance().zallatraInst.showRegSuccessMsg = true;
                        // The DMS connection and server start on a separate thread, so the UI work
                        // below runs without waiting. Inside that thread the DMS connection is
                        // created before the server and client start.
                        System.Threading.Thread Startzrpa = new System.Threading.Thread(() =>
                        {
                            WebSharpDMSConnector.GetInstance().CreateNewDMSConnection(conf.dms_url, conf.prd, conf.deviceId, conf.agentKey);
                            ZALLATRAAutomation.GetInstance().StartServerAndZALLATRAClient();
                        });

                        Startzrpa.Start();

                        logger.Info(loggername, "Before handle()");
                        AgentUpdater.GetInstance().Handle(false);
                        ZALLATRAAutomation.GetInstance().StartUpdateTimer();
                        ZTrayApplicationContext.appContext.RedefineMenus();
                        // The registration window closes only on the "ENABLED" path.
                        ZTrayApplicationContext.appContext.registerationScreen.Close();
                    }
                    else
                    {
                        ZALLATRAAutomation.GetInstance().rpaConfig.agentKey = null;
                        logger.Info(loggername, "Agent is not registered properly with Agent Status : " + status);
                        RPAUtils.ShowHelpTip("Agent registration failed due to server error. Please try again in a few minutes.");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Exception(loggername, ex);
                registerButtonstate.Invoke(Registeration.ended);
            }

            // Execution reaches here after success, after a non-"ENABLED" status and after a
            // caught exception, so the keystroke hook, pause listener and status update run in all
            // three cases and ended is signalled again.
            KeyStrokeListener.Listener.HookKeyStrokeApi();
            ZALLATRAAutomation.GetInstance().StartListeningPauseAction();
            ZALLATRAAutomation.GetInstance().UpdateCommandExeStatusInDB();
            registerButtonstate.Invoke(Registeration.ended);
        }
        /// <summary>
        /// A new agent posts to "/api/agents/register"; an existing one uses PUT on
        /// "/api/agents/{agentId}/register", so agentId "7" gives "/api/agents/7/register". The
        /// wait cursor stays on only for the awaited request.
        /// </summary>
        private static async Task<String> CallWeb(Boolean isNewAgent, Dictionary<String, String> formData, RPA_Config conf)
        {
            string loggername = className + ".CallWeb";
            logger.Entry(loggername);
            HttpRequestConfig httpRequestConfig = new HttpRequestConfig()
            {
                url = conf.https_url,                
                endUrl = isNewAgent ? "/api/agents/register" : "/api/agents/" + conf.agentId + "/register",
                formData = formData,
                requestType = isNewAgent ? RequestType.post : RequestType.put,
                encryptResponse = true
            };
            HttpClientController httpController = new HttpClientController(httpRequestConfig);
            System.Windows.Forms.Application.UseWaitCursor = true;
            ZALLATRAResponse result = await httpController.HttpRequestHandler();
            System.Windows.Forms.Application.UseWaitCursor = false;
            // The request counts as failed here when there is neither a response body nor a
            // status; either one is enough to continue.
            if ((result == null || result.response == null || result.response.Length == 0) && (result == null || result.status == null))
            {
                RPAUtils.ShowHelpTip("Agent registration failed due to server error. Please try again in a few minutes.");
                return null;
            }
            else if (result.code != null)
            {
                if (result.code.Equals("6500"))
                {
                    RPAUtils.ShowHelpTip("Agent registration failed due to server error. Please try again in a few minutes.");
                    return null;
                }
                if (result.code.Equals("6519"))
                {
                    RPAUtils.ShowHelpTip("This agent key is already in use by another agent.");
                    return null;
                }
                if (result.code.Equals("6520"))
                {
                    RPAUtils.ShowHelpTip("Registration failed because the agent information isn't available on the server. Please create a new agent from your RPA account and try again.");
                    return null;
                }
            }
            else if (result.status != null)
            {
                // Status strings are compared exactly, so any change in wording falls through to
                // returning the response.
                if (result.status.Equals("Send failure due to no network"))
                {
                    RPAUtils.ShowHelpTip("Unable to complete registration due to no Internet connection. Please check your network settings and try again.", 550, System.Windows.Forms.HorizontalAlignment.Left);
                    return null;
                }
                if (result.status.Equals("Operation failed due to an internal server error. Please try again. If the issue persists, please contact support"))
                {
                    RPAUtils.ShowHelpTip("Operation failed due to an internal server error. Please try again. If the issue persists, please contact support", 600, System.Windows.Forms.HorizontalAlignment.Left);
                    return null;
                }
                // An "error" status always returns null, and the server's "message", when present,
                // is shown in the tip.
                if (result.status.Equals("error"))
                {
                    object temp = null;
                    if (result.status != null && result.status.Equals("timedOut"))
                    {
                        RPAUtils.ShowHelpTip("Agent registration failed due to server error. Please try again in a few minutes.");
                        return null;
                    }
                    else if (result.info?.TryGetValue("message", out temp) == true)
                    {
                        // A missing or null message becomes an empty string, so the tip still
                        // shows.
                        var errMsg = temp == null ? "" : temp.ToString() ?? "";
                        logger.Error(loggername, errMsg);
                        RPAUtils.ShowHelpTip("Agent registration failed.\nReason : " + errMsg, 350, System.Windows.Forms.HorizontalAlignment.Left);
                    }
                    return null;
                }
            }
            return result.response;
        }
        /// <summary>
        /// Sends a PUT to "/api/agents/{agentId}/uninstall" and awaits the answer before choosing a
        /// branch.
        /// </summary>
        public async static Task Unregister(bool restartAgent = false)
        {
            String loggername = className + ".Unregister";
            logger.Entry(loggername);
            ZALLATRAAutomation zallatraAutomation = ZALLATRAAutomation.GetInstance();
            RPA_Config rpaConfig = zallatraAutomation.rpaConfig;

            String endUrl = "/api/agents/" + rpaConfig.agentId + "/uninstall";

            HttpRequestConfig httpRequestConfig = new HttpRequestConfig()
            {
                endUrl = endUrl,
                requestType = RequestType.put
            };
            HttpClientController httpController = new HttpClientController(httpRequestConfig);

            ZALLATRAResponse zallaTraResponse = await httpController.HttpRequestHandler();

            // In "uninstall" start mode the response is not inspected: the unregister timer is
            // stopped if present and the agent is terminated.
            if (ZALLATRAAutomation.agentStartMode.Equals("uninstall"))
            {
                if (zallatraAutomation.zallatraInst.timerUnregister != null)
                {
                    RPALogger.GetLogger().Info("RegisterAgent.Unregister", "Stoping Un-Register Timer ");
                    zallatraAutomation.zallatraInst.timerUnregister.Stop();
                }
                RPALogger.GetLogger().Info("RegisterAgent.Unregister", "Killing Agent");
                zallatraAutomation.CleanUpAndTerminate(restartAgent);
            }
            else
            {
                // Outside uninstall mode, any command still in progress is first failed with
                // agentUnregistered.
                zallatraAutomation.SendErrorForTheCommandInProgress(ErrorCode.agentUnregistered);
                bool killAgent = false;
                // Code 6500, code 6520 or an "error" status marks the agent for termination; the
                // error message is read but only a fixed text is logged.
                if (zallaTraResponse?.code != null)
                {
                    if (zallaTraResponse.code.Equals("6500"))
                    {
                        killAgent = true;
                        logger.Info(loggername, "Agent unregistration has failed due to some internal server error. Reason : 6500.");
                    }
                    else if (zallaTraResponse.code.Equals("6520"))
                    {
                        killAgent = true;
                        logger.Info(loggername, "Agent unregistration has failed due to some internal server error. Reason : 6520.");
                    }
                }
                else if (zallaTraResponse?.status?.Equals("error") == true)
                {

                    killAgent = true;
                    var temp = new object();
                    if (zallaTraResponse.info?.TryGetValue("message", out temp) == true)
                    {
                        var errMsg = temp?.ToString();
                        logger.Info(loggername, "Agent unregistration has failed due to some internal server error.");
                    }
                }
                if (killAgent)
                {
                    zallatraAutomation.CleanUpAndTerminate(restartAgent);
                }

                Dictionary<string, string> jsonDict = null;
                // A body that does not parse into a string dictionary terminates the agent here,
                // and execution continues to the code check below.
                if (zallaTraResponse?.response != null && !RPAUtils.ConvertToStringDictionary(zallaTraResponse?.response, out jsonDict))
                {
                    logger.Info(loggername, "Agent unregistration has failed due to some internal server error.");
                    zallatraAutomation.CleanUpAndTerminate(restartAgent);
                }
                string code = string.Empty;
                if (jsonDict?.TryGetValue("code", out code) != true)
                {
                    logger.Info("RegisterAgent.Unregister", "Code is not received from server response.");
                    zallatraAutomation.CleanUpAndTerminate(restartAgent);
                }

                // "0" is logged as success, and "1" is logged with the server's reason; any other
                // code is logged as it is.
                if (code.Equals("0"))
                {
                    logger.Info(loggername, "Agent successfully unregistered.");
                }
                else if (code.Equals("1"))
                {
                    jsonDict.TryGetValue("reason", out string reason);
                    logger.Info("RegisterAgent.Unregister", "Agent is not unregistered properly : " + reason);
                }
                else
                {
                    logger.Info("RegisterAgent.Unregister", "Agent is not unregistered properly : " + code);
                }

                // The agent is terminated whatever code came back.
                zallatraAutomation.CleanUpAndTerminate(restartAgent);
            }
        }
    }
}

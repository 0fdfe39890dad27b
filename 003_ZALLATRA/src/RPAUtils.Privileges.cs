using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;
using TaskScheduler;

namespace ZALLATRA
{
    /// <summary>
    /// Running the agent as administrator ("Elevated") or as the user ("Non-Elevated"), and whether
    /// it may update itself. Elevated means: the compatibility layer RUNASADMIN on the agent's
    /// executable (HKCU AppCompatFlags\Layers), so every start asks for the rights, and a scheduled
    /// task "EvdezaRPAAgent" that starts it with the highest rights at logon with the argument
    /// "fromScheduler". The uninstall launcher (002) looks for the same value and task. Task
    /// Scheduler and UAC are Windows-only; where they are missing the failure is logged.
    /// </summary>
    static partial class RPAUtils
    {
        private const string APP_COMPAT_LAYERS_KEY = @"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers";
        private const string RUN_AS_ADMIN_LAYER = "~ RUNASADMIN";
        private const string RUN_AS_ADMIN = "RUNASADMIN";
        private const string SCHEDULED_TASK_NAME = "EvdezaRPAAgent";
        private const string TASK_SCHEDULER_PROG_ID = "Schedule.Service";
        private const string RUN_AS_VERB = "runas";
        private const string PERMISSION_CHECK_FILE_NAME = "permissioncheck.tmp";

        /// <summary>
        /// TASK_CREATE_OR_UPDATE of TASK_CREATION.
        /// </summary>
        private const int TASK_CREATE_OR_UPDATE = 6;
        /// <summary>
        /// TASK_LOGON_INTERACTIVE_TOKEN of TASK_LOGON_TYPE: the task runs in the user's session.
        /// </summary>
        private const int TASK_LOGON_INTERACTIVE_TOKEN = 3;
        /// <summary>
        /// Win32 error of a UAC prompt the user declined.
        /// </summary>
        private const int ERROR_CANCELLED = 1223;

        /// <summary>
        /// Switches the agent to privilege ("Elevated" or "Non-Elevated"). restartAgent false is
        /// the switch made inside an agent already started for it (Program.Main: "runAsAdmin" and
        /// "uninstall"). Otherwise an agent without administrator rights starts an elevated copy
        /// with "runAsAdmin &lt;pid&gt;" (plus the key and name typed in the register window when
        /// fromRegistration), which waits for this one to end and makes the switch; a declined UAC
        /// prompt clears the register window's auto-update box. Back to "Non-Elevated" from an
        /// elevated agent, the new rights take effect at the next start, which the user is asked
        /// to make.
        /// </summary>
        public static void ToggleAgentPrivileges(string privilege, bool restartAgent = true, bool fromRegistration = false)
        {
            string methodName = className + ".ToggleAgentPrivileges";
            logger.Entry(methodName);
            logger.Info(methodName, string.Format("Privilege: {0}, restart: {1}, from registration: {2}", privilege, restartAgent, fromRegistration));
            try
            {
                if (privilege.Equals(AgentPrivileges.ELEVATED))
                {
                    if (!IsCurrentAgentRunningAsElevated())
                    {
                        if (restartAgent)
                        {
                            StartElevatedAgent(fromRegistration);
                        }
                        else
                        {
                            logger.Error(methodName, "The agent is not running as administrator, so it cannot be switched to elevated.");
                        }
                        return;
                    }
                    CreateElevatedLogonTask();
                    RegistryHandlerForAgentPrivileges(AgentPrivileges.ELEVATED);
                }
                else
                {
                    DeleteElevatedLogonTask();
                    RegistryHandlerForAgentPrivileges(AgentPrivileges.NON_ELEVATED);
                    if (restartAgent && IsCurrentAgentRunningAsElevated())
                    {
                        AskForManualRestart();
                    }
                }
                ZTrayApplicationContext.appContext?.RedefineMenus();
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        /// <summary>
        /// "Elevated" sets the RUNASADMIN layer on the agent's executable; anything else (also "")
        /// removes it.
        /// </summary>
        public static void RegistryHandlerForAgentPrivileges(string privilege)
        {
            string methodName = className + ".RegistryHandlerForAgentPrivileges";
            logger.Entry(methodName);
            try
            {
                string agentPath = GetAgentExecutablePath();
                using (RegistryKey layersKey = Registry.CurrentUser.CreateSubKey(APP_COMPAT_LAYERS_KEY))
                {
                    if (AgentPrivileges.ELEVATED.Equals(privilege))
                    {
                        layersKey.SetValue(agentPath, RUN_AS_ADMIN_LAYER, RegistryValueKind.String);
                        logger.Info(methodName, "RUNASADMIN layer set.");
                    }
                    else if (layersKey.GetValue(agentPath) != null)
                    {
                        layersKey.DeleteValue(agentPath, false);
                        logger.Info(methodName, "RUNASADMIN layer removed.");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        /// <summary>
        /// True when the RUNASADMIN layer is set on the agent's executable.
        /// </summary>
        public static bool IsRegistryEntryPresent()
        {
            string methodName = className + ".IsRegistryEntryPresent";
            logger.Entry(methodName);
            try
            {
                using (RegistryKey layersKey = Registry.CurrentUser.OpenSubKey(APP_COMPAT_LAYERS_KEY))
                {
                    string layers = layersKey?.GetValue(GetAgentExecutablePath()) as string;
                    return layers != null && layers.Contains(RUN_AS_ADMIN);
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            return false;
        }

        /// <summary>
        /// True when the agent runs with administrator rights (under UAC: elevated).
        /// </summary>
        public static bool IsCurrentAgentRunningAsElevated()
        {
            string methodName = className + ".IsCurrentAgentRunningAsElevated";
            logger.Entry(methodName);
            try
            {
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            return false;
        }

        /// <summary>
        /// The agent can install an update without asking when it may write to its own folder,
        /// which a file written there and removed again shows.
        /// </summary>
        public static bool IsAutoUpdatable()
        {
            string methodName = className + ".IsAutoUpdatable";
            logger.Entry(methodName);
            string checkFile = Path.Combine(GetAgentFolderPath(), PERMISSION_CHECK_FILE_NAME);
            try
            {
                using (FileStream stream = new FileStream(checkFile, FileMode.Create, FileAccess.Write))
                {
                    stream.WriteByte(0);
                }
            }
            catch (Exception ex)
            {
                logger.Info(methodName, "The agent folder is not writable: " + ex.Message);
                return false;
            }
            DeletePermissionCheckFile();
            return true;
        }

        /// <summary>
        /// Removes the file IsAutoUpdatable writes into the agent's folder, so that nothing of the
        /// agent's own stays there when the installer replaces it.
        /// </summary>
        public static void DeletePermissionCheckFile()
        {
            string methodName = className + ".DeletePermissionCheckFile";
            logger.Entry(methodName);
            try
            {
                string checkFile = Path.Combine(GetAgentFolderPath(), PERMISSION_CHECK_FILE_NAME);
                if (File.Exists(checkFile))
                {
                    File.Delete(checkFile);
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        /// <summary>
        /// Starts the agent through UAC with "runAsAdmin &lt;this pid&gt; [key name]" and ends this one.
        /// </summary>
        private static void StartElevatedAgent(bool fromRegistration)
        {
            string methodName = className + ".StartElevatedAgent";
            logger.Entry(methodName);
            string arguments = "runAsAdmin " + Process.GetCurrentProcess().Id;
            string[] registrationDetails = ZALLATRAAutomation.registrationDetails;
            if (fromRegistration && registrationDetails != null && registrationDetails.Length > 1)
            {
                arguments += " " + QuoteArgument(registrationDetails[0]) + " " + QuoteArgument(registrationDetails[1]);
            }
            ProcessStartInfo startInfo = new ProcessStartInfo(GetAgentExecutablePath())
            {
                Arguments = arguments,
                WorkingDirectory = GetAgentFolderPath(),
                UseShellExecute = true,
                Verb = RUN_AS_VERB
            };
            try
            {
                Process.Start(startInfo);
            }
            catch (Win32Exception ex)
            {
                logger.Exception(methodName, ex);
                if (ex.NativeErrorCode == ERROR_CANCELLED && fromRegistration)
                {
                    RegisterAgentForm registerForm = ZTrayApplicationContext.appContext?.registerationScreen;
                    if (registerForm != null)
                    {
                        registerForm.elevationCancelled = true;
                        registerForm.RestoreCheckBox();
                    }
                }
                return;
            }
            logger.Info(methodName, "Elevated agent started, this agent ends.");
            ZTrayApplicationContext.appContext.ExitApp(false);
        }

        /// <summary>
        /// The agent keeps the rights it was started with, so the user is asked to end it and start
        /// it again.
        /// </summary>
        private static void AskForManualRestart()
        {
            CustomHelpTip restartHelpTip = new CustomHelpTip(new CustomHelpTipConfig()
            {
                leftButtonText = "Cancel",
                rightButtonText = "Proceed",
                rightButtonAction = () =>
                {
                    ZTrayApplicationContext.appContext.ExitApp(true);
                },
                message = "Switching agent privileges requires a manual restart. Proceed with manual restart?"
            });
            restartHelpTip.ShowDialog();
        }

        /// <summary>
        /// Registers (or replaces) the logon task that starts the agent with the highest rights.
        /// Task Scheduler 2.0 is reached through its IDispatch interfaces (ProgID Schedule.Service).
        /// </summary>
        private static void CreateElevatedLogonTask()
        {
            string methodName = className + ".CreateElevatedLogonTask";
            logger.Entry(methodName);
            try
            {
                string userName = WindowsIdentity.GetCurrent().Name;
                dynamic taskService = Activator.CreateInstance(Type.GetTypeFromProgID(TASK_SCHEDULER_PROG_ID, true));
                taskService.Connect();
                dynamic rootFolder = taskService.GetFolder("\\");
                dynamic taskDefinition = taskService.NewTask(0);

                taskDefinition.RegistrationInfo.Author = AgentConstants.EVDEZA_RPA_AGENT;
                taskDefinition.RegistrationInfo.Description = "Starts the Evdeza RPA Agent with administrator rights at logon.";

                taskDefinition.Principal.UserId = userName;
                taskDefinition.Principal.LogonType = TASK_LOGON_INTERACTIVE_TOKEN;
                taskDefinition.Principal.RunLevel = (int)_TASK_RUNLEVEL.TASK_RUNLEVEL_HIGHEST;

                taskDefinition.Settings.MultipleInstances = (int)_TASK_INSTANCES_POLICY.TASK_INSTANCES_IGNORE_NEW;
                taskDefinition.Settings.DisallowStartIfOnBatteries = false;
                taskDefinition.Settings.StopIfGoingOnBatteries = false;
                // PT0S: no time limit, the agent runs until the user ends it.
                taskDefinition.Settings.ExecutionTimeLimit = "PT0S";

                dynamic logonTrigger = taskDefinition.Triggers.Create((int)_TASK_TRIGGER_TYPE2.TASK_TRIGGER_LOGON);
                logonTrigger.UserId = userName;

                dynamic execAction = taskDefinition.Actions.Create((int)_TASK_ACTION_TYPE.TASK_ACTION_EXEC);
                execAction.Path = GetAgentExecutablePath();
                execAction.Arguments = "fromScheduler";
                execAction.WorkingDirectory = GetAgentFolderPath();

                rootFolder.RegisterTaskDefinition(SCHEDULED_TASK_NAME, taskDefinition, TASK_CREATE_OR_UPDATE, userName, null, TASK_LOGON_INTERACTIVE_TOKEN, null);
                logger.Info(methodName, "Scheduled task registered.");
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        private static void DeleteElevatedLogonTask()
        {
            string methodName = className + ".DeleteElevatedLogonTask";
            logger.Entry(methodName);
            try
            {
                dynamic taskService = Activator.CreateInstance(Type.GetTypeFromProgID(TASK_SCHEDULER_PROG_ID, true));
                taskService.Connect();
                dynamic rootFolder = taskService.GetFolder("\\");
                rootFolder.DeleteTask(SCHEDULED_TASK_NAME, 0);
                logger.Info(methodName, "Scheduled task deleted.");
            }
            catch (Exception ex)
            {
                // Also when there is no such task (0x80070002).
                logger.Exception(methodName, ex);
            }
        }

        private static string QuoteArgument(string argument)
        {
            return "\"" + (argument ?? string.Empty).Replace("\"", "\\\"") + "\"";
        }
    }
}

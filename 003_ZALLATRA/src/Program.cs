/*
 * Starts the tray agent process. It first installs global exception handlers that log the stack
 * trace, close any open web drivers and report a crash. It then uses a named mutex and the
 * command-line arguments to decide whether this process may run. A permitted run logs its
 * arguments, opens the settings database and records whether the scheduler launched it. It then
 * either handles an uninstall or elevation switch, or checks for the native C++ runtime DLLs,
 * before loading the developer key. Start mode and update details taken from the arguments go into
 * static fields of the automation class before the tray context runs, and the mutex is released
 * when the message loop ends.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ZALLATRA.WebAutomation;

namespace ZALLATRA
{
    static class Program
    {
        /// <summary>
        /// Holds the named mutex that this process owns when IsSingleInstance finds none existing;
        /// it stays null otherwise, which is why the release after Application.Run is guarded.
        /// </summary>
        private static Mutex mutex;
        [STAThread]
        static void Main(string[] args)
        {
            // Both handlers are attached before anything else so that failures during startup,
            // including settings and database setup, reach the crash path.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(GlobalUnhandledExceptionHandler);
            Application.ThreadException += new ThreadExceptionEventHandler(GlobalThreadExceptionHandler);
            /*Check for existence of ZRPAgent/properties directory,if not create it*/
            RPAUtils.CheckAndCreatePropertiesFolder();
            // IsSingleInstance is always evaluated first and, when it returns true, creates and
            // owns the mutex. The other clauses still let a second instance run when it is
            // launched with exactly one recognised keyword, or with runAsAdmin followed by more
            // arguments, e.g. "runAsAdmin 1234". The Length > 1 checks rule out single-character
            // first arguments.
            if (IsSingleInstance() || (args.Length == 1 && args[0].Length > 1 && (args[0].Equals("uninstall") || args[0].Equals("runAsAdmin") || args[0].Equals("fromScheduler") || args[0].Equals("Postunregister")))
                || (args.Length > 1 && args[0].Length > 1 && args[0].Equals("runAsAdmin")))
            {
                // If the logger cannot be written, a tip is shown and Main returns, so startup
                // stops before the settings database is opened.
                try
                {
                    RPALogger.GetLogger().Entry("Program.Main arg count:" + args.Length);
                    if (args.Length > 0)
                    {
                        foreach (string argument in args)
                        {
                            RPALogger.GetLogger().Info("Program.Main args", argument);
                        }
                    }
                }
                catch
                {
                    RPAUtils.ShowHelpTip("Logger file access error", 350);
                    return;
                }

                // Opened before any settings value is read or written in the rest of Main.
                DBConnector.GetInstance().CreateOrOpenZALLATRASettingsDBConnection();

                // schedulerRunning is reset to false on every launch not made with fromScheduler,
                // so a true left by an earlier scheduled run does not carry over; the
                // duplicate-instance branch at the end reads this flag.
                if (args.Length > 0 && args[0].Equals("fromScheduler"))
                {
                    RPASettings.UpdateSettingsValue("schedulerRunning", "true", true);
                }
                else
                {
                    RPASettings.UpdateSettingsValue("schedulerRunning", "false", true);
                }

                // Uninstall and runAsAdmin launches skip the native DLL check and go straight to
                // privilege handling.
                if (args.Length > 0 && (args[0].Equals("uninstall") || (args.Length > 0 && args[0].Equals("runAsAdmin"))))
                {

                    if (args[0].Equals("uninstall"))
                    {
                        RPAUtils.ToggleAgentPrivileges("Non-Elevated", false);
                    }
                    if (args[0].Equals("runAsAdmin"))
                    {
                        if (args.Length > 1)
                        {
                            // When runAsAdmin carries a nonzero process id, this instance polls
                            // every 500 ms until that process exits, so the elevation switch
                            // happens only after the launching instance is gone. An id of a
                            // process that is not running makes GetProcessById throw; the
                            // exception is swallowed and the switch proceeds at once.
                            int pid = 0;
                            if (int.TryParse(args[1], out pid))
                            {
                                if (pid != 0)
                                {
                                    try
                                    {
                                        Process ps = Process.GetProcessById(pid);
                                        while (ps != null)
                                        {

                                            if (ps.HasExited)
                                                break;
                                            else
                                                Thread.Sleep(500);

                                        }
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                        }
                        // Elevated is applied on every runAsAdmin launch, whether or not a usable
                        // pid was given.
                        RPAUtils.ToggleAgentPrivileges("Elevated", false);
                    }
                    else
                    {
                        // Uninstall path: after the registry call, it retries writing one log line
                        // for up to 10000 ms of tick count while the logger throws, and stops at
                        // the first successful write.
                        RPAUtils.RegistryHandlerForAgentPrivileges("");
                        UInt32 currentTime = NativeUtils.GetTickCount();
                        while (ExtensionClass.IsTimeDiffNotGreaterThan(currentTime, 10000))
                        {
                            try
                            {
                                RPALogger.GetLogger().Info("Main", "Agent uninstallation is in process...", false);
                            }
                            catch
                            {
                                continue;
                            }
                            break;
                        }
                    }
                }
                else
                {
                    string archDetails = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
                    RPA_Config config = RPAUtils.LoadToCheckDll();

                    // The file check is skipped only when the config reports nativeDll as PRESENT;
                    // a null config or field counts as not present, so CheckNativeDllAvailability
                    // runs.
                    if (config?.nativeDll?.Equals("PRESENT") != true && !CheckNativeDllAvailability(archDetails))
                    {
                        string downloadlink = null;

                        // Picks the redistributable download that matches PROCESSOR_ARCHITECTURE.
                        // An unknown or empty value leaves the link null, and the agent then keeps
                        // starting without showing the dialog.
                        if (ExtensionClass.IsNonNullNonEmpty(archDetails))
                        {
                            if (archDetails.Equals("ARM64"))
                                downloadlink = "https://aka.ms/vs/17/release/vc_redist.arm64.exe";
                            else if (archDetails.Equals("AMD64") || archDetails.Equals("x64"))
                                downloadlink = "https://aka.ms/vs/17/release/vc_redist.x64.exe";
                            else if (archDetails.Equals("AMD86") || archDetails.Equals("x86"))
                                downloadlink = "https://aka.ms/vs/17/release/vc_redist.x86.exe";
                        }

                        if (downloadlink != null)
                        {
                            CustomHelpTip configHelpTip = new CustomHelpTip(new CustomHelpTipConfig()
                            {
                                message = "Unable to launch the Evdeza RPA agent due to a missing VC++ 2015–2022 redistributable\npackage in the system. Please download and install it here, and then restart the agent.",
                                linkUrl = downloadlink
                            });
                            // The dialog is modal; after it closes, Main returns without starting
                            // the tray app.
                            configHelpTip.ShowDialog();
                            return;
                        }
                    }
                }
                RPAUtils.LoadDevKeyFromConfigFile();

                // Four to six arguments whose first is not runAsAdmin are read by position: start
                // mode, installer exit code, update type and old agent version, in that order.
                if ((args.Length == 4 || args.Length == 5 || args.Length == 6) && !args[0].Equals("runAsAdmin"))
                {
                    if (args.Length == 6)
                    {
                        RPALogger.GetLogger().Info("Program.Main", "error");
                        var restartHelpTipConfig = new CustomHelpTipConfig()
                        {
                            leftButtonText = "Cancel",
                            rightButtonText = "Proceed",
                            rightButtonAction = () =>
                            {
                                ZTrayApplicationContext.appContext.ExitApp(true);
                            },
                            message = "Switching agent privileges requires a manual restart. Proceed with manual restart?"
                        };
                    }
                    ZALLATRAAutomation.agentStartMode = args[0];
                    ZALLATRAAutomation.msiInstallerExitCode = int.Parse(args[1]);
                    AgentUpdater.GetInstance().SetUpdateType(int.Parse(args[2]));
                    ZALLATRAAutomation.oldAgentVersion = args[3];
                }
                else if (args.Length == 1 && args[0].Length > 1)
                {
                    // A single argument sets the start mode only for these three values;
                    // fromScheduler and any other value leave it unchanged.
                    if (args[0].Equals("AgentLauncher") || args[0].Equals("uninstall") || args[0].Equals("runAsAdmin"))
                    {
                        ZALLATRAAutomation.agentStartMode = args[0];
                    }
                }
                // These calls must run before the tray context creates its windows;
                // SetCompatibleTextRenderingDefault throws if it is called after the first window
                // in the application has been created.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(true);
                NativeUtils.SetProcessDPIAware();


                // Only the multi-argument runAsAdmin form passes the full argument array to the
                // automation class.
                if (args.Length > 1 && args[0].Equals("runAsAdmin"))
                {
                    ZALLATRAAutomation.keyArgs = args;
                }

                Application.Run(new ZTrayApplicationContext());
                // mutex is non-null only when IsSingleInstance created it here, so runs let
                // through by their arguments release nothing.
                if (mutex != null)
                    mutex.ReleaseMutex();
            }
            else
            {
                try
                {
                    // A duplicate instance shows a tip. When the scheduler flag reads true, or
                    // reading it throws, the process exits at once; otherwise Main simply returns.
                    RPAUtils.ShowHelpTip("RPA agent is already running.", 350);
                    string mode = RPASettings.GetValueWithOutDecrypt("schedulerRunning");
                    if (mode != null && mode.Equals("true"))
                        Environment.Exit(0);
                }
                catch
                {
                    Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// Handles exceptions that no code caught on any thread. It logs only the stack trace at
        /// info level, closes all open web drivers, then reports an agent crash to the server.
        /// </summary>
        private static void GlobalUnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception)e.ExceptionObject;
            RPALogger.GetLogger().Info("GlobalUnhandledExceptionHandler", ex.StackTrace);
            WebDriverManager.QuitAllWebdriversOpened();
            SendCrashData();
        }

        /// <summary>
        /// Counterpart for exceptions on Windows Forms UI threads, registered through
        /// Application.ThreadException; it follows the same log, quit-drivers and report sequence.
        /// </summary>
        private static void GlobalThreadExceptionHandler(object sender, ThreadExceptionEventArgs e)
        {
            Exception ex = e.Exception;
            RPALogger.GetLogger().Info("GlobalThreadExceptionHandler", ex.StackTrace);
            WebDriverManager.QuitAllWebdriversOpened();
            SendCrashData();
        }

        /// <summary>
        /// Returns true only when no mutex of that name exists yet. In that case it creates one
        /// owned by the calling thread and stores it in the mutex field for release at exit. If the
        /// mutex already exists, OpenExisting succeeds and false is returned.
        /// </summary>
        private static bool IsSingleInstance()
        {
            try
            {
                Mutex.OpenExisting("{8F6F0AC4-B9A1-45fd-A8CF-72F04E6BDE8F}");
            }
            catch (WaitHandleCannotBeOpenedException ex)
            {
                string methodName = "Program.IsSingleInstance";
                mutex = new Mutex(true, "{8F6F0AC4-B9A1-45fd-A8CF-72F04E6BDE8F}");
                RPALogger.GetLogger().Info(methodName, ex.Message);
                return true;
            }
            return false;
        }

        private static void SendCrashData()
        {
            RPALogger.GetLogger().Entry("SendCrashData");
            ZALLATRAAutomation.GetInstance().NotifyErrorToServer(ErrorCode.agentCrashed);
        }

        /// <summary>
        /// Returns true when the runtime DLLs are found in the system folder, or, failing that,
        /// when all three are in the bin folder under Program Files. vcruntime140_1.dll is required
        /// in the system folder only for non-x86 architectures, but the fallback folder needs all
        /// three regardless. Any exception, such as calling Equals on a null arch, is logged and
        /// counts as missing.
        /// </summary>
        private static bool CheckNativeDllAvailability(string arch)
        {
            RPALogger.GetLogger().Entry("CheckNativeDllAvailability");
            try
            {
                string system32Dir = Environment.GetFolderPath(Environment.SpecialFolder.System);

                string mfcDLL = Path.Combine(system32Dir, "mfc140u.dll");
                string vruntimeDLL = Path.Combine(system32Dir, "vcruntime140.dll");

                string vruntimeDLL_1 = Path.Combine(system32Dir, "vcruntime140_1.dll");

                bool foundBoth = true;

                if (!File.Exists(mfcDLL))
                {
                    RPALogger.GetLogger().Error("CheckNativeDllAvailability", "File " + mfcDLL + " doesnot exits");
                    foundBoth = false;
                }
                if (!File.Exists(vruntimeDLL))
                {
                    RPALogger.GetLogger().Error("CheckNativeDllAvailability", "File " + vruntimeDLL + " doesnot exits");
                    foundBoth = false;
                }
                if (!arch.Equals("AMD86") && !arch.Equals("x86") && !File.Exists(vruntimeDLL_1))
                {
                    RPALogger.GetLogger().Error("CheckNativeDllAvailability", "File " + vruntimeDLL_1 + " doesnot exits");
                    foundBoth = false;
                }
                /** if not found in the system folder, check the agent's own bin folder **/
                if (!foundBoth)
                {
                    // The fallback folder is built from the Program Files path, even though the
                    // variable is named systemDrive.
                    string systemDrive = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    string dependentDllPath = Path.Combine(systemDrive, "Evdeza\\RPAAgent\\bin");
                    mfcDLL = Path.Combine(dependentDllPath, "mfc140u.dll");
                    vruntimeDLL = Path.Combine(dependentDllPath, "vcruntime140.dll");
                    vruntimeDLL_1 = Path.Combine(dependentDllPath, "vcruntime140_1.dll");

                    if (!File.Exists(mfcDLL) || !File.Exists(vruntimeDLL) || !File.Exists(vruntimeDLL_1))
                    {
                        RPALogger.GetLogger().Error("CheckNativeDllAvailability", "Native C++ dlls not found in the user machine");
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                RPALogger.GetLogger().Exception("CheckNativeDllAvailability", ex);
                return false;
            }
        }
    }
}

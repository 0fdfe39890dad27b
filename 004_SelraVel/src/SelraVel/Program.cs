/*
 * Installs or removes a packaged client by running PowerShell commands chosen by the first
 * command-line argument. Main builds one command and hands it to RunPowerShellCommand. It then
 * reads the shared outputmsg and errormsg fields, which every run overwrites, so each check must
 * come right after the run it inspects. On install, Main waits for the .appinstaller file beside
 * the executable and runs it. If PowerShell reported an error and the package is still absent, it
 * installs dependencies and the bundle from a versioned URL, logging every step through RPALogger.
 */
using System;
using System.IO;
using System.Diagnostics;
using ZALLATRA;
using System.Reflection;
using System.Linq;
using System.Threading;

namespace SelraVel
{
    static class Program
    {
        /// <summary>
        /// Holds the standard output of the latest PowerShell run; errormsg below holds its
        /// standard error. If a run fails to start, both keep the previous run's text.
        /// </summary>
        static string outputmsg = "";
        static string errormsg = "";
        static String classname = "SelraVel";
        /// <summary>
        /// Created during static initialization, so the log file is opened and its open marker
        /// written before Main runs.
        /// </summary>
        private static RPALogger logger = RPALogger.GetLogger();
        [STAThread]
        static void Main(string[] args)
        {
            // Registered before any other work, so an exception escaping Main, or a Windows Forms
            // thread exception, still has its stack trace logged.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(GlobalUnhandledExceptionHandler);
            System.Windows.Forms.Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(GlobalThreadExceptionHandler);
            String loggername = classname + ".Main";
            try {
                logger.Entry(loggername);
                string path = Assembly.GetExecutingAssembly().Location;
                path = Path.GetDirectoryName(path);
                // Default install source is the .appinstaller file in this executable's folder;
                // the install branch waits for it and requotes the path.
                path=Path.Combine(path, "ZALLATRAClientPackage.appinstaller");

                string packagename = "ZALLATRAClient";
                String environment = "";
                bool createNoWindow = false;
                var version = "1.0.0";
                var commonURL = "https://" + environment + "/" + version + "/AppPackages";
                void getVersionAndURL() {
                    path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "EvdezaRPAAgent.exe");
                    version = FileVersionInfo.GetVersionInfo(path).FileVersion;
                    var arraynew = version.Split('.');
                    version = arraynew[0] + '.' + arraynew[1] + '.' + arraynew[2];
                    commonURL = "https://" + environment + "/" + version + "/AppPackages";
                    logger.Info(loggername, commonURL,false);
                }
                logger.Info(loggername, "environment : " + environment,false);
                String nameMsixBundle = "ZALLATRAClient_x86_x64.msixbundle";
                String[] x64_dependencies = {
                    "Microsoft.WindowsAppRuntime.1.5.msix",
                    "Microsoft.VCLibs.x64.14.00.Desktop.appx",
                    "Microsoft.VCLibs.x64.14.00.appx"
                };
                string[] x86_dependencies = {
                    "Microsoft.WindowsAppRuntime.1.5.msix",
                    "Microsoft.VCLibs.x86.14.00.Desktop.appx",
                    "Microsoft.VCLibs.x86.14.00.appx"
                };
                String command = "";
                // Only the exact, case-sensitive words uninstall and install select a command; any
                // other first argument leaves command empty.
                if (args.Count() > 0 && args[0].Equals("uninstall")) {
                    logger.Info(loggername, "Inititating uninstallation sequence",false);
                    // Filters installed package full names against the package name followed by an
                    // underscore, then removes the first match.
                    command = "Remove-AppPackage ((get-AppPackage).packagefullname  -Match'" + packagename +"_')[0]";
                } else if (args.Count() > 0 && args[0].Equals("install")) {
                    logger.Info(loggername, "Inititating installation sequence",false);
                    int count = 0;
                    // count rises by 1000 on each one-second sleep, and the loop runs while count
                    // is at most 30000. It therefore gives up after 31 sleeps and carries on even
                    // if the file never appears.
                    while (!File.Exists(path) && count <= 30000) {
                        count += 1000;
                        Thread.Sleep(1000);
                    }
                    createNoWindow = true;
                    // Probes for an existing install in a hidden window. If the output lacks the
                    // package name, later commands run with a visible window instead.
                    command = "Get-AppXPackage | Where-Object packagefullname -like *'" + packagename + "_'*";
                    RunPowerShellCommand(command, createNoWindow);
                    if (!outputmsg.Contains(packagename)) {
                        createNoWindow = false;
                    }
                    // Rebuilds path for PowerShell by single-quoting each backslash-separated
                    // segment that contains a space, so C:\Program Files\App\x.appinstaller
                    // becomes C:\'Program Files'\App\x.appinstaller.
                    string[] words = path.Split('\\');
                    path = "";
                    foreach (string word in words) {
                        string initialword = word;
                        if (word.Contains(" ")) {
                            initialword = "'"+ word +"'";
                        }
                        else {
                            initialword = word;
                        }
                        // The check compares text, so a backslash follows every segment whose text
                        // differs from the final segment.
                        if (word != words.Last()){
                            initialword += "\\";
                        }
                        path += initialword;
                    }
                    command = "Add-AppPackage -AppInstaller -path \"" + path + "\" ";
                }
                // With no recognised argument, nothing runs and Main returns here.
                if (String.IsNullOrEmpty(command)) {
                    return;
                }
                RunPowerShellCommand(command, createNoWindow);
                // The fallback runs only if the install command wrote to standard error. It
                // re-probes, and if the package is still missing, it installs each x86 dependency
                // and then the bundle from commonURL.
                if (!String.IsNullOrEmpty(errormsg) && args.Count() > 0 && args[0].Equals("install")) {
                    getVersionAndURL();
                    command = "Get-AppXPackage | Where-Object packagefullname -like *'" + packagename + "_'*";
                    RunPowerShellCommand(command, createNoWindow);
                    if (!outputmsg.Contains(packagename))
                    {
                        foreach (string dependency in x86_dependencies)
                        {
                            string isappx = "";
                            // Files ending in .appx go to Add-AppxPackage, while the .msix runtime
                            // goes to Add-AppPackage.
                            if (dependency.EndsWith(".appx"))
                            {
                                isappx = "x";
                            }
                            command  = "Add-App" + isappx + "Package -path '" + commonURL + "/ZALLATRAClient/Dependencies/x86/" + dependency + "' ";
                            RunPowerShellCommand(command, createNoWindow);
                        }
                        command = command = "Add-AppPackage -path '" + commonURL + "/ZALLATRAClient/" + nameMsixBundle + "' ";
                        RunPowerShellCommand(command, createNoWindow);
                    }
                }
            }
            catch (Exception ex) {
                logger.Exception(loggername, ex);
                RPALogger.GetLogger().WriteLogOpenOrEndMsg(false, false);
            }
            RPALogger.GetLogger().WriteLogOpenOrEndMsg(false, false);
        }
        //Run the powershell command passed as arg and record output,error messages.
        static void RunPowerShellCommand(string command, bool createNoWindow = false)
        {
            String loggername = classname + ".RunPowerShellCommand";
            try
            {
                // Wraps the command in double quotes for -Command, skips the user profile and
                // bypasses execution policy. Redirecting both streams requires UseShellExecute to
                // be false.
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = "-NoProfile -ExecutionPolicy Bypass -Command \"" + command + "\"",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = createNoWindow
                };


                logger.Info(loggername, command,false);

                //Start the Powershell process and record the output and error messages raised
                Process process = new Process
                {
                    StartInfo = psi
                };
                process.Start();
                // Reads standard output to its end before standard error. Both results replace the
                // shared fields that Main inspects after this returns.
                outputmsg = process.StandardOutput.ReadToEnd();
                errormsg = process.StandardError.ReadToEnd();

                logger.Info(loggername, "output : "+outputmsg,false);

                logger.Info(loggername, "error : "+ errormsg,false);

                // Runs only after both streams are drained. The exit code is not read, so Main
                // judges success only from the captured text.
                process.WaitForExit();
            }
            catch (Exception ex)
            {
                // If starting the process fails, outputmsg and errormsg keep the previous run's
                // text.
                logger.Exception(loggername, ex);
            }
        }

        //Print the unhandled exceptions in the logs.
        private static void GlobalUnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            // Casts ExceptionObject to Exception and logs only its stack trace, at INFO level.
            Exception ex = null; ;
            ex = (Exception)e.ExceptionObject;
            RPALogger.GetLogger().Info("GlobalUnhandledExceptionHandler", ex.StackTrace);
        }

        /// <summary>
        /// Logs only the stack trace of a Windows Forms thread exception, at INFO level.
        /// </summary>
        private static void GlobalThreadExceptionHandler(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            Exception ex = e.Exception;
            RPALogger.GetLogger().Info("GlobalThreadExceptionHandler", ex.StackTrace);
        }
    }
}

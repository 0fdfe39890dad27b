/*
 * Waits for a running agent process to exit, runs a Windows Installer package from a given folder
 * twice (install, then forced repair), and reports the result to a new agent over a local named
 * pipe. Main parses five arguments, polls IsAgentRunning until the old process is gone, then calls
 * RunMSIInstallerOnce once for each mode. Each installer run ends with KillAgent, which ends every
 * process whose name contains the agent name. Only the second exit code is reported. If the pipe
 * connection or reply fails, Main launches the starter executable itself with the same message
 * plus extra tokens, and all steps log through the shared RPALogger singleton.
 */
using System;
using System.Linq;
using System.IO.Pipes;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace RPAAgentUpdater
{
    /// <summary>
    /// The third command-line argument is compared against these values in RunMSIInstallerOnce: 1
    /// selects a passive installer UI, and any other value keeps the silent one.
    /// </summary>
    enum UpdateType
    {
        MANUAL_UPDATE = 1,
        AUTO_UPDATE = 2
    }
    /// <summary>
    /// These msiexec switches are placed directly before the quoted package path, and the trailing
    /// spaces keep the switch apart from the opening quote. /i installs the package, and /fa
    /// repairs it by forcing every file to be reinstalled.
    /// </summary>
    struct InstallationMode
    {
        public const string INSTALL = "/i  ";
        public const string RE_INSTALL = "/fa  ";
    }
    class Program
    {
        static string classname = "ZALLATRAAgentUpdater";
        /// <summary>
        /// The first GetLogger call constructs the singleton, which opens the log file and writes
        /// an open banner.
        /// </summary>
        static ZALLATRA.RPALogger logger = ZALLATRA.RPALogger.GetLogger();
        static void Main(string[] args)
        {

            // Both handlers only record the exception's stack trace in the log.
            AppDomain domain = AppDomain.CurrentDomain;
            domain.UnhandledException += new UnhandledExceptionEventHandler(GlobalUnhandledExceptionHandler);
            System.Windows.Forms.Application.ThreadException += new ThreadExceptionEventHandler(GlobalThreadExceptionHandler);
            string functionName = classname + ".Main";

            logger.Info(functionName, "arg count: "+args.Length, false);
            try
            {
                logger.Entry(functionName);
                // The expected order is: old agent PID, folder holding the package, update type,
                // starter executable path, agent version. With any other count, no work is done
                // and only the close banner is written. A non-numeric PID or type throws here and
                // lands in the outer catch.
                if (args.Length == 5)
                {
                    int processid = Int32.Parse(args[0]);
                    string MSIpath = args[1];
                    int type = Int32.Parse(args[2]);
                    string starterPath = args[3];
                    string agentVersion = args[4];

                    logger.Info(functionName, "old process ID: " + args[0] + " update type: " + args[2] + " old agent version: " + args[4], false);
                    logger.Info(functionName, "checking old agent process state", false);

                    // Polls every 500 ms with no timeout. The loop ends once no process has that
                    // PID together with the agent name, so a PID reused under another name also
                    // ends the wait.
                    while (IsAgentRunning(processid))
                    {
                        Thread.Sleep(500);
                    }
                    logger.Info(functionName, "old agent instances ended successfully", false);

                    // The install runs first, then the forced repair. The first exit code is only
                    // logged; it is overwritten by the repair's code, and that is the code
                    // reported.
                    int exitcode = RunMSIInstallerOnce( type, InstallationMode.INSTALL, MSIpath);

                    logger.Info(functionName, " MSI Exit code:" + exitcode, false);
                    exitcode = RunMSIInstallerOnce( type, InstallationMode.RE_INSTALL, MSIpath);
                    logger.Info(functionName, "MSI Exit code:" + exitcode, false);

                    // The message is space-separated: for example, repair exit code 0, type
                    // argument 2 and version V give "update 0 2 V".
                    string communicationString = "update " + exitcode + " " + args[2] + " " + agentVersion;
                    
                    bool isConnected = false;
                    int agentPid = -1;
                    try
                    {
                        logger.Info(functionName, "establishing pipe connection", false);
                        // Client end of a pipe on the local machine ("."), connecting to a server
                        // expected to be the listening agent; Connect waits up to 15 s and throws
                        // TimeoutException if none answers.
                        using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", "zallatraPipeConnection", PipeDirection.InOut))
                        {
                            //Synchronous call
                            pipe.Connect(15*1000);

                            logger.Info(functionName, "Connection established", false);

                            using (StreamReader sr = new StreamReader(pipe))
                            {
                                using (StreamWriter sw = new StreamWriter(pipe))
                                {
                                    sw.WriteLine(communicationString);
                                    sw.Flush();
                                    logger.Info(functionName, "message sent", false);
                                    // ReadToEnd blocks until the server closes its end, so the
                                    // whole reply arrives as one string, which is parsed as a PID.
                                    string receivedMsg = sr.ReadToEnd();
                                    logger.Info(functionName, "message received", false);
                                    logger.Info(functionName, receivedMsg ?? "", false);
                                    // The connection counts only if the reply parses and
                                    // GetProcessById finds that process. If no such process
                                    // exists, GetProcessById throws ArgumentException and the
                                    // catch below runs the fallback.
                                    Int32.TryParse(receivedMsg, out agentPid);
                                    if (agentPid != -1)
                                    {
                                        Process p = Process.GetProcessById(agentPid);
                                        isConnected = true;
                                    }
                                 }
                            }
                        }
                    }
                    catch (Exception x)
                    {
                        logger.Exception(functionName, x);
                        // isConnected becomes true only after the PID check succeeds, so an
                        // exception after that point is logged without starting another agent.
                        if (!isConnected)
                        {
                            // Two fixed tokens are appended, then every literal "newlinechar" is
                            // turned into a real newline, and the whole string is passed as the
                            // starter's command-line arguments.
                            communicationString += " pipeStarterFailed privilegechange";
                            communicationString = communicationString.Replace("newlinechar", "\n");
                            logger.Info(functionName, "Pipe communication failed. starting agent", false);
                            Process.Start(starterPath, communicationString);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                logger.Exception(functionName, exc);
                ZALLATRA.RPALogger.GetLogger().WriteLogOpenOrEndMsg(false);
            }
            // Writes the close banner on every path out of the try, including after the catch
            // above.
            ZALLATRA.RPALogger.GetLogger().WriteLogOpenOrEndMsg(false);
        }
        /// <summary>
        /// Runs msiexec once against the package in updatePath and blocks until it exits. type only
        /// chooses the UI switch and the log text, while mode is prepended as given.
        /// </summary>
        static int RunMSIInstallerOnce( int type, string mode, string updatePath)
        {
            string functionName = classname + ".RunMSIInstallerOnce";
            logger.Entry(functionName);
            switch ((int)type)
            {
                case (int)UpdateType.MANUAL_UPDATE:
                    logger.Info(functionName, "Manual update", false);
                    break;
                case (int)UpdateType.AUTO_UPDATE:
                    logger.Info(functionName, "Automatic update", false);
                    break;
            }
            // A folder without a trailing backslash gets one, so the file names below join onto it
            // correctly.
            if (!updatePath.EndsWith("\\"))
            {
                updatePath += "\\";
            }
            // Both paths are quoted so that folders containing spaces stay a single argument; the
            // installer log goes into the same folder as the package.
            var pathToMSI = "\""+updatePath + "EvdezaRPAAgent.msi\"";
            var pathToInstallLog="\""+updatePath + "install.log\"";
            ProcessStartInfo startInfo = new ProcessStartInfo();
            // The default is /qn (no UI); a manual update swaps in /passive, which shows only a
            // progress bar. The arguments look like: /i  "<folder>\<package>" /qn /log
            // "<folder>\install.log".
            string installationMode = mode + pathToMSI + " /qn /log "+pathToInstallLog;
            startInfo.RedirectStandardOutput = false;
            startInfo.FileName = @"msiexec";
            if (type == (int)UpdateType.MANUAL_UPDATE)
            {
                installationMode = mode + pathToMSI + " /passive /log "+pathToInstallLog;
            }

            startInfo.Arguments = installationMode;
            Process p = Process.Start(startInfo);
            // Polls HasExited every 200 ms, and ExitCode is read only after the process has
            // exited.
            while (true)
            {
                if (p.HasExited)
                {
                    break;
                }
                Thread.Sleep(200);
            }
            // Runs after every installer pass, so no agent-named process is left running when the
            // next step begins.
            KillAgent();

            return p.ExitCode;
        }

        /// <summary>
        /// Returns true only if a process has this PID and its name contains the agent name.
        /// Reading ProcessName of a process that has already exited throws
        /// InvalidOperationException, which is skipped.
        /// </summary>
        static bool IsAgentRunning(int pid)
        {
            string functionName = classname + ".IsAgentRunning";
            Process[] process = Process.GetProcesses();
            foreach (Process p in process)
            {
                try
                {
                    if (p.Id == pid && p.ProcessName.Contains("EvdezaRPAAgent"))
                    {
                        return true;
                    }
                }
                catch (InvalidOperationException)
                {
                    // The process ended after the list was taken.
                }
            }
            return false;
        }
        /// <summary>
        /// Kill on a process that has already exited throws InvalidOperationException, which is
        /// caught so the loop continues. Other exceptions, such as access denied, propagate through
        /// RunMSIInstallerOnce to Main's outer catch.
        /// </summary>
        static void KillAgent()
        {
            string functionName = classname + ".KillAgent";
            Process[] process = Process.GetProcesses();
            foreach (Process p in process)
            {
                try
                {
                    if (p.ProcessName.Contains("EvdezaRPAAgent"))
                    {
                        p.Kill();
                    }
                }
                catch (InvalidOperationException)
                {
                    // The process ended after the list was taken.
                }
            }
        }
        /// <summary>
        /// ExceptionObject is cast to Exception, and only its stack trace is logged, at info level.
        /// </summary>
        private static void GlobalUnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            Exception exception = (Exception)e.ExceptionObject;

            ZALLATRA.RPALogger.GetLogger().Info("GlobalUnhandledExceptionHandler",exception.StackTrace,false);
        }
        private static void GlobalThreadExceptionHandler(object sender, ThreadExceptionEventArgs e)
        {
            Exception exception = e.Exception;
            ZALLATRA.RPALogger.GetLogger().Info("GlobalThreadExceptionHandler", exception.StackTrace,false);
        }
    }
}

/*
 * Launches the agent executable that sits beside this launcher, in one of three modes chosen by
 * the first argument. With "update" it serves a single named-pipe exchange: it reads one line of
 * arguments, starts the agent with them and writes back the new process id. With "unregister" it
 * waits for a given agent process id to exit, then restarts the agent with "Postunregister". Any
 * other argument, or none, clears the agent's compatibility-layer registry value, kills running
 * agent processes and checks the scheduler's root folder for a task with the agent's name to
 * decide on elevation, then runs the agent with "uninstall" and waits for it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using ZALLATRA;
using System.Reflection;
using UninstallAgentLauncher;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using TaskScheduler;

namespace UninstallAgentLauncher
{
    static class Program
    {
        static string logMsg = "\"";
        static string classname = "Uninstallagentlauncher";
        /// <summary>
        /// Initializing this field runs the logger's constructor once, which creates the log file
        /// and writes its open marker before the first log call.
        /// </summary>
        static RPALogger logger = RPALogger.GetLogger();
   
        [STAThread] static void Main(string[] args)
        {
            // Both handlers record only the stack trace of exceptions that escape the try below.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler
                (GlobalUnhandledExceptionHandler);
            Application.ThreadException+= new ThreadExceptionEventHandler
                (GlobalThreadExceptionHandler);
            string loggerName = classname + ".Main";
            try
            {
                logger.Entry(loggerName);
                ProcessStartInfo agentInfo = new ProcessStartInfo();
                // The agent is resolved in the directory of this launcher's assembly, not the
                // current working directory.
                string agentFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), InstallerConstants.zallatraAgentFileName);
                agentInfo.FileName = agentFilePath;
                logger.Info(loggerName, agentFilePath);
                // Equals is ordinal and case-sensitive, so "Update" is not matched here and,
                // failing the next test too, runs the uninstall branch.
                if (args.Length != 0 && args[0].Length > 0 && args[0].Equals("update"))
                {
                    logger.Info(loggerName, "argument: " + args[0]);
                    string agentProcessID;
                    // Defaults to a single space so the client still receives a reply line if the
                    // agent fails to start.
                    string agentPid = " ";
                    PipeSecurity pipeSecurity = new PipeSecurity();
                    // The pipe's access list holds a single rule, giving the current user's SID
                    // full control.
                    pipeSecurity.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl, AccessControlType.Allow));
                    // One server instance is allowed; the pipe serves one client and one exchange,
                    // then is disposed.
                    using (NamedPipeServerStream pipeServer = new NamedPipeServerStream("zallatraPipeConnection", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.None, 0, 0, pipeSecurity))
                    {
                        logger.Info(loggerName, "Initiating pipe connection");
                        // Blocks with no timeout until a client connects.
                        pipeServer.WaitForConnection();
                        logger.Info(loggerName, "Connection established");
                        using (var sr = new StreamReader(pipeServer))
                        {
                            using (var sw = new StreamWriter(pipeServer))
                            {
                                try
                                {
                                    // ReadLine returns null if the client closes without sending a
                                    // line; Replace then throws, the outer catch logs it and no
                                    // reply is sent.
                                    agentProcessID = sr.ReadLine();
                                    logger.Info(loggerName, "Message received");
                                    // The client sends newlines as the literal token "newlinechar"
                                    // so everything fits on one line; "a newlinechar b" becomes "a
                                    // \n b" before launch.
                                    agentProcessID = agentProcessID.Replace("newlinechar", "\n");
                                    try
                                    {
                                        // The whole received line becomes the agent's command-line
                                        // argument string.
                                        int agentId = Process.Start(agentFilePath, agentProcessID).Id;
                                        agentPid = agentId.ToString();
                                        logger.Info(loggerName, agentPid);                                        
                                    }
                                    catch (Exception ex)
                                    {
                                        logger.Exception(loggerName, ex);
                                    }
                                    // The reply is the agent's PID on success, or " " if the
                                    // launch threw.
                                    sw.WriteLine(agentPid);
                                    logger.Info(loggerName, "Message sent");
                                    sw.Flush();
                                    // Waits until the client has read the reply, so disposing the
                                    // pipe right after does not cut it off.
                                    pipeServer.WaitForPipeDrain();
                                }
                                catch (Exception ex)
                                {

                                    logger.Exception(loggerName, ex);
                                }
                            }
                        }

                    }
                        

                }
                else if (args.Length != 0 && args[0].Length > 0 && args[0].Equals("unregister"))
                    {
                        logger.Info(loggerName, "initiating restart sequence");
                        int previousAgentId = 0;
                        // args[1] must be a decimal integer; otherwise int.Parse throws, the outer
                        // catch logs it and the agent is not restarted.
                        if (args.Length > 1 && !string.IsNullOrEmpty(args[1]))
                        {
                            logger.Info(loggerName, args[1]);
                            previousAgentId = int.Parse(args[1]);
                        }
                        // A missing or zero id skips the restart entirely.
                        if (previousAgentId != 0)
                        {
                            Boolean isAgentStartned = false;
                            try
                            {
                                logger.Info(loggerName, "checking previous agent process state");
                                // If no process with this id is running, GetProcessById throws and
                                // the catch restarts the agent after a one-second pause.
                                Process agentProcess = Process.GetProcessById(previousAgentId);
                                // Polls every 500 ms until the previous agent has exited.
                                while (agentProcess != null && !agentProcess.HasExited)
                                {
                                    Thread.Sleep(500);
                                }
                                // Set before Process.Start so that if the start below throws, the
                                // catch doesn't attempt a second start.
                                isAgentStartned = true;
                                agentInfo.Arguments = "Postunregister";
                                logger.Info(loggerName, "Restarting agent");
                                Process.Start(agentInfo);
                            }
                            catch (Exception ex)
                            {
                                logger.Info(loggerName, "previous agent already killed");
                                logger.Exception(loggerName, ex);
                                if (!isAgentStartned)
                                {
                                    Thread.Sleep(1000);
                                    agentInfo.Arguments = "Postunregister";
                                    logger.Info(loggerName, "Restarting agent");
                                    Process.Start(agentInfo);
                                }
                            }

                        }
                    }
                    else
                    {
                        logger.Info(loggerName, "uninstall sequence started");
                        try
                        {
                            // CreateSubKey opens the key or creates it, so key is non-null; a
                            // value named with the agent's full path is removed if present.
                            using (var key = Registry.CurrentUser.CreateSubKey(InstallerConstants.registryKey))
                            {
                                if (key.GetValueNames().Contains(agentFilePath))
                                {
                                    key.DeleteValue(agentFilePath);
                                    logger.Info(loggerName, "registry entry removed");
                                }
                            }

                            // Each agent process is killed and awaited; any failure in this try
                            // skips the rest of it and falls through to the launch without the
                            // runas verb.
                            foreach (var process in Process.GetProcessesByName(InstallerConstants.zallatraAgentName))
                            {
                                process.Kill();
                                process.WaitForExit();
                            }
                            logger.Info(loggerName, "agent processes exited");
                            Boolean isTaskPresent = false;
                            // Creating the COM object and calling Connect with no arguments binds
                            // to the local Task Scheduler as the current user.
                            var taskService = (ITaskService)new TaskScheduler.TaskScheduler();
                            taskService.Connect();
                            taskService.NewTask(InstallerConstants.noFlags);
                            // Only the root folder "\" is searched, hidden tasks included; tasks
                            // in subfolders are not seen.
                            IRegisteredTaskCollection taskCollection = taskService.GetFolder(@"\").GetTasks((int)_TASK_ENUM_FLAGS.TASK_ENUM_HIDDEN);
                            foreach (IRegisteredTask task in taskCollection)
                            {
                                // The name comparison is exact and case-sensitive.
                                if (task.Name == InstallerConstants.zallatraAgentName)
                                {
                                    isTaskPresent = true;
                                    logger.Info(loggerName, "Task scheduler Present");
                                }
                            }
                            agentInfo.FileName = agentFilePath;
                            if (isTaskPresent)
                            {
                                // The runas verb asks the shell to start the agent elevated, and
                                // is set only when the scheduled task was found.
                                agentInfo.Verb = InstallerConstants.runAsAdminVerb;
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Error(loggerName, ex);
                        }

                        agentInfo.Arguments = InstallerConstants.uninstallAgrument;
                        Process agent = new Process();
                        agent.StartInfo = agentInfo;

                        try
                        {
                            agent.Start();
                            // Blocks until the agent's uninstall run finishes.
                            agent.WaitForExit();
                        }
                        catch (Exception ex)
                        {
                            logger.Error(loggerName, ex);
                            // Rethrown to the outer catch, which logs it a second time.
                            throw ex;
                        }
                    }
            }
            catch (Exception ex)
            {
                // This and the line after the catch each write a close marker, so a failed run
                // logs it twice.
                logger.Exception(loggerName, ex);
                RPALogger.GetLogger().WriteLogOpenOrEndMsg(false);
            }
            RPALogger.GetLogger().WriteLogOpenOrEndMsg(false);
        }

        private static void GlobalUnhandledExceptionHandler( Object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception)e.ExceptionObject;
            // Logged at INFO level, with the stack trace only and not the message.
            logger.Info("GlobalUnhandledExceptionHandler", ex.StackTrace);
        }

        private static void GlobalThreadExceptionHandler(Object sender, ThreadExceptionEventArgs e)
        {
            Exception ex = e.Exception;
            logger.Info("GlobalThreadExceptionHandler", ex.StackTrace);
        }
    }
}

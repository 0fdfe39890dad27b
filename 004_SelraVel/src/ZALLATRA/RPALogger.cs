/*
 * Appends timestamped lines to one installer log file under the user's roaming application data
 * folder and rotates it by size. GetLogger lazily creates one shared instance. Its constructor
 * creates the folders, opens an append writer on file index 0 and writes an open marker. The
 * logging methods with bodies route into Write, which holds a lock, drops levels below
 * VISIBLE_LOG, appends the line and tallies its length. Once the tally passes MAX_FILE_SIZE,
 * CheckFileSizeAndRotate shifts the numbered files up and a Reopen marker starts the new file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using static System.Net.Mime.MediaTypeNames;

namespace ZALLATRA
{
    /// <summary>
    /// Order matters because Write compares a level's numeric value with VISIBLE_LOG, so DEBUG (0)
    /// falls below CALL (1) and is dropped.
    /// </summary>
    enum LogLevel
    {
        DEBUG,
        CALL,
        INFO,
        WARNING,
        ERROR
    };
    class RPALogger
    {
        /// <summary>
        /// Sets the minimum level that gets written. It is public and mutable; raising it to INFO,
        /// for example, would also hide Entry and Exit lines.
        /// </summary>
        public static int VISIBLE_LOG = (int)LogLevel.CALL;
        private object lockObj = new object();
        private string logFileName;
        private string logFileDir;
        private static RPALogger logger = null;

        StreamWriter streamWriter = null;
        /// <summary>
        /// Running tally of characters written to the current file, seeded from the file length at
        /// open and checked against MAX_FILE_SIZE.
        /// </summary>
        private long charCount = 0;

        public RPALogger()
        {
            string localAppDataDir = "";

            localAppDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Evdeza\\RPAAgent\\";

            logFileDir = localAppDataDir + "\\logs";

            logFileName = logFileDir + "\\Other logs\\" + CommonConstants.CLIENT_INSTALLER_FILENAME + "0" + ".txt";

            // Failures while creating folders are swallowed, so a missing folder surfaces only
            // when AppendText below throws.
            try
            {
                if (!Directory.Exists(logFileDir))
                {
                    Directory.CreateDirectory(logFileDir);
                }

                CreateLogFolders();

            }
            catch (Exception ex)
            {
            }
            streamWriter = File.AppendText(logFileName);
            WriteLogOpenOrEndMsg(true);
            // Seeded after the open marker is flushed, so a reused file keeps counting toward the
            // same limit.
            charCount = new FileInfo(logFileName).Length;
        }

        private void CreateLogFolders()
        {
            string[] directoryNames;
            DirectoryInfo directoryInfo = new DirectoryInfo(this.logFileDir);
            directoryNames = Directory.GetDirectories(logFileDir);

            string clientLogFoldername = Path.Combine(this.logFileDir, CommonConstants.CLIENT_LOG_FOLDER);
            string otherLogFoldername = Path.Combine(this.logFileDir, CommonConstants.OTHER_LOG_FOLDER);

            if (!Directory.Exists(clientLogFoldername))
            {
                Directory.CreateDirectory(clientLogFoldername);
            }
            if (!Directory.Exists(otherLogFoldername))
            {
                Directory.CreateDirectory(otherLogFoldername);
            }
        }

        /// <summary>
        /// Creates the instance on the first call; every later call returns that same instance and
        /// writer.
        /// </summary>
        public static RPALogger GetLogger()
        {
            if (logger == null)
            {
                logger = new RPALogger();
            }
            return logger;
        }

        public void Error(String loggername, Exception ex)
        {
            // Records only the stack trace, not the message.
            Write(LogLevel.ERROR, loggername, String.Format("{0}", ex.StackTrace), false);
        }

        public void Error(String loggername, String erorMsg, bool appendClientTag = false)
        {
            Write(LogLevel.ERROR, loggername, erorMsg, appendClientTag);
        }

        /// <summary>
        /// This method, the other ComLog methods and Debug all have empty bodies, so calls to them
        /// record nothing.
        /// </summary>
        public void ComLogError(String loggername, String erorMsg)
        {
        }

        /// <summary>
        /// Walks the InnerException chain, appending each exception's message and stack trace, then
        /// logs the whole text as one ERROR entry. A null argument yields an empty entry.
        /// </summary>
        public void Exception(String loggername, Exception exception)
        {
            StringBuilder stringBuilder = new StringBuilder();
            while (exception != null)
            {
                stringBuilder.AppendLine(exception.Message);

                stringBuilder.AppendLine(exception.StackTrace);

                exception = exception.InnerException;
            }
            logger.Error(loggername, stringBuilder.ToString(), false);
        }
        public void ComLogException(String loggername, Exception exception)
        {
        }

        public void Info(String loggername, String msg, bool appendClientTag = false)
        {
            Write(LogLevel.INFO, loggername, msg, appendClientTag);
        }

        public void ComLogInfo(String loggername, String msg)
        {
        }

        public void Debug(String loggername, String msg)
        {
        }

        public void Warning(String loggername, String msg)
        {
            Write(LogLevel.WARNING, loggername, msg, false);
        }

        public void Call(String loggername, String msg, bool appendClientTag = false)
        {
            Write(LogLevel.CALL, loggername, msg, appendClientTag);
        }

        public void Entry(String loggername)
        {
            Call(loggername, "Entry", false);
        }

        public static string GetPIDLogMsg()
        {
            // Produces text such as [PID->1234] for the current process.
            return String.Format("[PID->" + Process.GetCurrentProcess()?.Id + "]");
        }
        public void ComLogEntry(String loggername)
        {
        }

        public void Exit(String loggername)
        {
            Call(loggername, "Exit", false);
        }

        private void Write(LogLevel logLevel, String loggerName, String msg, bool appendClientTag = false)
        {
            lock (lockObj)
            {
                if ((int)logLevel >= RPALogger.VISIBLE_LOG)
                {
                    streamWriter.AutoFlush = true;
                    string logMessage = null;
                    int currtThreadId = Thread.CurrentThread.ManagedThreadId;
                    String tagMsg = ((appendClientTag) ? "[ZALLATRAClient] :: " : "");
                    // The line reads [timestamp] :: [LEVEL] :: then the optional client tag, the
                    // bracketed logger name and the message. A null logger name drops the name
                    // part. WriteLine adds a second line break after the embedded \n.
                    if (loggerName == null)
                    {
                        logMessage = String.Format("[{0}] :: [{1}] :: {2}{3}\n", DateTime.Now.ToString("MM:dd:yyyy HH:mm:ss:fff"), logLevel, tagMsg, msg);
                    }
                    else
                    {
                        logMessage = String.Format("[{0}] :: [{1}] :: {2}[{3}] :: {4}\n", DateTime.Now.ToString("MM:dd:yyyy HH:mm:ss:fff"), logLevel, tagMsg, loggerName, msg);
                    }

                    streamWriter.WriteLine(logMessage);
                    // Only the formatted message length is added, not the line break WriteLine
                    // appends.
                    charCount += logMessage.Length;
                    // Past the limit, the tally resets, the file rotates and a Reopen marker
                    // follows. The marker's own +1 leaves the tally at 1.
                    if (charCount > CommonConstants.MAX_FILE_SIZE)
                    {
                        charCount = 0;
                        CheckFileSizeAndRotate();
                        WriteLogOpenOrEndMsg(true, true);
                    }
                }
            }
        }

        private void CheckFileSizeAndRotate()
        {
            // The close note goes into the old file before its writer is closed, so the file is
            // free to be renamed.
            string CloseMsg = String.Format("Log Close Time [{0}]. Closed due to exceeding the log size limit.\n", DateTime.Now.ToString("MM:dd:yyyy HH:mm:ss:fff"));
            streamWriter.Write(CloseMsg);
            streamWriter.Close();
            bool deleteOldestLogFileFlag = false;

            // Walks indexes 24 down to 0, deleting index 24 and renaming every other existing file
            // n to n+1. Going downward frees each target name first, so 1 moves to 2 before 0
            // moves to 1.
            for (int count = CommonConstants.MAX_FILES_COUNT; count >= 0; count--)
            {
                if (count == CommonConstants.MAX_FILES_COUNT)
                    deleteOldestLogFileFlag = true;
                else
                    deleteOldestLogFileFlag = false;


                string presentFileNameStr = null;

                presentFileNameStr = logFileDir + "\\Other logs\\" + CommonConstants.CLIENT_INSTALLER_FILENAME + count.ToString() + ".txt";

                if (File.Exists(presentFileNameStr))
                {
                    if (deleteOldestLogFileFlag)
                    {
                        File.Delete(presentFileNameStr);
                        continue;
                    }
                    else
                    {

                        string newFileName = null;

                        newFileName = logFileDir + "\\Other logs\\" + CommonConstants.CLIENT_INSTALLER_FILENAME + (count + 1).ToString() + ".txt";

                        FileInfo fileInfo = new FileInfo(presentFileNameStr);
                        fileInfo.MoveTo(newFileName);
                    }
                }
            }

            // Reopens index 0, whose old file has just moved to index 1, so logging continues in a
            // new empty file.
            streamWriter = File.AppendText(logFileName);
            streamWriter.AutoFlush = true;
        }

        /// <summary>
        /// Writes an Open, Reopen or Close marker under the same lock. Because C# locks are
        /// reentrant, Write can call this while already holding the lock. The method adds 1 to the
        /// tally first and rotates if that passes the limit.
        /// </summary>
        public void WriteLogOpenOrEndMsg(bool open, bool printReOpenMsg = false)
        {
            lock (lockObj)
            {
                charCount += 1;
                if (charCount > CommonConstants.MAX_FILE_SIZE)
                {
                    charCount = 0;
                    CheckFileSizeAndRotate();
                }
                streamWriter.AutoFlush = true;
                StringBuilder stringBuilder = new StringBuilder();
                string OpenOrCloseMsg = "";
                if (open)
                {
                    OpenOrCloseMsg = String.Format("\n\nLog " + ((!printReOpenMsg) ? "Open" : "Reopen") + " Time [{0}]\n", DateTime.Now.ToString("MM:dd:yyyy HH:mm:ss:fff"));
                }
                else
                {
                    OpenOrCloseMsg = String.Format("Log Close Time [{0}]\n", DateTime.Now.ToString("MM:dd:yyyy HH:mm:ss:fff"));
                }
                streamWriter.WriteLine(OpenOrCloseMsg);
            }
        }
    }
}

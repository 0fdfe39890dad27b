/*
 * Writes leveled, timestamped lines to one per-user log file under the roaming application-data
 * folder and rotates it by renaming numbered files. GetLogger lazily builds a shared instance. Its
 * constructor creates the folders, opens the file for append and writes an open marker. Error,
 * Warning, Info, Call, Entry and Exit funnel into Write, which filters by VISIBLE_LOG, formats and
 * writes under a lock and tracks an approximate size. Once the size passes the limit, Write calls
 * CheckFileSizeAndRotate. WriteLogOpenOrEndMsg adds the open, reopen and close markers.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
namespace ZALLATRA
{
    enum LogLevel
    {
        DEBUG,
        CALL,
        INFO,
        WARNING,
        ERROR
    }
    class RPALogger
    {
        private string logFileName;
        private string logFileDir;
        private StreamWriter streamWriter;
        private static RPALogger logger = null;
        /// <summary>
        /// Approximate file size in characters: seeded from the file's byte length at open, grown
        /// by each entry's length, and used to decide when to rotate.
        /// </summary>
        private long charCount = 0;
        /// <summary>
        /// Serializes writes and rotations, since rotation closes the stream writer and replaces
        /// it.
        /// </summary>
        private object lockObj = new object();
        /// <summary>
        /// Minimum level written: with CALL (1), DEBUG lines are dropped while CALL, INFO, WARNING
        /// and ERROR are kept.
        /// </summary>
        public static int VISIBLE_LOG = (int)LogLevel.CALL;

        public RPALogger()
        {
            string logpath = "";
            logpath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Zoho\RPAAgent\";
            logFileDir = logpath + @"\logs";

            // The active file is always index 0; rotation shifts older files to higher indexes.
            logFileName = logFileDir + @"\" + CommonConstants.OTHER_LOG_FOLDER + @"\" + CommonConstants.UTILITY_FILENAME + "0.txt";
            // Folder-creation failures are swallowed; if the folder is still missing, AppendText
            // below throws and construction fails.
            try
            {
                if (!Directory.Exists(logFileDir))
                {
                    Directory.CreateDirectory(logFileDir);
                }
                CreateLogFolders();
            }
            catch(Exception)
            {
            }
            streamWriter = File.AppendText(logFileName);

            // AutoFlush is switched on inside this call, so the file length read next already
            // includes the marker.
            WriteLogOpenOrEndMsg(true);

            charCount = new FileInfo(logFileName).Length;
        }

        private void CreateLogFolders()
        {
            DirectoryInfo di = new DirectoryInfo(logFileDir);
            DirectoryInfo[] fls = di.GetDirectories();

            string otherLogFolder = Path.Combine(logFileDir, CommonConstants.OTHER_LOG_FOLDER);
            string clientLogFolder = Path.Combine(logFileDir, CommonConstants.CLIENT_LOG_FOLDER);
            if (!Directory.Exists(clientLogFolder))
            {
                Directory.CreateDirectory(clientLogFolder);
            }
         
            if (!Directory.Exists(otherLogFolder))
            {
                Directory.CreateDirectory(otherLogFolder);
            }
        }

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
            // Logs only the stack trace, without the message; Exception below logs both.
            Write(LogLevel.ERROR, loggername, String.Format("{0}", ex.StackTrace));
        }
        public void Error(String loggername, String erorMsg, bool appendClientTag = false)
        {
            Write(LogLevel.ERROR, loggername, erorMsg, appendClientTag);
        }
        public void ComLogError(String loggername, String erorMsg)
        {
        }

        public void Exception(String loggername, Exception exception)
        {
            StringBuilder msg = new StringBuilder();
            // Walks the InnerException chain from the outermost exception inward, appending the
            // message and stack trace of each.
            while(exception != null)
            {
                msg.AppendLine(exception.Message);
                msg.AppendLine(exception.StackTrace);
                exception = exception.InnerException;
            }
            logger.Error(loggername, msg.ToString());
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
            Write(LogLevel.WARNING, loggername, msg);
        }

        public void Call(String loggername, String msg, bool appendClientTag = false)
        {
            Write(LogLevel.CALL, loggername, msg, appendClientTag);
        }

        public void Entry(String loggername)
        {
            Call(loggername, "Entry");
        }

        public static String GetPIDLogMsg()
        {
            // Yields, for example, "[PID->1234]".
            return string.Format("[PID->" + Process.GetCurrentProcess()?.Id + "]");
        }

        public void ComLogEntry(String loggername)
        {
        }

        public void Exit(String loggername)
        {
            Call(loggername, "Exit");
        }

        private void Write(LogLevel logLevel, String loggerName, String msg, bool appendClientTag=false)
        {
            lock (lockObj)
            {
                // Levels compare in enum order: DEBUG 0, CALL 1, INFO 2, WARNING 3, ERROR 4.
                if ((int)logLevel >= VISIBLE_LOG)
                {
                    streamWriter.AutoFlush = true;
                    long ThreadId = Thread.CurrentThread.ManagedThreadId;
                    String log = null;
                    string clientTag = appendClientTag ? "[ZALLATRAClient] :: " : "";
                    // Info("Uninstallagentlauncher.Main", "x") gives "[MM:dd:yyyy HH:mm:ss:fff] ::
                    // [INFO] :: [Uninstallagentlauncher.Main] :: x"; a null logger name drops the
                    // bracketed name, and the trailing \n plus WriteLine leaves a blank line after
                    // each entry.
                    log = loggerName == null ? String.Format("[{0}] :: [{1}] :: {2}{3}\n", DateTime.Now.ToString("MM:dd:yyyy HH:mm:ss:fff"), logLevel, clientTag, msg) :
                           String.Format("[{0}] :: [{1}] :: {2}[{3}] :: {4}\n", DateTime.Now.ToString("MM:dd:yyyy HH:mm:ss:fff"), logLevel, clientTag, loggerName, msg);
                    streamWriter.WriteLine(log);
                    // Counts only the formatted string, not the extra line terminator WriteLine
                    // adds.
                    charCount += log.Length;
                    if (charCount > CommonConstants.MAX_FILE_SIZE)
                    {
                        // The counter is reset before rotation, so the reopen marker is the first
                        // thing counted for the new file.
                        charCount = 0;
                        CheckFileSizeAndRotate();
                        WriteLogOpenOrEndMsg(true, true);
                    }
                }
            }
        }
        private void CheckFileSizeAndRotate()
        {
            // The close notice goes into the old file before it is closed and renamed.
            String log = String.Format("Log Close Time [{0}]. Closed due to exceeding the log size limit.\n",DateTime.Now.ToString("MM:dd:yyyy HH:mm:ss:fff"));
            streamWriter.Write(log);
            streamWriter.Close();
            Boolean isLastIndexOfLogFile = false;
            // Walks from the highest index down so each rename lands on a vacated slot: with
            // MAX_FILES_COUNT 24, file 24 is deleted, 23 moves to 24, and so on until 0 moves to
            // 1, keeping up to 25 files.
            for (int index = CommonConstants.MAX_FILES_COUNT; index >= 0; index--)
            {
                if(index == CommonConstants.MAX_FILES_COUNT)
                {
                    isLastIndexOfLogFile = true;
                }
                else
                {
                    isLastIndexOfLogFile = false;
                }
                string sourceFile = logFileDir + @"\" + CommonConstants.OTHER_LOG_FOLDER + @"\" + CommonConstants.UTILITY_FILENAME + index + ".txt";
            
                if (File.Exists(sourceFile))
                {
                    if (isLastIndexOfLogFile)
                    {
                        File.Delete(sourceFile);
                    }
                    else
                    {
                        string destFile = logFileDir + @"\" + CommonConstants.OTHER_LOG_FOLDER + @"\" + CommonConstants.UTILITY_FILENAME + (index + 1) + ".txt";
                        FileInfo fileInfo = new FileInfo(sourceFile);
                        fileInfo.MoveTo(destFile);
                    }
                }
             
            }

            // logFileName still names index 0, which the loop just moved away, so this opens a
            // fresh empty file.
            streamWriter=File.AppendText(logFileName);
            streamWriter.AutoFlush = true;
        }

        public void WriteLogOpenOrEndMsg(bool open, bool printReOpenMsg=false)
        {
            lock (lockObj)
            {
                // Each marker adds one to the count whatever its length, and can itself trigger
                // rotation.
                charCount++;
                if (charCount > CommonConstants.MAX_FILE_SIZE)
                {
                    charCount = 0;
                    CheckFileSizeAndRotate();
                }
                streamWriter.AutoFlush = true;
                StringBuilder log = new StringBuilder();
                String log1 = "";
                if (open)
                {
                    // Leading blank lines separate sessions; printReOpenMsg selects "Reopen" for
                    // the marker written after a rotation.
                    log1 = String.Format("\n\nLog " + (printReOpenMsg ? "Reopen" : "Open") + " Time [{0}]\n", DateTime.Now.ToString("MM:dd:yyyy HH:mm:ss:fff"));
                }
                else
                {
                    log1 = String.Format("Log Close Time [{0}]\n", DateTime.Now.ToString("MM:dd:yyyy HH:mm:ss:fff"));
                }
                streamWriter.WriteLine(log1);
            }
        }
    }




}

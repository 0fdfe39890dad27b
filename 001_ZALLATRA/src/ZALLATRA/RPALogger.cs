/*
 * Writes timestamped, levelled text lines to one rotating log file under the user's roaming
 * application data folder, shared through a single lazily created instance. The constructor
 * prepares the folders, opens the current file for appending and writes an open banner. Every
 * public level method funnels into Write, which filters by VISIBLE_LOG, formats the line and keeps
 * a running size count. When that count passes CommonConstants.MAX_FILE_SIZE,
 * CheckFileSizeAndRotate closes the file, shifts the numbered older files up by one and reopens
 * index 0. Write, the banner writer and rotation all run under lockObj, so lines from different
 * threads never interleave.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.IO;

namespace ZALLATRA
{
    class RPALogger
    {
        /// <summary>
        /// Path of the current log, which is always index 0. Rotation moves its content to index 1
        /// and reopens this path empty.
        /// </summary>
        private string logFileName = null;
        /// <summary>
        /// Shared instance returned by GetLogger; Exception also writes through it.
        /// </summary>
        private static RPALogger logger=null;
        object lockObj = new object();

        private string logFileDir = null;
        private StreamWriter streamWriter = null;
        /// <summary>
        /// Approximate size of the current file. It starts at the file's length in bytes, then
        /// grows by each message's character count and by 1 per banner, and is compared against
        /// CommonConstants.MAX_FILE_SIZE.
        /// </summary>
        private long charCount = 0;
        /// <summary>
        /// Minimum level that gets written: Write drops messages whose LogLevel value is below it.
        /// Because the field is public and static, changing it affects all later calls.
        /// </summary>
        public static int VISIBLE_LOG = (int)LogLevel.CALL;

        public RPALogger()
        {
            string zallatraCommunicationFolder = "";
            zallatraCommunicationFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Evdeza\\RPAAgent\\";
            logFileDir = zallatraCommunicationFolder + "\\logs";
            // The current file sits in the "Other logs" subfolder, and index 0 marks it as the
            // newest file in the rotation series.
            logFileName = logFileDir + "\\Other logs\\RPAUpdaterLog" + 0 + ".txt";
            // Folder-creation errors are swallowed here. File.AppendText below creates the file
            // but not its folders, so the constructor throws if the subfolder is still missing.
            try
            {
                if (!Directory.Exists(logFileDir))
                {
                    Directory.CreateDirectory(logFileDir);
                }
                Logfileorganizer();
                
            }
            catch (Exception)
            {
            }

            streamWriter = File.AppendText(logFileName);

            // The banner call sets AutoFlush, so the banner is already on disk when the file
            // length is read into charCount. That read replaces the 1 the call added.
            WriteLogOpenOrEndMsg(true);

            FileInfo fileInfo = new FileInfo(logFileName);
            charCount = fileInfo.Length;
        }
        /// <summary>
        /// Lazy singleton: the first call constructs the logger, and later calls return the same
        /// instance.
        /// </summary>
        public static RPALogger GetLogger()
        {
            if(logger==null)
            {
                logger = new RPALogger();
            }
            return logger;
        }
        #region DebugTrace
        /// <summary>
        /// Logs only the stack trace of ex, not its message or its inner exceptions.
        /// </summary>
        public void Error(string loggername,Exception ex)
        {
            Write(LogLevel.ERROR, loggername, string.Format("{0}",ex.StackTrace));
        }
        public void Error(string loggername, string erorMsg,bool appendClientTag = false)
        {
            Write(LogLevel.ERROR, loggername, erorMsg, appendClientTag);
        }
        public void ComLogError(string loggername, string erorMsg)
        {
        }
        /// <summary>
        /// Walks the InnerException chain from outer to inner, appending the message and then the
        /// stack trace for each, and writes the whole text as one ERROR entry. A null exception
        /// produces an empty entry.
        /// </summary>
        public void Exception(string loggername, Exception exception)
        {
            StringBuilder stringBuilder = new StringBuilder();
            while (exception != null)
            {
                stringBuilder.AppendLine(exception.Message);
                stringBuilder.AppendLine(exception.StackTrace);
                exception = exception.InnerException;
            }
            logger.Error(loggername,stringBuilder.ToString(),false);
        }
        public void ComLogException(string loggername,Exception exception)
        {
        }
        public void Info(string loggername,string msg, bool appendClientTag = false)
        {
            Write(LogLevel.INFO, loggername, msg, appendClientTag);
        }
        public void ComLogInfo(string loggername,string msg)
        {
        }
        public void Debug(string loggername, string msg)
        {
            
        }
        public void Warning(string loggername, string msg)
        {
            Write(LogLevel.WARNING, loggername, msg);
        }
        public void Call(string loggername, string msg, bool appendClientTag = false)
        {
            Write(LogLevel.CALL, loggername, msg, appendClientTag);
        }

        /// <summary>
        /// Entry and Exit log at CALL level, so they appear only while CALL is not below
        /// VISIBLE_LOG.
        /// </summary>
        public void Entry(String loggername)
        {
            Call(loggername,"Entry");
        }

        /// <summary>
        /// Returns text such as [PID-&gt;1234] for the current process.
        /// </summary>
        public static string GetPIDLogMsg()
        {
            return string.Format("[PID->" + Process.GetCurrentProcess()?.Id + "]");
        }
        /* Communication Log API Calls */
        public void ComLogEntry(string loggername)
        {
        }
        public void Exit(String loggername)
        {
            Call(loggername, "Exit");
        }

        /* END of Communication Log API Calls */
        private void Write(LogLevel logLevel, string loggerName, string msg, bool appendClientTag = false)
        {
            // WriteLogOpenOrEndMsg, called below, takes lockObj again; C# locks are re-entrant on
            // the same thread, so that nested call does not block.
            lock (lockObj)
            {
                if ((int)logLevel < VISIBLE_LOG)
                {
                    return;
                }
                streamWriter.AutoFlush = true;
                var t = Thread.CurrentThread.ManagedThreadId;
                string msgForClient = null;
                string s1 = appendClientTag ? "[ZALLATRAClient] :: " : "";
                if (loggerName == null)
                {
                    // Line format: [MM:dd:yyyy HH:mm:ss:fff] :: [LEVEL] :: optional client tag,
                    // then [name] :: when a logger name is given, then the message. The format
                    // adds \n and WriteLine adds another line break, so each entry is followed by
                    // an empty line.
                    msgForClient = string.Format("[{0}] :: [{1}] :: {2}{3}\n", DateTime.Now.ToString("MM:dd:yyyy HH:mm:ss:fff"), logLevel,s1,msg);
                }
                else
                {
                    msgForClient = string.Format("[{0}] :: [{1}] :: {2}[{3}] :: {4}\n", DateTime.Now.ToString("MM:dd:yyyy HH:mm:ss:fff"), logLevel,s1,loggerName, msg);
                }
                streamWriter.WriteLine(msgForClient);
                // Only the formatted message length is counted, not WriteLine's line break. Past
                // the limit, the count is reset, the file is rotated, and a Reopen banner is
                // written to the fresh file.
                charCount += msgForClient.Length;
                if(charCount > CommonConstants.MAX_FILE_SIZE)
                {
                    charCount = 0;
                    CheckFileSizeAndRotate();
                    bool printReOpenMsg = true;
                    WriteLogOpenOrEndMsg(true, printReOpenMsg);
                }
            }
        }
        /// <summary>
        /// Must run with lockObj held and streamWriter open. It writes a close note, closes the
        /// writer, shifts the files, then replaces streamWriter with a writer on the empty index-0
        /// file.
        /// </summary>
        private void CheckFileSizeAndRotate()
        {
            string msgForClient = string.Format("Log Close Time [{0}]. Closed due to exceeding the log size limit.\n", DateTime.Now.ToString("MM:dd:yyyy HH:mm:ss:fff"));
            streamWriter.Write(msgForClient);
            streamWriter.Close();
            bool IsBeyondMaxCount = false;
            // Runs from the highest index down, so each move targets a name already freed; MoveTo
            // throws if its target exists. With MAX_FILES_COUNT 3, file 3 is deleted, then 2 moves
            // to 3, 1 to 2 and 0 to 1, leaving index 0 free.
            for (int i = CommonConstants.MAX_FILES_COUNT; i >= 0; i--)
            {

                if (i == CommonConstants.MAX_FILES_COUNT)
                    IsBeyondMaxCount = true;
                else
                    IsBeyondMaxCount = false;

                string fileName = logFileDir + "\\Other logs\\RPAUpdaterLog" + i + ".txt";

                if (File.Exists(fileName))
                {
                    if (IsBeyondMaxCount)
                    {
                        File.Delete(fileName);
                    }
                    else
                    { string newFileName = null;
                        newFileName = logFileDir + "\\Other logs\\RPAUpdaterLog" + (i + 1) + ".txt";
                        FileInfo fileInfo1 = new FileInfo(fileName);
                        fileInfo1.MoveTo(newFileName);
                    }
                }
            }
            streamWriter = File.AppendText(logFileName);
            streamWriter.AutoFlush = true;
        }
        /// <summary>
        /// Writes an Open, Reopen or Close banner; open together with printReOpenMsg gives Reopen.
        /// Each banner counts as one character toward the size limit and can trigger rotation
        /// before it is written.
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
                StringBuilder bulder = new StringBuilder();
                string msgForClient = "";
                if (open)
                {
                    msgForClient = string.Format("\n\nLog " + (printReOpenMsg ? "Reopen" : "Open") + " Time [{0}]\n", DateTime.Now.ToString("MM:dd:yyyy HH:mm:ss:fff"));
                }
                else
                {
                    msgForClient = string.Format("Log Close Time [{0}]\n", DateTime.Now.ToString("MM:dd:yyyy HH:mm:ss:fff"));
                }
                streamWriter.WriteLine(msgForClient);
            }
        }

        /// <summary>
        /// Creates the client and other log subfolders named by CommonConstants under logFileDir
        /// when they are missing.
        /// </summary>
        private void Logfileorganizer()
        {
            DirectoryInfo logFileDirectoryInfo = new DirectoryInfo(logFileDir);

            string[] subDirectories = Directory.GetDirectories(logFileDir);

            string clientLogDirString = Path.Combine(logFileDir, CommonConstants.CLIENT_LOG_FOLDER);

            string otherLogDirString = Path.Combine(logFileDir, CommonConstants.OTHER_LOG_FOLDER);

            if (!Directory.Exists(clientLogDirString))
            {
                Directory.CreateDirectory(clientLogDirString);
            }

            if (!Directory.Exists(otherLogDirString))
            {
                Directory.CreateDirectory(otherLogDirString);
            }
        }
        #endregion
    }
}

/*
 * Persists run sessions in the SQLite table run, one row per session id. Each row's run contract
 * is serialized to JSON and encrypted through ZALLATRAAutomation.cryptUtilDynamic. A session is
 * inserted at batch number 1; each later batch replaces its contract and raises the number, and
 * status updates move it through the RunCommandStatus values. FillSessionsInList feeds the
 * in-memory queue: it reads the oldest rows of one status, turns each into a ZALLATRACommand and
 * marks it yetToStart. The row readers share GetRowsBasedOnQuery, which decrypts each row and
 * skips any it cannot parse. FillSessionsInList and GetRowsBasedOnQuery hold DBConnector's
 * accessLock while they read.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace ZALLATRA
{
    public class RunTable
    {
        /// <summary>
        /// Public because TaskTable's foreign key names this table through this constant.
        /// </summary>
        public const string TABLE_NAME = "run";

        public const string SESSSION_ID = "session_id";
        private const  string RUN_CONTRACT = "run_Contract";
        private const  string STATUS = "status";
        /// <summary>
        /// Column names are spelled exactly as the constants hold them, e.g. "recieved_time".
        /// Changing a constant changes the column the SQL names, so it has to match tables that
        /// already exist.
        /// </summary>
        private const  string RECEIVED_TIME = "recieved_time";
        private const  string PAUSED_TIME = "paused_time";
        private const  string RESUME_TIME = "resume_time";
        public const  string BATCH_NO = "batch_no";
        public const string BATCH_COUNT = "batch_count";
        public const string ERROR_CODE = "error_code";
        public const string ERROR_MSG = "error_msg";
        private const string PRIORITY = "priority";
        private const string IS_BACKGROUND_EXECUTION = "is_backGround_execution";
        static RPALogger logger = RPALogger.GetLogger();
        static String classname = "RunTable";
        static DBConnector dataSource = DBConnector.GetInstance();
        public static void CreateTableIfNotExist()
        {
            string method = classname + ".CreateTableIfNotExist";
            logger.Entry(method);
            // received_time defaults to the current UTC time with millisecond fractions, and
            // FillSessionsInList orders by it to hand out sessions oldest first. paused_time and
            // resume_time have no default; in this file only SetTimeAndStatus writes them.
            dataSource.ExecuteQuery("CREATE TABLE IF NOT EXISTS " + TABLE_NAME + " ( " +
                                SESSSION_ID + " INTEGER  NOT NULL  , " +
                                RUN_CONTRACT + " TEXT NOT NULL, " +
                                STATUS + " INTEGER  NOT NULL , " +
                                RECEIVED_TIME + "  DATETIME DEFAULT(STRFTIME('%Y-%m-%d %H:%M:%f', 'NOW')), " +
                                PAUSED_TIME + " CURRENT_TIMESTAMP, " +
                                RESUME_TIME + "  CURRENT_TIMESTAMP, " +
                                BATCH_NO + "  INTEGER NOT NULL , " +
                                PRIORITY + " INTEGER, " +
                                IS_BACKGROUND_EXECUTION + "  BOOLEAN, " +
                                ERROR_CODE + " INTEGER, " +
                                ERROR_MSG + " TEXT, " +
                                "PRIMARY KEY( " + SESSSION_ID + " ) " +
                            ");", null);
            
        }
        public static void InsertNewSession(RunTableRowDetails batch)
        {
            string method = classname + ".InsertNewSession";
            logger.Entry(method);
            // Every new session starts at batch 1; UpdateBatchOfExistingSession raises the number
            // for each later batch.
            int batchCount = 1;
            // Null and default-valued members of the contract are left out of the JSON before
            // encryption, so they come back as defaults when the row is decrypted and
            // deserialized.
            string encrytedRunContract = ZALLATRAAutomation.cryptUtilDynamic.encrypt(RPAUtils.Serialize(batch.runContract, NullValueHandling.Ignore, DefaultValueHandling.Ignore));
           
            // session_id is the primary key, so a second insert for the same session violates it,
            // and later batches go through UpdateBatchOfExistingSession. received_time, priority
            // and the error columns are not set here, so they take their defaults or stay NULL.
            dataSource.ExecuteQuery("INSERT INTO " + TABLE_NAME + " ( " + SESSSION_ID + " , " + RUN_CONTRACT + " , " + STATUS + ", " + BATCH_NO + " ) VALUES (@sessionId, @runContract, @status, @batchNo);",
                                    new Dictionary<string, dynamic>
                                    {
                                        {"@sessionId", batch.sessionId },
                                        { "@runContract", encrytedRunContract },
                                        { "@status", (int)batch.runStatus  },
                                        { "@batchNo", batchCount  }
            });
        }    


        public static void UpdateBatchOfExistingSession(RunTableRowDetails batch)
        {
            string method = classname + ".UpdateBatchOfExistingSession";
            logger.Entry(method);

            string encrytedRunContract = ZALLATRAAutomation.cryptUtilDynamic.encrypt(RPAUtils.Serialize(batch.runContract, NullValueHandling.Ignore, DefaultValueHandling.Ignore));



            // The increment happens in SQL, so no read is needed first: a session inserted at
            // batch 1 reads 3 after two calls. The status is not touched, and a session id with no
            // row updates nothing.
            dataSource.ExecuteQuery("UPDATE " + TABLE_NAME + " SET " + RUN_CONTRACT + " = @runContract, " + BATCH_NO + " = " + BATCH_NO + " + 1 " + "WHERE " + SESSSION_ID + " = @sessionId;",
                new Dictionary<string, dynamic>
                                    {
                                        { "@runContract", encrytedRunContract },
                                        { "@sessionId", batch.sessionId },
            });
            
        }

        /// <summary>
        /// Adds sessions of the given status to the queue passed in, until it holds ten entries in
        /// total.
        /// </summary>
        public static void FillSessionsInList(RunCommandStatus runCommandStatus, Object list)
        {
            string method = classname + ".FillSessionsInList";
            AgentUpdater agentUpdater = AgentUpdater.GetInstance();

            // While an automatic update is pending, nothing is read or queued, and the rows keep
            // their status for a later call.
            if (agentUpdater.updateFlagEnabled && agentUpdater.GetUpdateType() == UpdateType.AUTO_UPDATE)
            {
                logger.Info(method, "Auto update flag enabled. So in- Mem Queue feeding stopped.");
                return;
            }

            // The list must be a LinkedList<ZALLATRACommand>; any other type makes this null and
            // the Count below throws, and that exception is caught and logged by the outer catch.
            LinkedList<ZALLATRACommand> memQueue = list as LinkedList<ZALLATRACommand>;

            ZALLATRAAutomation rpaAutomationInstance = ZALLATRAAutomation.GetInstance();
            // The readers in RunTable and TaskTable lock this same object, so their reads do not
            // overlap one another.
            lock (DBConnector.GetInstance().accessLock)
            {

                // Declared outside the try so that the outer catch can still reach the row being
                // built when an exception leaves the read loop.
                RunTableRowDetails runTableRowDetails = null;
                try
                {



                    using (SQLiteCommand fillCommand = new SQLiteCommand("SELECT " + SESSSION_ID + " , " + RUN_CONTRACT + " , " + STATUS + ", " + BATCH_NO + " FROM " + TABLE_NAME
                                                                    + " WHERE " + STATUS + " = @status " +
                                                                    "ORDER BY " + RECEIVED_TIME + " LIMIT @limit;", DBConnector.GetInstance().sqLiteConnection))
                    {
                        fillCommand.Parameters.AddWithValue("@status", (int)runCommandStatus);

                        // Tops the queue up to ten: with seven commands already queued, at most
                        // three rows are read.
                        fillCommand.Parameters.AddWithValue("@limit", (10 - memQueue.Count));
                        using (SQLiteDataReader fillCommandReader = fillCommand.ExecuteReader())
                        {

                            while (fillCommandReader.Read())
                            {
                                try
                                {

                                    // batch_no is parsed here, but the row is then used only for
                                    // its contract and session id.
                                    runTableRowDetails = new RunTableRowDetails
                                    {
                                        sessionId = long.Parse(fillCommandReader[SESSSION_ID].ToString()),
                                        runContract = RPAUtils.Deserialize<DMSMessage>(ZALLATRAAutomation.cryptUtilDynamic.decrypt(fillCommandReader[RUN_CONTRACT].ToString())),
                                        runStatus = (RunCommandStatus)Convert.ToInt32(fillCommandReader[STATUS]),
                                        batchNo = int.Parse(fillCommandReader[BATCH_NO].ToString()),
                                    };
                                    // The status read from the row is overwritten, and the update
                                    // below stores yetToStart. A queued row therefore no longer
                                    // matches the status asked for, unless that status was
                                    // yetToStart itself, and is not queued again by the next call.
                                    runTableRowDetails.runStatus = RunCommandStatus.yetToStart;

                                    // The command is built before AddLast and before the status
                                    // update, so a row rejected here is neither queued nor marked
                                    // yetToStart.
                                    ZALLATRACommand env = new ZALLATRACommand(runTableRowDetails.runContract);

                                    memQueue.AddLast(env);

                                    UpdateSessionStatus(runTableRowDetails.sessionId, runTableRowDetails.runStatus);
                                    logger.Info(method, String.Format("A new session added to queue and its session ID: {0}", runTableRowDetails.sessionId));
                                }
                                catch (Exception e)
                                {
                                    logger.Exception(method, e);
                                    // Any other failure only drops this row, which keeps its
                                    // status and can be read again later. An unknown task is
                                    // rethrown so that the outer catch reports it and deletes the
                                    // session; this also ends the loop, leaving the remaining rows
                                    // for a later call.
                                    if (e is UnKnownTaskRecievedException)
                                    {
                                        throw e;
                                    }

                                }

                            }
                            fillCommandReader.Close();
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Exception(method, e);

                    if (e is UnKnownTaskRecievedException)
                    {
                        // Only the ZALLATRACommand constructor throws this, after the row's
                        // initializer, so runTableRowDetails is the row that failed.
                        ZALLATRAAutomation.GetInstance().SendErrorThroughDMS(runTableRowDetails.runContract, ErrorCode.unknownTask, e.Message);

                        // This runs after the reader has been disposed, because the exception
                        // passed out of the using blocks on its way to this catch.
                        DeleteSessionBasedonSessionId(runTableRowDetails.sessionId);
                    }

                }
            }
        }




        /// <summary>
        /// Every query passed in must select run_Contract, session_id, status, error_code and
        /// error_msg, since each row is read by those names; a missing column makes every row throw
        /// and be skipped. batch_no is not read, so batchNo keeps its default in the returned rows.
        /// </summary>
        private static List<RunTableRowDetails> GetRowsBasedOnQuery(string query, Dictionary<string, dynamic> parameters = null)
        {
            string method = classname + ".GetRowsBasedOnQuery";
            logger.Entry(method);
            lock (DBConnector.GetInstance().accessLock)
            {
                List<RunTableRowDetails> allSessions = new List<RunTableRowDetails>();
                try
                {

                    // Any failure in preparing or running the query is logged, and the rows read
                    // so far are returned. Callers therefore get an empty list rather than an
                    // exception.
                    using (SQLiteCommand SelectCommand = new SQLiteCommand(query, DBConnector.GetInstance().sqLiteConnection))
                    {
                        if (parameters != null)
                        {

                            foreach (KeyValuePair<string, dynamic> kvp in parameters)
                            {
                                SelectCommand.Parameters.AddWithValue(kvp.Key, kvp.Value);
                            }
                        }
                        RunTableRowDetails runTableRowDetails = null;
                        using (SQLiteDataReader SelectCommandReader = SelectCommand.ExecuteReader())
                        {

                            while (SelectCommandReader.Read())
                            {
                                try
                                {
                                    runTableRowDetails = new RunTableRowDetails
                                    {
                                        sessionId = long.Parse(SelectCommandReader[SESSSION_ID].ToString()),
                                        runContract = RPAUtils.Deserialize<DMSMessage>(ZALLATRAAutomation.cryptUtilDynamic.decrypt(SelectCommandReader[RUN_CONTRACT].ToString())),
                                        runStatus = (RunCommandStatus)Convert.ToInt32(SelectCommandReader[STATUS])
                                    };

                                    var error_Code = SelectCommandReader[ERROR_CODE];
                                    // NULL error columns leave errorCode and errorMsg at their
                                    // defaults, which is how a session without a recorded error
                                    // comes back.
                                    if (!(error_Code is DBNull))
                                    {
                                        runTableRowDetails.errorCode = (ErrorCode)Convert.ToInt32(error_Code);
                                    }

                                    var error_Msg = SelectCommandReader[ERROR_MSG];
                                    if (!(error_Msg is DBNull))
                                    {
                                        runTableRowDetails.errorMsg = error_Msg.ToString();
                                    }
                                    allSessions.Add(runTableRowDetails);

                                }
                                catch (Exception e)
                                {
                                    logger.Exception(method, e);
                                }
                            }
                            SelectCommandReader.Close();
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Exception(method, e);
                }
                return allSessions;
            }

        }

        public static List<RunTableRowDetails> GetAllSessionsBasedOnQuery(RunCommandStatus runCommandStatus)
        {
            string method = classname + ".GetAllSessionsBasedOnQuery";
            logger.Entry(method);

            // Selects every session whose status equals the given one, in no set order.
            string query = "SELECT " + RUN_CONTRACT + "," + SESSSION_ID + "," + STATUS + ", " + ERROR_CODE  +", " + ERROR_MSG + " FROM " + TABLE_NAME + " WHERE " + STATUS + " = @status;";

            Dictionary<string, dynamic> parameters = new Dictionary<string, dynamic>()
            {
                {"@status", (int)runCommandStatus }
            };

            return GetRowsBasedOnQuery(query,parameters);
        }


        /// <summary>
        /// Writes the status held in the object for that object's session id; no other column
        /// changes.
        /// </summary>
        public static void UpdateSessionStatus(RunTableRowDetails runContractData)
        {
            string method = classname + ".UpdateSessionStatus";
            logger.Entry(method);
            dataSource.ExecuteQuery("UPDATE " + TABLE_NAME
                            + " SET " + STATUS + " = @status "
                            + " WHERE " + SESSSION_ID + " = @sessionId;",
                                    new Dictionary<string, dynamic>
                                    {
                                        { "@status", (int)runContractData.runStatus },
                                        { "@sessionId", runContractData.sessionId }
                                    });
        }

        public static void UpdateSessionStatus(long sessionID, RunCommandStatus status)
        {
            string method = classname + ".UpdateSessionStatus";
            logger.Entry(method);
            dataSource.ExecuteQuery("UPDATE " + TABLE_NAME
                            + " SET " + STATUS + " = @status "
                            + " WHERE " + SESSSION_ID + " = @sessionId;",
                            new Dictionary<string, dynamic>
                            {
                                { "@status", ((int)status) },
                                { "@sessionId", sessionID }
                            });
        }

        /// <summary>
        /// Moves every session in fromStatus to toStatus in a single statement, whatever their ids.
        /// </summary>
        public static void UpdateSessionStatus(RunCommandStatus fromStatus, RunCommandStatus toStatus)
        {
            string method = classname + ".UpdateSessionStatus";
            logger.Entry(method);
            dataSource.ExecuteQuery("UPDATE " + TABLE_NAME
                   + " SET " + STATUS + " = @toStatus "
                   + " WHERE " + STATUS + " = @fromStatus;",
                           new Dictionary<string, dynamic>
                           {
                                        { "@toStatus", (int)toStatus },
                                        { "@fromStatus", (int)fromStatus }
                           });
        }


        public static void SetTimeAndStatus(long sessionId, RunCommandStatus runStatus)
        {
            string method = classname + ".SetTimeAndStatus";
            logger.Entry(method);
            // whereClause holds the name of the column to stamp, not a WHERE clause. paused stamps
            // paused_time, and any other status stamps resume_time.
            string whereClause;
            if (runStatus == RunCommandStatus.paused)
            {
                whereClause = PAUSED_TIME;
            }
            else
            {
                whereClause = RESUME_TIME;
            }
            // DATETIME reformats the time without its fractional part, so these two columns hold
            // whole UTC seconds while received_time keeps milliseconds.
            dataSource.ExecuteQuery("UPDATE " + TABLE_NAME + " SET " + STATUS + " = @runStatus , " + whereClause + " = DATETIME (STRFTIME('%Y-%m-%d %H:%M:%f', 'NOW')) " +
                                        "WHERE " + SESSSION_ID + " = @sessionId;",
                                        new Dictionary<string, dynamic>
                                        {
                                        { "@runStatus", (int)runStatus },
                                        { "@sessionId", sessionId }
                                        });
        }

        public static void DeleteSessionBasedonSessionId(long sessionId)
        {
            string method = classname + ".DeleteSessionBasedonSessionId";
            logger.Entry(method);
            dataSource.ExecuteQuery("DELETE FROM " + TABLE_NAME + " WHERE " + SESSSION_ID + " = @sessionId;",
                                        new Dictionary<string, dynamic>
                                        {
                                        { "@sessionId", sessionId }
                                        });
            // This message is logged even when no row had this session id.
            logger.Info(method, String.Format("{0} deleted successfully.", sessionId));
        }

        public static void DeleteSessionsBasedOnStatus(RunCommandStatus status)
        {
            string method = classname + ".DeleteSessionsBasedOnStatus";
            logger.Entry(method);
            // Removes every session in the given status with one statement.
            dataSource.ExecuteQuery("DELETE FROM " + TABLE_NAME + " WHERE " + STATUS + " = @status;",
                                            new Dictionary<string, dynamic>
                                            {
                                        { "@status", (int)status }
                                            });

        }

        public static void DropTable()
        {
            string method = classname + ".DropTable";
            logger.Entry(method);
            // CreateTableIfNotExist must run again before any other method in this class touches
            // the table.
            dataSource.ExecuteQuery("DROP TABLE IF EXISTS " + TABLE_NAME + " ;", null);
        }



        public static List<RunTableRowDetails> GetAllSessionsOtherThanTheStatus(RunCommandStatus status)
        {
            string method = classname + ".GetAllSessionsOtherThanTheStatus";
            logger.Entry(method);
            // Returns every session whose status differs from the given one.
            string query = "SELECT " + RUN_CONTRACT + " ," + SESSSION_ID + " , " + STATUS + "," + ERROR_CODE +", " + ERROR_MSG + " FROM " + TABLE_NAME + " WHERE " + STATUS + " <> @status;";

            Dictionary < string, dynamic> parameters = new Dictionary< string, dynamic>()
            {
                {"@status", (int)status }
            };

            return GetRowsBasedOnQuery(query, parameters);
        }

        public static void MarkUnprocessedDataToDeleteStatus()
        {
            string method = classname + ".MarkUnprocessedDataToDeleteStatus";
            logger.Entry(method);
            // Sessions still waiting in the database (notInMemQueue) or queued but not started
            // (yetToStart) are marked toDelete; every other status is left as is.
            dataSource.ExecuteQuery("UPDATE " + TABLE_NAME
                           + " SET " + STATUS + " = @toDeleteStatus "
                           + " WHERE " + STATUS + " = @notInMemQueueStatus OR " + STATUS + " = @yetToStartStatus;",
                           new Dictionary<string, dynamic>
                           {
                                        { "@toDeleteStatus", (int)RunCommandStatus.toDelete },
                                        { "@notInMemQueueStatus", (int)RunCommandStatus.notInMemQueue  },
                                        { "@yetToStartStatus",  (int)RunCommandStatus.yetToStart}
                           });
        }

        public static void UpdateErrorStatus(RunTableRowDetails runTableRowDetails)
        {
            string method = classname + ".UpdateErrorStatus";
            logger.Entry(method);
            // Only the two error columns change. errorCode is stored as its integer value, which
            // GetRowsBasedOnQuery converts back to ErrorCode when reading.
            dataSource.ExecuteQuery("UPDATE " + TABLE_NAME
                            + " SET " + ERROR_CODE + " = @errorCode , "
                            + ERROR_MSG + " = @errorMsg"
                            + " WHERE " + SESSSION_ID + " = @sessionID;",
                                    new Dictionary<string, dynamic>
                                    {
                                        { "@errorCode", (int)runTableRowDetails.errorCode },
                                        { "@errorMsg", runTableRowDetails.errorMsg },
                                        { "@sessionID", runTableRowDetails.sessionId }
                                    });
        }

        public static List<RunTableRowDetails> GetErrorStatusBasedOnSessionID(long sessionID)
        {
            string method = classname + ".GetErrorStatusBasedOnSessionID";
            logger.Entry(method);
            // session_id is the primary key, so the returned list holds one row or none.
            string query = "SELECT " + RUN_CONTRACT + " ," + SESSSION_ID + " ," + STATUS + "," + ERROR_CODE + ", " + ERROR_MSG + " FROM " + TABLE_NAME + " WHERE " + SESSSION_ID + " = @sessionId;";
            Dictionary<string, dynamic> parameters = new Dictionary<string, dynamic>()
            {
                {"@sessionId", sessionID }
            };

            return GetRowsBasedOnQuery(query, parameters);
        }

        public static int GetBatchNoBasedOnSessionID(long sessionID)
        {
            string method = classname + ".GetBatchNoBasedOnSessionID";
            logger.Entry(method);

            // 0 is returned both when the session has no row and when the read fails. Stored batch
            // numbers start at 1, so 0 means no batch was found.
            int batchNo = 0;
            try
            {
                using (SQLiteCommand SelectCommand = new SQLiteCommand("SELECT " + BATCH_NO + " FROM " + TABLE_NAME + " WHERE " + SESSSION_ID + " = @sessionID;", dataSource.sqLiteConnection))
                {

                    SelectCommand.Parameters.AddWithValue("@sessionID", sessionID);
                    using (SQLiteDataReader SelectCommandReader = SelectCommand.ExecuteReader())
                    {
                        // Read is called only once because session_id is unique.
                        if (SelectCommandReader.Read())
                        {

                            batchNo = int.Parse(SelectCommandReader[BATCH_NO].ToString());
                        }

                    }
                }
            }
            catch (Exception e)
            {
                logger.Exception(method, e);
            }
            return batchNo;
        }


        public static List<RunTableRowDetails> GetAllSessions()
        {
            string method = classname + ".GetAllSessions";
            logger.Entry(method);
            string query = "SELECT " + RUN_CONTRACT + " ," + SESSSION_ID + "," + STATUS + "," + ERROR_CODE + ", " + ERROR_MSG + " FROM " + TABLE_NAME + ";";
            // There is no WHERE clause and no parameter, so every session is returned whatever its
            // status.
            return GetRowsBasedOnQuery(query);
        }
    }
}

/*
 * Records the tasks of each run session in the SQLite table task, one row per task and batch, tied
 * to the run table through session_id. A task is first inserted with only its ids, batch number
 * and status. UpdateCompletedTask later writes the final status and duration, plus any output
 * dictionary serialized to JSON and encrypted through ZALLATRAAutomation.cryptUtilDynamic.
 * GetAllRowsFromTaskTable reverses this, decrypting and deserializing each row of a session.
 * Errors live in separate columns written by UpdateErrorStatus, and a whole batch's rows are
 * removed together by DeleteTasksBasedOnBatchNoAndSessionId.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace ZALLATRA
{
    /// <summary>
    /// Carries one task row between this class and its callers. Columns the row leaves NULL keep
    /// the property defaults, such as a null outputDict and the default errorCode.
    /// </summary>
    public class TaskTableRowDetails
    {
        public long sessionId { get; set; }

        public long taskID {get; set;}

        /// <summary>
        /// Stored in an INTEGER column that defaults to 0; UpdateCompletedTask casts it to int
        /// before writing.
        /// </summary>
        public long duration { get; set; }

        public RunTaskStatus taskStatus {get; set; }


        /// <summary>
        /// Kept in the table as encrypted JSON; null here means the row had no output, or its
        /// decrypted text was empty.
        /// </summary>
        public Dictionary<string, dynamic> outputDict { get; set; }

        public int batchNo { get; set; }

        public ErrorCode errorCode { get; set; }

        public string errorMsg { get; set; }

        public TaskTableRowDetails()
        {
        }
    }

    public class TaskTable
    {
        
        public const string TABLE_NAME = "task"; 
        private const string SESSSION_ID = "session_id";
        private const string TASK_ID = "task_id";
        private const string STATUS = "status";
        private const string OUTPUT = "output";
        private const string DURATION = "duration";
        public const string BATCH_NO = "batch_no";
        public const string ERROR_CODE = "error_code";
        public const string ERROR_MSG = "error_msg";

        static RPALogger logger = RPALogger.GetLogger();
        static String classname = "TaskTable";
        static DBConnector dataSource = DBConnector.GetInstance();
        public static void CreateTableIfNotExist()
        {
            string method = classname + ".CreateTableIfNotExist";
            logger.Entry(method);
            // This table has no primary key. Task rows are matched by session_id and task_id in the
            // update methods below, so a task_id repeated across batches of one session would update
            // every matching row.
            dataSource.ExecuteQuery("CREATE TABLE IF NOT EXISTS " + TABLE_NAME + " ( " +
                                SESSSION_ID + " INTEGER  NOT NULL , " +
                                TASK_ID + " INTEGER  NOT NULL, " +
                                BATCH_NO + "  INTEGER NOT NULL, " +
                                STATUS + " INTEGER  NOT NULL, " +
                                OUTPUT + " TEXT, " +         
                                DURATION + " INTEGER DEFAULT 0, " +
                                ERROR_CODE + " INTEGER, " +
                                ERROR_MSG + " TEXT, " +
                                "FOREIGN KEY(" + SESSSION_ID + ") REFERENCES " + RunTable.TABLE_NAME + "( " + SESSSION_ID + " ) ON DELETE CASCADE" + 
                            ");", null);
        }

        /// <summary>
        /// The output and error columns stay NULL and duration keeps its default of 0 until
        /// UpdateCompletedTask and UpdateErrorStatus fill them.
        /// </summary>
        public static void InsertTaskDetails(TaskTableRowDetails taskDetails)
        {
            string method = classname + ".InsertTaskDetails";
            logger.Entry(method);

            // Nothing checks for an existing row first, so inserting the same session, task and
            // batch twice leaves two rows.
            dataSource.ExecuteQuery("INSERT INTO " + TABLE_NAME + " ( " + SESSSION_ID + " , " + TASK_ID + ", " + BATCH_NO  + " , " + STATUS + " ) VALUES (@sessionId, @taskID, @batchNo, @taskStatus);",
                                    new Dictionary<string, dynamic>
                                    {
                                        {"@sessionId", taskDetails.sessionId },
                                        { "@taskID", taskDetails.taskID },
                                        { "@batchNo",  taskDetails.batchNo },
                                        { "@taskStatus", (int)taskDetails.taskStatus  }
            });
        }    

        public static List<TaskTableRowDetails> GetAllRowsFromTaskTable(long sessionID)
        {
            string method = classname + ".GetAllRowsFromTaskTable";
            logger.Entry(method);
            // The whole read, including decrypting and deserializing each row, runs under
            // accessLock, the lock that RunTable's readers also take.
            lock (DBConnector.GetInstance().accessLock)
            {
                List<TaskTableRowDetails> taskTableRows = new List<TaskTableRowDetails>();
                try
                {
                    using (SQLiteCommand SelectCommand = new SQLiteCommand("SELECT " + SESSSION_ID + " , " + TASK_ID + ", " + STATUS + ", " + BATCH_NO + " , " + OUTPUT + ", " + DURATION  +
                        ",  " + ERROR_CODE +  ",  " + ERROR_MSG + " FROM " + TABLE_NAME  + " WHERE " + SESSSION_ID + " = @sessionID;", DBConnector.GetInstance().sqLiteConnection))
    
                        
                    {
                    
                        SelectCommand.Parameters.AddWithValue("@sessionID", sessionID);
                        using (SQLiteDataReader SelectCommandReader = SelectCommand.ExecuteReader())
                        {
                            // Rows come back in no defined order. A row that fails to parse or
                            // decrypt is logged and left out, and the rest are still returned.
                            while (SelectCommandReader.Read())
                            {
                                try
                                {
                                    TaskTableRowDetails taskTableRowDetails = new TaskTableRowDetails();
                                    taskTableRowDetails.sessionId = long.Parse(SelectCommandReader[SESSSION_ID].ToString());
                                    taskTableRowDetails.taskID = long.Parse(SelectCommandReader[TASK_ID].ToString());
                                    taskTableRowDetails.taskStatus = (RunTaskStatus)(Convert.ToInt64(SelectCommandReader[STATUS]));
                                    taskTableRowDetails.duration = long.Parse(SelectCommandReader[DURATION].ToString());
                                    taskTableRowDetails.batchNo = int.Parse(SelectCommandReader[BATCH_NO].ToString());

                                    string outputJSON = ZALLATRAAutomation.cryptUtilDynamic.decrypt(SelectCommandReader[OUTPUT].ToString());
                                    // outputDict is set only when decryption yields non-empty
                                    // text; otherwise it stays null.
                                    if (outputJSON.IsNonNullNonEmpty())
                                    {
                                        taskTableRowDetails.outputDict = RPAUtils.Deserialize<Dictionary<string, dynamic>>(outputJSON);
                                    }

                                    var error_Code = SelectCommandReader[ERROR_CODE];
                                    // A NULL error column leaves the property at its default, so a
                                    // task with no recorded error comes back with the default
                                    // ErrorCode and a null message.
                                    if (!(error_Code is DBNull))
                                    {
                                        taskTableRowDetails.errorCode = (ErrorCode)Convert.ToInt32(error_Code);
                                    }

                                    var error_Msg = SelectCommandReader[ERROR_MSG];
                                    if (!(error_Msg is DBNull))
                                    {
                                        taskTableRowDetails.errorMsg = error_Msg.ToString();
                                    }
                                    taskTableRows.Add(taskTableRowDetails);
                                }
                                catch (Exception e)
                                {
                                    logger.Exception(method, e);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Exception(method, e);
                }

                return taskTableRows;
            }
        }

        /// <summary>
        /// Returns 1 when the session has at least one task row and 0 when it has none, because
        /// EXISTS yields only those two values. 0 is also returned when the query fails.
        /// </summary>
        public static int GetRowCount(long sessionId)
        {
            string method = classname + ".GetRowCount";
            logger.Entry(method);
            lock (DBConnector.GetInstance().accessLock)
            {
                int rowCount = 0;

                try
                {
                    // EXISTS stops at the first matching row instead of counting every row.
                    using (SQLiteCommand SelectCommand = new SQLiteCommand("SELECT EXISTS(SELECT 1 FROM " + TABLE_NAME + " WHERE " + SESSSION_ID + " = @sessionId);", DBConnector.GetInstance().sqLiteConnection))
                    {
                        SelectCommand.Parameters.AddWithValue("@sessionId", sessionId);
                        object result = SelectCommand.ExecuteScalar();

                        if (result != null && result != DBNull.Value)
                        {
                            rowCount = Convert.ToInt32(result);
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Exception(method, e);
                }
                return rowCount;
            }
        }

        public static void UpdateCompletedTask(TaskTableRowDetails taskDetails)
        {
            string method = classname + ".UpdateCompletedTask";
            logger.Entry(method);

            // With no output, the statement leaves the output column untouched, so output stored
            // by an earlier update is kept.
            if (taskDetails.outputDict == null)
            {
                dataSource.ExecuteQuery("UPDATE " + TABLE_NAME
                         + " SET " + STATUS + " = @taskStatus, " + DURATION + " = @duration "
                         + " WHERE " + SESSSION_ID + " = @sessionId AND " + TASK_ID + " = @taskID;",
                                 new Dictionary<string, dynamic>
                                 {
                                        { "@taskStatus", (int)taskDetails.taskStatus },
                                        { "@duration", (int)taskDetails.duration},
                                        { "@sessionId", taskDetails.sessionId },
                                        { "@taskID", taskDetails.taskID}
                                 });
            }
            else
            {
                // Null and default-valued entries are dropped from the JSON before encryption, the
                // same settings RunTable uses for run contracts.
                string encryptedOutputJSON = ZALLATRAAutomation.cryptUtilDynamic.encrypt(RPAUtils.Serialize(taskDetails.outputDict, NullValueHandling.Ignore, DefaultValueHandling.Ignore));
                dataSource.ExecuteQuery("UPDATE " + TABLE_NAME
                             + " SET " + STATUS + " = @taskStatus, " + OUTPUT + " = @output, " + DURATION + " = @duration "
                             + " WHERE " + SESSSION_ID + " = @sessionId AND " + TASK_ID + " = @taskID;",
                                     new Dictionary<string, dynamic>
                                     {
                                        { "@taskStatus", (int)taskDetails.taskStatus },
                                        { "@output", encryptedOutputJSON },
                                        { "@duration", (int)taskDetails.duration},
                                        { "@sessionId", taskDetails.sessionId },
                                        { "@taskID", taskDetails.taskID}
                                     });
            }
        }

        public static void DeleteTasksBasedOnBatchNoAndSessionId(long sessionId, int batchNo)
        {
            string method = classname + ".DeleteTasksBasedOnBatchNoAndSessionId";
            logger.Entry(method);
            // Only the rows of that batch are removed; other batches of the same session keep
            // their tasks.
            dataSource.ExecuteQuery("DELETE FROM " + TABLE_NAME + " WHERE " + SESSSION_ID + " = @sessionId AND " + BATCH_NO + " = @batchNo;",
                                        new Dictionary<string, dynamic>
                                        {
                                        { "@sessionId", sessionId },
                                        { "@batchNo", batchNo },
                                        });
        }

        public static void DropTable()
        {
            string method = classname + ".DropTable";
            logger.Entry(method);
            // CreateTableIfNotExist must run again before the table is written to.
            dataSource.ExecuteQuery("DROP TABLE IF EXISTS " + TABLE_NAME + ";", null);
        }

        public static void UpdateErrorStatus(TaskTableRowDetails taskRowDetail)
        {
            string method = classname + ".UpdateErrorStatus";
            logger.Entry(method);

            // Only the error columns change; status, duration and output keep whatever they held.
            dataSource.ExecuteQuery("UPDATE " + TABLE_NAME
                            + " SET " + ERROR_CODE + " = @errorCode , " 
                            + ERROR_MSG + " = @errorMsg"
                            + " WHERE " + SESSSION_ID + " = @sessionId AND " + TASK_ID + " = @taskID ;",
                                    new Dictionary<string, dynamic>
                                    {
                                        { "@errorCode", (int)taskRowDetail.errorCode },
                                        { "@errorMsg", taskRowDetail.errorMsg},
                                        { "@sessionId", taskRowDetail.sessionId },
                                        { "@taskID",taskRowDetail.taskID}
                                    });
        }
    }
    }

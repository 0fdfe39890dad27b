/*
 * Keeps two SQLite databases in the folder from RPAUtils.GetDBFilePath(): a per-agent file named
 * after the agent id, and a settings file holding one key/value table. DBConnector is a lazily
 * created shared instance that owns both connections and one lock for each. ExecuteQuery and
 * ExecuteSettingsQuery run statements under those locks and report failure as false instead of
 * throwing. RPASettings writes through ExecuteSettingsQuery and reads straight from the settings
 * connection. CreateOrOpenZALLATRASettingsDBConnection has to run before any RPASettings call,
 * because until then the settings connection is null and every settings write returns false.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Collections.Generic;
using System.Data.Common;
using System.Security.Cryptography;

namespace ZALLATRA
{
    public class RPASettings
    {
        private static string classname = "RPASettings";
        private static RPALogger logger = RPALogger.GetLogger();
        private static DBConnector dataSource = DBConnector.GetInstance();
        /// <summary>
        /// Table and column names are joined into the SQL text, so they have to stay plain
        /// identifiers; only keys and values go through parameters.
        /// </summary>
        private static string TABLE_NAME = "rpa_settings";
        private static string SETTINGS_KEY = "settings_key";
        private static string VALUE = "value";
        /// <summary>
        /// settings_key is the primary key, so each key holds at most one row. That uniqueness lets
        /// INSERT OR REPLACE in UpdateSettingsValue overwrite a row instead of adding another, and
        /// it makes InsertKey fail on a key that already exists.
        /// </summary>
        public static void CreateTableIfNotExist()
        {
            logger.Entry(classname + ".CreateTableIfNotExist");
            dataSource.ExecuteSettingsQuery("CREATE TABLE IF NOT EXISTS " + TABLE_NAME + " (" + SETTINGS_KEY + " TEXT NOT NULL PRIMARY KEY, " + VALUE + " TEXT NOT NULL);");
        }

        /// <summary>
        /// Copies the application's Properties.Settings flags into the table as text and stores a
        /// fixed minimumSupportVersion of "2.0.0". Logging is suppressed for each write. If
        /// anything throws, the remaining keys are skipped, and rows already written stay.
        /// </summary>
        public static void MigrateValuesFromSettingsFile()
        {
            string loggerName = classname + ".MigrateValuesFromSettingsFile";
            logger.Entry(loggerName);
            try
            {
                // The ternary stores lowercase "true"/"false" rather than bool.ToString(), which
                // would give "True"; readers compare against these exact strings.
                UpdateSettingsValue("configHelpTipSkipped", Properties.Settings.Default.configHelpTipSkipped ? "true" : "false", false);
                UpdateSettingsValue("minimumSupportVersion", "2.0.0", false);
                UpdateSettingsValue("indicateElementTipSkipped", Properties.Settings.Default.indicateElementTipSkipped ? "true" : "false", false);
                UpdateSettingsValue("pauseStateEnabled", Properties.Settings.Default.pauseStateEnabled ? "true" : "false", false);
                UpdateSettingsValue("runInNxtLaunch", Properties.Settings.Default.runInNxtLaunch ? "true" : "false", false);
                UpdateSettingsValue("autoUpdateIntimateFormSkipped", Properties.Settings.Default.autoUpdateIntimateFormSkipped ? "true" : "false", false);
                UpdateSettingsValue("lastMigrationFailed", Properties.Settings.Default.lastMigrationFailed ? "true" : "false", false);
                UpdateSettingsValue("preventScreenLock", Properties.Settings.Default.preventScreenLock ? "true" : "false", false);
                UpdateSettingsValue("schedulerRunning", Properties.Settings.Default.schedulerRunning ? "true" : "false", false);
            }
            catch (Exception ex)
            {
                logger.Exception(loggerName, ex);
            }
        }
        /// <summary>
        /// Upserts without a native UPSERT: an existing row is updated only when its text differs,
        /// and a missing row is inserted. A stored empty string reads back as null, so that case
        /// writes with INSERT OR REPLACE, which overwrites the empty row.
        /// </summary>
        public static void UpdateSettingsValue(string key, string currentValue, bool printLog = true)
        {
            if (printLog)
            {
                string loggerName = classname + ".UpdateSettingsValue";
                logger.Entry(loggerName);
            }
            // Null here means there is no row, the read failed, or the stored text did not pass
            // the non-empty check. For example, stored "false" with current "true" takes the
            // UpdateKey branch, stored "true" with current "true" writes nothing, and no row
            // inserts one.
            string valueInDb = GetValueWithOutDecrypt(key, printLog);
            if (valueInDb != null && !valueInDb.Equals(currentValue))
            {
                UpdateKey(key, currentValue, printLog);
            }
            else if(valueInDb == null)
            {
                dataSource.ExecuteSettingsQuery("INSERT OR REPLACE INTO " + TABLE_NAME + " ( " + SETTINGS_KEY + ", " + VALUE + " ) VALUES (@key, @value);", new Dictionary<string, object>() { { "@key", key }, { "@value", currentValue } }, printLog);
            }
        }

        /// <summary>
        /// A plain INSERT on an existing key breaks the primary key. ExecuteSettingsQuery logs and
        /// swallows that failure, and its result is discarded here.
        /// </summary>
        public static void InsertKey(string key, string value, bool printLog = true)
        {
            if (printLog)
            {
                string loggerName = classname + ".InsertKey";
                logger.Entry(loggerName);
            }
            dataSource.ExecuteSettingsQuery("INSERT INTO " + TABLE_NAME + " ( " + SETTINGS_KEY + ", " + VALUE + " ) VALUES (@key, @value);", new Dictionary<string, object>() { { "@key", key }, { "@value", value } }, printLog);
        }

        /// <summary>
        /// When the key has no row, the UPDATE matches zero rows and nothing is inserted; the bool
        /// from ExecuteSettingsQuery is discarded.
        /// </summary>
        public static void UpdateKey(string key, string value, bool printLog = true)
        {
            if (printLog)
            {
                string loggerName = classname + ".UpdateKey";
                logger.Entry(loggerName);
            }
            _ = dataSource.ExecuteSettingsQuery("UPDATE " + TABLE_NAME + " SET " + VALUE + " = @newValue WHERE " + SETTINGS_KEY + " = @settingKey;", new Dictionary<string, object>() { { "@newValue", value }, { "@settingKey", key } }, printLog);
        }

        /// <summary>
        /// Returns the raw stored text, or null on no row, on a value that fails IsNonNullNonEmpty,
        /// or on any exception, which is logged rather than rethrown.
        /// </summary>
        public static String GetValueWithOutDecrypt(string key, bool printLog = true)
        {
            string loggerName = classname + ".GetValueWithOutDecrypt";
            if (printLog)
            {
                logger.Entry(loggerName);
            }

            try
            {
                string sqlQuery = "SELECT " + VALUE + "  FROM " + TABLE_NAME + " WHERE " + SETTINGS_KEY + " = @key;";

                // GetInstance() returns the same shared object that the dataSource field holds.
                using (SQLiteCommand command = new SQLiteCommand(sqlQuery, DBConnector.GetInstance().sqLiteSettingsConnection))
                {
                    command.Parameters.AddWithValue("@key", key);
                    using (SQLiteDataReader rdr = command.ExecuteReader())
                    {
                        // The primary key allows at most one matching row; a value that fails the
                        // check falls through to the final return null.
                        while (rdr.Read())
                        {
                            try
                            {
                                // The column is declared NOT NULL, and ToString on a DBNull would
                                // give an empty string anyway, which the next check rejects.
                                string value = rdr[VALUE].ToString();
                                if(value.IsNonNullNonEmpty())
                                {
                                    return value;
                                }
                            }
                            catch (Exception ex)
                            {
                                logger.Exception(loggerName, ex);
                            }                           
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Exception(loggerName, ex);
            }
            return null;
        }
    }
    /// <summary>
    /// Shared holder of the agent and settings SQLite connections. The Create/Open, Close and
    /// Delete methods manage their lifetime, and the Execute methods serialise writes on each.
    /// </summary>
    public class DBConnector
    {
        /// <summary>
        /// Created on the first GetInstance call; the static fields of RPASettings and Migration
        /// also capture this instance when they initialise.
        /// </summary>
        private static DBConnector connection = null;
        private static RPALogger logger = RPALogger.GetLogger();
        private static string classname = "DBConnector";
        
        public SQLiteConnection sqLiteConnection { get; set; }
        public SQLiteConnection sqLiteSettingsConnection { get; set; }
        /// <summary>
        /// Taken by ExecuteQuery around every agent-database statement; settingsDbAccessLock below
        /// plays the same role for ExecuteSettingsQuery.
        /// </summary>
        public object accessLock = new object();
        public object settingsDbAccessLock = new object();

        /// <summary>
        /// Returns the same instance after the first call; both connections stay null until their
        /// Create/Open methods run.
        /// </summary>
        public static DBConnector GetInstance()
        {
            if(connection == null)
            {
                connection = new DBConnector();
            }
            return connection;
        }
        /// <summary>
        /// Builds the file name from the id, so id "42" opens "&lt;dbpath&gt;/42.db". The
        /// connection is then opened and the agent tables are created if missing. A failure is
        /// logged, and the connection property may be left assigned but unopened.
        /// </summary>
        public void CreateOrOpenAgentDBConnection(string id)
        {
            string loggerName = classname + ".CreateOrOpenAgentDBConnection";
            logger.Entry(loggerName);
            try
            {
                string dbpath = RPAUtils.GetDBFilePath();
                if (!Directory.Exists(dbpath))
                {
                    Directory.CreateDirectory(dbpath);
                }
                // "foreign keys = true" turns on SQLite foreign-key enforcement for this
                // connection.
                sqLiteConnection = new SQLiteConnection(@"Data Source = " + Path.Combine(dbpath, id + ".db") + " ; New = True; Compress = false; foreign keys = true;");
                // OpenAgentDB catches its own errors and returns false, which is ignored here, so
                // InitializeAgentDB still runs after a failed open.
                OpenAgentDB();

                //initialize agent db if not present
                InitializeAgentDB();

            }
            catch (Exception ex)
            {
                logger.Exception(loggerName, ex);
            }
        }
        public void CreateOrOpenZALLATRASettingsDBConnection()
        {
            string loggerName = classname + ".CreateOrOpenZALLATRASettingsDBConnection";
            logger.Entry(loggerName);
            try
            {
                string dbpath = RPAUtils.GetDBFilePath();
                if (!Directory.Exists(dbpath))
                {
                    Directory.CreateDirectory(dbpath);
                }
                // Existence is captured before Open, because opening the connection creates the
                // file; checked afterwards it would always be true.
                bool settingsDbAlreadyExists = RPAUtils.IsSettingsDBAlreadyExists();

                sqLiteSettingsConnection = new SQLiteConnection(@"Data Source = " + Path.Combine(dbpath, "ZALLATRASettings.db") + " ; New = True; Compress = false; foreign keys = true;");
                sqLiteSettingsConnection.Open();
                // The table must exist before the migration below writes into it.
                RPASettings.CreateTableIfNotExist();
                if(!settingsDbAlreadyExists)
                {
                    // ApplicationSettingsBase.Upgrade pulls user settings from the previous
                    // application version, so the migration copies those values rather than
                    // defaults.
                    Properties.Settings.Default.Upgrade();
                    RPASettings.MigrateValuesFromSettingsFile();
                    logger.Info(loggerName, "Migrated the settings file to ZALLATRASettings.db");
                }
            }
            catch (Exception ex)
            {
                logger.Exception(loggerName, ex);
            }
        }
        /// <summary>
        /// A null connection is skipped by the null-conditional call, yet the method still returns
        /// true; only an exception from Open returns false.
        /// </summary>
        public bool OpenAgentDB()
        {
            string loggerName = classname + ".OpenAgentDB";
            logger.Entry(loggerName);
            try
            {
                sqLiteConnection?.Open();
                return true;
            }
            catch (Exception ex)
            {
                logger.Exception(loggerName, ex);
            }
            return false;
        }
        public void CloseAgentDB()
        {
            string loggerName = classname + ".CloseAgentDB";
            logger.Entry(loggerName);
            try
            {
                sqLiteConnection?.Close();
                sqLiteConnection.Dispose();
                // Nulling the property makes later ExecuteQuery calls return false until a
                // connection is created again.
                sqLiteConnection = null;
            }
            catch (Exception ex)
            {
                logger.Exception(loggerName, ex);
            }

        }
        /// <summary>
        /// Adds each dictionary entry as a named parameter, then runs the text as a non-query. It
        /// returns true once the statement executes, however many rows it touched. A null
        /// connection or any exception returns false, and the exception is logged rather than
        /// rethrown; Migration relies on that bool.
        /// </summary>
        public bool ExecuteQuery(string query, Dictionary<string, object> parameters = null)
        {
            string loggerName = classname + ".ExecuteQuery";
            logger.Entry(loggerName);

            lock (accessLock)
            {
                try
                {
                    if (sqLiteConnection == null)
                    {
                        logger.Info(loggerName, "Sqlite connection is null.");
                        return false;
                    }
                    using (var cmd = sqLiteConnection.CreateCommand())
                    {
                        if (parameters != null)
                        {
                            foreach (KeyValuePair<string, object> item in parameters)
                            {
                                cmd.Parameters.AddWithValue(item.Key, item.Value);
                            }
                        }
                        cmd.CommandText = query;
                        cmd.ExecuteNonQuery();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    logger.Exception(loggerName, ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Same contract as ExecuteQuery, but for the settings connection. printLog only suppresses
        /// the entry log; the null-connection and exception logs are always written.
        /// </summary>
        public bool ExecuteSettingsQuery(string query, Dictionary<string, object> parameters = null, bool printLog = true)
        {
            string loggerName = classname + ".ExecuteSettingsQuery";
            if (printLog)
            {
                logger.Entry(loggerName);
            }

            lock (settingsDbAccessLock)
            {
                try
                {
                    if (sqLiteSettingsConnection == null)
                    {
                        logger.Info(loggerName, "Sqlite settings connection is null.");
                        return false;
                    }
                    using (var cmd = sqLiteSettingsConnection.CreateCommand())
                    {
                        if (parameters != null)
                        {
                            foreach (KeyValuePair<string, object> item in parameters)
                            {
                                cmd.Parameters.AddWithValue(item.Key, item.Value);
                            }
                        }
                        cmd.CommandText = query;
                        cmd.ExecuteNonQuery();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    logger.Exception(loggerName, ex);
                    return false;
                }
            }
        }
        /// <summary>
        /// Drops Run, Task and Trigger in the reverse of the order InitializeAgentDB creates them,
        /// then GeneralMap.
        /// </summary>
        public void DropAllTablesInAgentDB()
        {
            string loggerName = classname + ".DropAllTablesInAgentDB";
            logger.Entry(loggerName);
            RunTable.DropTable();
            TaskTable.DropTable();
            TriggerTable.DropTable();
            GeneralMap.DropTable();
        }
        /// <summary>
        /// Finds the file from the current httpReqConfig.agentId. A missing file does nothing. If
        /// closing or deleting throws, the catch reopens the same file, drops every table and
        /// closes it again, so an emptied file is left in place instead of a deleted one.
        /// </summary>
        public void DeleteAgentDataBase()
        {
            string loggerName = classname + ".DeleteAgentDataBase";
            logger.Entry(loggerName);
            string dbpath = RPAUtils.GetDBFilePath();
            string agent_id = ZALLATRAAutomation.GetInstance().httpReqConfig.agentId;
            string agent_id_db = agent_id + ".db";
            dbpath = Path.Combine(dbpath, agent_id_db);
            try
            {
                if (File.Exists(dbpath))
                {
                    // The open connection is closed first because an open SQLite connection keeps
                    // the file in use.
                    CloseAgentDB();
                    File.Delete(dbpath);
                    logger.Info(loggerName, "Agent DB File sucessfully deleted");
                }
            }
            catch (Exception ex)
            {
                logger.Exception(loggerName, ex);
                try
                {
                    CreateOrOpenAgentDBConnection(agent_id);
                    DropAllTablesInAgentDB();
                    logger.Info(loggerName, "Agent DB File sucessfully dropped.");
                    CloseAgentDB();
                }
                catch (Exception exInner)
                {
                    logger.Exception(loggerName, exInner);
                }
            }
        }
        public void DeleteZALLATRASettingsDataBase()
        {
            string loggerName = classname + ".DeleteZALLATRASettingsDataBase";
            logger.Entry(loggerName);
            string dbpath = RPAUtils.GetDBFilePath();
            string settingsDbFile = "ZALLATRASettings.db";
            dbpath = Path.Combine(dbpath, settingsDbFile);
            try
            {
                if (File.Exists(dbpath))
                {
                    // Close, dispose and null happen before the delete for the same reason;
                    // afterwards settings writes return false until
                    // CreateOrOpenZALLATRASettingsDBConnection runs again.
                    sqLiteSettingsConnection?.Close();
                    sqLiteSettingsConnection?.Dispose();
                    sqLiteSettingsConnection = null;
                    File.Delete(dbpath);
                    logger.Info(loggerName, "ZALLATRASettings.db File sucessfully deleted");
                }
            }
            catch (Exception ex)
            {
                logger.Exception(loggerName, ex);
            }
        }
        /// <summary>
        /// Each table is created only if it is missing, so rerunning this on an existing file keeps
        /// its rows.
        /// </summary>
        public void InitializeAgentDB()
        {
            string loggerName = classname + ".InitializeAgentDB";
            logger.Entry(loggerName);
            TriggerTable.CreateTableIfNotExist();
            TaskTable.CreateTableIfNotExist();
            RunTable.CreateTableIfNotExist();
            GeneralMap.CreateTableIfNotExist();
        }

        public bool CheckColumnExistsInTable(string tableName, string colName)
        {
            string loggerName = classname + ".CheckColumnExistsInTable";
            logger.Entry(loggerName);
            // The table name is double-quoted with embedded quotes doubled, so a"b becomes "a""b";
            // a null name becomes an empty string.
            string sqlQuery = "PRAGMA TABLE_INFO(\"" + (tableName ?? "").Replace("\"", "\"\"") + "\");";
            using (SQLiteCommand cmd = new SQLiteCommand(sqlQuery, sqLiteConnection))
            {
                using(SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        try
                        {
                            if ( rdr["name"].ToString().Equals(colName, StringComparison.OrdinalIgnoreCase) )
                            {
                                return true;
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Exception(loggerName, ex);
                        }
                    }
                }
            }
            return false;
        }
    }
}

/*
 * Stores one trigger definition per workflow in the SQLite table named by TABLE_NAME. Each row
 * holds the workflow id as primary key, the TriggerData as encrypted JSON, and a time the database
 * fills in; TriggerDBData carries one such row. CreateTableIfNotExist has to run before the other
 * calls. Insert replaces any row for the same workflow, and GetAllDBTriggers decrypts the rows
 * back, skipping any that fail.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace ZALLATRA
{
    public class TriggerDBData
    {
        public string workflowId { get; set; }
        public TriggerData data { get; set; }
        public DateTime receivedTime { get; set; }
        public TriggerDBData()
        {
        }
    }

    public class TriggerTable
    {
        private static string classname = "TriggerTable";
        private static RPALogger logger = RPALogger.GetLogger();
        private static DBConnector dataSource = DBConnector.GetInstance();
        private static string TABLE_NAME = "trigger";
        private static string WORKFLOW_ID = "workflow_id";
        private static string CONTRACT = "contract";
        /// <summary>
        /// These strings are the stored column names; changing one stops it matching tables that
        /// already exist.
        /// </summary>
        private static string RECEIVED_TIME = "recieved_time";

        public static void CreateTableIfNotExist()
        {
            logger.Entry(classname + ".CreateTableIfNotExist");
            // SQLite's 'now' is UTC and %f adds fractional seconds, so the default value is a UTC
            // timestamp with milliseconds.
            string query = "CREATE TABLE IF NOT EXISTS " + TABLE_NAME + " (" +
                WORKFLOW_ID + " TEXT NOT NULL PRIMARY KEY, " +
                CONTRACT + " TEXT NOT NULL, " +
                RECEIVED_TIME + " DATETIME DEFAULT(STRFTIME('%Y-%m-%d %H:%M:%f', 'NOW')));";
            dataSource.ExecuteQuery(query, null);
        }

        public static void Insert(TriggerDBData triggerData)
        {
            logger.Entry(classname + ".Insert");
            // Null and default-valued properties are left out of the JSON, which is then encrypted
            // before storage.
            string serializedContract = ZALLATRAAutomation.cryptUtilDynamic.encrypt(
                RPAUtils.Serialize(triggerData.data, NullValueHandling.Ignore, DefaultValueHandling.Ignore));
            // Because workflow_id is the primary key, REPLACE deletes any existing row for that
            // workflow and inserts a new one, so the received time is reset to the time of the
            // insert.
            string query = "INSERT OR REPLACE INTO " + TABLE_NAME + " (" + 
                WORKFLOW_ID + ", " + CONTRACT + ") VALUES (@workflowId, @data);";
            Dictionary<string, object> param = new Dictionary<string, object>
            {
                { "@workflowId", triggerData.workflowId },
                { "@data", serializedContract }
            };
            dataSource.ExecuteQuery(query, param);
        }

        public static List<TriggerDBData> GetAllDBTriggers()
        {
            string method = classname + ".GetAllDBTriggers";
            logger.Entry(method);
            List<TriggerDBData> results = new List<TriggerDBData>();
            // The reader uses column positions, so the column order from CREATE TABLE (id,
            // contract, time) must stay as it is.
            string query = "SELECT * FROM " + TABLE_NAME + ";";
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(query, dataSource.sqLiteConnection))
                {
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A row that fails to decrypt, deserialize or convert is logged and
                            // skipped. A failing query is logged by the outer catch, and whatever
                            // was read so far is returned, possibly an empty list.
                            try
                            {
                                TriggerDBData resultData = new TriggerDBData()
                                {
                                    workflowId = reader.GetValue(0).ToString(),
                                    data = RPAUtils.Deserialize<TriggerData>(ZALLATRAAutomation.cryptUtilDynamic.decrypt(reader.GetString(1))),
                                    receivedTime = (DateTime)reader.GetValue(2)
                                };
                                results.Add(resultData);
                            }
                            catch (Exception e)
                            {
                                logger.Exception(method, e);
                            }
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception e)
            {
                logger.Exception(method, e);
            }
            return results;
        }

        public static void Delete(string workflowId)
        {
            logger.Entry(classname + ".Delete");
            // Deleting an unknown workflow id changes nothing.
            string query = "DELETE FROM " + TABLE_NAME + " WHERE " + WORKFLOW_ID + " = @workflowId;";
            Dictionary<string, object> param = new Dictionary<string, object> { { "@workflowId", workflowId } };
            dataSource.ExecuteQuery(query, param);
        }

        public static void DropTable()
        {
            logger.Entry(classname + ".DropTable");
            // Removes every stored trigger; CreateTableIfNotExist is needed again before further
            // use.
            string query = "DROP TABLE IF EXISTS " + TABLE_NAME + ";";
            dataSource.ExecuteQuery(query, null);
        }
    }
}

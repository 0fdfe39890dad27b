/*
 * Stores string settings as key/value rows in the SQLite table general_map, through the shared
 * DBConnector. CreateTableIfNotExist must run first. It renames a leftover agent_settings table to
 * general_map, or creates the table when neither exists. The writers store values exactly as given
 * and never encrypt. GetKey decrypts what it reads with a key the caller supplies, while
 * GetKeyWithOutDecrypt returns the stored text unchanged. Both readers return null rather than
 * throw when the key has no row, the value is empty or the read fails.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Runtime.Remoting.Messaging;
using ZALLATRA;

namespace ZALLATRA
{
    public class GeneralMap
    {
        static string classname = "GeneralMap";
        static RPALogger logger = RPALogger.GetLogger();
        static DBConnector dataSource = DBConnector.GetInstance();
        /// <summary>
        /// This name is only checked during setup; once the rename has happened, every query in the
        /// class uses TABLE_NAME.
        /// </summary>
        static string OLD_TABLE_NAME = "agent_settings";

        static string TABLE_NAME = "general_map";
        static string SETTINGS_KEY = "settings_key";
        static string VALUE = "value";
        public static void CreateTableIfNotExist()
        {
            logger.Entry(classname + ".CreateTableIfNotExist");
            // The rename keeps the old table's rows and column definitions, so the CREATE TABLE IF
            // NOT EXISTS that follows does nothing. The old table must therefore already have
            // settings_key and value columns for the other methods to work.
            if(CheckIfTableExists(OLD_TABLE_NAME)) {
                String alterQuery = "ALTER TABLE " + OLD_TABLE_NAME + " RENAME TO " + TABLE_NAME + ";";
                dataSource.ExecuteQuery(alterQuery, null);

            }
            dataSource.ExecuteQuery("CREATE TABLE IF NOT EXISTS "+ TABLE_NAME +" ("+
                                    SETTINGS_KEY+" TEXT NOT NULL PRIMARY KEY, "+ VALUE+" TEXT NOT NULL);", null);
        }
        public static bool CheckIfTableExists(string tableName)
        {
            string method = classname + ".CheckIfTableExists";
            logger.Entry(method);
            // sqlite_master lists every schema object, and the type='table' filter stops an index
            // or view of the same name from counting as a table.
            string query = "SELECT name FROM sqlite_master WHERE type='table' AND name=@tableName;";
            using (var SelectCommand = new SQLiteCommand(query, DBConnector.GetInstance().sqLiteConnection))
            {
                SelectCommand.Parameters.AddWithValue("@tableName", tableName);
                object result = SelectCommand.ExecuteScalar();
                // ExecuteScalar returns null when no row matches, so a missing table gives false;
                // the Equals check also requires the name's exact case.
                return result != null && result.ToString().Equals(tableName);
            }
        }
        public static void InsertKey(string key, string value)
        {
            string method = classname + ".InsertKey";
            logger.Entry(method);

            // settings_key is the primary key, so inserting a key that already exists violates
            // that constraint. Existing keys are changed through UpdateKey or UpdateNewValue
            // instead.
            dataSource.ExecuteQuery("INSERT INTO " + TABLE_NAME + " ( " + SETTINGS_KEY + ", " + VALUE  + " ) VALUES (@key, @value);",
                                    new Dictionary<string, dynamic>
                                    {
                                        {"@key", key },
                                        { "@value", value }
                                    });
        }
        /// <summary>
        /// The row with the given key gets the new value, but only when its value equals oldValue.
        /// </summary>
        public static void UpdateKey(string key, string oldValue, string value)
        {
            string method = classname + ".UpdateKey";
            logger.Entry(method);

            // This works as a compare-and-set on the stored text. If key "k" holds "a",
            // UpdateKey("k", "b", "c") matches no row and leaves "a", while UpdateKey("k", "a",
            // "c") stores "c". Nothing is inserted when the key is absent.
            dataSource.ExecuteQuery("UPDATE " + TABLE_NAME + " SET "+ VALUE + " = @newValue WHERE " + SETTINGS_KEY + " = @settingKey AND " + VALUE + " = @oldValue;",
                                    new Dictionary<string, dynamic>
                                    {
                                        { "@newValue", value },
                                        { "@settingKey", key },
                                        { "@oldValue", oldValue }
                                    });
        }

        public static void UpdateNewValue(string key ,string newValue)
        {
            string method = classname + ".UpdateNewValue";
            logger.Entry(method);

            // Overwrites the value whatever it holds; a key with no row stays absent, because
            // UPDATE never inserts.
            dataSource.ExecuteQuery("UPDATE " + TABLE_NAME + " SET "+ VALUE + " = @newValue WHERE "+ SETTINGS_KEY + " = @settingKey;",
                                    new Dictionary<string, dynamic>
                                    {
                                        { "@newValue", newValue },
                                        { "@settingKey", key }
                                    });
        }
        public static void DeleteKey(string key)
        {
            string method = classname + ".DeleteKey";
            logger.Entry(method);
            dataSource.ExecuteQuery("DELETE FROM " + TABLE_NAME + " WHERE "+ SETTINGS_KEY + " = @key;",
                                    new Dictionary<string, dynamic>
                                    {
                                        { "@key", key }
                                    });
        }

        public static string GetKey(string key , string decryptionKey)
        {
            string method = classname + ".GetKey";
            logger.Entry(method);
            try
            {
                // Because settings_key is the primary key, the reader yields at most one row, so
                // the loop body runs once or not at all.
                using (SQLiteCommand SelectCommand = new SQLiteCommand("SELECT " + VALUE + "  FROM " + TABLE_NAME + " WHERE " + SETTINGS_KEY + " = @key;", DBConnector.GetInstance().sqLiteConnection))
                {
                    SelectCommand.Parameters.AddWithValue("@key", key);
                    using (SQLiteDataReader SelectCommandReader = SelectCommand.ExecuteReader())
                    {
                        while (SelectCommandReader.Read())
                        {
                            try
                            {
                                // A CryptUtil instance is requested on every read, built from the
                                // caller's decryptionKey. A value that fails to decrypt is logged,
                                // and the method then falls through to return null.
                                string val = CryptUtil.GetInstance(decryptionKey,1).decrypt(SelectCommandReader[VALUE].ToString());
                                if (val.IsNonNullNonEmpty())
                                {
                                    return val;
                                }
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
            // Reached when the key has no row, when the decrypted text is null or empty, or after
            // an exception was logged above.
            return null;
        }

        public static string GetKeyWithOutDecrypt(string key)
        {
            string method = classname + ".GetKeyWithOutDecrypt";
            logger.Entry(method);
            try
            {
                using (SQLiteCommand SelectCommand = new SQLiteCommand("SELECT " + VALUE + "  FROM " + TABLE_NAME + " WHERE " + SETTINGS_KEY + " = @key;", DBConnector.GetInstance().sqLiteConnection))
                {
                    SelectCommand.Parameters.AddWithValue("@key", key);
                    using (SQLiteDataReader SelectCommandReader = SelectCommand.ExecuteReader())
                    {
                        while (SelectCommandReader.Read())
                        {
                            try
                            {
                                // The stored text comes back as is, so a value that was written
                                // encrypted is returned still encrypted.
                                string val = SelectCommandReader[VALUE].ToString();
                                if (val.IsNonNullNonEmpty())
                                {
                                    return val;
                                }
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
            return null;
        }

        public static void DropTable()
        {
            string method = classname + ".DropTable";
            logger.Entry(method);
            // IF EXISTS makes a repeated drop harmless; CreateTableIfNotExist must run again
            // before the table is used.
            dataSource.ExecuteQuery("DROP TABLE IF EXISTS " + TABLE_NAME + ";", null);
        }
    }

    
}

/*
 * Applies one-time database upgrades for agents updated from an older version. Run parses the
 * previous agent version and calls, in list order, each migration whose version is newer. A
 * failure is recorded as lastMigrationFailed "true" in the settings table.
 */
using System;
using System.Collections.Generic;
using System.Management.Instrumentation;

namespace ZALLATRA
{
    public class VerMigModel
    {
        public Version version;
        public Action migFunction;
    }
    public class Migration
    {
        private static RPALogger logger = RPALogger.GetLogger();
        private static string classname = "Migration";
        private static DBConnector dataSource = DBConnector.GetInstance();

        /// <summary>
        /// Entries run in list order, so they should be kept in ascending version order.
        /// </summary>
        private List<VerMigModel> migHistory = new List<VerMigModel>()
        {
            new VerMigModel()
            {
                version = Version.Parse("2.3.1"),
                migFunction = Migration2_3_1
            },
        };

        public void Run()
        {
            string loggerName = classname + ".Run";
            logger.Entry(loggerName);
            try
            {
                // Old version "2.3.0" runs the 2.3.1 step and "2.3.1" skips it. A value that fails
                // to parse goes to the catch and is marked as a failed migration.
                Version oldVersion = Version.Parse(ZALLATRAAutomation.oldAgentVersion);
                foreach (var mig in migHistory)
                {
                    if(mig.version > oldVersion)
                    {
                        mig.migFunction();
                    }
                }
            }
            catch (Exception ex)
            {
                RPASettings.UpdateSettingsValue("lastMigrationFailed", "true");
                logger.Error(loggerName, ex);
            }
        }

        private static void Migration2_3_1()
        {
            string loggerName = classname + ".Migration2_3_1";
            logger.Entry(loggerName);
            // Columns are added only when both are missing; if either already exists, the step
            // just logs and changes nothing.
            if (!dataSource.CheckColumnExistsInTable("task", "error_code") &&
                !dataSource.CheckColumnExistsInTable("task", "error_msg"))
            {
                if (dataSource.ExecuteQuery("ALTER TABLE task ADD COLUMN error_code INTEGER;") &&
                    dataSource.ExecuteQuery("ALTER TABLE task ADD COLUMN error_msg TEXT;"))
                {
                    logger.Info(loggerName, "error_code & error_msg columns added successfully.");
                }
                else
                {
                    // The exception carries the failure to Run, which records lastMigrationFailed.
                    throw new Exception("Migration2_3_1 failed.");
                }
            }
            else
            {
                logger.Info(loggerName, "error_code & error_msg columns exists already.");
            }
        }
    }
}

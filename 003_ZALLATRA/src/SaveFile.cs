using System;

namespace ZALLATRA
{
    /// <summary>
    /// Saves through the standard Save As dialog of a Windows application, entering the folder
    /// (f_path) and the file name (f_name); the counterpart of OpenFile.
    /// </summary>
    internal class SaveFile : UIAutomationTask
    {
        readonly string className = "SaveFile";

        public override void ValidateRunServerContract()
        {
            string thisMethod = className + ".ValidateRunServerContract";
            logger.Entry(thisMethod);
            CommonServerContractValidation();

            // The dialog needs both a folder and a file name; ProcessFileNameAndFilePath reads
            // them without null checks.
            if (runTaskData.rpa_config.win_user_data?.f_name == null || runTaskData.rpa_config.win_user_data.f_path == null)
            {
                throw new InvalidServerContractException("Invalid Server Contract");
            }
        }

        public override void Run()
        {
            string thisMethod = className + ".Run";
            logger.Entry(thisMethod);
            throw new NotImplementedException("[desktop]");
        }
    }
}

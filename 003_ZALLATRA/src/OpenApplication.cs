using System;

namespace ZALLATRA
{
    /// <summary>
    /// Starts a Windows application, by executable path or by packaged app id, and reports the
    /// id of its process in win_user_data.process_id. Recording records one before the first step on
    /// an app that is not yet recorded.
    /// </summary>
    internal class OpenApplication : UIAutomationTask
    {
        readonly string className = "OpenApplication";

        public override void ValidateRunServerContract()
        {
            string thisMethod = className + ".ValidateRunServerContract";
            logger.Entry(thisMethod);
            CommonServerContractValidation();
        }

        public override void Run()
        {
            string thisMethod = className + ".Run";
            logger.Entry(thisMethod);
            throw new NotImplementedException("[desktop]");
        }
    }
}

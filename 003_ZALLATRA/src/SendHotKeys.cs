using System;

namespace ZALLATRA
{
    /// <summary>
    /// Sends a key with its modifiers (key, key_modifiers) to a Windows application.
    /// </summary>
    internal class SendHotKeys : UIAutomationTask
    {
        readonly string className = "SendHotKeys";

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

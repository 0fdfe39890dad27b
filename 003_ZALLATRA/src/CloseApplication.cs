using System;

namespace ZALLATRA
{
    /// <summary>
    /// Closes a Windows application that an earlier openApp step of the run started.
    /// </summary>
    internal class CloseApplication : UIAutomationTask
    {
        readonly string className = "CloseApplication";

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

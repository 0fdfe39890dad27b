using System;

namespace ZALLATRA
{
    /// <summary>
    /// Reads the date of a date picker control of a Windows application.
    /// </summary>
    internal class GetDate : UIAutomationTask
    {
        readonly string className = "GetDate";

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

using System;

namespace ZALLATRA
{
    /// <summary>
    /// Sets the date of a date picker control (SysDateTimePick32 and the like) of a Windows
    /// application.
    /// </summary>
    internal class SelectDate : UIAutomationTask
    {
        readonly string className = "SelectDate";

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

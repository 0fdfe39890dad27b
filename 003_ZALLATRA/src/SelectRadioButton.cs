using System;

namespace ZALLATRA
{
    /// <summary>
    /// Selects a radio button of a Windows application.
    /// </summary>
    internal class SelectRadioButton : UIAutomationTask
    {
        readonly string className = "SelectRadioButton";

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

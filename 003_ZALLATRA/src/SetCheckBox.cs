using System;

namespace ZALLATRA
{
    /// <summary>
    /// Sets a check box of a Windows application to the configured state. The web step is
    /// ZALLATRA.WebAutomation.SetCheckbox.
    /// </summary>
    internal class SetCheckBox : UIAutomationTask
    {
        readonly string className = "SetCheckBox";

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

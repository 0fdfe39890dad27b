using System;

namespace ZALLATRA
{
    /// <summary>
    /// Writes a text (set_text_value) into an edit control of a Windows application. The desktop
    /// step of the map key setText; the web one is ZALLATRA.WebAutomation.SetText.
    /// </summary>
    internal class SetText : UIAutomationTask
    {
        readonly string className = "SetText";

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

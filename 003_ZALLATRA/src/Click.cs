using System;

namespace ZALLATRA
{
    /// <summary>
    /// Clicks a control of a Windows application with the configured click type and mouse button
    /// (click_type, m_button). The desktop step of the map key onClick; the web one is
    /// ZALLATRA.WebAutomation.Click.
    /// </summary>
    internal class Click : UIAutomationTask
    {
        readonly string className = "Click";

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

using System;

namespace ZALLATRA
{
    /// <summary>
    /// Reports in win_user_data.element_exists whether a control of a Windows application appears
    /// within wait_for_el. The desktop step of the map key checkExists; the web one is
    /// ZALLATRA.WebAutomation.CheckIfElementExists.
    /// </summary>
    internal class CheckIfElementExists : UIAutomationTask
    {
        readonly string className = "CheckIfElementExists";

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

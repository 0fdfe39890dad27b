using System;

namespace ZALLATRA
{
    /// <summary>
    /// Selects an item of a list box or combo box of a Windows application, by value or by index.
    /// The desktop step of the map key selectItem; the web one is ZALLATRA.WebAutomation.SelectItem.
    /// </summary>
    internal class SelectItem : UIAutomationTask
    {
        readonly string className = "SelectItem";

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

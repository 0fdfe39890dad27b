using System;

namespace ZALLATRA
{
    /// <summary>
    /// Types a text into a control of a Windows application. The desktop step of the map key
    /// typeInto; the web one is ZALLATRA.WebAutomation.TypeInto.
    /// </summary>
    internal class TypeInto : UIAutomationTask
    {
        readonly string className = "TypeInto";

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

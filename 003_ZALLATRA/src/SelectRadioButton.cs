using System;
using System.Windows.Automation;

namespace ZALLATRA
{
    /// <summary>
    /// Selects a radio button of a Windows application.
    /// </summary>
    internal class SelectRadioButton : ElementStepTask
    {
        readonly string className = "SelectRadioButton";

        public override void ValidateRunServerContract()
        {
            string thisMethod = className + ".ValidateRunServerContract";
            logger.Entry(thisMethod);
            CommonServerContractValidation();
        }

        public override ZALLATRAAutomationBase GetRightAutomationBase(int X, int Y, ZALLATRAAutomationBase automation)
        {
            return LabelOwner(automation, ControlType.RadioButton);
        }

        public override bool IsHighlightAllowedInConfig(ZALLATRAAutomationBase automationBase)
        {
            return IsControlType(automationBase, ControlType.RadioButton);
        }

        public override void Run()
        {
            string thisMethod = className + ".Run";
            logger.Entry(thisMethod);
            ZALLATRAAutomationBase element = FindConfiguredElement();
            element.Select();
        }
    }
}

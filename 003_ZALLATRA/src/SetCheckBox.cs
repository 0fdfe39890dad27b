using System;
using System.Windows.Automation;

namespace ZALLATRA
{
    /// <summary>
    /// Sets a check box of a Windows application to the configured state. The web step is
    /// ZALLATRA.WebAutomation.SetCheckbox.
    /// </summary>
    internal class SetCheckBox : ElementStepTask
    {
        readonly string className = "SetCheckBox";

        public override void ValidateRunServerContract()
        {
            string thisMethod = className + ".ValidateRunServerContract";
            logger.Entry(thisMethod);
            CommonServerContractValidation();
        }

        /// <summary>
        /// The box's state; a recorded click toggles the box after this is read, so the step
        /// records the state it leads to.
        /// </summary>
        protected override void FillUserData(UserData userData)
        {
            userData.is_checked = (autoBase.GetCheckboxState() != (rpaCommand.operation == "RECORD")).ToString();
        }

        public override ZALLATRAAutomationBase GetRightAutomationBase(int X, int Y, ZALLATRAAutomationBase automation)
        {
            return LabelOwner(automation, ControlType.CheckBox);
        }

        public override bool IsHighlightAllowedInConfig(ZALLATRAAutomationBase automationBase)
        {
            return IsControlType(automationBase, ControlType.CheckBox);
        }

        /// <summary>
        /// cbox_action "toggle" flips the box; otherwise it is set to is_checked ("True" or
        /// "False"), or to cbox_action "check" / "uncheck".
        /// </summary>
        public override void Run()
        {
            string thisMethod = className + ".Run";
            logger.Entry(thisMethod);
            ZALLATRAAutomationBase element = FindConfiguredElement();
            UserData userData = runTaskData.rpa_config.win_user_data ?? new UserData();
            if (userData.cbox_action == "toggle")
            {
                element.ToggleCheckBox();
                return;
            }
            bool check = userData.cbox_action != null ? userData.cbox_action == "check" : string.Equals(rpaCommand.ReplaceText(userData.is_checked), "true", StringComparison.OrdinalIgnoreCase);
            // A three-state box may need a second toggle to reach the state.
            for (int i = 0; i < 3 && element.GetCheckboxState() != check; i++)
            {
                element.ToggleCheckBox();
            }
        }
    }
}

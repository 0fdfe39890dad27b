using System;
using System.Windows.Automation;

namespace ZALLATRA
{
    /// <summary>
    /// Writes a text (set_text_value) into an edit control of a Windows application. The desktop
    /// step of the map key setText; the web one is ZALLATRA.WebAutomation.SetText.
    /// </summary>
    internal class SetText : ElementStepTask
    {
        readonly string className = "SetText";

        public override void ValidateRunServerContract()
        {
            string thisMethod = className + ".ValidateRunServerContract";
            logger.Entry(thisMethod);
            CommonServerContractValidation();
        }

        protected override void FillUserData(UserData userData)
        {
            userData.set_text_value = autoBase.GetTextFromElement() ?? "";
        }

        /// <summary>
        /// Only controls that hold a text the user can change are highlighted.
        /// </summary>
        public override bool IsHighlightAllowedInConfig(ZALLATRAAutomationBase automationBase)
        {
            return IsControlType(automationBase, ControlType.Edit, ControlType.Document, ControlType.ComboBox) ||
                automationBase.elementDetails?.c_name?.Contains("TextBox") == true;
        }

        /// <summary>
        /// non_empty_field_behaviour "0" replaces the text; any other value appends to it.
        /// </summary>
        public override void Run()
        {
            string thisMethod = className + ".Run";
            logger.Entry(thisMethod);
            ZALLATRAAutomationBase element = FindConfiguredElement();
            UserData userData = runTaskData.rpa_config.win_user_data ?? new UserData();
            string text = rpaCommand.ReplaceText(userData.set_text_value) ?? "";
            if (userData.non_empty_field_behaviour != null && userData.non_empty_field_behaviour != "0")
            {
                text = (element.GetTextFromElement() ?? "") + text;
            }
            element.SetFocusAndSetTextInElement(text);
        }
    }
}

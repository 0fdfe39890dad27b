using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace ZALLATRA
{
    /// <summary>
    /// Types a text into a control of a Windows application. The desktop step of the map key
    /// typeInto; the web one is ZALLATRA.WebAutomation.TypeInto.
    /// </summary>
    internal class TypeInto : ElementStepTask
    {
        readonly string className = "TypeInto";

        public override void ValidateRunServerContract()
        {
            string thisMethod = className + ".ValidateRunServerContract";
            logger.Entry(thisMethod);
            CommonServerContractValidation();
        }

        /// <summary>
        /// Focuses the control (clicks it first when click_b_type), clears it when
        /// non_empty_field_behaviour is "0", then types set_text_value key by key, delay_bet
        /// milliseconds apart.
        /// </summary>
        public override void Run()
        {
            string thisMethod = className + ".Run";
            logger.Entry(thisMethod);
            ZALLATRAAutomationBase element = FindConfiguredElement();
            UserData userData = runTaskData.rpa_config.win_user_data ?? new UserData();
            string text = rpaCommand.ReplaceText(userData.set_text_value) ?? "";
            int delay = userData.delay_bet.IsNonNullNonEmpty() ? int.Parse(rpaCommand.ReplaceText(userData.delay_bet, 1)) : 0;
            element.SetFocus();
            if (userData.click_b_type)
            {
                element.ClickElement();
            }
            SendKeys.SendWait(userData.non_empty_field_behaviour == "0" ? "^a{DEL}" : "^{END}");
            foreach (char letter in text)
            {
                // SendKeys reads these characters as its own syntax unless they are in braces.
                SendKeys.SendWait(Regex.Replace(letter.ToString(), @"[+^%~(){}\[\]]", "{$0}"));
                Thread.Sleep(delay);
            }
        }
    }
}

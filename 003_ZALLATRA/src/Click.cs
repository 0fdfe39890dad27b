using System;
using System.Threading;

namespace ZALLATRA
{
    /// <summary>
    /// Clicks a control of a Windows application with the configured click type and mouse button
    /// (click_type, m_button). The desktop step of the map key onClick; the web one is
    /// ZALLATRA.WebAutomation.Click.
    /// </summary>
    internal class Click : ElementStepTask
    {
        readonly string className = "Click";

        public override void ValidateRunServerContract()
        {
            string thisMethod = className + ".ValidateRunServerContract";
            logger.Entry(thisMethod);
            CommonServerContractValidation();
        }

        /// <summary>
        /// A recorded click is a single left click.
        /// </summary>
        protected override void FillUserData(UserData userData)
        {
            if (rpaCommand.operation == "RECORD")
            {
                userData.click_type = RPA_Mouse_Click_Type.singleClick;
                userData.m_button = RPA_Mouse_Button_Type.leftButton;
            }
        }

        /// <summary>
        /// Moves the pointer to the control's centre and clicks with m_button (left when absent):
        /// click_type single, double, or only the button's down or up.
        /// </summary>
        public override void Run()
        {
            string thisMethod = className + ".Run";
            logger.Entry(thisMethod);
            ZALLATRAAutomationBase element = FindConfiguredElement();
            UserData userData = runTaskData.rpa_config.win_user_data ?? new UserData();
            int down = NativeUtils.MOUSEEVENTF_LEFTDOWN;
            int up = NativeUtils.MOUSEEVENTF_LEFTUP;
            if (userData.m_button == RPA_Mouse_Button_Type.rightButton)
            {
                down = NativeUtils.MOUSEEVENTF_RIGHTDOWN;
                up = NativeUtils.MOUSEEVENTF_RIGHTUP;
            }
            else if (userData.m_button == RPA_Mouse_Button_Type.middleButton)
            {
                down = NativeUtils.MOUSEEVENTF_MIDDLEDOWN;
                up = NativeUtils.MOUSEEVENTF_MIDDLEUP;
            }
            RECT rect = element.GetBoundingRectangle();
            NativeUtils.SetCursorPos(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
            switch (userData.click_type ?? RPA_Mouse_Click_Type.singleClick)
            {
                case RPA_Mouse_Click_Type.doubleClick:
                    NativeUtils.mouse_event(down | up, 0, 0, 0, 0);
                    Thread.Sleep(50);
                    NativeUtils.mouse_event(down | up, 0, 0, 0, 0);
                    break;
                case RPA_Mouse_Click_Type.downClick:
                    NativeUtils.mouse_event(down, 0, 0, 0, 0);
                    break;
                case RPA_Mouse_Click_Type.upClick:
                    NativeUtils.mouse_event(up, 0, 0, 0, 0);
                    break;
                default:
                    NativeUtils.mouse_event(down | up, 0, 0, 0, 0);
                    break;
            }
        }
    }
}

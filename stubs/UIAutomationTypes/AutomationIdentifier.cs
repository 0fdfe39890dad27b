// Stand-in for UIAutomationTypes' System.Windows.Automation.AutomationIdentifier: the numeric UI Automation id
// of a control type (or property, pattern, event).
namespace System.Windows.Automation
{
    public class AutomationIdentifier
    {
        internal AutomationIdentifier(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }
}

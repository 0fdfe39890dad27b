// Stand-in for UIAutomationTypes' System.Windows.Automation.ElementNotAvailableException: the exception the
// agent's steps throw when the element they look for is not there.
namespace System.Windows.Automation
{
    public class ElementNotAvailableException : SystemException
    {
        public ElementNotAvailableException() : base("The element is not available.")
        {
        }

        public ElementNotAvailableException(string message) : base(message)
        {
        }
    }
}

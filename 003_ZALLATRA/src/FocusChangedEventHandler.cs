/*
 * Implements the UI Automation focus-changed callback with an empty body, ignoring events.
 */
using UIAutomationClient;

public class FocusChangedEventHandler : IUIAutomationFocusChangedEventHandler
{
    public void HandleFocusChangedEvent(IUIAutomationElement sender)
    {
    }
}

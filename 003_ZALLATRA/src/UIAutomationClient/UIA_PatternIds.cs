namespace UIAutomationClient
{
    /// <summary>
    /// Pattern ids of UIAutomationClient.h passed to IUIAutomationElement.GetCurrentPattern.
    /// </summary>
    public static class UIA_PatternIds
    {
        public const int UIA_SelectionPatternId = 10001;
        public const int UIA_ValuePatternId = 10002;
        public const int UIA_ExpandCollapsePatternId = 10005;
        public const int UIA_SelectionItemPatternId = 10010;
        public const int UIA_TextPatternId = 10014;
        public const int UIA_TogglePatternId = 10015;
        public const int UIA_ScrollItemPatternId = 10017;
    }
}

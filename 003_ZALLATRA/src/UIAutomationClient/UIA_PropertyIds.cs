namespace UIAutomationClient
{
    /// <summary>
    /// Property ids of UIAutomationClient.h used in search conditions.
    /// </summary>
    public static class UIA_PropertyIds
    {
        public const int UIA_ProcessIdPropertyId = 30002;
        public const int UIA_ControlTypePropertyId = 30003;
        public const int UIA_NamePropertyId = 30005;
        public const int UIA_AutomationIdPropertyId = 30011;
        public const int UIA_ClassNamePropertyId = 30012;
        public const int UIA_FrameworkIdPropertyId = 30024;
    }
}

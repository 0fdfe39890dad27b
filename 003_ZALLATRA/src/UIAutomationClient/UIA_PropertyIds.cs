namespace UIAutomationClient
{
    /// <summary>
    /// Property ids of UIAutomationClient.h used in search conditions.
    /// </summary>
    public static class UIA_PropertyIds
    {
        public const int UIA_ControlTypePropertyId = 30003;
    }
}

namespace ZALLATRA
{
    /// <summary>
    /// Imported with <c>using static</c> by PendingSocketData and UIAutomationTask; it declares
    /// no members.
    /// </summary>
    static class Globals
    {
    }
}

/*
 * Two execution states for commands: paused or executing.
 */
namespace ZALLATRA
{
    public enum CommandExeStatus
    {
        pause,
        execute
    }
}

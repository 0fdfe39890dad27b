using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TaskScheduler
{
    /// <summary>
    /// The values jump from 9 to 11, so the last two members are 11 and 12.
    /// </summary>
    [TypeIdentifier("e34cb9f1-c7f7-424c-be29-027dcc09363a", "TaskScheduler._TASK_TRIGGER_TYPE2")]
    public enum _TASK_TRIGGER_TYPE2
    {
        TASK_TRIGGER_EVENT,
        TASK_TRIGGER_TIME,
        TASK_TRIGGER_DAILY,
        TASK_TRIGGER_WEEKLY,
        TASK_TRIGGER_MONTHLY,
        TASK_TRIGGER_MONTHLYDOW,
        TASK_TRIGGER_IDLE,
        TASK_TRIGGER_REGISTRATION,
        TASK_TRIGGER_BOOT,
        TASK_TRIGGER_LOGON,
        TASK_TRIGGER_SESSION_STATE_CHANGE = 11,
        TASK_TRIGGER_CUSTOM_TRIGGER_01
    }
}

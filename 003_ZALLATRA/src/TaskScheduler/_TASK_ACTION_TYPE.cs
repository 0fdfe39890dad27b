/*
 * Task action kinds; EXEC is 0, then the numbering jumps, so COM_HANDLER is 5, SEND_EMAIL is 6 and
 * SHOW_MESSAGE is 7.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TaskScheduler
{
    [TypeIdentifier("e34cb9f1-c7f7-424c-be29-027dcc09363a", "TaskScheduler._TASK_ACTION_TYPE")]
    public enum _TASK_ACTION_TYPE
    {
        TASK_ACTION_EXEC,
        TASK_ACTION_COM_HANDLER = 5,
        TASK_ACTION_SEND_EMAIL,
        TASK_ACTION_SHOW_MESSAGE
    }
}

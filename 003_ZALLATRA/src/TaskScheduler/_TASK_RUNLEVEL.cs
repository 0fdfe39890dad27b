/*
 * Run privilege level: LUA (0) runs with least privileges, HIGHEST (1) with the highest available
 * to the account.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TaskScheduler
{
    [TypeIdentifier("e34cb9f1-c7f7-424c-be29-027dcc09363a", "TaskScheduler._TASK_RUNLEVEL")]
    public enum _TASK_RUNLEVEL
    {
        TASK_RUNLEVEL_LUA,
        TASK_RUNLEVEL_HIGHEST
    }
}

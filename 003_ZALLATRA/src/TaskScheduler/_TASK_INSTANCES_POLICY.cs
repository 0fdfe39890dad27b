/*
 * What happens when a task is triggered while it is already running: run both (0), queue the new
 * run (1), ignore the new start (2), or stop the existing run (3).
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TaskScheduler
{
    [TypeIdentifier("e34cb9f1-c7f7-424c-be29-027dcc09363a", "TaskScheduler._TASK_INSTANCES_POLICY")]
    public enum _TASK_INSTANCES_POLICY
    {
        TASK_INSTANCES_PARALLEL,
        TASK_INSTANCES_QUEUE,
        TASK_INSTANCES_IGNORE_NEW,
        TASK_INSTANCES_STOP_EXISTING
    }
}

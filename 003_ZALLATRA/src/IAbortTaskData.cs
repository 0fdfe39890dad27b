/*
 * The read-only type and dms_unique_id carried by a task abort message.
 */
using System;

namespace ZALLATRA
{
    public interface IAbortTaskData
    {
        String type { get; }
        String dms_unique_id { get; }
    }
}

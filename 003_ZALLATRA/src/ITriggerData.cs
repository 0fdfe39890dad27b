/*
 * The read-only type, dms_unique_id and workflow id of trigger data.
 */
using System;

namespace ZALLATRA
{
    public interface ITriggerData
    {
        String type { get; }
        String dms_unique_id { get; }
        String user_workflow_id { get; }
    }
}

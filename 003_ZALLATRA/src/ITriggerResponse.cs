/*
 * Settable workflow, agent, debug, locale and zuid fields attached to a trigger response.
 */
using System;


namespace ZALLATRA
{
    interface ITriggerResponse
    {
        String user_workflow_id { get; set; }
        String agent_id { get; set; }
        Boolean is_debug { get; set; }
        String locale { get; set; }
        String zuid { get; set; }
    }
}

/*
 * Cancels the operation the automation singleton is running when an abort request names it. The
 * request type picks the config or record branch, the running command's operation must match, and
 * its id must equal the request's id before the singleton's abort method is called. Requests that
 * match nothing return without effect, as do unknown types and requests that arrive with no
 * command running.
 */
using ZALLATRA;
using System.Windows;
using UIAutomationClient;
using Newtonsoft.Json.Linq;

namespace ZALLATRA
{
    class AbortTask
    {
        public IAbortTaskData data { get; set; }
        public void Execute()
        {
            ZALLATRAAutomation zallatraAutomation = ZALLATRAAutomation.GetInstance();
            ZALLATRACommand commandInProgress = zallatraAutomation.commandInProgress;

            // With no command in progress there is nothing to abort, so the request is dropped
            // without any reply.
            if(commandInProgress == null)
            {
                return;
            }

            switch (data.type)
            {
                case "CONFIG_ABORT":
                    ConfigAbortData configAbortData = data as ConfigAbortData;
                    if (commandInProgress.operation == "CONFIG")
                    {
                        ConfigData configData = (ConfigData)commandInProgress.dmsMessage.msg.rpaData;
                        // A null action_id falls back to uid. For example, a command with
                        // action_id null and uid "u1" is aborted only by a request whose action_id
                        // is "u1".
                        string configActionId = (configData.action_id == null ? configData.uid : configData.action_id);
                        if (configAbortData.action_id == configActionId)
                        {
                            // The abort runs under the singleton's config timer lock, so it cannot
                            // interleave with other code that locks the same object.
                            lock (zallatraAutomation.lockConfigTimer)
                            {
                                zallatraAutomation.AbortConfigOperation(commandInProgress, ErrorCode.none, null);
                            }
                        }
                    }
                    break;
                case "RECORD_ABORT":
                    RecordAbortdata recordAbortdata = data as RecordAbortdata;
                    if (commandInProgress.operation == "RECORD")
                    {  
                        RecordData recordData = (RecordData)commandInProgress.dmsMessage.msg.rpaData;
                        if(recordAbortdata.rpa_record_id == recordData.rpa_record_id)
                        {
                            zallatraAutomation.AbortRecordingOperation(zallatraAutomation.commandInProgress,true);
                        }
                    }
                    break;
            }
        }
    }
}

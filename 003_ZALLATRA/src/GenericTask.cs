/*
 * Runs one server-sent agent task, chosen by the type string in data. PING answers with a success
 * response that echoes the task's meta. DELETE_AGENT shuts down the shared automation instance.
 * UPGRADE_AGENT acknowledges the request and then starts a manual update through the shared
 * updater, unless an update is already in progress. Any other type does nothing, and data must
 * hold the concrete class that matches its type.
 */
using Newtonsoft.Json;
using System;

namespace ZALLATRA
{
    public class GenericTask
    {
        public IGenericTaskData data { get; set; }

        public void Execute()
        {
            // data must be set before Execute is called; an unmatched type string leaves the
            // switch without sending anything.
            switch (data.type)
            {
                case "PING":
                    var pingTaskData = this.data as PingTaskData;
                    var pingResponse = new PingResponse() { success = true, meta = pingTaskData.meta };
                    // Both Ignore settings drop null and default-valued fields, so only the fields
                    // that are set appear in the JSON sent back.
                    WebSharpDMSConnector.GetInstance().SendData(RPAUtils.Serialize(pingResponse, NullValueHandling.Ignore,DefaultValueHandling.Ignore));
                    break;
                case "DELETE_AGENT":
                    var zallatraAutomation = ZALLATRAAutomation.GetInstance();
                    // The order matters: execution stops first, then the run is forced to stop,
                    // then the command in flight is failed with agentUnregistered, and cleanup
                    // with termination comes last.
                    zallatraAutomation.StopExecutionThread();
                    zallatraAutomation.ForceStopRunExecution(true);
                    zallatraAutomation.SendErrorForTheCommandInProgress(ErrorCode.agentUnregistered);
                    zallatraAutomation.CleanUpAndTerminate(true);
                    break;
                case "UPGRADE_AGENT":
                    // If an update is already flagged, the method returns before any
                    // acknowledgement, so the server gets no UpgradeResponse for this request.
                    if (AgentUpdater.GetInstance().updateFlagEnabled)
                    {
                        RPALogger.GetLogger().Info("Generic.Execute", String.Format("Agent {0} update is already in progress. So aborting the manual update.", AgentUpdater.GetInstance().GetUpdateType()));
                        return;
                    }
                    var upgradeTaskData = this.data as UpgradeTaskData;
                    var upgradeResponse = new UpgradeResponse() { success = true, meta = upgradeTaskData.meta };
                    // The success acknowledgement goes out before the URL is checked, so it is
                    // sent even when url is null and no update follows.
                    WebSharpDMSConnector.GetInstance().SendData(RPAUtils.Serialize(upgradeResponse, NullValueHandling.Ignore, DefaultValueHandling.Ignore));
                    var downloadurl = upgradeTaskData.payload.url;
                    if (downloadurl != null)
                    {
                        AgentUpdater agentUpdater = AgentUpdater.GetInstance();
                        // The URL is stored on the shared updater before the update starts, so the
                        // update call can read it from that instance.
                        agentUpdater.downloadurl = downloadurl;
                        agentUpdater.InitiateUpdatePreProcessingActivityAndUpdateIfRequired(UpdateType.MANUAL_UPDATE, false);
                    }
                    break;
            }
        }
    }
}

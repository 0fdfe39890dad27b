/*
 * Serves as the base task for AI operations. Config, PreRun and Run do nothing here and recording
 * is refused. The contract checks require a first path entry before a derived class reads it.
 */
using Newtonsoft.Json;

namespace ZALLATRA.AI.Tasks
{
    internal class AIProcessing : ZALLATRATask
    {
        private readonly string className = nameof(AIProcessing);

        public IDPUserData userData;

        public override bool ConfigureNeedsMouseHoverHighlight => false;

        public override bool ShouldHideActiveBrowser => false;

        public override bool Config(ref object confOut, object confIn = null)
        {
            return true;
        }

        public override void PreRun()
        {
        }

        /// <summary>
        /// AI tasks are never recorded, as with the PDF tasks.
        /// </summary>
        public override bool Record(ref object recOut, object recIn = null)
        {
            // Both recording entry points always throw, so a recording request fails before any
            // work is done.
            throw new InvalidServerContractException("Invalid operation");
        }

        public override void ValidateRecordServerContract()
        {
            throw new InvalidServerContractException("Invalid operation");
        }

        public override void Run()
        {
        }

        public override void ValidateConfigServerContract()
        {
            // Throws when the configuration data is null or the chain down to its first path entry
            // yields null, so a derived Config can index path[0] directly.
            if (confData == null ||
                confData.adtnl_info?.task_config?.idp_user_data?.path[0] == null)
            {
                throw new InvalidServerContractException("Invalid config data received");
            }
        }

        public override void ValidateRunServerContract()
        {
            if (runTaskData?.rpa_config?.idp_user_data?.exec_path[0] == null)
            {
                throw new InvalidServerContractException("Invalid run data received");
            }

            // Stores the run data that derived classes read in Run, so this must be called before
            // Run.
            userData = runTaskData.rpa_config.idp_user_data;
        }
    }
}

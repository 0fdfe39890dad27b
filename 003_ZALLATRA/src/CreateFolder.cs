/*
 * Creates a folder named fol_name inside the first listed path, applying userData.exist when the
 * folder is already there. For example, path C:\data with fol_name out gives C:\data\out. The
 * response is filled only when CreateFolderIfNeeded reports success through the first item of its
 * tuple.
 */
using System.IO;

namespace ZALLATRA
{
    class CreateFolder : FileFolderTask
    {
        private static string classname = nameof(CreateFolder);
        private CreateFolderResponse response;
        public override IOutputUserData outputUserData
        {
            get
            {
                return response;
            }
        }
        public override void ValidateRunServerContract()
        {
            logger.Entry(classname + ".ValidateRunServerContract");
            base.ValidateRunServerContract();
            // Only null is rejected here; any other string, including an empty one, passes this
            // check.
            if (userData.fol_name == null)
            {
                throw new InvalidServerContractException("Folder name must not be empty");
            }
        }

        public override void Run()
        {
            logger.Entry(classname + ".Run");
            base.Run();

            var path = Path.Combine(rpaCommand.ReplaceText(userData.path[0].value, 1), rpaCommand.ReplaceText(userData.fol_name, 1));
            var result = CreateFolderIfNeeded(path, userData.exist, false);
            // When Item1 is false, response stays null, yet AddOutputVariable still runs.
            if (result.Item1)
            {
                this.response = new CreateFolderResponse
                {
                    created_folder = result.Item2
                };
            }
            AddOutputVariable(runTaskData);
        }
    }
}

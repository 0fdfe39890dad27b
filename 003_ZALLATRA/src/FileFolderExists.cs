/*
 * Checks whether the first listed path exists, as either a file or a folder depending on
 * sourceType, and returns the answer as file_folder_exists.
 */
using System.IO;

namespace ZALLATRA
{
    class FileFolderExists : FileFolderTask
    {
        private static string classname = nameof(FileFolderExists);
        private FileFolderExistResponse response;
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
        }
        public override void Run()
        {
            logger.Entry(classname + ".Run");
            base.Run();

            var path = rpaCommand.ReplaceText(userData.path[0].value, 1);
            var exists = false;
            // A file path checked as a folder, or a folder path checked as a file, reports false.
            // Any sourceType other than File or Folder also leaves exists false.
            switch (userData.sourceType)
            {
                case SourceType.File:
                    exists = File.Exists(path);
                    break;

                case SourceType.Folder:
                    exists = Directory.Exists(path);
                    break;
            }
            this.response = new FileFolderExistResponse
            {
                file_folder_exists = exists
            };
            AddOutputVariable(runTaskData);
        }
    }
}

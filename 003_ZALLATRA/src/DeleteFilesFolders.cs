/*
 * Deletes every listed file or folder that exists and reports the paths it removed in response.
 * Paths that do not exist are skipped silently rather than treated as errors. Folders are deleted
 * recursively, including their contents. Exceptions raised inside the try are inspected by
 * HResult, so that one specific value becomes a FileFolderInUseException.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ZALLATRA
{
    class DeleteFilesFolders : FileFolderTask
    {
        private static string classname = nameof(DeleteFilesFolders);
        private DeleteResponse response;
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
            // base.Run sits outside this try, so its exceptions are not mapped.
            try
            {
                var deletedData = new System.Collections.Generic.List<string>();
                foreach (var browsePath in userData.path)
                {
                    var filePath = rpaCommand.ReplaceText(browsePath.value, 1);
                    switch(ResolveBrowseType(browsePath.type, browsePath.value))
                    {
                        case BrowseType.File:
                            if (!File.Exists(filePath))
                            {
                                // A missing file is skipped and left out of deleted_data.
                                continue;
                            }
                            File.Delete(filePath);
                            deletedData.Add(filePath);
                            break;
                        case BrowseType.Folder:
                            if(Directory.Exists(filePath))
                            {
                                // The second argument true makes the delete recursive, removing
                                // every file and subfolder as well.
                                Directory.Delete(filePath, true);
                                deletedData.Add(filePath);
                            }                     
                            break;
                    }
                }
                this.response = new DeleteResponse
                {
                    deleted_data = deletedData
                };
                AddOutputVariable(runTaskData);
            }
            catch(Exception e)
            {
                // Only this exact HResult is converted into FileFolderInUseException; any other
                // exception is rethrown.
                if (e.HResult == -2147024864)
                {
                    throw new FileFolderInUseException(e.Message);
                }
                else
                {
                    throw e;
                }
            }
        }
    }
}

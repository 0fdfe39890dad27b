/*
 * Copies or moves each listed file or folder into the first destination path, and records the
 * paths it actually produced. ValidateRunServerContract must run first, because it stores the
 * copymove settings that Run reads. Run then dispatches to CopyOperation or MoveOperation. Both
 * methods resolve each source as a file or a folder, pass paths through rpaCommand.ReplaceText,
 * and apply userData.exist when the target already exists. Each one stores its result list in
 * response, and outputUserData returns response. A missing source throws and ends the whole pass:
 * items handled before it stay copied or moved, and no response is built.
 */
using System;
using System.IO;

namespace ZALLATRA
{
    class CopyAndMove : FileFolderTask
    {
        private static string classname = nameof(CopyAndMove);
        /// <summary>
        /// Set only by ValidateRunServerContract; Run reads its operation field, so validation has
        /// to come first.
        /// </summary>
        private CopyMoveUserData copyMoveUserData;
        /// <summary>
        /// Stays null until CopyOperation or MoveOperation finishes without throwing.
        /// </summary>
        private CopyMoveResponse response;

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
            // Every copy or move reads dest_path[0], so an empty array is rejected here rather
            // than failing later with an index error.
            if (userData.dest_path == null || userData.dest_path.Length == 0)
            {
                throw new InvalidServerContractException("Invalid dest_path");
            }
            this.copyMoveUserData = userData.copymove;
            if (copyMoveUserData == null)
            {
                throw new InvalidServerContractException("copymove user data must not be null");
            }
            if (copyMoveUserData.opr == null)
            {
                throw new InvalidServerContractException("opr must not be null");
            }
        }

        public override void Run()
        {
            logger.Entry(classname + ".Run");
            base.Run();
            // Only the Copy and Move cases do any work; any other operation value leaves response
            // unset.
            switch (copyMoveUserData.operation)
            {
                case CopyMoveOperation.Copy:
                    CopyOperation();
                    break;
                case CopyMoveOperation.Move:
                    MoveOperation();
                    break;
            }
            AddOutputVariable(runTaskData);
        }

        private void CopyOperation()
        {
            logger.Entry(classname + ".CopyOperation");
            var resultCopyMoveData = new System.Collections.Generic.List<string>();
            // Only dest_path[0] is used as the target, so every source lands in the same
            // destination directory.
            foreach (var browsePath in userData.path)
            {
                switch (ResolveBrowseType(browsePath.type, browsePath.value))
                {
                    case BrowseType.File:
                        // The target keeps the source's own file name, so C:\in\a.txt copied to
                        // C:\out becomes C:\out\a.txt.
                        var destDir = rpaCommand.ReplaceText(userData.dest_path[0].value, 1);

                        var srcFileName = Path.GetFileName(rpaCommand.ReplaceText(browsePath.value, 1));
                        var destFilePath = Path.Combine(destDir, srcFileName);
                        var srcFullFilePath = rpaCommand.ReplaceText(browsePath.value, 1);
                        if (!File.Exists(srcFullFilePath))
                        {
                            throw new InvalidFileOrFolderException("Source file does not exist");
                        }
                        // Each branch below uses continue, which moves on to the next source path
                        // rather than just leaving the switch.
                        if (File.Exists(destFilePath))
                        {
                            switch (userData.exist)
                            {
                                case AlreadyExistBehaviour.DoNothing:
                                    // The file is skipped and left out of the result list.
                                    continue;
                                case AlreadyExistBehaviour.AutoRename:
                                    // RenamePath supplies a different target path; that path, not
                                    // destFilePath, is the one reported.
                                    var newFilePath = RenamePath(SourceType.File, destFilePath, false);
                                    File.Copy(srcFullFilePath, newFilePath);
                                    resultCopyMoveData.Add(newFilePath);
                                    continue;
                                case AlreadyExistBehaviour.Replace:
                                    // Copying a file onto itself is skipped, but the path is still
                                    // reported as a result.
                                    if(srcFullFilePath != destFilePath)
                                    {
                                        File.Copy(srcFullFilePath, destFilePath, true);
                                    }
                                    resultCopyMoveData.Add(destFilePath);
                                    continue;
                            }
                        }
                        else
                        {
                            File.Copy(srcFullFilePath, destFilePath);
                            resultCopyMoveData.Add(destFilePath);
                        }
                        break;
                    case BrowseType.Folder:
                        var srcDir = rpaCommand.ReplaceText(browsePath.value, 1);
                        if (!Directory.Exists(srcDir))
                        {
                            throw new InvalidFileOrFolderException("Source folder does not exist");
                        }
                        // Path.GetFileName returns the last path segment, so C:\in\docs copied to
                        // C:\out gives C:\out\docs. If srcDir ends with a separator, the segment
                        // is empty and the target is the destination root itself.
                        var folderName = Path.GetFileName(srcDir);
                        var destDirPath = Path.Combine(rpaCommand.ReplaceText(userData.dest_path[0].value, 1), folderName);
                        string resultFolderPath = destDirPath;
                        // When source and target are the same folder and Replace is chosen, no
                        // copy is made, but the folder is still reported.
                        if (!(srcDir == destDirPath && userData.exist == AlreadyExistBehaviour.Replace))
                        {
                            resultFolderPath = CopyDirectory(srcDir, destDirPath, userData.exist, true);
                        }
                        // A null from CopyDirectory is left out of the result list.
                        if (resultFolderPath != null)
                        {
                            resultCopyMoveData.Add(resultFolderPath);
                        }
                        break;
                }
            }
            this.response = new CopyMoveResponse
            {
                copy_move_data = resultCopyMoveData
            };
        }

        /// <summary>
        /// Mirrors CopyOperation, but moves items instead of copying them, so the source paths no
        /// longer exist afterwards.
        /// </summary>
        private void MoveOperation()
        {
            logger.Entry(classname + ".MoveOperation");
            var resultCopyMoveData = new System.Collections.Generic.List<string>();
            foreach (var browsePath in userData.path)
            {
                switch (ResolveBrowseType(browsePath.type, browsePath.value))
                {
                    case BrowseType.File:
                        var destRootDir = rpaCommand.ReplaceText(userData.dest_path[0].value, 1);

                        var filename = Path.GetFileName(rpaCommand.ReplaceText(browsePath.value, 1));
                        var destinationFullPath = Path.Combine(destRootDir, filename);
                        var sourcePathValue = rpaCommand.ReplaceText(browsePath.value, 1);
                        if (!File.Exists(sourcePathValue))
                        {
                            throw new InvalidFileOrFolderException("Source file does not exist");
                        }
                        if (File.Exists(destinationFullPath))
                        {
                            switch (userData.exist)
                            {
                                case AlreadyExistBehaviour.DoNothing:
                                    continue;
                                case AlreadyExistBehaviour.Replace:
                                    // A move onto itself is skipped. Otherwise the move runs
                                    // through TempMovementToPrepareDelete, which is given the
                                    // existing destination as well as the move to perform.
                                    if(sourcePathValue != destinationFullPath)
                                    {
                                        TempMovementToPrepareDelete(SourceType.File, destinationFullPath, () =>
                                        {
                                            File.Move(sourcePathValue, destinationFullPath);
                                        });
                                    }
                                    resultCopyMoveData.Add(destinationFullPath);     
                                    continue;
                                // The source moves to the RenamePath result, and that renamed path
                                // is what gets reported.
                                case AlreadyExistBehaviour.AutoRename:
                                    var newFilePath = RenamePath(SourceType.File, destinationFullPath, false);
                                    File.Move(sourcePathValue, newFilePath);
                                    resultCopyMoveData.Add(newFilePath);
                                    continue;
                            }
                        }
                        else
                        {
                            File.Move(sourcePathValue, destinationFullPath);
                            resultCopyMoveData.Add(destinationFullPath);
                        }
                        break;
                    case BrowseType.Folder:
                        var sourceFolder = rpaCommand.ReplaceText(browsePath.value, 1);
                        if (!Directory.Exists(sourceFolder))
                        {
                            throw new InvalidFileOrFolderException("Source folder does not exist");
                        }
                        var srcFolder = Path.GetFileName(sourceFolder);
                        var destRootFolder = rpaCommand.ReplaceText(userData.dest_path[0].value, 1);
                        var destinationFolder = Path.Combine(destRootFolder, srcFolder);

                        // The folder's existing-target rules are kept in MoveFolderAction; a null
                        // return means nothing was moved and nothing is reported.
                        string result = MoveFolderAction(sourceFolder, destinationFolder);
                        if(result != null)
                        {
                            resultCopyMoveData.Add(result);
                        }
                        break;
                }
            }
            this.response = new CopyMoveResponse
            {
                copy_move_data = resultCopyMoveData
            };
        }

        /// <summary>
        /// Returns the path the folder ended up at: destinationFolder when it did not exist or was
        /// replaced, the renamed path under AutoRename, and null under DoNothing.
        /// </summary>
        private string MoveFolderAction(string sourceFolder, string destinationFolder)
        {
            string result = destinationFolder;
            if (Directory.Exists(destinationFolder))
            {
                switch (userData.exist)
                {
                    case AlreadyExistBehaviour.Replace:
                        // As with files, replacing a folder with itself moves nothing, yet
                        // destinationFolder is still returned.
                        if(sourceFolder != destinationFolder)
                        {
                            TempMovementToPrepareDelete(SourceType.Folder, destinationFolder, () =>
                            {
                                MoveDirectory(sourceFolder, destinationFolder);
                            });
                        }                  
                        break;
                    case AlreadyExistBehaviour.AutoRename:
                        var renamedDestinationFolder = RenamePath(SourceType.Folder, destinationFolder, false);
                        MoveDirectory(sourceFolder, renamedDestinationFolder);
                        result = renamedDestinationFolder;
                        break;
                    case AlreadyExistBehaviour.DoNothing:
                        result = null;
                        break;
                }          
            }
            else
            {
                MoveDirectory(sourceFolder, destinationFolder);
            }
            return result;
        }
    }
}

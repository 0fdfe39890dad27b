/*
 * Renames a file or folder within its current parent directory, taking the new name from f_name or
 * fol_name. An existing target is handled by userData.exist: DoNothing returns without any change,
 * Replace moves through TempMovementToPrepareDelete, and any other value throws.
 */
using System.IO;

namespace ZALLATRA
{
    class RenameFileFolder : FileFolderTask
    {
        private static string classname = nameof(RenameFileFolder);
        public override void ValidateRunServerContract()
        {
            logger.Entry(classname + ".ValidateRunServerContract");
            base.ValidateRunServerContract();
            // The check passes when either name is set, but the File branch uses f_name and the
            // Folder branch uses fol_name.
            if (userData.f_name == null && userData.fol_name == null)
            {
                throw new InvalidServerContractException("f_name and fol_name must not be null");
            }
        }
        public override void Run()
        {
            logger.Entry(classname + ".Run");
            base.Run();
            var renamePath = rpaCommand.ReplaceText(userData.path[0].value, 1);
            switch(userData.sourceType)
            {
                case SourceType.File:
                    if(!File.Exists(renamePath))
                    {
                        throw new InvalidFileOrFolderException("Invalid source path given");
                    }
                    var renamedPath = Path.GetDirectoryName(renamePath);

                    var originalExtension = Path.GetExtension(renamePath);
                    var newFileName = rpaCommand.ReplaceText(userData.f_name, 1);
                    var newPath = Path.Combine(renamedPath, newFileName);
                    // If the new name's extension differs from the original one, the original
                    // extension is appended. Renaming a.txt to b gives b.txt, and to b.csv gives
                    // b.csv.txt. The comparison is case-sensitive.
                    if(originalExtension != Path.GetExtension(newFileName))
                    {
                        newPath = $"{newPath}{originalExtension}";
                    }
                    if (File.Exists(newPath))
                    {
                        switch (userData.exist)
                        {
                            case AlreadyExistBehaviour.DoNothing:
                                return;
                            case AlreadyExistBehaviour.Replace:
                                TempMovementToPrepareDelete(SourceType.File, newPath, () =>
                                {
                                    File.Move(renamePath, newPath);
                                });
                                break;
                            // This covers AutoRename, which is not supported for renames and
                            // throws instead.
                            default:
                                throw new InvalidServerContractException("rename not allowed");
                        }
                    }
                    else
                    {
                        File.Move(renamePath, newPath);
                    }
                    break;
                case SourceType.Folder:
                    if (!Directory.Exists(renamePath))
                    {
                        throw new InvalidFileOrFolderException("Invalid source path given");
                    }
                    var renamedFolderPath = Path.GetDirectoryName(renamePath);
                    // The new folder is a sibling of the old one, so renaming C:\d\old with
                    // fol_name new gives C:\d\new.
                    var newFolderPath = Path.Combine(renamedFolderPath, rpaCommand.ReplaceText(userData.fol_name, 1));
                    if (Directory.Exists(newFolderPath))
                    {
                        switch (userData.exist)
                        {
                            case AlreadyExistBehaviour.DoNothing:
                                return;
                            case AlreadyExistBehaviour.Replace:
                                TempMovementToPrepareDelete(SourceType.Folder, newFolderPath, () =>
                                {
                                    MoveDirectory(renamePath, newFolderPath);
                                });
                                break;
                            default:
                                throw new InvalidServerContractException("rename not allowed");
                        }
                    }
                    else
                    {
                        MoveDirectory(renamePath, newFolderPath);
                    }
                    break;
            }
        }
    }
}

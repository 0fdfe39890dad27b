using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Windows.Forms;
using _Win = System.Windows;

namespace ZALLATRA {
    internal class FileFolderTask : ZALLATRATask {
        static string classname = "FileFolderTask";

        protected FileFolderUserData userData;

        public override void PreRun() {
            // do nothing and let it be default
        }

        public override bool Config(ref object confOut, object confIn = null) {
            logger.Entry(classname + ".Config");
            // do nothing and let it be default
            return true;
        }

        public override bool Record(ref object recOut, object recIn = null) {
            logger.Entry(classname + ".Record");
            // Recording is not supported for this task, so any call throws.
            throw new System.InvalidOperationException();
        }

        public override void ValidateConfigServerContract() {
            logger.Entry(classname + ".ValidateConfigServerContract");
        }

        public override void ValidateRecordServerContract() {
            logger.Entry(classname + ".ValidateRecordServerContract");
            throw new System.InvalidOperationException();
        }

        public override void ValidateRunServerContract() {
            logger.Entry(classname + ".ValidateRunServerContract");
            userData = runTaskData.rpa_config.files_user_data;
            if (userData == null) {
                throw new InvalidServerContractException("User data must not be null");
            }
            if (userData.path == null || userData.path.Length == 0) {
                throw new InvalidServerContractException("Invalid path");
            }
            // The values in userData are rewritten in place here, so later steps see the
            // normalized paths. dest_path may be null, but path needs at least one entry.
            NormalizePaths();
        }

        public override void Run() {
            logger.Entry(classname + ".Run");
        }

        /// <summary>
        /// Normalize the path value for relative path and root path.
        /// </summary>
        private void NormalizePaths() {
            foreach(var path in userData.path) {
                path.value = NormalizePath(path);
            }
            if(userData.dest_path == null) {
                return;
            }
            foreach(var path in userData.dest_path) {
                path.value = NormalizePath(path);
            }
        }

        private string NormalizePath(BrowsePath path) {
            var normalizedPath = rpaCommand.ReplaceText(path.value, ReplaceType.NotKeyring);
            // if, it's just a root then return since normailizing may cause an exception
            if(System.IO.Path.GetPathRoot(normalizedPath) == normalizedPath) {
                return normalizedPath;
            }
            // Trailing separators (backslash or slash) are stripped so that suffixes added later
            // ("~tmp", a counter) give a sibling name, so that Path.GetFileName gives the folder's
            // name, and so that the exact string comparison in IsParentFolder matches;
            // "C:\data\\" becomes "C:\data" and "/tmp/data/" becomes "/tmp/data".
            while(normalizedPath.EndsWith("\\") || normalizedPath.EndsWith("/")) {
                normalizedPath = normalizedPath.Remove(normalizedPath.Length - 1);
            }
            return normalizedPath;
        }

        /// <summary>
        /// While trying to rename, it will handles the temp movement of folders as well.
        /// Handled for both File and Folder category.
        /// </summary>
        /// <param name="sourceType"></param>
        /// <param name="path"></param>
        /// <param name="isTemp">cascading the ~tmp extension</param>
        /// <returns></returns>
        protected string RenamePath(SourceType sourceType, string path, bool isTemp = false) {
            logger.Entry(classname + ".RenamePath");
            string newPath = path + (isTemp ? "~tmp" : string.Empty);
            var i = 1;
            switch(sourceType) {
                case SourceType.File:
                    var extension = System.IO.Path.GetExtension(path);
                    var filename = System.IO.Path.GetFileNameWithoutExtension(path);
                    var dirname = System.IO.Path.GetDirectoryName(path);
                    while(System.IO.File.Exists(newPath)) {
                        // A file clash keeps the extension and counts inside the same folder:
                        // "C:\a\report.txt" tries "report(1).txt", then "report(2).txt". The
                        // counted names drop the "~tmp" suffix.
                        newPath = System.IO.Path.Combine(dirname, filename + String.Format("({0}){1}", i, extension));
                        i++;
                    }
                    break;
                case SourceType.Folder:
                    while(System.IO.Directory.Exists(newPath)) {
                        // A folder clash appends a bare counter: "C:\a\data" tries "C:\a\data1",
                        // then "C:\a\data2".
                        newPath = path + i;
                        i++;
                    }
                    break;
            }
            return newPath;
        }

        /// <summary>
        /// this logic is used for ignorable operation (when renaming a whole please use RenamePath)
        /// when doing ignorable operation (like delete file) we are to create a copy (rename) before delete 
        /// but that may cause an exception if hidden file or folder is there
        /// </summary>
        /// <param name="sourceType"></param>
        /// <param name="path"></param>
        /// <param name="operation"></param>
        protected void TempMovementToPrepareDelete(SourceType sourceType, string path, System.Action operation) {
            logger.Entry(classname + ".TempMovementToPrepareDelete");
            // The original is moved aside first and deleted only after the operation succeeds, so
            // a failing operation can still restore it.
            var newPath = RenamePath(sourceType, path, true);
            switch(sourceType) {
                case SourceType.File:
                    try {
                        System.IO.File.Move(path, newPath);
                        operation();
                        System.IO.File.Delete(newPath);
                    } catch(Exception e) {
                        // if operation has been done successfully but file has been renamed, move back to original file after deletion
                        if(System.IO.File.Exists(newPath)) {
                            // to avoid IOException like "file already exist" handle explicitly
                            if(System.IO.File.Exists(path)) {
                                System.IO.File.Delete(path);
                            }
                            System.IO.File.Move(newPath, path);
                        } else if(e.HResult == -2147024891) {
                            throw new FileFolderInUseException(e.Message);
                        }
                        throw e;
                    }
                    break;
                case SourceType.Folder:
                    try {
                        MoveDirectory(path, newPath);
                        operation();
                        System.IO.Directory.Delete(newPath, true);
                    } catch(Exception e) {
                        if(System.IO.Directory.Exists(newPath)) {
                            MoveDirectory(newPath, path);
                        }
                        throw e;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Maps a type that allows files or folders to File or Folder by what exists at the path.
        /// </summary>
        protected BrowseType ResolveBrowseType(BrowseType type, string value) {
            if(type == BrowseType.File || type == BrowseType.Folder) {
                return type;
            }
            return System.IO.Directory.Exists(rpaCommand.ReplaceText(value, 1)) ? BrowseType.Folder : BrowseType.File;
        }

        protected void MoveDirectory(string sourceDirName, string destDirName) {
            try {
                System.IO.Directory.Move(sourceDirName, destDirName);
            } catch(Exception e) {
                // The fallback copies into the destination under userData.exist and then deletes
                // the source, so it is not atomic the way Directory.Move is.
                if(e.HResult == -2146232800) {
                    // exception will come when partitions are different
                    CopyDirectory(sourceDirName, destDirName, userData.exist);
                    System.IO.Directory.Delete(sourceDirName, true);
                } else if(e.HResult == -2147024891) {
                    throw new FileFolderInUseException(e.Message);
                } else {
                    throw e;
                }
            }
        }

        /// <summary>
        /// True when potentialParentPath equals folderPath or is one of its ancestors, e.g.
        /// ("C:\src\out", "C:\src"). Comparison is exact and case-sensitive, so both paths must be
        /// written the same way.
        /// </summary>
        private bool IsParentFolder(string folderPath, string potentialParentPath) {
            if(folderPath == potentialParentPath) {
                return true;
            }
            var parentPath = System.IO.Path.GetDirectoryName(folderPath);
            if(parentPath == null) {
                return false;   // tried to the highest level (i.e access the null)
            }
            return IsParentFolder(parentPath, potentialParentPath);    // call recursive function for validation
        }

        protected string CopyDirectory(string sourceFolder, string destinationFolder, AlreadyExistBehaviour exist, bool includeSubfolder = true) {
            // The destination is resolved first. Replace leaves an empty folder at the same path,
            // AutoRename leaves a new one, and DoNothing on an existing folder copies nothing and
            // returns null.
            // Replace empties the destination, so it must not be the source, inside it, or above it.
            if(userData.exist == AlreadyExistBehaviour.Replace && (IsParentFolder(sourceFolder, destinationFolder) || IsParentFolder(destinationFolder, sourceFolder))) {
                throw new DestinationSubfolderException("Operation is aborted, since the destination folder overlaps the source folder");
            }
            var destTuple = CreateFolderIfNeeded(destinationFolder, userData.exist, false);
            if(destTuple.Item1 == false) {
                // don't need to do any further opearations
                return null;
            }
            destinationFolder = destTuple.Item2;

            // The check runs against the resolved, possibly renamed destination, so copying a
            // folder into itself cannot recurse forever.
            if(IsParentFolder(destinationFolder, sourceFolder)) {
                throw new DestinationSubfolderException("Operation is aborted, since the destination folder is a subfolder of the source folder");
            }

            foreach(string file in System.IO.Directory.GetFiles(sourceFolder)) {
                // exception not expected
                System.IO.File.Copy(file, System.IO.Path.Combine(destinationFolder, System.IO.Path.GetFileName(file)));
            }
            if(includeSubfolder) {
                foreach(string subdir in System.IO.Directory.GetDirectories(sourceFolder)) {
                    // Each subfolder goes through CreateFolderIfNeeded again. Its parent was just
                    // created, so it normally does not exist yet.
                    CopyDirectory(subdir, System.IO.Path.Combine(destinationFolder, System.IO.Path.GetFileName(subdir)), exist);
                }
            }
            // The caller must use this returned path, because it may differ from the requested
            // destination after an auto-rename.
            return destinationFolder;
        }

        /// <summary>
        /// creating folder if not exist or if exist take actions according to configuration (replace -> delete and create ; autorename -> increment the name ; return -> return without creating)
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="exist"></param>
        /// <param name="needsEmptyCheck">when true, AlreadyExistBehaviour will be AutoRename, and it doesn't exist previously (though this function was launched prequesting exist = true), it shouldn't cascade the increment (first increment is allowed) (ex: if "folder (2)" exist, and you are creating "folder (2)/subfold (1)", it'll still be folder (2) instead of folder (2) (1)). There's an single exception, if the path that's requested to check has any files or subfolder then rename process should be continued</param>
        /// <returns>Is returning tuple, depending on the AlreadyExistBehaviour behaviour, if create folder fulfilled then return item1 = true else false and item2 is newly created folder path (can also be source folder) but if item1 = false, item2 = string.Empty</returns>
        protected System.Tuple<bool, string> CreateFolderIfNeeded(string folderPath, AlreadyExistBehaviour exist, bool needsEmptyCheck = false) {
            logger.Entry(classname + ".CreateFolderIfNeeded");
            if(System.IO.Directory.Exists(folderPath)) {
                switch(exist) {
                    case AlreadyExistBehaviour.Replace:
                        // Replace moves the old folder to a "~tmp" sibling, creates an empty one
                        // at the same path, then deletes the old one. On failure the old folder is
                        // restored.
                        TempMovementToPrepareDelete(SourceType.Folder, folderPath, () => System.IO.Directory.CreateDirectory(folderPath));
                        break;
                    case AlreadyExistBehaviour.AutoRename:
                        bool isEmptyDir = System.IO.Directory.GetFiles(folderPath).Length == 0 && System.IO.Directory.GetDirectories(folderPath).Length == 0;
                        // With needsEmptyCheck, an existing empty folder is reused as it is.
                        // Otherwise a new name is taken, e.g. "out" becomes "out1".
                        var tmpPath = needsEmptyCheck && isEmptyDir ? folderPath : RenamePath(SourceType.Folder, folderPath);
                        System.IO.Directory.CreateDirectory(tmpPath);
                        folderPath = tmpPath;
                        break;
                    case AlreadyExistBehaviour.DoNothing:
                        return System.Tuple.Create(false, string.Empty);
                    default:
                        // Any other value keeps the existing folder and reports success with the
                        // unchanged path.
                        break;
                }
            } else {
                System.IO.Directory.CreateDirectory(folderPath);
            }
            return System.Tuple.Create(true, folderPath);
        }
    }
}

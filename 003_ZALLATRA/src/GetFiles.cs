/*
 * Lists files, folders, or a tree of both from the first listed path, optionally filtered by a
 * name pattern. Run chooses a builder based on get_files.sourceType, and each builder fills only
 * the fields named in op_info. needsTruncate and truncatedData walk the finished tree in the same
 * pre-order. Each item, nested or not, uses up one unit of cur_batch_op_threshold, so
 * truncatedData keeps exactly the items that needsTruncate counts before the limit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZALLATRA
{
    class GetFiles : FileFolderTask
    {
        private static string classname = nameof(GetFiles);
        /// <summary>
        /// Set by ValidateRunServerContract; Run and all three builders read it, so validation has
        /// to come first.
        /// </summary>
        private GetFilesAndFoldersUserData getFiles;
        private GetFilesResponse response;
        public override IOutputUserData outputUserData
        {
            get
            {
                return response;
            }
        }
        public override bool needsTruncate {
            get {
                var dataToEncode = rpaCommand.dmsMessage.msg.rpaData;
                var threshold = rpaCommand.cur_batch_op_threshold;
                // The lambda is declared as null first so that its body can call itself
                // recursively.
                Func<List<FInfo>, bool> thresholdReached = null;
                thresholdReached = (filesAndFolders) => {
                    foreach (var item in filesAndFolders) {
                        // threshold is captured and shared by every recursion level. With
                        // threshold 2 and the items [A, B{c}], A brings it to 1 and B brings it to
                        // 0, so reaching c returns true.
                        if (threshold == 0) {
                            return true;
                        }
                        threshold--;
                        if (item is ZFolderInfo folderInfo && folderInfo.sub_items != null) {
                            var resultThresholdReached = thresholdReached(folderInfo.sub_items);
                            if (resultThresholdReached) {
                                return resultThresholdReached;
                            }
                        }
                    }
                    return false;
                };
                // The result is true only if some item is left after threshold items have been
                // counted.
                return thresholdReached(this.response.file_folder_items);
            }
        }
        public override System.Collections.Generic.Dictionary<string, object> truncatedData {
            get {
                var dataToEncode = rpaCommand.dmsMessage.msg.rpaData;
                var threshold = rpaCommand.cur_batch_op_threshold;
                Func<List<FInfo>, List<FInfo>> filteredData = null;
                filteredData = (filesAndFolders) => {
                    var result = new List<FInfo>();
                    foreach (var item in filesAndFolders) {
                        // Items past the limit are dropped. A folder that used up the last unit is
                        // still kept, but with an empty sub_items list: threshold 2 turns [A,
                        // B{c}] into [A, B{}].
                        if (threshold == 0) {
                            break;
                        }
                        threshold--;
                        if (item is ZFolderInfo folderInfo && folderInfo.sub_items != null) {
                            var filteredSubItems = filteredData(folderInfo.sub_items);
                            // The folder is rebuilt through CopyWith with the trimmed children,
                            // instead of keeping its full sub_items.
                            result.Add((FInfo)folderInfo.CopyWith(filteredSubItems));
                        } else {
                            result.Add(item);
                        }
                    }
                    return result;
                };
                // The round trip through JSON drops null and default-valued fields, then turns the
                // trimmed response into a dictionary.
                return RPAUtils.Deserialize<Dictionary<string, object>>(RPAUtils.Serialize(new GetFilesResponse { file_folder_items = filteredData(this.response.file_folder_items) }, Newtonsoft.Json.NullValueHandling.Ignore, Newtonsoft.Json.DefaultValueHandling.Ignore));
            }
        }
        public override void ValidateRunServerContract()
        {
            logger.Entry(classname + ".ValidateRunServerContract");
            base.ValidateRunServerContract();
            this.getFiles = userData.get_files;
            if(getFiles == null)
            {
                throw new InvalidServerContractException("get_files data must not be null");
            }
        }
        public override void Run()
        {
            logger.Entry(classname + ".Run");
            base.Run();
            var folderPath = rpaCommand.ReplaceText(userData.path[0].value, 1);
            // For example, with Specific selected and f_name *.txt, the pattern is *.txt; any
            // other getType matches all names with *.
            var fileType = getFiles.getType == GetFilesType.Specific ? rpaCommand.ReplaceText(userData.f_name, 1) : "*";
            SearchOption searchOption = getFiles.inc_sub_folder ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            List<FInfo> fileFolderInfo = null;
            // File and Folder produce flat lists, even when AllDirectories is used; the default
            // case builds the nested tree.
            switch (getFiles.sourceType) {
                case GetFilesSourceType.File:
                    fileFolderInfo = this.fileInfoFrom(folderPath, fileType, searchOption).Item1;
                    break;
                case GetFilesSourceType.Folder:
                    fileFolderInfo = this.folderInfoFrom(folderPath, fileType, searchOption);
                    break;
                default:
                    fileFolderInfo = this.fileFolderInfoFrom(folderPath, fileType).Item1;
                    break;
            }

            this.response = new GetFilesResponse
            {
                file_folder_items = fileFolderInfo
            };
            AddOutputVariable(runTaskData);
        }
        private Tuple<List<FInfo>, long> fileInfoFrom(string path, string searchPattern, SearchOption searchOption) {
            var file_folder_info = new List<FInfo>();
            long total_size = 0;
            foreach (var file in Directory.GetFiles(path, searchPattern, searchOption)) {
                var fileInfo = new FileInfo(file);
                var f_info = new ZFileInfo();
                f_info.name = fileInfo.Name;
                // Fields are filled only for names listed in op_info. Unknown names are ignored.
                if(getFiles.op_info != null)
                {
                    foreach (var info in getFiles.op_info)
                    {
                        switch (info)
                        {
                            case "size":
                                f_info.size = RPAUtils.FormatSize(fileInfo.Length);
                                // The file's length is added to the total only when size is
                                // requested, so the total stays 0 otherwise.
                                total_size += fileInfo.Length;
                                break;
                            case "location":
                                f_info.location = fileInfo.DirectoryName;
                                break;
                            case "path":
                                f_info.path = fileInfo.FullName;
                                break;
                            case "extension":
                                f_info.extension = fileInfo.Extension;
                                break;
                            case "created":
                                f_info.created = fileInfo.CreationTime.ToString();
                                break;
                            case "modified":
                                f_info.modified = fileInfo.LastWriteTime.ToString();
                                break;
                        }
                    }
                }
                file_folder_info.Add(f_info);
            }

            return Tuple.Create(file_folder_info, total_size);
        }
        private List<FInfo> folderInfoFrom(string path, string searchPattern, SearchOption searchOption) {
            var file_folder_info = new List<FInfo>();
            // Folder entries have no size, so a size entry in op_info is ignored here.
            foreach (var folder in Directory.GetDirectories(path, searchPattern, searchOption)) {
                var folderInfo = new DirectoryInfo(folder);
                var folderDetail = new ZFolderInfo();
                folderDetail.name = folderInfo.Name;
                if(getFiles.op_info != null) {
                    foreach (var info in getFiles.op_info)
                    {
                        switch(info)
                        {
                            case "location":
                                folderDetail.location = folderInfo.Parent.FullName;
                                break;
                            case "path":
                                folderDetail.path = folderInfo.FullName;
                                break;
                            case "created":
                                folderDetail.created = folderInfo.CreationTime.ToString();
                                break;
                            case "modified":
                                folderDetail.modified = folderInfo.LastWriteTime.ToString();
                                break;
                        }
                    }
                }
                file_folder_info.Add(folderDetail);
            }          
            return file_folder_info;
        }
        /// <summary>
        /// Returns the top-level files matching the pattern, then folder entries, together with the
        /// total byte size of the files it included. The total is counted only when op_info
        /// requests size.
        /// </summary>
        private Tuple<List<FInfo>, long> fileFolderInfoFrom(string path, string searchPattern) {
            Tuple<List<FInfo>, long> fileResultData = fileInfoFrom(path, searchPattern, SearchOption.TopDirectoryOnly);
            var file_folder_info = fileResultData.Item1;
            long total_size = fileResultData.Item2;
            var filteredFolders = Directory.GetDirectories(path, searchPattern);
            // With subfolders included, every child folder is visited so that matches deeper down
            // can be found; otherwise only folders whose own names match the pattern are listed,
            // and they have no children.
            foreach (var folder in getFiles.inc_sub_folder ? Directory.GetDirectories(path) : filteredFolders) {
                var folderInfo = new DirectoryInfo(folder);
                string size = null;
                List<FInfo> subitems = null;
                if (getFiles.inc_sub_folder) {
                    Tuple<List<FInfo>, long> folderResultData = fileFolderInfoFrom(folder, searchPattern);
                    subitems = folderResultData.Item1;
                    // A visited folder is dropped when filtering is active, nothing inside it
                    // matched, and its own name does not match either. For example, with *.txt, a
                    // logs folder holding a.txt is kept, while an img folder holding only png
                    // files is dropped.
                    if (searchPattern != "*" && subitems.Count == 0 && (!filteredFolders.Contains(folder))) {
                        continue;
                    }
                    // A folder's size is the sum of the matched file sizes beneath it, and it is
                    // also added to the parent's total.
                    total_size += folderResultData.Item2;
                    size = RPAUtils.FormatSize(folderResultData.Item2);
                }
                var folderDetail = new ZFolderInfo();
                folderDetail.name = folderInfo.Name;
                folderDetail.sub_items = subitems;
                if (getFiles.op_info != null) {
                    foreach (var info in getFiles.op_info)
                    {
                        switch (info)
                        {
                            case "size":
                                folderDetail.size = size;
                                break;
                            case "location":
                                folderDetail.location = folderInfo.Parent.FullName;
                                break;
                            case "path":
                                folderDetail.path = folderInfo.FullName;
                                break;
                            case "created":
                                folderDetail.created = folderInfo.CreationTime.ToString();
                                break;
                            case "modified":
                                folderDetail.modified = folderInfo.LastWriteTime.ToString();
                                break;
                        }
                    }
                }
                file_folder_info.Add(folderDetail);
            }

            return Tuple.Create(file_folder_info, total_size);
        }
    }
}

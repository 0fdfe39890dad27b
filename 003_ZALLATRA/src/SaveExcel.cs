/*
 * Saves the automated workbook either in place or under a folder, file name and format taken from
 * the run settings, then publishes the workbook's file details as task output. During
 * configuration, Config can open a folder-browse dialog, CreateConfigInstanceToSend sends the
 * chosen folder back, and AbortConfigOperation closes that dialog by its title. Run picks the
 * effective mode, builds the target path, handles a clash with an existing file according to the
 * replace setting, and only then calls SaveAs.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.IO;

namespace ZALLATRA
{
    class SaveExcel : ExcelAutomationTask
    {
        private static string className = "SaveExcel";

        OpenSaveExcelOutput saveExcelOutput;

        public override IOutputUserData outputUserData
        {
            get
            {
                return saveExcelOutput;
            }
        }

        public override bool Config(ref object confOut, object confIn = null)
        {
            string methodName = className + ".Config(::)";
            logger.Entry(methodName);

            // Only the save_choose sub-type is handled; any other sub-type completes the command
            // with an internal error, and true is returned in both cases.
            if (confData.sub_type == "save_choose")
            {
                systemDialog = new SystemDialog();
                // The dialog title must match the one AbortConfigOperation closes.
                systemDialog.ChooseFileOrFolderDialog(HandleBrowseFolderDialog, 60000, false, "Browse for Folder", null);
            }
            else
            {
                rpaCommand.CompleteCommand(ErrorCode.internalError, ErrorConstants.GetErrorMsg(ErrorCode.internalError));
            }
            return true;
        }

        public override void AbortConfigOperation()
        {
            string methodName = className + ".AbortConfigOperation";
            logger.Entry(methodName);
            // In this class systemDialog is set only by the save_choose branch of Config, so
            // nothing is closed if that dialog was never opened.
            if (systemDialog != null)
            {
                CommonUtils.CloseBrowseDialog("Browse for Folder");
            }
        }

        public override void Run()
        {
            string methodName = className + ".Run";
            logger.Entry(methodName);
            SaveUserData saveUserData = runTaskData.rpa_config.excel_user_data.save;
            ExcelSaveMode mode = saveUserData.mode;
            if (mode == ExcelSaveMode.Save && saveUserData.fol_path != null && saveUserData.f_name != null && saveUserData.format != null)
            {
                //Save settings that carry a folder, file name and format are treated as Save As
                mode = ExcelSaveMode.SaveAs;
            }
            // A mode other than Save or SaveAs writes nothing but still publishes the output
            // below.
            if (mode == ExcelSaveMode.Save)
            {
                workbook.Save();
            }
            else if (mode == ExcelSaveMode.SaveAs)
            {
                string folderPath = rpaCommand.ReplaceText(saveUserData.fol_path, 1);
                string fileName = rpaCommand.ReplaceText(saveUserData.f_name, 1);
                // GetFileName drops any directory part of the configured name, so the file is
                // placed in the configured folder.
                string filePath = Path.Combine(folderPath, Path.GetFileName(fileName));
                // A name that already ends in the chosen format is cut to its base, e.g.
                // report.XLSX with format xlsx becomes report, because the existence check and
                // renaming work on the base path plus the format.
                if (string.Equals(Path.GetExtension(filePath), "." + saveUserData.format, StringComparison.OrdinalIgnoreCase))
                {
                    filePath = filePath.Substring(0, filePath.Length - Path.GetExtension(filePath).Length);
                }
                XlFileFormat fileFormat = GetExtensionFrom(saveUserData.format);
                // DoNotSave leaves the existing file alone and returns before the output is
                // refreshed; Replace continues to SaveAs with the same path.
                if (FileExists(filePath, saveUserData.format))
                {
                    switch (saveUserData.saveIfExists)
                    {
                        case ExcelSaveReplaceMode.Replace:
                            break;
                        case ExcelSaveReplaceMode.Rename:
                            filePath = GetUniqueFilePath(filePath, saveUserData.format);
                            break;
                        case ExcelSaveReplaceMode.DoNotSave:
                            return;
                    }
                }
                // The format is appended unless the path already ends with it; a name like
                // "report" goes to SaveAs as "report." plus the format.
                if (!string.Equals(Path.GetExtension(filePath), "." + saveUserData.format, StringComparison.OrdinalIgnoreCase))
                {
                    filePath += "." + saveUserData.format;
                }
                // The sixth argument turns off backup creation, the access mode leaves sharing
                // unchanged, and conflicts are resolved in favour of the local session's changes.
                workbook.SaveAs(filePath, fileFormat, Type.Missing, Type.Missing, Type.Missing, false, XlSaveAsAccessMode.xlNoChange, XlSaveConflictResolution.xlLocalSessionChanges);
            }
            AddOutputVariable();
        }

        private void AddOutputVariable() 
        {
            string methodName = className + ".AddOutputVariable";
            logger.Entry(methodName);
            string createdAt = null, fileSize = null, modifiedAt = null;
            // A workbook that has never been saved has an empty Path, so only its Name is checked,
            // relative to the process's current directory.
            string file = string.IsNullOrEmpty(workbook.Path)? workbook.Name : Path.Combine(workbook.Path, workbook.Name);
            // When the file is not found, the created, size and modified fields stay null, but
            // name, author, location and the read-only flag still come from the workbook.
            if (File.Exists(file)) 
            {
                logger.Info(methodName, "File exists at filePath.");
                FileInfo fileInfo = new FileInfo(file);
                createdAt = fileInfo.CreationTime.ToString();
                fileSize = RPAUtils.FormatSize(fileInfo.Length);
                modifiedAt = fileInfo.LastWriteTime.ToString(); 
            }
            else 
            {
                logger.Info(methodName, "File does not exist at filePath. Setting createdAt, fileSize, modifiedAt to null.");
            }
            saveExcelOutput = new OpenSaveExcelOutput()
            {
                f_name = workbook.Name,
                author = workbook.Author,
                created = createdAt,
                f_size = fileSize,
                location = workbook.Path,
                modified = modifiedAt,
                ro = workbook.ReadOnly.ToString()
            };
            AddOutputVariable(runTaskData);
        }

        private bool FileExists(string filePath, string format)
        {
            string methodName = className + ".FileExists";
            logger.Entry(methodName);
            // Paths here are kept without an extension, so the format is appended before the
            // check.
            return File.Exists(filePath + "." + format);
        }

        private XlFileFormat GetExtensionFrom(string format)
        {
            string methodName = className + ".GetExtensionFrom";
            logger.Entry(methodName);
            // Any format other than the four listed falls back to xlExcel8, while the extension
            // added to the path is still the given format string.
            switch (format)
            {
                case "xls":
                    return XlFileFormat.xlExcel8;
                case "xlsx":
                    return XlFileFormat.xlOpenXMLWorkbook;
                case "csv":
                    return XlFileFormat.xlCSV;
                case "xlsm":
                    return XlFileFormat.xlOpenXMLWorkbookMacroEnabled;
                default:
                    return XlFileFormat.xlExcel8;
            }
        }
        private string GetUniqueFilePath(string filePath, string format)
        {
            string methodName = className + ".GetUniqueFilePath";
            logger.Entry(methodName);

            int counter = 1;
            string uniqueFilePath = filePath;
            // Each attempt adds a suffix to the original base, not to the previous try: with
            // report.xlsx and report(1).xlsx present, report(2) is returned, and Run then adds the
            // extension.
            while (FileExists(uniqueFilePath, format))
            {
                uniqueFilePath = filePath + "(" + counter.ToString() + ")";
                counter++;
            }
            return uniqueFilePath;
        }

        public void OpenCurrentExcelBackIfNeeded()
        {
            string methodName = className + ".OpenCurrentExcelBackIfNeeded";
            logger.Entry(methodName);
            // The workbook is reopened with the settings of the first OpenExcel task on the same
            // instance whose f_type is non-zero and whose showInstance is set; the loop stops
            // after that reopen.
            foreach (ZALLATRATask task in rpaCommand.tasks)
            {
                if (task is OpenExcel)
                {
                    RPAConfig config = task.runTaskData.rpa_config;
                    if (config.excel_config.instance == runTaskData.rpa_config.excel_config.instance)
                    {
                        OpenUserData oud = config.excel_user_data.open;
                        if (oud.f_type != 0 && oud.showInstance)
                        {
                            workbook.Close();
                            OpenWorkbook(application, oud);
                            break;
                        }
                    }
                }
            }
        }

        public override void CreateConfigInstanceToSend(string folderLocation)
        {
            string methodName = className + ".CreateConfigInstanceToSend";
            logger.Entry(methodName);
            // Only the folder is filled in, so the returned config carries the chosen folder and
            // nothing else.
            confData.ret_obj.ret_value = new RPAConfig()
            {
                excel_user_data = new ExcelUserData()
                {
                    save = new SaveUserData()
                    {
                       fol_path = folderLocation
                    }
                }
            };
        }
    }
}

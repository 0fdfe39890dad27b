/*
 * Extracts the zip named by the first input path into a folder that carries the zip's name inside
 * the first destination path, and reports that folder as the task output.
 * ValidateRunServerContract must run before Run, because it captures the optional unzip settings
 * and rejects a missing dest_path. Run resolves the text of both paths, prepares the folder
 * according to userData.exist, and writes out each file entry with an optional password. If
 * anything fails, the target folder is deleted, and a password failure is reported as its own
 * exception.
 */
using System;
using System.IO;

namespace ZALLATRA
{
    internal class Unzip : FileFolderTask
    {
        private static string classname = "Unzip";

        private UnzipUserData unzip;
        private UnzipResponse response;

        public override IOutputUserData outputUserData
        {
            get { return response; }
        }

        public override void ValidateRunServerContract()
        {
            logger.Entry(classname + ".ValidateRunServerContract");
            base.ValidateRunServerContract();
            // unzip may be null here; Run reads it only through a null-conditional, so a password
            // is optional.
            unzip = userData.unzip;
            if (userData.dest_path == null || userData.dest_path.Length == 0)
            {
                throw new InvalidServerContractException("dest_path cannot be empty");
            }
        }

        public override void Run()
        {
            logger.Entry(classname + ".Run");
            base.Run();
            // Only the first path element is used, after ReplaceText resolves any variables in it.
            String zipFilePath = rpaCommand.ReplaceText(userData.path[0].value);
            if (!File.Exists(zipFilePath))
            {
                throw new InvalidFileOrFolderException("zip not available");
            }
            String fName = Path.GetFileNameWithoutExtension(zipFilePath);
            // Example: C:\in\data.zip with destination C:\out gives C:\out\data.
            String finalPath = Path.Combine(rpaCommand.ReplaceText(userData.dest_path[0].value), fName);
            // Extraction uses the folder returned in Item2, which can differ from the requested
            // path depending on userData.exist.
            finalPath = CreateFolderIfNeeded(finalPath, userData.exist, true).Item2;
            try
            {
                using (var stream = File.OpenRead(zipFilePath))
                {
                    using (var unzipFile = new ICSharpCode.SharpZipLib.Zip.ZipFile(stream))
                    {
                        if (unzip?.o_pass != null)
                        {
                            unzipFile.Password = rpaCommand.ReplaceText(unzip.o_pass);
                        }
                        String basePath = Path.GetFullPath(finalPath);
                        // The trailing separator stops the prefix check below from accepting a
                        // sibling folder: with base C:\out\data\, the path C:\out\data2\x is
                        // rejected.
                        if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        {
                            basePath += Path.DirectorySeparatorChar;
                        }
                        foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry entry in unzipFile)
                        {
                            // Directory entries are skipped; their folders are created from the
                            // file paths instead, so empty folders in the archive are not
                            // recreated.
                            if (entry.IsFile)
                            {
                                String entryName = entry.Name;
                                // Entry names containing ".." can resolve outside the target:
                                // "../x.txt" becomes C:\out\x.txt, fails the prefix test, and
                                // aborts the whole extraction.
                                String entryPath = Path.GetFullPath(Path.Combine(finalPath, entryName));
                                if (!entryPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                                {
                                    throw new InvalidOperationException("Zip entry is outside the target folder: " + entryName);
                                }
                                String entryDirectory = Path.GetDirectoryName(entryPath);
                                if (entryDirectory.Length > 0)
                                {
                                    Directory.CreateDirectory(entryDirectory);
                                }
                                // File.Create overwrites any file already at the entry path.
                                using (var entryStream = File.Create(entryPath))
                                {
                                    unzipFile.GetInputStream(entry).CopyTo(entryStream);
                                }
                            }
                        }
                    }
                }
                // response is set only after every entry is written, so a failed run produces no
                // UnzipResponse.
                response = new UnzipResponse() { unzipped_path = finalPath };
                AddOutputVariable(runTaskData);
            }
            catch (Exception exception)
            {
                // The whole folder is removed recursively, together with anything it already held
                // before this run.
                if (Directory.Exists(finalPath))
                {
                    Directory.Delete(finalPath, true);
                }
                // A wrong password is recognised only by the text of the ZipException message.
                if (exception is ICSharpCode.SharpZipLib.Zip.ZipException 
                    && exception.Message.Contains("Invalid password"))
                {
                    throw new InvalidUnzipPassswordException("Invalid unzip password given");
                }
                throw exception;
            }
        }
    }
}

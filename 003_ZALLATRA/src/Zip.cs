/*
 * Builds a zip archive from the listed files and folders, with an optional password and a
 * compression level, and returns the archive path as the task output. ValidateRunServerContract
 * must run before Run, because it sets zip and checks dest_path. Run passes the work to
 * SaveZipFile, which picks the final file name and applies userData.exist when that file already
 * exists. CreateZipFile then writes one entry per file, going through folders recursively. The
 * shared currentZipFullPath lets that recursion skip the archive being written when it lies inside
 * a folder being zipped.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Core;

namespace ZALLATRA
{
    internal class Zip : FileFolderTask
    {

        private static string className = "Zip";

        private ZipUserData zip;

        private ZipResponse response;

        /// <summary>
        /// This is set in CreateZipFile before any folder is walked and is read by
        /// AddDirectoryToZip.
        /// </summary>
        private string currentZipFullPath;

        public override IOutputUserData outputUserData
        {
            get { return response; }
        }

        public override void ValidateRunServerContract()
        {
            logger.Entry(className + ".ValidateRunServerContract");
            base.ValidateRunServerContract();

            if (userData.dest_path == null || userData.dest_path.Length == 0)
            {
                throw new InvalidServerContractException("dest_path cannot be empty");
            }
            zip = userData.zip;
            if (zip == null)
            {
                throw new InvalidServerContractException("zip must not be null");
            }
        }

        public override void Run()
        {
            logger.Entry(className + ".Run");
            base.Run();
            // Paths are passed unresolved; each one is resolved with ReplaceText inside
            // CreateZipFile.
            ZipFolderWithPasswordAndCompression(userData.path, zip.o_pass, zip.compressionLevel);
        }

        private void ZipFolderWithPasswordAndCompression(BrowsePath[] paths, string password, Deflater.CompressionLevel compressionLevel)
        {
            logger.Entry(className + ".ZipFolderWithPasswordAndCompression");

            string finalPath = SaveZipFile(paths, password, compressionLevel);

            response = new ZipResponse() { zipped_file = finalPath };
            // This is reached only if writing succeeded, so a failed run leaves no response.
            AddOutputVariable(runTaskData);
        }


        private string SaveZipFile(BrowsePath[] paths, string password, Deflater.CompressionLevel compressionLevel)
        {
            string zipFilePath;

            string destinationFolder = rpaCommand.ReplaceText(userData.dest_path[0].value);
            string fileName = rpaCommand.ReplaceText(userData.f_name);
            string extension = ".zip";

            // The comparison is case-sensitive: "report.ZIP" gives extension ".ZIP", which fails
            // the check, so the archive becomes "report.ZIP.zip".
            if (Path.GetExtension(fileName) == extension)
            {
                zipFilePath = Path.Combine(destinationFolder, fileName);
            }
            else
            {
                zipFilePath = Path.Combine(destinationFolder, string.Format("{0}{1}", fileName, extension));
            }

            if (File.Exists(zipFilePath))
            {
                switch (userData.exist)
                {
                    case AlreadyExistBehaviour.DoNothing:
                        // DoNothing is rejected outright rather than keeping the existing file.
                        throw new InvalidOperationException("In data_exist 'nothing' not allowed");
                    case AlreadyExistBehaviour.AutoRename:
                        // The archive is written to the alternative path that RenamePath returns.
                        zipFilePath = this.RenamePath(SourceType.File, zipFilePath);
                        break;
                    case AlreadyExistBehaviour.Replace:
                        // For Replace, creation runs inside the callback passed to
                        // TempMovementToPrepareDelete, and the early return keeps the archive from
                        // being written a second time below.
                        TempMovementToPrepareDelete(SourceType.File, zipFilePath, () =>
                        {
                            CreateZipFile(zipFilePath, paths, password, compressionLevel);
                        });
                        return zipFilePath;
                }
            }

            CreateZipFile(zipFilePath, paths, password, compressionLevel);
            return zipFilePath;
        }

        private void CreateZipFile(string zipFilePath, BrowsePath[] paths, string password, Deflater.CompressionLevel compressionLevel)
        {
            try
            {
                // This must be set before any folder is walked so the self-skip check has a value
                // to compare against.
                currentZipFullPath = Path.GetFullPath(zipFilePath);
                using (var zipFileStream = File.Create(zipFilePath))
                using (var stream = new ZipOutputStream(zipFileStream))
                {
                    stream.SetLevel((int)compressionLevel);
                    if (ExtensionClass.IsNonNullNonEmpty(password))
                    {
                        stream.Password = password;
                    }

                    // Each input is stored under its own base name, so two inputs with the same
                    // name produce entries with the same name.
                    foreach (BrowsePath path in paths)
                    {
                        string filePath = rpaCommand.ReplaceText(path.value);
                        // A Folder-typed path never matches a file and a File-typed path never
                        // matches a folder; a mismatched or missing path aborts with
                        // InvalidFileOrFolderException.
                        if (path.type != BrowseType.Folder && File.Exists(filePath))
                        {
                            AddFileToZip(stream, filePath, Path.GetFileName(filePath));
                        }
                        else if (path.type != BrowseType.File && Directory.Exists(filePath))
                        {
                            // A folder path ending in a separator, such as C:\data\, gives an
                            // empty name, so its contents land at the archive root.
                            AddDirectoryToZip(stream, filePath, Path.GetFileName(filePath));
                        }
                        else
                        {
                            throw new InvalidFileOrFolderException("Path unavailable");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The partly written archive is deleted so that no truncated zip is left behind
                // after a failure.
                if (File.Exists(zipFilePath))
                {
                    File.Delete(zipFilePath);
                }
                throw e;
            }
        }

        private void AddFileToZip(ZipOutputStream zipStream, string filePath, string entryName)
        {
            var fileInfo = new FileInfo(filePath);

            // CleanName turns the backslashes produced by Path.Combine into zip-style forward
            // slashes and strips any drive or leading slash.
            var entry = new ZipEntry(ZipEntry.CleanName(entryName))
            {
                DateTime = fileInfo.LastWriteTime,
                Size = fileInfo.Length
            };

            zipStream.PutNextEntry(entry);

            // Each file gets a fresh 4096-byte buffer for the chunked copy into the compressed
            // stream.
            var buffer = new byte[4096];
            using (var fileStream = File.OpenRead(filePath))
            {
                StreamUtils.Copy(fileStream, zipStream, buffer);
            }

            // Each entry is closed before the next PutNextEntry so every file's data stays within
            // its own entry.
            zipStream.CloseEntry();
        }

        private void AddDirectoryToZip(ZipOutputStream zipStream, string sourceDir, string entryName)
        {
            // Only files become entries, so empty folders do not appear in the archive.
            var dirInfo = new DirectoryInfo(sourceDir);

            // Add files in the directory
            foreach (var fileInfo in dirInfo.GetFiles())
            {
                // This skips the archive itself, for example when zipping C:\data into
                // C:\data\out.zip.
                if (string.Equals(fileInfo.FullName, currentZipFullPath, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                AddFileToZip(zipStream, fileInfo.FullName, Path.Combine(entryName, fileInfo.Name));
            }

            // Recursively add subdirectories
            foreach (var directoryInfo in dirInfo.GetDirectories())
            {
                // Subfolders are added only after the files at this level, and the recursion goes
                // as deep as the folder tree.
                AddDirectoryToZip(zipStream, directoryInfo.FullName, Path.Combine(entryName, directoryInfo.Name));
            }
        }

    }
}

/*
 * Watches one folder through up to two FileSystemWatchers, one for files and one for folders, and
 * gathers each accepted change as a TriggerOutput in a shared sorted set. Once no new change has
 * arrived for the timer interval, it reports the batch to DesktopTriggerController. The
 * constructor builds the watchers and the timer, and StartObserving then turns event raising on.
 * Every watcher event goes through FileSystemEventReceived, which filters it, restarts the timer
 * and adds or replaces set entries. The timer's Elapsed handler calls SendOutputData, which
 * reports and clears the set. Watcher and timer threads share the set, so each access holds
 * lockObject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;

namespace ZALLATRA
{
    public class FileSystemObserver : IDesktopTriggerObserver
    {
        private TriggerData _triggerData;
        public TriggerData TriggerData
        {
            get
            {
                return _triggerData;
            }
        }
        private List<RTFElement> _debugAlertRTFElements = new List<RTFElement>();
        public List<RTFElement> DebugAlertRTFElements
        {
            get
            {
                return _debugAlertRTFElements;
            }
        }
        private static string className = "FileSystemObserver";
        private static RPALogger logger = RPALogger.GetLogger();
        public object lockObject = new object();
        /// <summary>
        /// Pending changes for the next report. SortedSet orders items by TriggerOutput's own
        /// comparison, and Add ignores an item that compares equal to one already present.
        /// </summary>
        private SortedSet<TriggerOutput> _output = new SortedSet<TriggerOutput>();
        /// <summary>
        /// Returns the live set. SendOutputData clears it as soon as TriggerInitiated returns, so
        /// the controller must read it during that call.
        /// </summary>
        public object output {
            get { return _output; }
        }
        /// <summary>
        /// Quiet period in milliseconds before a batch is reported; each accepted event restarts
        /// it, and debug mode shortens it to 500.
        /// </summary>
        Timer timer = new Timer(3000);
        private FileSystemWatcher fileWatcher;
        private FileSystemWatcher directoryWatcher;

        public FileSystemObserver(TriggerData data)
        {
            logger.Entry(className + ".FileSystemObserver");
            var files = data.files;
            if (files == null) { throw new InvalidServerContractException("File trigger data is empty"); }
            _triggerData = data;
            var fileFilter = files.file;
            // The file watcher reacts to file name and write changes, the folder watcher to
            // directory name and write changes. Only the file watcher passes isFileOperation, so
            // only there does "modified" also subscribe to renames.
            if(fileFilter != null)
            {
                fileWatcher = configureTrigger(files, fileFilter, NotifyFilters.FileName | NotifyFilters.LastWrite, isFileOperation: true);
            }
            var folderFilter = files.folder;
            if(folderFilter != null)
            {
                directoryWatcher = configureTrigger(files, folderFilter, NotifyFilters.DirectoryName | NotifyFilters.LastWrite);
            }
            // Elapsed fires on a thread-pool thread, so SendOutputData runs alongside watcher
            // events and relies on lockObject.
            this.timer.Elapsed += (object timer, ElapsedEventArgs ev) =>
            {
                SendOutputData();
            };
            if (data.is_debug)
            {
                timer.Interval = 500;
                string folder_path = files.folder_path;
                // Backslashes are doubled because the text is shown as rich text, where a
                // backslash starts a control word such as the \line above; C:\data becomes
                // C:\\data.
                folder_path = folder_path.Replace("\\", "\\\\");
                _debugAlertRTFElements.Add(new RTFElement() { Text = "The agent is waiting for an action to be performed at \\line" });
                _debugAlertRTFElements.Add(new RTFElement() { Text = folder_path, IsBold = true });
            }
        }

        /// <summary>
        /// Creates a watcher on folder_path, using info.name as the pattern or "*" when no name is
        /// given, and subscribes a handler for each listed event string; unknown strings are
        /// skipped. An ArgumentException from the watcher, such as for a folder that does not
        /// exist, is rethrown as InvalidFileOrFolderException.
        /// </summary>
        private FileSystemWatcher configureTrigger(FileSystemTriggerData filesTriggerData, FFTriggerInfo info, NotifyFilters filters, bool isFileOperation = false)
        {
            logger.Entry(className + ".configureTrigger");
            try
            {
                var name = info.name ?? "*";
                var watcher = new FileSystemWatcher(filesTriggerData.folder_path, name);
                watcher.IncludeSubdirectories = filesTriggerData.inc_sub_fol;
                watcher.NotifyFilter = filters;
                // Keeps Renamed subscribed at most once, so a rename is not handled twice when
                // both "modified" and "renamed" are requested.
                var renameAdded = false;
                void AddRenameEventIfRequired() {
                    if (renameAdded) { return; }
                    watcher.Renamed += (object sender, RenamedEventArgs watcherEvent) => {
                        FileSystemEventReceived((FileSystemWatcher)sender, watcherEvent);
                    };
                    renameAdded = true;
                }
                foreach(string eventString in info.@event)
                {
                    switch(eventString)
                    {
                        case "created":
                            watcher.Created += (object sender, FileSystemEventArgs watcherEvent) =>
                            {
                                FileSystemEventReceived((FileSystemWatcher)sender, watcherEvent);
                            };
                            break;
                        case "modified":
                            // Both flags are fields shared by the two watchers, so "modified" on
                            // either one enables modify handling for renames seen by the file
                            // watcher.
                            needsModifyResponse = true;
                            watcher.Changed += (object sender, FileSystemEventArgs watcherEvent) =>
                            {
                                FileSystemEventReceived((FileSystemWatcher)sender, watcherEvent);
                            };
                            // On the file watcher a rename can also be a save:
                            // FileSystemEventReceived reports a rename away from a temporary or
                            // extension-less name as a modification.
                            if (!isFileOperation) { break; }
                            AddRenameEventIfRequired();
                            break;
                        case "renamed":
                            needsRenameResponse = true;
                            AddRenameEventIfRequired();                            
                            break;
                        case "deleted":
                            watcher.Deleted += (object sender, FileSystemEventArgs watcherEvent) =>
                            {
                                FileSystemEventReceived((FileSystemWatcher)sender, watcherEvent);
                            };
                            break;
                    }
                }
                return watcher;
            }
            catch (Exception e)
            {
                if(e is ArgumentException)
                {
                    throw new InvalidFileOrFolderException(e.Message);
                } else
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// The constructor only configures the watchers; no events are raised until this runs.
        /// </summary>
        public void StartObserving()
        {
            logger.Entry(className + ".StartObserving");
            if (fileWatcher != null)
            {
                fileWatcher.EnableRaisingEvents = true;
            }
            if (directoryWatcher != null)
            {
                directoryWatcher.EnableRaisingEvents = true;
            }
        }

        /// <summary>
        /// The set; callers read and change it while they hold lockObject, since the watchers raise
        /// events on several threads at once.
        /// </summary>
        private SortedSet<TriggerOutput> lockedOutput()
        {
            // Monitor locks are reentrant, so callers that already hold lockObject can call this
            // without deadlocking.
            lock (lockObject)
            {
                return _output;
            }
        }

        /// <summary>
        /// Does nothing when no events were gathered. The report and the clear happen under the lock,
        /// so an event that comes meanwhile waits for the next report.
        /// </summary>
        private void SendOutputData()
        {
            // The timer auto-repeats, so it is stopped first; otherwise it would keep firing every
            // interval.
            timer.Stop();
            lock (lockObject)
            {
                if(lockedOutput().Count() == 0) { return; }
                DesktopTriggerController.Controller.TriggerInitiated(this);
                lockedOutput().Clear();
            }
        }

        /// <summary>
        /// True when the pending set already holds a created entry for exactly this path.
        /// </summary>
        private bool outputHasPreviousCreatedEvent(string path)
        {
            lock (lockObject)
            {
                var filtered = lockedOutput().Where((item) => {
                    return item.path == path && item.created;
                });
                return filtered.ToList().Count() > 0;
            }
        }

        /// <summary>
        /// Treats a name as temporary when it starts with "~", has no extension, or ends in .tmp,
        /// .temp or .crdownload in any letter case; "~$a.docx", "README" and "b.TMP" all return
        /// true.
        /// </summary>
        private bool isTempFile(string name)
        {
            if (name.StartsWith("~")) { return true; }
            var extn = Path.GetExtension(name);
            if (extn.IsNullOrEmpty()) { return true; }
            extn = extn.ToLower();
            if (extn == ".tmp" || extn == ".temp" || extn == ".crdownload") { return true; }
            return false;
        }

        // This flags determine if we need to look for rename events after the file event is raised (i-e Created, modified).
        // This is required since delayed rename events comes much later after created/modified events causing switch/combine issues.
        private bool needsRenameResponse = false;
        private bool needsModifyResponse = false;


        /// <summary>
        /// Runs on watcher threads. It drops temp-file events from the file watcher, events on a
        /// path with a pending created entry, and events whose item kind does not match the
        /// watcher. It then restarts the timer and records the change.
        /// </summary>
        private void FileSystemEventReceived(FileSystemWatcher watcher, FileSystemEventArgs eventArgs)
        {
            var method = className + ".FileSystemEventReceived";
            logger.Info(className, method);
            var fileName = Path.GetFileName(eventArgs.FullPath);
            // The temp check applies only to the file watcher, so the folder watcher still records
            // a folder whose name starts with "~" or has no dot.
            if (watcher.Equals(fileWatcher) && isTempFile(fileName))
            {
                logger.Info(className, "Temp file excluded");
                return;
            }

            // Any later change to a path created in this batch is dropped, so a file created and
            // then deleted before the report is still reported as created.
            if (outputHasPreviousCreatedEvent(eventArgs.FullPath))
            {
                logger.Info(className, "Created already exist and ignoring " + eventArgs.ChangeType);
                return;
            }
            


            var extn = Path.GetExtension(eventArgs.FullPath);
            var isFile = false; var isFolder = false;
            // A folder that exists is a folder even with a dot in its name. Without an extension,
            // a deleted or renamed-away file fails File.Exists and is treated as a folder.
            if ((extn.IsNonNullNonEmpty() && !Directory.Exists(eventArgs.FullPath)) || File.Exists(eventArgs.FullPath))
            {
                isFile = true;
                // Each watcher keeps only its own kind of item, so one item is not recorded by
                // both.
                if (watcher.Equals(directoryWatcher)) { return; }
            }
            else
            {
                isFolder = true;
                if (watcher.Equals(fileWatcher)) { return; }
            }
            // The timer restarts even when the rename branch below returns without recording; it
            // then fires on an empty set and SendOutputData does nothing.
            timer.Stop();
            timer.Start(); // Restart 3 secs timer

            var output = new TriggerOutput();
            output.is_file = isFile;
            output.is_folder = isFolder;
            // Each case sets its flag and jumps to default, which fills in path and name and
            // stores the entry.
            switch(eventArgs.ChangeType)
            {
                case WatcherChangeTypes.Created:
                    output.created = true;
                    goto default;
                case WatcherChangeTypes.Deleted:
                    output.deleted = true;
                    goto default;
                case WatcherChangeTypes.Changed:
                    output.modified = true;
                    goto default;
                case WatcherChangeTypes.Renamed:
                    var renamedArgs = eventArgs as RenamedEventArgs;
                    // A file renamed away from a temporary or extension-less name is treated as a
                    // save. Pending entries for the old path are removed, and the new path is
                    // recorded as modified; for example, data.tmp renamed to data.csv. Folder
                    // renames and all other file renames count as renamed.
                    if (renamedArgs != null && isFile)
                    {
                        extn = Path.GetExtension(renamedArgs.OldName);
                        if (isTempFile(renamedArgs.OldName) || extn.IsNullOrEmpty())
                        {
                            lock (lockObject)
                            {
                                lockedOutput().RemoveWhere((iteration) => {
                                    return iteration.path == renamedArgs.OldFullPath;
                                });
                            }
                            output.modified = true;
                            // Kept only when some watcher was asked for "modified".
                            if (!needsModifyResponse) { return; }
                        } else
                        {
                            output.renamed = true;
                        }
                    } else
                    {
                        output.renamed = true;
                    }
                    // Kept only when "renamed" was requested; a plain rename seen only because
                    // "modified" subscribed to renames ends here.
                    if(output.renamed && !needsRenameResponse) { return; }
                    goto default;
                default:
                    output.path = eventArgs.FullPath;
                    output.name = fileName;
                    lock (lockObject)
                    {
                        var set = lockedOutput();
                        // A created entry replaces all pending entries for its path, so a delete
                        // followed by a re-create within one batch is reported as a single created
                        // entry.
                        if (output.created)
                        {
                            set.RemoveWhere((iteration) => {
                                return iteration.path == output.path;
                            });
                        }
                        set.Add(output);
                    }
                    break;
            }
        }

        /// <summary>
        /// Only stops event raising; a timer already running still fires, and the pending batch is
        /// still reported.
        /// </summary>
        public void StopObserving() 
        {
            logger.Entry(className + ".StopObserving");
            if (fileWatcher != null)
            {
                fileWatcher.EnableRaisingEvents = false;
            }
            if (directoryWatcher != null)
            {
                directoryWatcher.EnableRaisingEvents = false;
            }
        }
    }
}

using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace ZALLATRA
{
    /// <summary>
    /// Lets the user pick files or a folder with the system dialog during task configuration.
    /// The dialog runs on its own STA thread, so the caller returns at once; the result comes
    /// later through the callback, as (SysDialogResult, string) or (SysDialogResult, string[]).
    /// A dialog still open when the timeout passes is closed and reported as timed out.
    /// </summary>
    public class SystemDialog
    {
        private static RPALogger logger = RPALogger.GetLogger();
        static string className = "SystemDialog";

        private Thread dialogThread;

        public SystemDialog()
        {
        }

        /// <summary>
        /// Shows a file dialog when isFile is true, otherwise a folder dialog. title is the
        /// dialog's caption, by which CommonUtils.CloseBrowseDialog finds it to abort. filter is the
        /// file filter ("Name|*.ext;...|..."); null shows all files. The plural browse titles
        /// ("Browse for Files") allow choosing several files. timeout is in milliseconds.
        /// </summary>
        public void ChooseFileOrFolderDialog(Delegate callback, int timeout, bool isFile, string title, string filter)
        {
            string methodName = className + ".ChooseFileOrFolderDialog";
            logger.Entry(methodName);

            dialogThread = new Thread(() => ShowDialogAndCallBack(callback, timeout, isFile, title, filter));
            // Common dialogs need a single-threaded apartment.
            dialogThread.SetApartmentState(ApartmentState.STA);
            dialogThread.IsBackground = true;
            dialogThread.Start();
        }

        private void ShowDialogAndCallBack(Delegate callback, int timeout, bool isFile, string title, string filter)
        {
            string methodName = className + ".ShowDialogAndCallBack";
            logger.Entry(methodName);

            SysDialogResult state = SysDialogResult.cancelled;
            string[] selectedPaths = new string[0];
            bool timedOut = false;
            try
            {
                using (Form owner = CreateOwnerForm())
                using (CommonDialog dialog = CreateDialog(isFile, title, filter))
                using (System.Windows.Forms.Timer timeoutTimer = new System.Windows.Forms.Timer())
                {
                    // The timer ticks on this thread inside the dialog's message loop.
                    timeoutTimer.Interval = timeout > 0 ? timeout : AgentConstants.SIXTY_SECONDS;
                    timeoutTimer.Tick += (sender, e) =>
                    {
                        timeoutTimer.Stop();
                        timedOut = true;
                        logger.Info(methodName, "Dialog timed out after " + timeoutTimer.Interval + " ms.");
                        CloseDialog(isFile ? title : AgentConstants.BROWSE_FOLDER, title);
                    };
                    timeoutTimer.Start();
                    DialogResult result = dialog.ShowDialog(owner);
                    timeoutTimer.Stop();

                    if (timedOut)
                    {
                        state = SysDialogResult.timedOut;
                    }
                    else if (result == DialogResult.OK)
                    {
                        state = SysDialogResult.confirmed;
                        if (dialog is OpenFileDialog fileDialog)
                        {
                            selectedPaths = fileDialog.FileNames;
                        }
                        else
                        {
                            selectedPaths = new string[] { ((FolderBrowserDialog)dialog).SelectedPath };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
                state = timedOut ? SysDialogResult.timedOut : SysDialogResult.cancelled;
            }
            logger.Info(methodName, "Dialog result: " + state);
            InvokeCallback(callback, state, selectedPaths);
        }

        /// <summary>
        /// An invisible topmost owner, so the dialog opens in front of the browser from which the
        /// configuration was started.
        /// </summary>
        private Form CreateOwnerForm()
        {
            Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
            return new Form
            {
                TopMost = true,
                ShowInTaskbar = false,
                FormBorderStyle = FormBorderStyle.None,
                StartPosition = FormStartPosition.Manual,
                Size = new Size(1, 1),
                Location = new Point(workingArea.Left + workingArea.Width / 2, workingArea.Top + workingArea.Height / 2)
            };
        }

        private CommonDialog CreateDialog(bool isFile, string title, string filter)
        {
            if (isFile)
            {
                return new OpenFileDialog
                {
                    Title = title,
                    Filter = string.IsNullOrEmpty(filter) ? "All files|*.*" : filter,
                    Multiselect = title == UITextConstants.BROWSE_FILES,
                    CheckFileExists = true,
                    RestoreDirectory = true
                };
            }
            // The folder dialog's caption is always "Browse For Folder"; the title shows as its
            // description.
            return new FolderBrowserDialog
            {
                Description = title,
                ShowNewFolderButton = true
            };
        }

        /// <summary>
        /// Closes the open dialog. Where the dialog is a managed window (Mono), it is one of this
        /// thread's open forms; the native Windows dialog is found by caption and sent WM_CLOSE.
        /// </summary>
        private void CloseDialog(string caption, string title)
        {
            string methodName = className + ".CloseDialog";
            logger.Entry(methodName);
            try
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (!form.InvokeRequired && form.Visible && (form.Text == caption || form.Text == title))
                    {
                        form.Close();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            try
            {
                CommonUtils.CloseBrowseDialog(caption);
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        /// <summary>
        /// Hands the selection to the callback in the form its second parameter takes: every path
        /// for string[], the first path (or null) for string.
        /// </summary>
        private void InvokeCallback(Delegate callback, SysDialogResult state, string[] selectedPaths)
        {
            string methodName = className + ".InvokeCallback";
            logger.Entry(methodName);
            if (callback == null)
            {
                return;
            }
            try
            {
                var parameters = callback.Method.GetParameters();
                object pathArgument;
                if (parameters.Length > 1 && parameters[1].ParameterType == typeof(string[]))
                {
                    pathArgument = selectedPaths;
                }
                else
                {
                    pathArgument = selectedPaths.Length > 0 ? selectedPaths[0] : null;
                }
                callback.DynamicInvoke(state, pathArgument);
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                logger.Exception(methodName, ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }
    }
}

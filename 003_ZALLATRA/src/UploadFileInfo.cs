/*
 * Small holders: an uploaded file's field name, name and path, and settings for a help-tip dialog
 * with two button labels and actions. WindowWrapper exposes a raw window handle as an
 * IWin32Window, so it can be passed wherever WinForms expects an owner window.
 */
using Newtonsoft.Json;
using System;
using System.Windows.Forms;
using System.Media;
using WinFormsLib = System.Windows.Forms;

namespace ZALLATRA
{
   public class UploadFileInfo
    {
        public string fieldName { get; set; }
        public string name { get; set; }
        public string path { get; set; }
    }
    

    public class CustomHelpTipConfig
    {
        public string message;
        public string richTextMessage;
        public string leftButtonText;
        public string rightButtonText;
        public string title = "Evdeza RPA Agent - Info";
        public Action rightButtonAction;
        public Action leftButtonAction;
        public string linkUrl;
    }

    public class WindowWrapper : WinFormsLib.IWin32Window
    {
        private IntPtr _hwnd;

        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }

}

using System;
using System.Runtime.InteropServices;
using System.Windows.Automation;

namespace ZALLATRA
{
	/// <summary>
	/// Win32 helpers shared across the agent.
	/// </summary>
	class CommonUtils
	{
		private static string classname = nameof(CommonUtils);
		private static RPALogger logger = RPALogger.GetLogger();

		[DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, IntPtr lParam);

		/// <summary>
		/// Close the Browse dialog.
		/// 
		/// To abort the browse operation we need to get the browse window and 
		/// close the window. This could be a browse file or browse folder window.
		/// The window close is done with WM_CLOSE message.
		/// </summary>
		/// <param name="title">Title of the dialog to be closed</param>
		public static void CloseBrowseDialog(string title)
		{
			string methodName = classname + ".CloseBrowseDialog";
			logger.ComLogEntry(methodName);

			// "#32770" is the standard window class of Windows dialog boxes; the title narrows it
			// to the browse dialog.
			IntPtr hWnd = FindWindow("#32770", title);
			const int WM_CLOSE = 0x10;
			// If no window matches, FindWindow returns zero and the message goes to no window.
			SendMessage(hWnd, WM_CLOSE, 0, IntPtr.Zero);
		}
	}
}

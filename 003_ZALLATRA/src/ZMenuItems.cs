/*
 * Keeps one shared set of tray context-menu entries as public fields, each created with its
 * display text when the holder is built. The tray context attaches their Click handlers, adds them
 * to its menu in a fixed order, and toggles their Visible and Enabled flags, so only one entry of
 * each pair, such as connect and disconnect, shows at a time.
 */
using System.Windows.Forms;

namespace ZALLATRA
{
    public class ZMenuItems
    {
        public MenuItem connectMenuItem = new MenuItem("Connect");
        public MenuItem disconnectMenuItem = new MenuItem("Disconnect");
        /// <summary>
        /// The key combination is only part of the label text; nothing here binds a shortcut.
        /// </summary>
        public MenuItem pauseMenuItem = new MenuItem("Pause flow execution (Win + Alt + P)");
        public MenuItem resumeMenuItem = new MenuItem("Resume flow execution (Win + Alt + R)");
        public MenuItem setProxyMenuItem = new MenuItem("Set proxy");
        public MenuItem editProxyMenuItem = new MenuItem("Edit proxy");
        public MenuItem registerMenuItem = new MenuItem("Register agent");
        public MenuItem unregisterMenuItem = new MenuItem("Unregister agent");
        public MenuItem confFolderMenuItem = new MenuItem("Open Conf. Folder");
        public MenuItem preventLockMenuItem = new MenuItem("Prevent screen lock");
        public MenuItem enableLockMenuItem = new MenuItem("Enable screen lock");
        public MenuItem restartMenuItem = new MenuItem("Restart");
        public MenuItem exitMenuItem = new MenuItem("Exit");
        public MenuItem runAsElevate = new MenuItem("Run as administrator");
        public MenuItem runAsNonElevate = new MenuItem("Run as user");
    }
}

/*
 * Label text for the agent's menu items. Most labels come in opposite pairs, such as register and
 * unregister, connect and disconnect, and pause and resume.
 */
using System;

namespace ZALLATRA
{
    public struct MenuItemConstants
    {
        public const String REGISTER_AGENT = "Register agent";
        public const String UNREGISTER_AGENT = "Unregister agent";
        public const String CONNECT = "Connect";
        public const String DISCONNECT = "Disconnect";
        public const String SET_PROXY = "Set proxy";
        public const String EDIT_PROXY = "Edit proxy";
        public const String OPEN_CONF_FOLDER = "Open Conf. Folder";
        public const String PREVENT_SCREEN_LOCK = "Prevent screen lock";
        public const String ENABLE_SCREEN_LOCK = "Enable screen lock";
        public const String EXIT = "Exit";
        public const String ELEVATE_AGENT = "Run as administrator";
        public const String NORMAL_AGENT = "Run as user";
        public const String RESTART_AGENT = "Restart";
        /// <summary>
        /// The pause and resume shortcuts are written into the label text itself, so these strings
        /// must change whenever the key bindings change.
        /// </summary>
        public const String PAUSE = "Pause flow execution (Win + Alt + P)";
        public const String RESUME = "Resume flow execution (Win + Alt + R)";
    }
}

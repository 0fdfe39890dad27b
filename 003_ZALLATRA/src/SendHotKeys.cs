using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace ZALLATRA
{
    /// <summary>
    /// Sends a key with its modifiers (key, key_modifiers) to a Windows application.
    /// </summary>
    internal class SendHotKeys : ElementStepTask
    {
        readonly string className = "SendHotKeys";

        public override void ValidateRunServerContract()
        {
            string thisMethod = className + ".ValidateRunServerContract";
            logger.Entry(thisMethod);
            CommonServerContractValidation();
        }

        /// <summary>
        /// The key names KeyStrokeListener.KeyCodeFor knows without Shift, which a recorded key is
        /// written as.
        /// </summary>
        private static readonly string[] keyNames = "abcdefghijklmnopqrstuvwxyz0123456789".Select(c => c.ToString())
            .Concat(Enumerable.Range(1, 12).Select(i => "f" + i))
            .Concat(new[] { "escape", "enter", "tab", "capslock", "insert", "delete", "space", "arrowup", "arrowdown", "arrowleft", "arrowright", "printscreen", "home", "end", "pageup", "pagedown" })
            .ToArray();

        /// <summary>
        /// Virtual keys of the key_modifiers names.
        /// </summary>
        private static readonly Dictionary<string, byte> modifierKeys = new Dictionary<string, byte>() { { "ctrl", 0x11 }, { "shift", 0x10 }, { "alt", 0x12 }, { "win", 0x5B } };

        /// <summary>
        /// A shortcut key pressed while recording (recIn, a KeyStroke), for the app in front once
        /// a step on it was recorded.
        /// </summary>
        public override bool Record(ref object recOut, object recIn = null)
        {
            string thisMethod = className + ".Record";
            logger.Entry(thisMethod);
            string appIdOrPath = rpaCommand.appIdOrAppPath;
            if (!(recIn is KeyStroke) || appIdOrPath == null || !rpaCommand.IsAppInRecordedAppList(appIdOrPath))
            {
                return false;
            }
            KeyStroke keyStroke = (KeyStroke)recIn;
            string key = keyNames.FirstOrDefault(name => KeyStrokeListener.Listener.KeyCodeFor(name).Equals(Tuple.Create(keyStroke.KeyCode, false)));
            if (key == null)
            {
                return false;
            }
            bool isAppId = appIdOrPath.Contains("!");
            data = new RecordTaskData()
            {
                win_config = new WindowsConfig() { app_id = isAppId ? appIdOrPath : null, app_path = isAppId ? null : appIdOrPath, root_config = rpaCommand.lastRootWinConf },
                win_user_data = new UserData()
                {
                    key = key,
                    key_modifiers = new Dictionary<string, object>() { { "ctrl", keyStroke.CtrlPressed }, { "shift", keyStroke.ShiftPressed }, { "alt", keyStroke.AltPressed }, { "win", keyStroke.WinPressed } }
                }
            };
            return true;
        }

        /// <summary>
        /// Brings the app to the front and presses key with the key_modifiers set to true, repeat
        /// times (1 when absent), delay_bet milliseconds apart.
        /// </summary>
        public override void Run()
        {
            string thisMethod = className + ".Run";
            logger.Entry(thisMethod);
            UserData userData = runTaskData.rpa_config.win_user_data ?? new UserData();
            Tuple<KeyCode, bool> key = KeyStrokeListener.Listener.KeyCodeFor(userData.key ?? "");
            if (key.Item1 == KeyCode.None)
            {
                throw new InvalidDataException("Unknown key: " + userData.key);
            }
            List<byte> modifiers = modifierKeys.Where(modifier => userData.key_modifiers != null && userData.key_modifiers.TryGetValue(modifier.Key, out object value) && Convert.ToBoolean(value))
                .Select(modifier => modifier.Value).ToList();
            if (key.Item2 && !modifiers.Contains(modifierKeys["shift"]))
            {
                modifiers.Add(modifierKeys["shift"]);
            }
            int repeat = userData.repeat.IsNonNullNonEmpty() ? int.Parse(rpaCommand.ReplaceText(userData.repeat, 1)) : 1;
            int delay = userData.delay_bet.IsNonNullNonEmpty() ? int.Parse(rpaCommand.ReplaceText(userData.delay_bet, 1)) : 0;
            BringTheAppToFront();
            for (int i = 0; i < repeat; i++)
            {
                modifiers.ForEach(modifier => NativeUtils.keybd_event(modifier, 0, 0, 0));
                NativeUtils.keybd_event((byte)key.Item1, 0, 0, 0);
                NativeUtils.keybd_event((byte)key.Item1, 0, NativeUtils.KEYEVENTF_KEYUP, 0);
                Enumerable.Reverse(modifiers).ToList().ForEach(modifier => NativeUtils.keybd_event(modifier, 0, NativeUtils.KEYEVENTF_KEYUP, 0));
                Thread.Sleep(delay);
            }
        }
    }
}

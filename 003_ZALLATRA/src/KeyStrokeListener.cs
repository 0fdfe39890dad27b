/*
 * Maps keyboard input to registered callbacks through one shared keyboard hook. Callers describe a
 * key combination as a KeyStroke, optionally getting the key from a name with KeyCodeFor, and
 * attach an Action with ListenToKeyStroke. HookKeyStrokeApi installs the hook once, on the main
 * window's thread. Each hook callback turns the PressedKey into a KeyStroke, looks up its action
 * list in the shared dictionary, and runs the actions, which can also mark the key as blocked.
 * RemoveListenKeyStroke detaches single actions, and UnHookKeyStrokeApi drops every registration
 * and removes the hook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace ZALLATRA
{
    /// <summary>
    /// Used as a dictionary key, so lookups rely on the struct's default field-by-field equality,
    /// which includes AnyShortCut and CapsLockOn. From never sets those two, so a listen key with
    /// either one true never equals a keystroke built from a PressedKey; anyShortCut is only ever
    /// looked up by itself.
    /// </summary>
    public struct KeyStroke
    {
        public bool AnyShortCut { get; set; }
        public KeyCode KeyCode { get; set; }
        public bool CapsLockOn { get; set; }
        public bool ShiftPressed { get; set; }
        public bool CtrlPressed { get; set; }
        public bool AltPressed { get; set; }
        public bool WinPressed { get; set; }

        /// <summary>
        /// Compares the key code and the Shift, Alt, Win and Ctrl flags with a PressedKey; caps
        /// lock state is not part of the comparison.
        /// </summary>
        public bool IsEqual(PressedKey key)
        {
            if (this.KeyCode == key.KeyCode && ShiftPressed == key.ShiftPressed && AltPressed == key.AltPressed && WinPressed == key.WinPressed && CtrlPressed == key.CtrlPressed)
                return true;
            return false;
        }

        /// <summary>
        /// True when at least one modifier is held and the main key is not itself one of the listed
        /// modifier keys. Example: Ctrl held with KeyCode C gives true. Shift held with KeyCode
        /// LShiftKey gives false, and so does C with no modifier.
        /// </summary>
        public bool IsShortCutKey()
        {
            if ((CtrlPressed || AltPressed || WinPressed || ShiftPressed) && 
                ((KeyCode!= KeyCode.Control) && (KeyCode != KeyCode.Alt) && (KeyCode != KeyCode.LWin) && (KeyCode != KeyCode.RWin) && (KeyCode != KeyCode.LMenu) && (KeyCode != KeyCode.RMenu)
                && (KeyCode != KeyCode.LShiftKey) && (KeyCode != KeyCode.RShiftKey)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the key code and the four modifier flags; CapsLockOn and AnyShortCut stay false,
        /// which is why the result can equal a listen key registered without them.
        /// </summary>
        public static KeyStroke From(PressedKey key)
        {
            return new KeyStroke()
            {
                KeyCode = key.KeyCode,
                ShiftPressed = key.ShiftPressed,
                AltPressed = key.AltPressed,
                CtrlPressed = key.CtrlPressed,
                WinPressed = key.WinPressed,
            };
        }

        /// <summary>
        /// Passes Json.NET options that leave out null and default-valued members, so the logged
        /// text shows only the flags that are set and a non-default key code.
        /// </summary>
        public string Description()
        {
            return RPAUtils.Serialize(this, NullValueHandling.Ignore, DefaultValueHandling.Ignore);
        }
    }

    class KeyStrokeAction
    {
        public Action action;
        /// <summary>
        /// Written to the PressedKey's BlockExecution right after the action runs.
        /// </summary>
        public bool blockExe;
        /// <summary>
        /// Starts true; an entry with it false stays registered but the hook callback skips it.
        /// </summary>
        public bool invokeAction = true;
        public KeyStrokeAction() { }

    }
    class KeyStrokeListener
    {
        KeystrokeAPI keystrokeAPI = new KeystrokeAPI();
        /// <summary>
        /// Sentinel key: while any action is registered under it, the hook callback sends every
        /// keystroke to that list and ignores the per-key lists.
        /// </summary>
        public KeyStroke anyShortCut = new KeyStroke() { AnyShortCut = true };
        Dictionary<KeyStroke, List<KeyStrokeAction>> actionsDict = new Dictionary<KeyStroke, List<KeyStrokeAction>>();

        /// <summary>
        /// Key seen by the previous callback; a callback whose key equals it is dropped, and
        /// running any action sets it back to null.
        /// </summary>
        PressedKey lastPressedKey;
        bool keyStrokeListenerHooked;
        public PressedKey LastPressedKey { get => lastPressedKey; set => lastPressedKey = value; }

        /// <summary>
        /// Process-wide instance, so registrations made anywhere share one dictionary and one hook.
        /// </summary>
        public static KeyStrokeListener Listener = new KeyStrokeListener();

        static string className = "KeyStrokeListener";

        static RPALogger logger = RPALogger.GetLogger();

        /// <summary>
        /// Turns a key name into its KeyCode plus whether Shift is needed to type it. The name is
        /// lower-cased first, so "A" and "a" both give (A, false), and "F5" gives (F5, false).
        /// Shifted symbols reuse the unshifted key with true; for example, "?" gives (OemQuestion,
        /// true). Unknown names give (None, false), and a null name throws when ToLower is called.
        /// </summary>
        public Tuple<KeyCode, bool> KeyCodeFor(string key)
        {
            bool shiftPress = false;
            switch (key.ToLower())
            {
                case "a":
                    return Tuple.Create(KeyCode.A, shiftPress);
                case "b":
                    return Tuple.Create(KeyCode.B, shiftPress);
                case "c":
                    return Tuple.Create(KeyCode.C, shiftPress);
                case "d":
                    return Tuple.Create(KeyCode.D, shiftPress);
                case "e":
                    return Tuple.Create(KeyCode.E, shiftPress);
                case "f":
                    return Tuple.Create(KeyCode.F, shiftPress);
                case "g":
                    return Tuple.Create(KeyCode.G, shiftPress);
                case "h":
                    return Tuple.Create(KeyCode.H, shiftPress);
                case "i":
                    return Tuple.Create(KeyCode.I, shiftPress);
                case "j":
                    return Tuple.Create(KeyCode.J, shiftPress);
                case "k":
                    return Tuple.Create(KeyCode.K, shiftPress);
                case "l":
                    return Tuple.Create(KeyCode.L, shiftPress);
                case "m":
                    return Tuple.Create(KeyCode.M, shiftPress);
                case "n":
                    return Tuple.Create(KeyCode.N, shiftPress);
                case "o":
                    return Tuple.Create(KeyCode.O, shiftPress);
                case "p":
                    return Tuple.Create(KeyCode.P, shiftPress);
                case "q":
                    return Tuple.Create(KeyCode.Q, shiftPress);
                case "r":
                    return Tuple.Create(KeyCode.R, shiftPress);
                case "s":
                    return Tuple.Create(KeyCode.S, shiftPress);
                case "t":
                    return Tuple.Create(KeyCode.T, shiftPress);
                case "u":
                    return Tuple.Create(KeyCode.U, shiftPress);
                case "v":
                    return Tuple.Create(KeyCode.V, shiftPress);
                case "w":
                    return Tuple.Create(KeyCode.W, shiftPress);
                case "x":
                    return Tuple.Create(KeyCode.X, shiftPress);
                case "y":
                    return Tuple.Create(KeyCode.Y, shiftPress);
                case "z":
                    return Tuple.Create(KeyCode.Z, shiftPress);
                case "0":
                    return Tuple.Create(KeyCode.D0, shiftPress);
                case "1":
                    return Tuple.Create(KeyCode.D1, shiftPress);
                case "2":
                    return Tuple.Create(KeyCode.D2, shiftPress);
                case "3":
                    return Tuple.Create(KeyCode.D3, shiftPress);
                case "4":
                    return Tuple.Create(KeyCode.D4, shiftPress);
                case "5":
                    return Tuple.Create(KeyCode.D5, shiftPress);
                case "6":
                    return Tuple.Create(KeyCode.D6, shiftPress);
                case "7":
                    return Tuple.Create(KeyCode.D7, shiftPress);
                case "8":
                    return Tuple.Create(KeyCode.D8, shiftPress);
                case "9":
                    return Tuple.Create(KeyCode.D9, shiftPress);
                case "f1":
                    return Tuple.Create(KeyCode.F1, shiftPress);
                case "f2":
                    return Tuple.Create(KeyCode.F2, shiftPress);
                case "f3":
                    return Tuple.Create(KeyCode.F3, shiftPress);
                case "f4":
                    return Tuple.Create(KeyCode.F4, shiftPress);
                case "f5":
                    return Tuple.Create(KeyCode.F5, shiftPress);
                case "f6":
                    return Tuple.Create(KeyCode.F6, shiftPress);
                case "f7":
                    return Tuple.Create(KeyCode.F7, shiftPress);
                case "f8":
                    return Tuple.Create(KeyCode.F8, shiftPress);
                case "f9":
                    return Tuple.Create(KeyCode.F9, shiftPress);
                case "f10":
                    return Tuple.Create(KeyCode.F10, shiftPress);
                case "f11":
                    return Tuple.Create(KeyCode.F11, shiftPress);
                case "f12":
                    return Tuple.Create(KeyCode.F12, shiftPress);

                case "!":
                    return Tuple.Create(KeyCode.D1, !shiftPress);
                case "@":
                    return Tuple.Create(KeyCode.D2, !shiftPress);
                case "#":
                    return Tuple.Create(KeyCode.D3, !shiftPress);
                case "$":
                    return Tuple.Create(KeyCode.D4, !shiftPress);
                case "%":
                    return Tuple.Create(KeyCode.D5, !shiftPress);
                case "^":
                    return Tuple.Create(KeyCode.D6, !shiftPress);
                case "&":
                    return Tuple.Create(KeyCode.D7, !shiftPress);
                case "*":
                    return Tuple.Create(KeyCode.D8, !shiftPress);
                case "(":
                    return Tuple.Create(KeyCode.D9, !shiftPress);
                case ")":
                    return Tuple.Create(KeyCode.D0, !shiftPress);
                case "_":
                    return Tuple.Create(KeyCode.OemMinus, !shiftPress);
                case "-":
                    return Tuple.Create(KeyCode.OemMinus, shiftPress);
                case "+":
                    return Tuple.Create(KeyCode.Oemplus, !shiftPress);
                case "=":
                    return Tuple.Create(KeyCode.Oemplus, shiftPress);
                case "`":
                    return Tuple.Create(KeyCode.Oemtilde, shiftPress);
                case "~":
                    return Tuple.Create(KeyCode.Oemtilde, !shiftPress);
                case "[":
                    return Tuple.Create(KeyCode.OemOpenBrackets, shiftPress);
                case "{":
                    return Tuple.Create(KeyCode.OemOpenBrackets, !shiftPress);
                case "]":
                    return Tuple.Create(KeyCode.OemCloseBrackets, shiftPress);
                case "}":
                    return Tuple.Create(KeyCode.OemCloseBrackets, !shiftPress);
                case "\\":
                    return Tuple.Create(KeyCode.OemPipe, shiftPress);
                case "|":
                    return Tuple.Create(KeyCode.OemPipe, !shiftPress);
                case ";":
                    return Tuple.Create(KeyCode.OemSemicolon, shiftPress);
                case ":":
                    return Tuple.Create(KeyCode.OemSemicolon, !shiftPress);
                case "'":
                    return Tuple.Create(KeyCode.OemQuotes, shiftPress);
                case "\"":
                    return Tuple.Create(KeyCode.OemQuotes, !shiftPress);
                case ",":
                    return Tuple.Create(KeyCode.Oemcomma, shiftPress);
                case "<":
                    return Tuple.Create(KeyCode.Oemcomma, !shiftPress);
                case ".":
                    return Tuple.Create(KeyCode.OemPeriod, shiftPress);
                case ">":
                    return Tuple.Create(KeyCode.OemPeriod, !shiftPress);
                case "/":
                    return Tuple.Create(KeyCode.OemQuestion, shiftPress);
                case "?":
                    return Tuple.Create(KeyCode.OemQuestion, !shiftPress);
                case "escape":
                    return Tuple.Create(KeyCode.Escape, shiftPress);
                case "enter":
                    return Tuple.Create(KeyCode.Return, shiftPress);
                case "tab":
                    return Tuple.Create(KeyCode.Tab, shiftPress);
                case "capslock":
                    return Tuple.Create(KeyCode.Capital, shiftPress);
                case "insert":
                    return Tuple.Create(KeyCode.Insert, shiftPress);
                case "delete":
                    return Tuple.Create(KeyCode.Delete, shiftPress);
                case "space":
                    return Tuple.Create(KeyCode.Space, shiftPress);
                case "arrowup":
                    return Tuple.Create(KeyCode.Up, shiftPress);
                case "arrowdown":
                    return Tuple.Create(KeyCode.Down, shiftPress);
                case "arrowleft":
                    return Tuple.Create(KeyCode.Left, shiftPress);
                case "arrowright":
                    return Tuple.Create(KeyCode.Right, shiftPress);
                case "printscreen":
                    return Tuple.Create(KeyCode.Snapshot, shiftPress);
                case "home":
                    return Tuple.Create(KeyCode.Home, shiftPress);
                case "end":
                    return Tuple.Create(KeyCode.End, shiftPress);
                case "pageup":
                    return Tuple.Create(KeyCode.Prior, shiftPress);
                case "pagedown":
                    return Tuple.Create(KeyCode.Next, shiftPress);
                default:
                    return Tuple.Create(KeyCode.None, shiftPress);
            }
        }

        public void HookKeyStrokeApi()
        {
            string loggername = className + ".HookKeyStrokeApi";
            logger.Entry(loggername);
            // Guard flag so repeated calls install one hook only; UnHookKeyStrokeApi clears it
            // again.
            if (!keyStrokeListenerHooked)
            {
                keyStrokeListenerHooked = true;

                // Creating the hook inside Invoke on the main window places it on that window's
                // thread.
                ZTrayApplicationContext.appContext.zallatraWindow.Invoke(new Action(() => 
                {
                    keystrokeAPI.CreateKeyboardHook((pressedKey) =>
                    {
                        try
                        {
                            if (lastPressedKey?.IsEqual(pressedKey) ?? false)
                                return;

                            lastPressedKey = pressedKey;
                            var key = KeyStroke.From(pressedKey);
                            List<KeyStrokeAction> actionList = null;
                            // The sentinel list takes priority, and the list for the exact
                            // keystroke is fetched only when there is none. actionList stays null
                            // when neither exists.
                            if (!actionsDict.TryGetValue(anyShortCut, out actionList))
                            {
                                actionsDict.TryGetValue(key, out actionList);
                            }

                            if (actionList == null ||  actionList.Count == 0)
                            {
                                return;
                            }
                            logger.Info(className + ".ListenToKeyStroke", "Keystroke received : " + key.Description());

                            // The index loop re-reads Count on each pass, so an action that adds
                            // or removes listeners for this key does not raise a
                            // collection-modified exception.
                            for (int i = 0; i < actionList.Count; ++i)
                            {
                                var action = actionList[i];
                                if (action.invokeAction)
                                {
                                    action.action();
                                    // With several actions on one key, the last one invoked
                                    // decides whether the key is blocked.
                                    pressedKey.BlockExecution = action.blockExe;

                                    //To avoid acting again for consecutive hook calls for single keystroke
                                    lastPressedKey = null;
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            // Exceptions are logged and stay inside the callback, so a failing
                            // action does not propagate out of the hook.
                            logger.Exception(loggername, ex);
                        }
                    });
                }));
            }
        }

        /// <summary>
        /// Registers an action for a key combination and creates the list on first use. The same
        /// delegate, meaning the same method and target, is stored once only. A second registration
        /// is ignored, together with its toBlockExecution value. Registrations work whether they
        /// are made before or after the hook is installed.
        /// </summary>
        public void ListenToKeyStroke(KeyStroke listenKey, Action action, bool toBlockExecution)
        {
            string loggername = className + ".ListenToKeyStroke";
            logger.Entry(loggername);
            List<KeyStrokeAction> actionListner;
            if (!actionsDict.TryGetValue(listenKey, out actionListner))
            {
                actionListner = new List<KeyStrokeAction>();
                actionsDict.Add(listenKey, actionListner);
            }

            bool containItem = actionListner.Any(ac => ac.action == action);
            if (!containItem)
            {
                var keyAction = new KeyStrokeAction();
                keyAction.action = action;
                keyAction.blockExe = toBlockExecution;
                actionListner.Add(keyAction);
            }
        }

        /// <summary>
        /// Removes the first entry holding this delegate, and drops the key once its list is empty.
        /// This keeps every stored list non-empty, which the anyShortCut check in the hook callback
        /// relies on.
        /// </summary>
        public void RemoveListenKeyStroke(KeyStroke listenKey, Action action)
        {
            string loggername = className + ".RemoveListenKeyStroke";
            logger.Entry(loggername);
            List<KeyStrokeAction> actionListner;
            if(!actionsDict.TryGetValue(listenKey, out actionListner))
            {
                return;
            }
            for (int i = 0; i < actionListner.Count; ++i)
            {
                if (actionListner[i].action == action)
                {
                    actionListner.RemoveAt(i);
                    break;
                }
            }

            if (actionListner.Count == 0)
            {
                actionsDict.Remove(listenKey);
            }
        }

        /// <summary>
        /// Clears every registration before removing the hook, so actions must be registered again
        /// after the next HookKeyStrokeApi. When no hook is installed, the call does nothing and
        /// existing registrations are kept.
        /// </summary>
        public void UnHookKeyStrokeApi()
        {
            string loggername = className + ".UnHookKeyStrokeApi";
            logger.Entry(loggername);
            if (keyStrokeListenerHooked)
            {
                actionsDict.Clear();
                keystrokeAPI.Unhook();
                keyStrokeListenerHooked = false;
            }
        }
    }
}

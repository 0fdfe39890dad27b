/*
 * Presses one key on a located web element, optionally with Ctrl, Alt, Shift or Win held, and
 * repeats the press up to 100 times. Run finds the element, resolves the repeat count and focuses
 * the element by script. For each repetition it queues the modifier key-downs and the key on a
 * Selenium Actions chain and performs them, then performs a second chain that releases the
 * modifiers. Key names are lowercased and looked up in a static table of Selenium keys. Caps Lock
 * and Print Screen go through native keyboard events, and any other name is typed as text.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Interactions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Automation;

namespace ZALLATRA.WebAutomation
{
    class SendKeysOnWeb : WebAutomationTask
    {
        readonly string className = typeof(SendKeysOnWeb).Name;
        /// <summary>
        /// Lookups are case-sensitive against these lowercase names, which is why PressKey receives
        /// the lowercased key. Digit names map to numeric keypad keys, so "5" presses NumberPad5
        /// rather than the top-row digit.
        /// </summary>
        static Dictionary<string, Object> descriptions = new Dictionary<string, object>() { { "backspace", Keys.Backspace },{ "tab", Keys.Tab},{ "enter", Keys.Enter },{ "shift", Keys.Shift },{ "control", Keys.Control },
                { "alt",Keys.Alt},{ "escape",Keys.Escape },{ "space", Keys.Space },{ "pageup", Keys.PageUp },{ "pagedown", Keys.PageDown },{ "end", Keys.End },{ "home", Keys.Home },
                { "insert", Keys.Insert },{ "delete", Keys.Delete },{ "arrowup", Keys.ArrowUp },{ "arrowdown", Keys.ArrowDown },{ "arrowleft", Keys.ArrowLeft },{ "arrowright", Keys.ArrowRight },
                { "0", Keys.NumberPad0 },{ "1", Keys.NumberPad1},{ "2", Keys.NumberPad2 },{ "3", Keys.NumberPad3 },{ "4", Keys.NumberPad4 },{ "5", Keys.NumberPad5 },{ "6", Keys.NumberPad6 },
                { "7", Keys.NumberPad7},{ "8", Keys.NumberPad8 },{ "9", Keys.NumberPad9},{ "f1", Keys.F1 },{ "f2", Keys.F2 },{ "f3", Keys.F3 },{ "f4", Keys.F4 },{ "f5", Keys.F5 },
                { "f6", Keys.F6 },{ "f7", Keys.F7 },{ "f8", Keys.F8 },{ "f9", Keys.F9 },{ "f10", Keys.F10 },{ "f11", Keys.F11 },{ "f12", Keys.F12 } };
        public override bool checkAndThrowErrorForWebElementDisabled => false;
        public override bool checkAndThrowErrorForWebElementDisplayed => false;

        public override void Run()
        {
            string methodName = className + "." + nameof(Run);
            logger.Entry(methodName);
            Actions actions = new Actions(GetWebDriver());
            var keyModifiers = webUserData.key_modifiers;
            // wait_for_el is parsed as an unsigned integer, so a negative or non-numeric value
            // throws before any key is sent.
            webElement = FindElement(UInt32.Parse(rpaConfig.c_user_data.wait_for_el));
            if (webElement == null)
            {
                throw new System.Windows.Automation.ElementNotAvailableException("Element not found");
            }

            int repeat = 0;
            // A null repeat means one press. Otherwise the text first goes through ReplaceText, so
            // it may resolve to a number from a variable.
            if (webUserData.repeat != null)
            {
                string repeatValue = rpaCommand.ReplaceText(webUserData.repeat, 1);

                // Only a FormatException becomes an error. An OverflowException, for example from
                // "99999999999", is swallowed, repeat stays 0 and the loop below sends nothing.
                try
                {
                    repeat = Int32.Parse(repeatValue);
                }
                catch (Exception ex)
                {
                    if (ex is FormatException)
                    {
                        logger.Exception(methodName, ex);
                        throw new Exception("Number of Repetitions only allows integer values");
                    }
                }
            }
            else
            {
                repeat = 1;
            }
            // Only the upper bound is enforced: "150" throws here and "3" gives three presses,
            // while 0 or a negative count passes and the loop runs zero times.
            if (repeat > 100)
            {
                logger.Error(methodName, string.Format("Number of Repetitions only allows integer values from 1-{0}", 100));
                throw new Exception(string.Format("Number of Repetitions only allows integer values from 1-{0}", 100));
            }

            bool pressKey = true;
            ((IJavaScriptExecutor)GetWebDriver()).ExecuteScript("return arguments[0].focus();", new object[] { webElement });
            // Each pass performs two separate chains, press then release. pressKey is false only
            // for the release call and is set back to true for the next pass.
            for (int i = 0; i < repeat; i++)
            {
                // Native events for Caps Lock and Print Screen in PressKey fire at once, while
                // these queued modifier downs wait for Perform, so such keys are sent before the
                // modifiers go down.
                PressSpecialKeys(actions, pressKey, keyModifiers);
                PressKey(actions, webUserData.key.ToLower());
                // keyModifiers is replaced and not restored, so its order alternates: pass 1
                // presses in the given order, pass 2 in reverse.
                keyModifiers = ReverseDict(keyModifiers);
                actions.Build();
                actions.Perform();
                pressKey = false;
                PressSpecialKeys(actions, pressKey, keyModifiers);
                actions.Build();
                actions.Perform();
                System.Threading.Thread.Sleep(300);
                pressKey = true;
            }
        }

        /// <summary>
        /// Copies the pairs, reverses the copy and builds a new dictionary from it, so
        /// PressSpecialKeys walks the modifiers back to front. The caller's dictionary is not
        /// changed.
        /// </summary>
        private Dictionary<string, object> ReverseDict(Dictionary<string, object> keyModifiers)
        {
            var pairs = keyModifiers.ToList();
            pairs.Reverse();
            return pairs.ToDictionary(x => x.Key, x => x.Value);
        }
        private void PressKey(Actions actions, string key)
        {
            string methodName = className + "." + nameof(PressKey);
            logger.Entry(methodName);

            object value = OpenQA.Selenium.Keys.Null;
            if (descriptions.TryGetValue(key, out value))
            {
                actions.KeyDown(value.ToString());
                logger.Info(methodName, "Key Down : " + key);
                actions.KeyUp(value.ToString());
                logger.Info(methodName, "Key Up : " + key);
            }
            else if (key.Equals("capslock") || key.Equals("printscreen"))
            {
                // 0x14 and 0x2C are the Windows virtual-key codes for Caps Lock and Print Screen.
                // Flag 0x1 marks an extended key, and adding 0x2 turns the second call into a key
                // release.
                int k = key.Equals("capslock") ? 0x14 : 0x2C;
                NativeUtils.keybd_event((byte)k, 0, 0x1 | 0, 0);
                logger.Info(methodName, "Key Down : " + key);
                NativeUtils.keybd_event((byte)k, 0, 0x1 | 0x2, 0);
                logger.Info(methodName, "Key Up : " + key);
            }
            else
            {
                // Names not in the table are typed as given, not lowercased, so "A" types a
                // capital A and "abc" types three characters.
                actions.SendKeys(webUserData.key);
                logger.Info(methodName, "KeyPress : " + webUserData.key);
            }
        }

        /// <summary>
        /// Walks keyModifiers in enumeration order and queues a key-down when pressKey is true, or
        /// a key-up when it is false, for each entry whose value is true. Only "ctrl", "alt",
        /// "shift" and "win" act, with "win" mapped to Keys.Meta, and other names are skipped.
        /// Every value must be a boxed bool, otherwise the cast throws InvalidCastException.
        /// </summary>
        private void PressSpecialKeys(Actions actions, bool pressKey, Dictionary<string, object> keyModifiers, bool isSpecialChar = true)
        {
            string methodName = className + "." + nameof(PressSpecialKeys);
            logger.Entry(methodName);
            string keyValue = "";
            if (pressKey)
            {
                keyValue = "Key Down";
            }
            else
            {
                keyValue = "Key Up";
            }
            foreach (KeyValuePair<string, object> entry in keyModifiers)
            {
                bool enableModifier = (bool)keyModifiers[entry.Key];

                if (enableModifier)
                {
                    switch (entry.Key)
                    {
                        case "ctrl":
                            if (pressKey)
                            {
                                actions.KeyDown(Keys.Control);
                                logger.Info(methodName, (keyValue + " : " + entry.Key));
                            }
                            else
                            {
                                actions.KeyUp(Keys.Control);
                                logger.Info(methodName, (keyValue + " : " + entry.Key));
                            }
                            break;
                        case "alt":
                            if (pressKey)
                            {
                                actions.KeyDown(Keys.Alt);
                                logger.Info(methodName, (keyValue + " : " + entry.Key));
                            }
                            else
                            {
                                actions.KeyUp(Keys.Alt);
                                logger.Info(methodName, (keyValue + " : " + entry.Key));
                            }
                            break;
                        case "shift":
                            if (pressKey)
                            {
                                actions.KeyDown(Keys.Shift);
                                logger.Info(methodName, (keyValue + " : " + entry.Key));
                            }
                            else
                            {
                                actions.KeyUp(Keys.Shift);
                                logger.Info(methodName, (keyValue + " : " + entry.Key));
                            }
                            break;
                        case "win":
                            if (pressKey)
                            {
                                actions.KeyDown(Keys.Meta);
                                logger.Info(methodName, (keyValue + " : " + entry.Key));
                            }
                            else
                            {
                                actions.KeyUp(Keys.Meta);
                                logger.Info(methodName, (keyValue + " : " + entry.Key));
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The key name and repeat are not checked here; Run treats a null repeat as one press.
        /// </summary>
        public override void ValidateRunServerContract()
        {
            string methodName = className + "." + nameof(ValidateRunServerContract);
            logger.Entry(methodName);

            if (runTaskData?.rpa_config?.web_user_data?.locators_list == null ||
                rpaConfig?.c_user_data?.wait_for_el == null ||
                webUserData.key_modifiers == null
                )
            {
                throw new InvalidServerContractException("Invalid Server Contract");
            }
        }
    }
}

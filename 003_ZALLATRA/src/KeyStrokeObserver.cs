/*
 * Registers one hot-key combination with the shared KeyStrokeListener and tells
 * DesktopTriggerController each time it is pressed. The constructor turns the trigger data into a
 * KeyStroke. StartObserving registers a callback once, and StopObserving unregisters that same
 * delegate.
 */
using System;

namespace ZALLATRA
{
    public class KeyStrokeObserver : IKeyStrokeObserver, IDesktopTriggerObserver
    {
        private static string className = "KeyStrokeObserver";
        private static RPALogger logger = RPALogger.GetLogger();

        private KeyStroke _listenKey;
        public KeyStroke ListenKey
        {
            get
            {
                return _listenKey;
            }
        }
        public bool BlockExecution
        {
            get
            {
                // Read from the trigger data on each access and passed to the listener at
                // registration.
                return _triggerData.hotkey.block_hotkey;
            }
        }
        private TriggerData _triggerData;
        public TriggerData TriggerData
        {
            get
            {
                return _triggerData;
            }
        }
        /// <summary>
        /// This observer has no debug text and no output data, so this getter and output both
        /// return null.
        /// </summary>
        public System.Collections.Generic.List<RTFElement> DebugAlertRTFElements
        {
            get
            {
                return null;
            }
        }
        public object output
        {
            get
            {
                return null;
            }
        }
        private bool _isObserving;
        private Action action;

        public KeyStrokeObserver(TriggerData data)
        {
            _triggerData = data;
            HotkeyTriggerData hotkeyModel = _triggerData.hotkey;
            if (hotkeyModel == null) { throw new InvalidServerContractException("Hotkey trigger data is empty"); }
            // KeyCodeFor returns the key code and whether the key needs shift; when it does, shift
            // is set even if the configured modifiers leave it off.
            Tuple<KeyCode, bool> tuple = KeyStrokeListener.Listener.KeyCodeFor(hotkeyModel.key);
            var shiftPressed = hotkeyModel.key_modifiers.shift;
            if (tuple.Item2) { shiftPressed = true; }
            _listenKey = new KeyStroke()
            {
                CtrlPressed = hotkeyModel.key_modifiers.ctrl,
                ShiftPressed = shiftPressed,
                AltPressed = hotkeyModel.key_modifiers.alt,
                WinPressed = hotkeyModel.key_modifiers.win,
                KeyCode = tuple.Item1       
            };
        }
        public void StartObserving()
        {
            logger.Entry(className + ".StartObserving");
            // Prevents registering a second callback for the same key.
            if (_isObserving)
            {
                logger.Info(className + ".StartObserving", "Already observing");
                return;
            }
            // The delegate is kept so StopObserving can hand the listener the same instance it
            // registered.
            action = new Action(() => { KeyStrokeReceived(ListenKey); });
            KeyStrokeListener.Listener.ListenToKeyStroke(ListenKey, action, BlockExecution);
            _isObserving = true;
        }

        public void KeyStrokeReceived(KeyStroke key)
        {
            logger.Info(className, "KeyStrokeReceived");
            DesktopTriggerController.Controller.TriggerInitiated(this);
        }
        /// <summary>
        /// Does not check _isObserving; if called before StartObserving, it passes a null action.
        /// </summary>
        public void StopObserving()
        {
            logger.Entry(className + ".StopObserving");
            KeyStrokeListener.Listener.RemoveListenKeyStroke(ListenKey, action);
            _isObserving = false;
        }
    }
}

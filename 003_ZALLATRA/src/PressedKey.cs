namespace ZALLATRA
{
    /// <summary>
    /// One key-down reported by the keyboard hook, with the modifiers held at that moment. The
    /// listener sets BlockExecution to keep the key from reaching other programs.
    /// </summary>
    public class PressedKey
    {
        public KeyCode KeyCode { get; set; }
        public bool ShiftPressed { get; set; }
        public bool CtrlPressed { get; set; }
        public bool AltPressed { get; set; }
        public bool WinPressed { get; set; }
        public bool BlockExecution { get; set; }

        /// <summary>
        /// Same key and same modifiers; BlockExecution is not compared.
        /// </summary>
        public bool IsEqual(PressedKey key)
        {
            if (key != null && KeyCode == key.KeyCode && ShiftPressed == key.ShiftPressed && CtrlPressed == key.CtrlPressed && AltPressed == key.AltPressed && WinPressed == key.WinPressed)
                return true;
            return false;
        }
    }
}

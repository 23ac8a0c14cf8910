using System;

namespace SyteLix.NetTerminal
{
    public delegate void KeyChangedEventHandler(object sender, TerminalButtonEventArgs args);

    /// <summary>
    /// Used as flags: each version has its own bit, so both may be set.
    /// </summary>
    [Flags]
    public enum TerminalVarioProgVersion
    {
        NONE = 0,

        TASTEN_12 = 1,

        TASTEN_15 = 2
    }

    /// <summary>
    /// Describes the names of the button on the net terminal
    /// </summary>
    public enum TerminalButtonName
    {
        /// <summary>
        /// UNDEFINED is -1 and no value is 0, so a default value is not a named button.
        /// </summary>
        UNDEFINED = -1,

        BUTTON_01 = 1,

        BUTTON_02 = 2,

        BUTTON_03 = 3,

        BUTTON_04 = 4,

        BUTTON_05 = 5,

        BUTTON_06 = 6,

        BUTTON_07 = 7,

        BUTTON_08 = 8,

        BUTTON_09 = 9,

        BUTTON_0A = 10,

        BUTTON_0B = 11,

        BUTTON_0C = 12,

        BUTTON_0D = 13,

        BUTTON_0E = 14,

        BUTTON_0F = 15,

        /// <summary>
        /// UPDATE follows the buttons as 16.
        /// </summary>
        UPDATE = 16,

        // The twelve-key keypad, key by key.
        F1 = BUTTON_01,
        F2 = BUTTON_02,
        F3 = BUTTON_03,
        UP = BUTTON_04,
        ESC = BUTTON_05,
        C = BUTTON_06,
        DOWN = BUTTON_07,
        ENTER = BUTTON_08,
        LEFT = BUTTON_09,
        MULTIPLY = BUTTON_0A,
        RIGHT = BUTTON_0B,

        // The multilyser keypad, key by key.
        PLUS = BUTTON_01,
        MINUS = BUTTON_02,
        PLUS_MINUS = BUTTON_03,
        POSITIVE = BUTTON_04,
        ZERO = BUTTON_05,
        NEGATIVE = BUTTON_06,
        RED = BUTTON_07,
        GREEN = BUTTON_08,
        BLUE = BUTTON_09,
        CLEAR = BUTTON_0A,
        SELECT = BUTTON_0B,
        ESCAPE = BUTTON_0C,

        // KeyboardToClient's answer for a PC key that no keypad has.
        RadioButton = BUTTON_0D
    }

    /// <summary>
    /// Describes the names of the button states on the net terminal
    /// </summary>
    public enum TerminalButtonState
    {
        /// <summary>
        /// PRESSED is 0 and so is the default value.
        /// </summary>
        PRESSED = 0,

        RELEASED = 1
    }
}

/*
 * Maps keys and typed characters from a twelve-key keyboard to terminal button names.
 * ProcessKeystroke and ProcessTextInput each write ButtonName into the event args that the caller
 * passes by reference. Each returns true when the input has a mapping, and false with the args
 * left unchanged when it does not.
 */
using System;
using System.Timers;
using System.Windows.Input;
using CyneVan.Keyboards;
using SyteLix.NetTerminal;

namespace CyneVan.ViewModels
{
    /// <summary>
    /// Translating the keyboard events of a VarioDisplay-keyboard in a NetTerminal-event.
    /// </summary>
    public class KeyboardVarioViewModel : KeyboardBaseViewModel
    {
        public KeyboardVarioViewModel()
        {
        }

        /// <summary>
        /// The client and the feeder Guid are passed unchanged to the base class.
        /// </summary>
        public KeyboardVarioViewModel(ITerminalClient client, Guid feederGuid) : base(client, feederGuid)
        {
        }

        public override KeyboardType KeyboardType { get { return KeyboardType.TWELVE_KEYS; } }
        
        internal override Boolean ProcessKeystroke(Key pressedKey, ref TerminalButtonEventArgs buttonEventArgs)
        {
            switch (pressedKey)
            {
                case Key.I:
                case Key.F1:
                    buttonEventArgs.ButtonName = TerminalButtonName.F1;
                    break;
                case Key.F2:
                    buttonEventArgs.ButtonName = TerminalButtonName.F2;
                    break;
                case Key.F3:
                    buttonEventArgs.ButtonName = TerminalButtonName.F3;
                    break;
                case Key.Up:
                    buttonEventArgs.ButtonName = TerminalButtonName.UP;
                    break;
                case Key.Escape:
                    buttonEventArgs.ButtonName = TerminalButtonName.ESC;
                    break;
                case Key.C:
                    buttonEventArgs.ButtonName = TerminalButtonName.C;
                    break;
                case Key.Down:
                    buttonEventArgs.ButtonName = TerminalButtonName.DOWN;
                    break;
                case Key.Return:
                    buttonEventArgs.ButtonName = TerminalButtonName.ENTER;
                    break;
                case Key.Left:
                    buttonEventArgs.ButtonName = TerminalButtonName.LEFT;
                    break;
                case Key.Multiply:
                    buttonEventArgs.ButtonName = TerminalButtonName.MULTIPLY;
                    break;
                case Key.Right:
                    buttonEventArgs.ButtonName = TerminalButtonName.RIGHT;
                    break;
                // Any key not listed returns false without touching ButtonName.
                default:
                    return false;
            }

            return true;
        }

        internal override Boolean ProcessTextInput(String pressedChar, ref TerminalButtonEventArgs buttonEventArgs)
        {
            // The whole string is matched, so an empty string or a multi-character string such as
            // "<<" falls to the default case and returns false.
            switch (pressedChar)
            {
                // The characters "<", "*" and ">" give the same buttons as the Left, Multiply and
                // Right keys in ProcessKeystroke.
                case "<":
                    buttonEventArgs.ButtonName = TerminalButtonName.LEFT;
                    break;
                case "*":
                    buttonEventArgs.ButtonName = TerminalButtonName.MULTIPLY;
                    break;
                case ">":
                    buttonEventArgs.ButtonName = TerminalButtonName.RIGHT;
                    break;
                default:
                    return false;
            }

            return true;
        }
    }
}

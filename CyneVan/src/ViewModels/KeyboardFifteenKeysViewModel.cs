using System;
using System.Windows.Input;
using CyneVan.Keyboards;
using SyteLix.NetTerminal;

namespace CyneVan.ViewModels
{
    /// <summary>
    /// The keypad of a fifteen-key handheld: its fifteen buttons, and the PC keys that the terminal
    /// names for it (Up, Down, Escape and Return).
    /// </summary>
    public class KeyboardFifteenKeysViewModel : KeyboardBaseViewModel
    {
        public KeyboardFifteenKeysViewModel(ITerminalClient client, Guid feederGuid) : base(client, feederGuid)
        {
        }

        public override KeyboardType KeyboardType
        {
            get { return KeyboardType.FIFTEEN_KEYS; }
        }

        internal override bool ProcessKeystroke(Key pressedKey, ref TerminalButtonEventArgs buttonEventArgs)
        {
            switch (pressedKey)
            {
                case Key.Up:
                case Key.Down:
                case Key.Escape:
                case Key.Return:
                    buttonEventArgs.ButtonName = Logic.KeyboardToClient.TerminalButtonName(pressedKey, KeyboardType);
                    return true;
                default:
                    return false;
            }
        }

        internal override bool ProcessTextInput(String pressedChar, ref TerminalButtonEventArgs buttonEventArgs)
        {
            return false;
        }
    }
}

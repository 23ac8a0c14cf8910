using System.Windows.Input;
using Telerik.Windows.Controls;
using SyteLix.NetTerminal;
using CyneVan.Keyboards;
using CyneVan.DataModel;

namespace CyneVan.Logic
{
    /// <summary>
    /// Provides a communication instance for a client terminal to send buttons
    /// </summary>
    public class KeyboardToClient
    {
        private   ITerminalClient terminalClient;

        /// <summary>
        /// Provides a constructor for an keyboard to a specific client terminal instance.
        /// </summary>
        public KeyboardToClient(ITerminalClient client)
        {
            terminalClient = client;
        }

        /// <summary>
        /// Forwards the button event unchanged to the wrapped terminal client.
        /// </summary>
        public void TransferButton(object sender, TerminalButtonEventArgs buttonEventArgs)
        {
            terminalClient.SetButton(sender, buttonEventArgs);
        }

        /// <summary>
        /// Translates a WPF keyboard key into a NetTerminalButton for the keyboard type.
        /// </summary>
        /// <returns>TerminalButtonName</returns>
        public static TerminalButtonName TerminalButtonName(Key key, KeyboardType keyboardType)
        {
            switch (key)
            {
                case Key.Up:
                    switch (keyboardType)
                    {
                        case KeyboardType.FIFTEEN_KEYS: return SyteLix.NetTerminal.TerminalButtonName.UP;
                        case KeyboardType.TWELVE_KEYS: return SyteLix.NetTerminal.TerminalButtonName.UP;
                        case KeyboardType.MULTILYSER: return SyteLix.NetTerminal.TerminalButtonName.GREEN;
                        default: return SyteLix.NetTerminal.TerminalButtonName.RadioButton;
                    }
                case Key.Down:
                    switch (keyboardType)
                    {
                        case KeyboardType.FIFTEEN_KEYS: return SyteLix.NetTerminal.TerminalButtonName.DOWN;
                        case KeyboardType.TWELVE_KEYS: return SyteLix.NetTerminal.TerminalButtonName.DOWN;
                        case KeyboardType.MULTILYSER: return SyteLix.NetTerminal.TerminalButtonName.CLEAR;
                        default: return SyteLix.NetTerminal.TerminalButtonName.RadioButton;
                    }
                case Key.Escape:
                    switch (keyboardType)
                    {
                        // Fifteen-key and multilyser keypads share ESCAPE; the twelve-key keypad
                        // uses ESC instead.
                        case KeyboardType.FIFTEEN_KEYS:
                        case KeyboardType.MULTILYSER: return SyteLix.NetTerminal.TerminalButtonName.ESCAPE;
                        case KeyboardType.TWELVE_KEYS: return SyteLix.NetTerminal.TerminalButtonName.ESC;
                        default: return SyteLix.NetTerminal.TerminalButtonName.RadioButton;
                    }
                case Key.Return:
                    switch (keyboardType)
                    {
                        // Return is the key that opens the selected menu item.
                        case KeyboardType.FIFTEEN_KEYS:
                        case KeyboardType.TWELVE_KEYS: return SyteLix.NetTerminal.TerminalButtonName.ENTER;
                        case KeyboardType.MULTILYSER: return SyteLix.NetTerminal.TerminalButtonName.SELECT;
                        default: return SyteLix.NetTerminal.TerminalButtonName.RadioButton;
                    }
                default:
                    return SyteLix.NetTerminal.TerminalButtonName.RadioButton;
            }
        }
    }
}

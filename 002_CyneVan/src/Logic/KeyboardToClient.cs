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
                        case KeyboardType.FIFTEEN_KEYS: return SyteLix.NetTerminal.TerminalButtonName.Up;
                        case KeyboardType.TWELVE_KEYS: return SyteLix.NetTerminal.TerminalButtonName.IO;
                        case KeyboardType.MULTILYSER: return SyteLix.NetTerminal.TerminalButtonName.GREEN;
                        default: return SyteLix.NetTerminal.TerminalButtonName.RadioButton;
                    }
                case Key.Down:
                    switch (keyboardType)
                    {
                        case KeyboardType.FIFTEEN_KEYS: return SyteLix.NetTerminal.TerminalButtonName.Down;
                        case KeyboardType.TWELVE_KEYS: return SyteLix.NetTerminal.TerminalButtonName.Call;
                        case KeyboardType.MULTILYSER: return SyteLix.NetTerminal.TerminalButtonName.CLEAR;
                        default: return SyteLix.NetTerminal.TerminalButtonName.RadioButton;
                    }
                case Key.Escape:
                    switch (keyboardType)
                    {
                        // Fifteen-key and multilyser keypads share Escape; the twelve-key keypad
                        // uses Func2 instead.
                        case KeyboardType.FIFTEEN_KEYS:
                        case KeyboardType.MULTILYSER: return SyteLix.NetTerminal.TerminalButtonName.Escape;
                        case KeyboardType.TWELVE_KEYS: return SyteLix.NetTerminal.TerminalButtonName.Func2;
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

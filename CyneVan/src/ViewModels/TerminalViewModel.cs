using System.Drawing;
using System;
using System.Windows.Input;
using Cinch;
using CyneVan.DataModel;
using CyneVan.Keyboards;
using CyneVan.ViewModels.Display;
using SyteLix.NetTerminal;

namespace CyneVan.ViewModels
{
    /// <summary>
    /// Joins a feeder's tab to its handheld: the SyteLix display for the feeder's Guid and CAN
    /// address on the gateway's client, the screen that shows it, and the keypad that fits the
    /// handheld's keyboard type.
    /// </summary>
    public class TerminalViewModel : ViewModelBase
    {
        private readonly TerminalClient client;
        private readonly TerminalDisplay display;
        private KeyboardBaseViewModel keyboard;

        public TerminalViewModel(TerminalClient client, Feeder feeder, int numberOfRows, int numberOfColumns)
        {
            this.client = client;
            display = new TerminalDisplay(feeder.Guid, feeder.Handheld.CanAddress, Color.Black, Color.FromArgb(0xC8, 0xD8, 0xB0), (int)feeder.Handheld.KeyboardType);
            client.AddDisplay(display);
            Screen = new ScreenOfDisplayViewModel(numberOfRows, numberOfColumns, client, display, feeder);
            Feeder = feeder;
            SetKeyboard(feeder.Handheld.KeyboardType);
            Mediator.Instance.Register(this);
        }

        public Feeder Feeder { get; private set; }

        public ScreenOfDisplayViewModel Screen { get; private set; }

        public KeyboardType KeyboardType { get; set; }

        /// <summary>
        /// The keypad of the handheld; null while the keyboard type is undefined.
        /// </summary>
        public KeyboardBaseViewModel Keyboard
        {
            get { return keyboard; }
            private set
            {
                keyboard = value;
                NotifyPropertyChanged("Keyboard");
            }
        }

        /// <summary>
        /// Shows the keypad of the given type and tells the display which keyboard the handheld has.
        /// </summary>
        public void SetKeyboard(KeyboardType keyboardType)
        {
            KeyboardType = keyboardType;
            display.AktKeyboardType = (int)keyboardType;
            switch (keyboardType)
            {
                case KeyboardType.TWELVE_KEYS:
                    Keyboard = new KeyboardVarioViewModel(client, Feeder.Guid);
                    break;
                case KeyboardType.MULTILYSER:
                    Keyboard = new KeyboardMultilyserViewModel(client, Feeder.Guid);
                    break;
                case KeyboardType.FIFTEEN_KEYS:
                    Keyboard = new KeyboardFifteenKeysViewModel(client, Feeder.Guid);
                    break;
                default:
                    Keyboard = null;
                    break;
            }
        }

        /// <summary>
        /// Moves the display to the handheld at another CAN address and asks that one for its screen.
        /// </summary>
        public void SetCanAddress(int canAddress)
        {
            display.TerminalAddress = canAddress;
            RefreshDisplay();
        }

        /// <summary>
        /// Receives the keys that this terminal's screen asks for and sends them through the keypad.
        /// </summary>
        [MediatorMessageSink("SendKeyStroke")]
        private void SendKeyStroke(Tuple<Key, TerminalButtonState, ScreenOfDisplayViewModel> keystroke)
        {
            if (keystroke.Item3 == Screen && Keyboard != null)
            {
                Keyboard.ExecuteKeystroke(keystroke.Item1, keystroke.Item2);
            }
        }

        /// <summary>
        /// Asks the handheld to send its whole screen again.
        /// </summary>
        public void RefreshDisplay()
        {
            client.RefreshTerminal(display);
        }
    }
}

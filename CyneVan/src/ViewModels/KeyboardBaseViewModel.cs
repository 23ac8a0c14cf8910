/*
 * Turns input on a feeder's on-screen keypad into terminal button events tagged with that feeder's
 * Guid. Every event goes out through KeyboardToClient. Mouse commands send a press and a release
 * separately. Typed keys and characters are passed to ProcessKeystroke or ProcessTextInput, which
 * a subclass implements to set the button name and report whether the input was mapped.
 * KeyboardMultilyserViewModel is one such subclass, mapping digits, numpad, function and arrow
 * keys and a few characters onto its buttons.
 */
using System;
using Cinch;
using SyteLix.NetTerminal;
using System.Windows.Input;
using System.Windows;
using CyneVan.Logic;
using System.Net;

namespace CyneVan.ViewModels
{
    public abstract class KeyboardBaseViewModel : ViewModelBase
    {
        /// <summary>
        /// Stamped as GuidTerminal on every event, so the receiver can tell which feeder's keypad
        /// sent it.
        /// </summary>
        private Guid feederGuid;

        /// <summary>
        /// Without arguments, a TerminalClient is created for a fixed endpoint on port 30000, and a
        /// fresh Guid is used, so this instance shares its feeder identity with no other.
        /// </summary>
        protected KeyboardBaseViewModel()
            : this(new TerminalClient(IPAddress.Parse("192.168.1.1"), 30000), Guid.NewGuid())
        {
            
        }

        protected KeyboardBaseViewModel(ITerminalClient client, Guid feederGuid)
        {
            this.feederGuid = feederGuid;
            this.KeyboardToClient = new KeyboardToClient(client);

            // Down and up are separate commands, so a button held with the mouse stays pressed on
            // the terminal until it is released.
            ButtonMouseDownCommand = new SimpleCommand<object, TerminalButtonName>(
            delegate(TerminalButtonName commandParameter)
            {
                this.ProcessMouseEvent(commandParameter, TerminalButtonState.PRESSED);
            }
            );

            ButtonMouseUpCommand = new SimpleCommand<object, TerminalButtonName>(
            delegate(TerminalButtonName commandParameter)
            {
                this.ProcessMouseEvent(commandParameter, TerminalButtonState.RELEASED);
            }
            );
            
   
        }

    #region Properties
        public KeyboardToClient KeyboardToClient
        {
            get;
            set;
        }

        public SimpleCommand<object, TerminalButtonName> ButtonMouseDownCommand
        {
            get;
            private set;
        }

        public SimpleCommand<object, TerminalButtonName> ButtonMouseUpCommand
        {
            get;
            private set;
        }

        public abstract Keyboards.KeyboardType KeyboardType
        {
            get;
        }
        #endregion

    #region Public Methods
        /// <summary>
        /// Sends a key or character typed on the PC as a press and release of the terminal button
        /// that this keypad maps it to. The parameter carries the KeyEventArgs or the
        /// TextCompositionEventArgs of the typed input.
        /// </summary>
        public virtual void ExecuteKeyPressedCommand(object commandParameter)
        {
            // Only the Guid is set here. ButtonName is filled in by the mapping method through the
            // ref parameter.
            var buttonEventArgs = new TerminalButtonEventArgs { GuidTerminal = feederGuid };
            EventArgs input = ((EventToCommandArgs)commandParameter).EventArgs;
            // Any input that is not a KeyEventArgs is cast to TextCompositionEventArgs, so the
            // command must only be bound to key or text-input events.
            bool mapped = input is KeyEventArgs keyEventArgs
                ? ProcessKeystroke(keyEventArgs.Key, ref buttonEventArgs)
                : ProcessTextInput(((TextCompositionEventArgs)input).Text, ref buttonEventArgs);
            if (mapped)
            {
                // A mapped key goes no further: the numpad's Multiply is not sent again as the
                // text "*", and arrow keys do not switch the feeder tabs.
                ((RoutedEventArgs)input).Handled = true;
                // A typed key is a tap: PRESSED and RELEASED are sent back to back. Only the
                // mapped ButtonName is reused, because ProcessMouseEvent builds new args.
                this.ProcessMouseEvent(buttonEventArgs.ButtonName, TerminalButtonState.PRESSED);
                this.ProcessMouseEvent(buttonEventArgs.ButtonName, TerminalButtonState.RELEASED);
            }
        }

        /// <summary>
        /// Sends a key that the screen asks for, such as Up, Down or Return when the mouse picks a
        /// menu row, as this keypad maps it.
        /// </summary>
        public void ExecuteKeystroke(Key key, TerminalButtonState buttonState)
        {
            // Unlike ExecuteKeyPressedCommand, this sends only the given state, so the caller must
            // send both the PRESSED and the RELEASED event.
            var buttonEventArgs = new TerminalButtonEventArgs { GuidTerminal = feederGuid };
            if (ProcessKeystroke(key, ref buttonEventArgs))
            {
                this.ProcessMouseEvent(buttonEventArgs.ButtonName, buttonState);
            }
        }

    #endregion

    #region Inernal Methods

        /// <summary>
        /// Implementations return true after setting ButtonName, or false for an unmapped input, in
        /// which case nothing is sent.
        /// </summary>
        internal abstract bool  ProcessKeystroke(Key pressedKey, ref TerminalButtonEventArgs buttonEventArgs);     
        internal abstract bool  ProcessTextInput(String pressedChar, ref TerminalButtonEventArgs buttonEventArgs);
    #endregion

    #region Private Methods

        /// <summary>
        /// Each mouse press sends a PRESSED event and each release sends a RELEASED event, so the
        /// terminal sees a complete press and release pair.
        /// </summary>
        private void ProcessMouseEvent(TerminalButtonName commandParameter, TerminalButtonState buttonState)
        {
            var buttonEventArgs = new TerminalButtonEventArgs
            {
                ButtonName = commandParameter,
                GuidTerminal = feederGuid,
                ButtonStatus = buttonState
            };
            // The event is passed with a null sender. The feeder's identity travels only in
            // GuidTerminal.
            KeyboardToClient.TransferButton(null, buttonEventArgs);
        }

        #endregion
    }



    /// <summary>
    /// Verwaltet die Tastenereignisse der Tastatur des Feeders.
    /// </summary>
    public class KeyboardMultilyserViewModel : KeyboardBaseViewModel
    {
        #region Constructors
        /// <summary>
        /// Uses the base default client and a new Guid.
        /// </summary>
        public KeyboardMultilyserViewModel() :base()
        {
            
        }

        public KeyboardMultilyserViewModel(ITerminalClient client, Guid feederGuid) : base(client, feederGuid)
        {
           
        }
        #endregion

        #region Propeties

        public override Keyboards.KeyboardType KeyboardType
        {
            get
            {
                return CyneVan.Keyboards.KeyboardType.MULTILYSER;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Several PC keys lead to each terminal button. For example, the digit 1, the letter I,
        /// numpad 1 and F1 all give PLUS, and the digit 7, numpad 7 and Left all give RED.
        /// </summary>
        internal override bool ProcessKeystroke(Key pressedKey, ref TerminalButtonEventArgs buttonEventArgs)
        {
            switch (pressedKey)
            {
                case Key.D1:
                case Key.I:
                case Key.NumPad1:
                case Key.F1:
                    buttonEventArgs.ButtonName = TerminalButtonName.PLUS;
                    break;
                case Key.D2:
                case Key.NumPad2:
                case Key.F2:
                    buttonEventArgs.ButtonName = TerminalButtonName.MINUS;
                    break;
                case Key.D3:
                case Key.NumPad3:
                case Key.F3:
                    buttonEventArgs.ButtonName = TerminalButtonName.PLUS_MINUS;
                    break;
                case Key.D4:
                case Key.NumPad4:
                case Key.Insert:
                    buttonEventArgs.ButtonName = TerminalButtonName.POSITIVE;
                    break;
                case Key.D5:
                case Key.NumPad5:
                case Key.Multiply:
                    buttonEventArgs.ButtonName = TerminalButtonName.ZERO;
                    break;
                case Key.D6:
                case Key.C:
                case Key.NumPad6:
                    buttonEventArgs.ButtonName = TerminalButtonName.NEGATIVE;
                    break;
                case Key.D7:
                case Key.NumPad7:
                case Key.Left:
                    buttonEventArgs.ButtonName = TerminalButtonName.RED;
                    break;
                case Key.D8:
                case Key.NumPad8:
                case Key.Up:
                    buttonEventArgs.ButtonName = TerminalButtonName.GREEN;
                    break;
                case Key.D9:
                case Key.NumPad9:
                case Key.Right:
                    buttonEventArgs.ButtonName = TerminalButtonName.BLUE;
                    break;
                case Key.D0:
                case Key.NumPad0:
                case Key.Down:
                    buttonEventArgs.ButtonName = TerminalButtonName.CLEAR;
                    break;
                case Key.Return:
                    buttonEventArgs.ButtonName = TerminalButtonName.SELECT;
                    break;
                case Key.Escape:
                    buttonEventArgs.ButtonName = TerminalButtonName.ESCAPE;
                    break;
                // An unmapped key returns false, so the caller leaves the event unhandled and it
                // keeps routing to other handlers.
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Covers characters that have no Key value of their own. "&lt;" and "&gt;" match the RED
        /// and BLUE of Left and Right, and "*" matches the ZERO of the numpad's Multiply.
        /// </summary>
        internal override bool ProcessTextInput(String pressedChar, ref TerminalButtonEventArgs buttonEventArgs)
        {
            switch (pressedChar)
            {
                case "<":
                    buttonEventArgs.ButtonName = TerminalButtonName.RED;
                    break;
                case "*":
                    buttonEventArgs.ButtonName = TerminalButtonName.ZERO;
                    break;
                case ">":
                    buttonEventArgs.ButtonName = TerminalButtonName.BLUE;
                    break;
                default:
                    return false;
            }

            return true;
        }
        #endregion
    }

}

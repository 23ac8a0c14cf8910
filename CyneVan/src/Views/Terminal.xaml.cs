using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyneVan.Views
{
    #region Terminal ###########################################################

    public sealed partial class Terminal
    {
        #region Constructors

        public Terminal(ViewModels.TerminalViewModel terminalViewModel)
        {
            // Set before InitializeComponent so bindings in the XAML find the view model when they
            // first resolve.
            DataContext = terminalViewModel;
            InitializeComponent();
        }
        #endregion

        #region Eventhandler
        // A click on the screen moves the focus into the content; a keypad button then takes it.
        private void FocusContentOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!((UIElement)sender).IsKeyboardFocusWithin)
            {
                ((UIElement)sender).Focus();
            }
        }

        // Keys and characters typed on the tab, the screen or the keypad go to the keypad.
        private void TerminalKeyDown(object sender, KeyEventArgs e)
        {
            SendToKeypad(e);
        }

        private void TerminalTextInput(object sender, TextCompositionEventArgs e)
        {
            SendToKeypad(e);
        }

        private void SendToKeypad(System.EventArgs e)
        {
            ViewModels.KeyboardBaseViewModel keyboard = ((ViewModels.TerminalViewModel)DataContext).Keyboard;
            if (keyboard != null)
            {
                keyboard.ExecuteKeyPressedCommand(new Cinch.EventToCommandArgs(this, null, null, e));
            }
        }
        #endregion
    }

    #endregion

    #region Terminal15Keys ##########################################################

    public sealed partial class Terminal15Keys
    {
        #region Contructor

        public Terminal15Keys()
        {
            InitializeComponent();
        }

        #endregion

        #region Eventhandler

        //sets the focus on keybord control on mousedown
        private void FocusKeyboardOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Keyboard is the named ContentControl from the XAML, which hides the
            // System.Windows.Input.Keyboard class here.
            Keyboard.Focus();
        }

        private void KeyButtonDown(object sender, MouseButtonEventArgs e)
        {
            KeypadButton.Press(this, sender, true);
        }

        private void KeyButtonUp(object sender, MouseButtonEventArgs e)
        {
            KeypadButton.Press(this, sender, false);
        }

        #endregion
    }

    #endregion

    #region Terminal12Keys ##########################################################

    public partial class Terminal12Keys : UserControl
    {
        public Terminal12Keys()
        {
            InitializeComponent();
        }

        #region Eventhandler

        //sets the focus on keybord control on mousedown
        private void FocusKeyboardOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same as in Terminal15Keys: this is the named ContentControl, not the input class.
            Keyboard.Focus();
        }

        private void KeyButtonDown(object sender, MouseButtonEventArgs e)
        {
            KeypadButton.Press(this, sender, true);
        }

        private void KeyButtonUp(object sender, MouseButtonEventArgs e)
        {
            KeypadButton.Press(this, sender, false);
        }

        #endregion
    }

    #endregion

    #region KeypadButton ############################################################
    /// <summary>
    /// A keypad button sends its TerminalButtonName (its Tag) to the keypad view model when it is
    /// pressed and when it is released.
    /// </summary>
    internal static class KeypadButton
    {
        public static void Press(FrameworkElement keypad, object button, bool pressed)
        {
            var viewModel = (ViewModels.KeyboardBaseViewModel)keypad.DataContext;
            object name = ((FrameworkElement)button).Tag;
            if (pressed)
            {
                viewModel.ButtonMouseDownCommand.Execute(name);
            }
            else
            {
                viewModel.ButtonMouseUpCommand.Execute(name);
            }
        }
    }
    #endregion
}

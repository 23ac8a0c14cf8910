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

        #endregion
    }

    #endregion
}

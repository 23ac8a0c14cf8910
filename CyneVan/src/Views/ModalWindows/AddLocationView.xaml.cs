using System.Windows;
using System.Windows.Controls;

namespace CyneVan.Views.ModalWindows {
    /// <summary>
    /// Interaction logic for AddLocationView.xaml
    /// </summary>
    public partial class AddLocationView : Window {
        /// <summary>
        /// [ctor] Initialize the components of the view.
        /// </summary>
        public AddLocationView() {
            InitializeComponent();
        }

        /// <summary>
        /// Validate the user input in the specific textbox.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">A RoutedEventArgs that contains event data.</param>
        void ValidateTextBox(object sender, TextChangedEventArgs e) {
            TextBox txt = (TextBox)sender;
            // The binding is Explicit, so without this call Description is never updated and its
            // data-error check never runs; this pushes every keystroke.
            txt.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }
    }
}

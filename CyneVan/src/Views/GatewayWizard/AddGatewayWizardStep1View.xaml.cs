using System.Windows.Controls;

namespace CyneVan.Views.GatewayWizard {
    /// <summary>
    /// Interaction logic for AddGatewayWizardStep1View.xaml
    /// </summary>
    public partial class AddGatewayWizardStep1View : Page {
        /// <summary>
        /// [ctor] Initialize the components of the page.
        /// </summary>
        public AddGatewayWizardStep1View() {
            InitializeComponent();
        }

        /// <summary>
        /// Validate the user input in the specific textbox.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">A RoutedEventArgs that contains event data.</param>
        void ValidateTextBox(object sender, TextChangedEventArgs e) {
            TextBox txt = (TextBox)sender;
            // Both bindings are Explicit; this pushes each keystroke to Description or IpAddress
            // and runs their data-error checks. Hook only TextBoxes with a bound Text.
            txt.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        /// <summary>
        /// Goes on to the second step of the wizard.
        /// </summary>
        void ShowNextStep(object sender, System.Windows.RoutedEventArgs e) {
            ((CyneVan.Views.ModalWindows.GatewayWizard.GatewayWizardWindow)System.Windows.Window.GetWindow(this)).ShowStep2();
        }
    }
}

using System.Windows.Controls;

namespace CyneVan.Views.ModalWindows.GatewayWizard {
    /// <summary>
    /// Interaction logic for WizardMainView.xaml
    /// </summary>
    public partial class WizardMainView : UserControl {
        /// <summary>
        /// [ctor] Initialize the components of the view.
        /// </summary>
        public WizardMainView() {
            // Creates the MainContent, BackNavigation and ForwardNavigation placeholders declared
            // in XAML.
            InitializeComponent();
        }
    }
}

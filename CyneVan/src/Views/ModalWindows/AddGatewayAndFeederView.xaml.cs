using System.Windows;

namespace CyneVan.Views.ModalWindows {
    /// <summary>
    /// Interaction logic for AddGatewayAndFeederView.xaml
    /// </summary>
    public partial class AddGatewayAndFeederView : Window {
        /// <summary>
        /// [ctor] Initialize the components of the view.
        /// </summary>
        public AddGatewayAndFeederView() {
            // Creates CheckBoxAddFeeder and resolves the x:Static captions; both are unset before
            // this call.
            InitializeComponent();
        }
    }
}

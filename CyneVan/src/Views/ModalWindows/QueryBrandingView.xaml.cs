using System.Windows;

namespace CyneVan.Views.ModalWindows {
    /// <summary>
    /// Interaction logic for QueryBrandingView.xaml
    /// </summary>
    public partial class QueryBrandingView : Window {
        /// <summary>
        /// [ctor] Initialize the components of the view.
        /// </summary>
        public QueryBrandingView() {
            // The checkbox and command bindings use the DataContext, a QueryBrandingViewModel that
            // the IUIVisualizerService sets.
            InitializeComponent();
        }
    }
}

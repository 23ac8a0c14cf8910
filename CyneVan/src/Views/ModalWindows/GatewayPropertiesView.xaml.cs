using System.Windows;

namespace CyneVan.Views.ModalWindows
{
    /// <summary>
    /// The gateway dialog, shown through the IUIVisualizerService with a GatewayParametersViewModel.
    /// </summary>
    public partial class GatewayPropertiesView : Window
    {
        public GatewayPropertiesView()
        {
            InitializeComponent();
        }
    }
}

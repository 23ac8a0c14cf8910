using System.Windows;

namespace CyneVan.Views.ModalWindows
{
    /// <summary>
    /// The feeder dialog, shown through the IUIVisualizerService with a FeederParametersViewModel.
    /// </summary>
    public partial class AddFeederView : Window
    {
        public AddFeederView()
        {
            InitializeComponent();
        }
    }
}

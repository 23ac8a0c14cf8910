using System.Windows.Controls;

namespace CyneVan.Views.ModalWindows
{
    /// <summary>
    /// The fields of a feeder, bound to a FeederParametersViewModel.
    /// </summary>
    public partial class FeederParameterControl : UserControl
    {
        public FeederParameterControl()
        {
            InitializeComponent();
        }
    }
}

using System.Windows.Controls;

namespace CyneVan.Views.ModalWindows
{
    /// <summary>
    /// The fields of a gateway, bound to a GatewayParametersViewModel.
    /// </summary>
    public partial class GatewayParameterControl : UserControl
    {
        public GatewayParameterControl()
        {
            InitializeComponent();
        }
    }
}

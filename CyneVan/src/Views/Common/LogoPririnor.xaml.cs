namespace CyneVan.Views.Common
{
    using System.Windows.Controls;
    
    /// <summary>
    /// Interaction logic for LogoPririnor.xaml
    /// </summary>
    public partial class LogoPririnor : UserControl
    {
        public LogoPririnor()
        {
            // Builds the Viewbox tree and assigns the named letter fields, e.g. LetterY.
            this.InitializeComponent();
        }
    }
}

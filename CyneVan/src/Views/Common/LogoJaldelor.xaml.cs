namespace CyneVan.Views.Common
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LogoJaldelor.xaml
    /// </summary>
    public partial class LogoJaldelor : UserControl
    {
        public LogoJaldelor()
        {
            // Loads the XAML; named shapes like Kalbskopf stay null until this runs.
            this.InitializeComponent();
        }
    }
}

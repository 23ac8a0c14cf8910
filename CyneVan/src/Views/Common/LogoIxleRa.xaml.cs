namespace CyneVan.Views.Common
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LogoIxleRa.xaml
    /// </summary>
    public partial class LogoIxleRa : UserControl
    {
        public LogoIxleRa()
        {
            // Loads the XAML; Triangle, AlphaWhite and AlphaBlue are null before it.
            this.InitializeComponent();
        }
    }
}

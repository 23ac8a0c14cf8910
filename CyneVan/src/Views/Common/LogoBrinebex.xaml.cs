namespace CyneVan.Views.Common
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LogoBrinebex.xaml
    /// </summary>
    public partial class LogoBrinebex : UserControl
    {
        public LogoBrinebex()
        {
            // Named parts such as LetterG can only be reached after this call.
            this.InitializeComponent();
        }
    }
}

/*
 * Window code-behind that pushes text box edits to their bound sources on every keystroke.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CyneVan.Views.ModalWindows
{
    public partial class LocationPropertiesView : Window
    {
        public LocationPropertiesView()
        {
            InitializeComponent();
        }

        private void ValidateTextBox(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender; 
            // Text boxes using this handler need a Text binding; without one this is null.
            BindingExpression be = tb.GetBindingExpression(TextBox.TextProperty); 
            be.UpdateSource();
        }
    }
}

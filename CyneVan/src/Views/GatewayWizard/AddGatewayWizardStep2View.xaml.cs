namespace CyneVan.Views.GatewayWizard {
    using System.Windows.Controls;
    
	using ViewModels;

	/// <summary>
	/// Code-behind class déclaration for AddGatewayWizardStep2View.xaml
	/// </summary>
	public partial class AddGatewayWizardStep2View : System.Windows.Controls.Page {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddGatewayWizardStep2View"/> class.
        /// </summary>
        public AddGatewayWizardStep2View() {
			this.InitializeComponent();
		}

        /// <summary>
        /// Writes any changes to the source of binded properties.
        /// </summary>
        /// <param name="sender">The TextBox, who's text value is to be validated.</param>
        /// <param name="e">See <see cref="System.Windows.Controls.TextChangedEventArgs"/>.</param>
        private void ValidateTextBox(object sender, TextChangedEventArgs e) {
            // Every TextBox wired here must have its Text bound, because the binding expression is
            // used without a null check. Each change goes to the source at once rather than on
            // focus loss.
            TextBox textBox = (TextBox)sender;

            // Returns the object that represents the binding expression 
            // supporting the specified TextBox.Text dependency property 
            // or null if the property does not have a binding.
            textBox.GetBindingExpression(
                TextBox.TextProperty).UpdateSource();
        }
	}
}

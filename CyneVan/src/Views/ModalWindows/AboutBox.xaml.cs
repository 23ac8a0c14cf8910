using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using AboutBoxTexts = CyneVan.Resources.Views.ModalWindows.AboutBox;

namespace CyneVan.Views.ModalWindows
{
    /// <summary>
    /// Shows the product, its version, the build date and the copyright from the assembly, in the
    /// texts of Resources/Views/ModalWindows/AboutBox.
    /// </summary>
    public partial class AboutBox : Window
    {
        public AboutBox(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            Assembly assembly = Assembly.GetExecutingAssembly();
            string product = Attribute<AssemblyProductAttribute>(assembly)?.Product ?? assembly.GetName().Name;
            string copyright = Attribute<AssemblyCopyrightAttribute>(assembly)?.Copyright ?? string.Empty;
            Title = string.Format(AboutBoxTexts.WINDOW_TITLE_ABOUT_BOX, product);
            ProductDetails.Text = string.Format(AboutBoxTexts.TEXT_TEXTBOX_PRODUCT_DETAILS,
                assembly.GetName().Version,
                File.GetLastWriteTime(assembly.Location).ToShortDateString(),
                copyright,
                product);
        }

        /// <summary>
        /// Yields null when the assembly lacks the attribute, which callers absorb with ?. and ??.
        /// </summary>
        private static T Attribute<T>(Assembly assembly) where T : Attribute
        {
            return (T)System.Attribute.GetCustomAttribute(assembly, typeof(T));
        }

        private void ShowMoreInfo(object sender, RoutedEventArgs e)
        {
            string company = Attribute<AssemblyCompanyAttribute>(Assembly.GetExecutingAssembly())?.Company;
            // With no company attribute, the message box shows an empty text under the window's
            // title.
            MessageBox.Show(this, company ?? string.Empty, Title);
        }
    }
}

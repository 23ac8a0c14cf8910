using System.Globalization;
using Cinch;
using Infralution.Localization.Wpf;

namespace CyneVan.ViewModels
{
    /// <summary>
    /// View model of the main window. Its language command switches the UI culture: "auto" takes
    /// the language of the operating system, "en", "de" and "fr" pick that language.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        static MainWindowViewModel()
        {
            SelectLanguageUICommand = new SimpleCommand<object, string>(SelectLanguageUI);
        }

        public static SimpleCommand<object, string> SelectLanguageUICommand { get; private set; }

        private static void SelectLanguageUI(string language)
        {
            CultureManager.UICulture = string.IsNullOrEmpty(language) || language == "auto"
                ? CultureInfo.InstalledUICulture
                : CultureInfo.GetCultureInfo(language);
            MainWindow.SetTranslationsAutomaticUpdater();
        }
    }
}

/*
 * Code-behind for the main window: it wires the view model, the automatic updater, the startup
 * language, the brand logo and the docking panes. The constructor sets the data context, keeps the
 * updater in a static field for SetTranslationsAutomaticUpdater and applies the configured
 * language through the menu handlers. It also shows the stored brand's logo and registers three
 * messenger handlers that add, remove or select panes in FeederPaneGroup. On initialization the
 * window hides the dock manager behind a hint when no devices exist, and asks for a brand on a
 * first start. Closing the window ends the process.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Xml;

using Telerik.Windows.Controls;

using SyteLix;
using CyneVan.DataModel;
using CyneVan.Helpers.GUI;
using CyneVan.ViewModels;
using CyneVan.DataAccess;
using CyneVan.Views.ModalWindows;

namespace CyneVan
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public sealed partial class MainWindow : System.Windows.Window
  {
    #region Instance Variables
    /// <summary>
    /// Static so the static SetTranslationsAutomaticUpdater can reach it. It stays null until a
    /// MainWindow constructor has run; until then setting the translations does nothing.
    /// </summary>
    private static wyDay.Controls.AutomaticUpdater AutoUpdaterNetTerminalPlus;
    #endregion Instance Variables


    #region Constructors
    public MainWindow()
    {
      // Assigned before InitializeComponent, so the bindings the XAML creates already find the
      // view model when they are set up.
      DataContext = new MainWindowViewModel();
      this.InitializeComponent();

      // configure auto updater (enough to do it in the main window)
      AutomaticUpdaterNetTerminalPlus.MenuItem = UpdateCheck;
      // Must follow InitializeComponent and the MenuItem assignment, because the XAML-named
      // updater exists only after the XAML has loaded.
      AutoUpdaterNetTerminalPlus = AutomaticUpdaterNetTerminalPlus;

      // common init
      MainWindowViewModel.SelectLanguageUICommand.Execute(System.Configuration.ConfigurationManager.AppSettings["StartupLanguage"].ToLowerInvariant());
      // The command has already run with the raw setting on the line above. The switch then calls
      // the matching menu handler, which runs the command again and checks its menu item. The
      // value is lowercased first, so "DE" picks German. Any other value leaves all four language
      // items unchecked. The handlers ignore their null sender and arguments.
      switch (System.Configuration.ConfigurationManager.AppSettings["StartupLanguage"].ToLowerInvariant())
      {
        case "auto":
          MenuItemLanguageAutomaticClicked(null, null);
          break;
        case "en":
          MenuItemLanguageEnglishClicked(null, null);
          break;
        case "de":
          MenuItemLanguageGermanClicked(null, null);
          break;
        case "fr":
          MenuItemLanguageFrenchClicked(null, null);
          break;
      }

      // The toolbar shows the logo of the stored brand, and follows when the brand is changed.
      ShowLogo(NetTerminalPlusApp.UnityContainer.Resolve<Helpers.QueryBranding.IBrandingProvider>().GetBranding());
      // A static event: args.Value carries the newly chosen brand, and the logo is swapped each
      // time it fires.
      Helpers.QueryBranding.RegistryBrandingProvider.BrandingChanged += (sender, args) => ShowLogo(args.Value);

      // Listen to the event that shows a new FeederWindow message.
      GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.NotificationMessage<RadPane>>(
        this,
        "Add", (documentContent) =>
        {
          // All three registrations listen for the same message type and differ only in the token
          // ("Add", "Remove", "Activate"). A sender must pass the matching token to reach the
          // intended handler.
          FeederPaneGroup.Items.Add(documentContent.Content);
        });

      // Listen to the event that removes a FeederWindow.
      GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.NotificationMessage<RadPane>>(
        this,
        "Remove", (documentContent) =>
        {
          // Detaches the pane from whichever group holds it, not only from FeederPaneGroup.
          documentContent.Content.RemoveFromParent();
        });

      // Listen to the event that selects a pane.
      GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.NotificationMessage<RadPane>>(
        this,
        "Activate", (documentContent) =>
        {
          // Selecting the item brings that pane to the front of the group.
          FeederPaneGroup.SelectedItem = documentContent.Content;
          
        });
    }
    #endregion Constructors

    /// <summary>
    /// Reads the locations and, when no device exists, shows the hint in place of the dock manager.
    /// It only ever shows the hint; ShowDeviceTreePane is what hides it again.
    /// </summary>
    private void RefreshVisibilityDeviceHint()
    {
      Collection<Location> locations = null;
      try
      {
        // Each error branch below ends the process with exit code 1, so the code after the try
        // runs only with a loaded collection.
        locations = XmlDatabase.Locations;
      }
      catch (UnauthorizedAccessException)
      {
        MessageBox.Show(CyneVan.Resources.ViewModel.DeviceTreeViewModel.TEXT_MESSAGEBOX_ACCESS_ERROR_DEVICE_READING_TREEFormat(NetTerminalPlusApp.SETTINGS_NET_TERMINAL_PLUS), CyneVan.Resources.ViewModel.DeviceTreeViewModel.HEADER_MESSAGEBOX_ACCESS_ERROR_READING_DEVICE_TREE, MessageBoxButton.OK, MessageBoxImage.Hand);
        Environment.Exit(1);
      }
      catch (TypeInitializationException e)
      {
        // A TypeInitializationException here comes from XmlDatabase's static setup, so the
        // settings file cannot be read: it is malformed XML or holds a bad value, such as an
        // invalid IP address. Either way the user is told why and offered to delete the file.
          if (MessageBox.Show(CyneVan.Resources.ViewModel.DeviceTreeViewModel.TEXT_MESSAGEBOX_XML_ERROR_READING_DEVICE_TREEFormat(NetTerminalPlusApp.SETTINGS_NET_TERMINAL_PLUS, e.InnerException.Message), CyneVan.Resources.ViewModel.DeviceTreeViewModel.HEADER_MESSAGEBOX_XML_ERROR_READING_DEVICE_TREE, MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.Yes)
            try
            {
              System.IO.File.Delete(NetTerminalPlusApp.SETTINGS_NET_TERMINAL_PLUS);
            }
            catch (UnauthorizedAccessException)
            {
              MessageBox.Show(CyneVan.Resources.ViewModel.DeviceTreeViewModel.TEXT_MESSAGEBOX_ERROR_DELETING_CONFIGURATION_FILEFormat(NetTerminalPlusApp.SETTINGS_NET_TERMINAL_PLUS), CyneVan.Resources.ViewModel.DeviceTreeViewModel.HEADER_MESSAGEBOX_XML_ERROR_DELETING_CONFIGURATION_FILE, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        // Reached whether the user answered Yes or No, and also after a failed delete. The if
        // governs only the try statement, not this exit.
        Environment.Exit(1);
      }

      // Example: zero locations shows the hint, as does one location with 0 children. One location
      // with 2 children, or two locations of any size, leaves the view as it is.
      if (locations.Count == 0
        || (locations.Count == 1 && locations[0].Children.Count == 0))
      {
        HintAddingDevices.Visibility = Visibility.Visible;
        DockManager.Visibility = Visibility.Hidden;
      }
    }


    #region Cross Cutting Concerns
    /// <summary>
    /// Copies all 30 updater texts from the SyteLix resources into the updater's Translation. It
    /// can be called again to refresh them from the resources.
    /// </summary>
    internal static void SetTranslationsAutomaticUpdater()
    {
      // Before the main window exists there is no updater to translate.
      if (AutoUpdaterNetTerminalPlus == null)
      {
        return;
      }

      AutoUpdaterNetTerminalPlus.Translation.AlreadyUpToDate = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_ALREADY_UP_TO_DATE;
      AutoUpdaterNetTerminalPlus.Translation.CancelCheckingMenu = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_CANCEL_CHECKING_MENU;
      AutoUpdaterNetTerminalPlus.Translation.CancelUpdatingMenu = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_CANCEL_UPDATING_MENU;
      AutoUpdaterNetTerminalPlus.Translation.ChangesInVersion = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_CHANGES_IN_VERSION;
      AutoUpdaterNetTerminalPlus.Translation.CheckForUpdatesMenu = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_CHECK_FOR_UPDATES_MENU;
      AutoUpdaterNetTerminalPlus.Translation.Checking = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_CHECKING;
      AutoUpdaterNetTerminalPlus.Translation.CloseButton = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_CLOSE_BUTTON;
      AutoUpdaterNetTerminalPlus.Translation.Downloading = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_DOWNLOADING;
      AutoUpdaterNetTerminalPlus.Translation.DownloadUpdateMenu = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_DOWNLOAD_UPDATE_MENU;
      AutoUpdaterNetTerminalPlus.Translation.ErrorTitle = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_ERROR_TITLE;
      AutoUpdaterNetTerminalPlus.Translation.Extracting = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_EXTRACTING;
      AutoUpdaterNetTerminalPlus.Translation.FailedToCheck = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_FAILED_TO_CHECK;
      AutoUpdaterNetTerminalPlus.Translation.FailedToDownload = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_FAILED_TO_DOWNLOAD;
      AutoUpdaterNetTerminalPlus.Translation.FailedToExtract = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_FAILED_TO_EXTRACT;
      AutoUpdaterNetTerminalPlus.Translation.HideMenu = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_HIDE_MENU;
      AutoUpdaterNetTerminalPlus.Translation.InstallOnNextStart = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_INSTALL_ON_NEXT_START;
      AutoUpdaterNetTerminalPlus.Translation.InstallUpdateMenu = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_INSTALL_UPDATE_MENU;
      AutoUpdaterNetTerminalPlus.Translation.PrematureExitMessage = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_PREMATURE_EXIT_MESSAGE;
      AutoUpdaterNetTerminalPlus.Translation.PrematureExitTitle = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_PREMATURE_EXIT_TITLE;
      AutoUpdaterNetTerminalPlus.Translation.StopChecking = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_STOP_CHECKING;
      AutoUpdaterNetTerminalPlus.Translation.StopDownloading = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_STOP_DOWNLOADING;
      AutoUpdaterNetTerminalPlus.Translation.StopExtracting = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_STOP_EXTRACTING;
      AutoUpdaterNetTerminalPlus.Translation.SuccessfullyUpdated = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_SUCCESSFULLY_UPDATED;
      AutoUpdaterNetTerminalPlus.Translation.TryAgainLater = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_TRY_AGAIN_LATER;
      AutoUpdaterNetTerminalPlus.Translation.TryAgainNow = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_TRY_AGAIN_NOW;
      AutoUpdaterNetTerminalPlus.Translation.UpdateAvailable = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_UPDATE_AVAILABLE;
      AutoUpdaterNetTerminalPlus.Translation.UpdateFailed = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_UPDATE_FAILED;
      AutoUpdaterNetTerminalPlus.Translation.UpdateNowButton = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_UPDATE_NOW_BUTTON;
      AutoUpdaterNetTerminalPlus.Translation.ViewChangesMenu = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_VIEW_CHANGES_MENU;
      AutoUpdaterNetTerminalPlus.Translation.ViewError = SyteLix.Properties.Resources.AUTOMATIC_UPDATER_VIEW_ERROR;
    }
    #endregion Cross Cutting Concerns
    #region Event Handlers
    /// <summary>
    /// Each of the four language handlers runs the command with its own code and checks only its
    /// own item, so exactly one language item ends up checked.
    /// </summary>
    private void MenuItemLanguageAutomaticClicked(object sender, RoutedEventArgs eventArgs)
    {
      MainWindowViewModel.SelectLanguageUICommand.Execute("auto");
      MenuItemLanguageAutomatic.IsChecked = true;
      MenuItemLanguageEnglish.IsChecked = false;
      MenuItemLanguageFrench.IsChecked = false;
      MenuItemLanguageGerman.IsChecked = false;
    }

    private void MenuItemLanguageEnglishClicked(object sender, RoutedEventArgs eventArgs)
    {
      MainWindowViewModel.SelectLanguageUICommand.Execute("en");
      MenuItemLanguageAutomatic.IsChecked = false;
      MenuItemLanguageEnglish.IsChecked = true;
      MenuItemLanguageFrench.IsChecked = false;
      MenuItemLanguageGerman.IsChecked = false;
    }

    private void MenuItemLanguageFrenchClicked(object sender, RoutedEventArgs eventArgs)
    {
      MainWindowViewModel.SelectLanguageUICommand.Execute("fr");
      MenuItemLanguageAutomatic.IsChecked = false;
      MenuItemLanguageEnglish.IsChecked = false;
      MenuItemLanguageFrench.IsChecked = true;
      MenuItemLanguageGerman.IsChecked = false;
    }

    private void MenuItemLanguageGermanClicked(object sender, RoutedEventArgs eventArgs)
    {
      MainWindowViewModel.SelectLanguageUICommand.Execute("de");
      MenuItemLanguageAutomatic.IsChecked = false;
      MenuItemLanguageEnglish.IsChecked = false;
      MenuItemLanguageFrench.IsChecked = false;
      MenuItemLanguageGerman.IsChecked = true;
    }

    /// <summary>
    /// Reverses what RefreshVisibilityDeviceHint does: it hides the hint, shows the dock manager,
    /// and unhides and pins the device tree pane so it stays open.
    /// </summary>
    private void ShowDeviceTreePane(object sender, RoutedEventArgs eventArgs)
    {
      HintAddingDevices.Visibility = Visibility.Hidden;
      DockManager.Visibility = Visibility.Visible;
      PaneDeviceTree.IsHidden = false;
      PaneDeviceTree.IsPinned = true;
    }

    /// <summary>
    /// Ends the process with code 0 at once, without calling the base method, so closing cannot be
    /// cancelled here.
    /// </summary>
    protected override void OnClosing(CancelEventArgs eventArgs)
    {
      System.Environment.Exit(0);
    }

    /// <summary>
    /// Handler for docking state changes: it re-checks whether the hint should replace the dock
    /// manager.
    /// </summary>
    private void RefreshVisibilityDeviceHint(
      object sender, Telerik.Windows.Controls.Docking.StateChangeEventArgs stateChangeEventArgs)
    {
      RefreshVisibilityDeviceHint();
    }
  
    private void MainWindowInitialized(object sender, System.EventArgs e)
    {
      // On the first start, before the settings file exists, the reseller picks the design.
      bool isFirstStart = !System.IO.File.Exists(NetTerminalPlusApp.SETTINGS_NET_TERMINAL_PLUS);
      // The file check is taken before this call reads the database, so isFirstStart reflects
      // whether the file existed at startup.
      RefreshVisibilityDeviceHint();
      if (isFirstStart)
      {
        // The view is registered under a key, shown modally, and unregistered after ShowDialog
        // returns, so the same key can be registered again later.
        var uiVisualizerService = new Cinch.WPFUIVisualizerService();
        uiVisualizerService.Register("QueryBrandingView", typeof(QueryBrandingView));
        uiVisualizerService.ShowDialog("QueryBrandingView", new ViewModels.ModalWindows.QueryBrandingViewModel());
        uiVisualizerService.Unregister("QueryBrandingView");
      }
    }

    /// <summary>
    /// Shows the logo of the chosen brand in the toolbar.
    /// </summary>
    private void ShowLogo(Enums.Branding branding)
    {
      // Any brand value not listed falls to the default logo.
      switch (branding)
      {
        case Enums.Branding.Pririnor: BrandLogo.Content = new Views.Common.LogoPririnor(); break;
        case Enums.Branding.Brinebex: BrandLogo.Content = new Views.Common.LogoBrinebex(); break;
        case Enums.Branding.IxleRa: BrandLogo.Content = new Views.Common.LogoIxleRa(); break;
        default: BrandLogo.Content = new Views.Common.LogoJaldelor(); break;
      }
    }

    private void MenuItem_Click(object sender, RoutedEventArgs e)
    {

    }

    private void ShowAboutBox(object sender, RoutedEventArgs e)
    {
      // The window is passed to the about box, which ShowDialog then shows modally until the user
      // closes it.
      AboutBox aboutBox = new AboutBox(this);

      aboutBox.ShowDialog();
    }
    #endregion Event Handlers
  }
}

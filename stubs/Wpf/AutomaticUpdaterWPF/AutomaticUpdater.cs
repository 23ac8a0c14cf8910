// Stand-in for wyDay's AutomaticUpdater control (assembly AutomaticUpdaterWPF), which no registry
// serves; the update service behind it is not here either. Only the members that NetTerminal Plus
// uses: the texts of its dialogs and menu (Translation), and the menu item it drives. Choosing the
// menu item checks for updates; with no update service to ask, the check fails and says so, in
// the translated texts.
using System.Windows;
using System.Windows.Controls;

namespace wyDay.Controls
{
    public class Translation
    {
        public string AlreadyUpToDate { get; set; } = "You already have the latest version.";
        public string CancelCheckingMenu { get; set; } = "Cancel update checking";
        public string CancelUpdatingMenu { get; set; } = "Cancel updating";
        public string ChangesInVersion { get; set; } = "Changes in version %version%";
        public string CheckForUpdatesMenu { get; set; } = "Check for updates";
        public string Checking { get; set; } = "Checking for updates";
        public string CloseButton { get; set; } = "Close";
        public string Downloading { get; set; } = "Downloading update";
        public string DownloadUpdateMenu { get; set; } = "Download and update now";
        public string ErrorTitle { get; set; } = "Error";
        public string Extracting { get; set; } = "Extracting update";
        public string FailedToCheck { get; set; } = "Failed to check for updates.";
        public string FailedToDownload { get; set; } = "Failed to download the update.";
        public string FailedToExtract { get; set; } = "Failed to extract the update.";
        public string HideMenu { get; set; } = "Hide";
        public string InstallOnNextStart { get; set; } = "The update will be installed on the next start.";
        public string InstallUpdateMenu { get; set; } = "Install update now";
        public string PrematureExitMessage { get; set; } = "The updater exited before the update was finished.";
        public string PrematureExitTitle { get; set; } = "Update stopped";
        public string StopChecking { get; set; } = "Stop checking";
        public string StopDownloading { get; set; } = "Stop downloading";
        public string StopExtracting { get; set; } = "Stop extracting";
        public string SuccessfullyUpdated { get; set; } = "Successfully updated to version %version%";
        public string TryAgainLater { get; set; } = "Try again later";
        public string TryAgainNow { get; set; } = "Try again now";
        public string UpdateAvailable { get; set; } = "An update is available.";
        public string UpdateFailed { get; set; } = "The update failed.";
        public string UpdateNowButton { get; set; } = "Update now";
        public string ViewChangesMenu { get; set; } = "View changes in version %version%";
        public string ViewError { get; set; } = "View error details";
    }

    /// <summary>Shows the state of the update check on the toolbar, and drives its menu item.</summary>
    public class AutomaticUpdater : ContentControl
    {
        private MenuItem menuItem;

        public AutomaticUpdater()
        {
            Translation = new Translation();
            // A click on the control on the toolbar checks as the menu item does.
            MouseLeftButtonUp += (s, e) => ForceCheckForUpdate();
        }

        public Translation Translation { get; set; }

        public MenuItem MenuItem
        {
            get { return menuItem; }
            set
            {
                if (menuItem != null) menuItem.Click -= CheckForUpdates;
                menuItem = value;
                if (menuItem != null)
                {
                    menuItem.Header = Translation.CheckForUpdatesMenu;
                    menuItem.Click += CheckForUpdates;
                    // The menu shows the current translation whenever it is shown.
                    menuItem.IsVisibleChanged += (s, e) => menuItem.Header = Translation.CheckForUpdatesMenu;
                }
            }
        }

        /// <summary>Checks for updates. No update service is reachable, so the check fails.</summary>
        public void ForceCheckForUpdate()
        {
            Content = Translation.Checking;
            Content = Translation.FailedToCheck;
            if (menuItem != null) menuItem.Header = Translation.CheckForUpdatesMenu;
            MessageBox.Show(Translation.FailedToCheck + " " + Translation.TryAgainLater, Translation.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void CheckForUpdates(object sender, RoutedEventArgs e)
        {
            ForceCheckForUpdate();
        }
    }
}

namespace CyneVan
{
    #region Using Directives

    using System;
    using Infralution.Localization.Wpf;
    using NLog;
    using NLog.Config;
    using NLog.Targets;
    using System.Configuration;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;
    using ExceptionReporting;
    using Microsoft.Practices.Unity;
    using Microsoft.Practices.Unity.Configuration;
    using GalaSoft.MvvmLight.Threading;
    using CyneVan.Resources.ViewModel;
    using CyneVan.Resources.Views;

    #endregion

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class NetTerminalPlusApp : Application
    {
        #region Static Variables

        private static Logger Logger;
        public static UnityContainer UnityContainer;
        public static readonly String SETTINGS_NET_TERMINAL_PLUS;
        public static FileInfo LogFileInfo = null;
        private static ExceptionReporter exceptionReporter;

        #endregion

        #region Static Constructor

        /// <summary>
        /// Initialises the static members of the application.
        /// Checks for a AppData directory and create one if necessary.
        /// Sets the location of the NetTerminal Plus settings.
        /// </summary>
        static NetTerminalPlusApp()
        {
            // Resolves to the common application data folder plus SyteLix and NetTerminalPlus,
            // shared by all users of the machine rather than per user.
            String appDataDefaultFolder = String.Join(Path.DirectorySeparatorChar.ToString(), new[] { Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SyteLix", "NetTerminalPlus" });

            if (!Directory.Exists(appDataDefaultFolder))
            {
                try
                {
                    Directory.CreateDirectory(appDataDefaultFolder);
                }
                catch (UnauthorizedAccessException exception)
                {
                    MessageBox.Show(DeviceTreeViewModel.TEXT_MESSAGEBOX_ERROR_CREATING_CONFIGURATION_DIRECTORYFormat(appDataDefaultFolder),
                                    DeviceTreeViewModel.HEADER_MESSAGEBOX_ERROR_CREATING_CONFIGURATION_DIRECTORY, 
                                    MessageBoxButton.OK, 
                                    MessageBoxImage.Error);
                       
                    // Exiting here stops the type initialiser before the settings path and logging
                    // are set, so nothing later runs against a missing folder.
                    Environment.Exit(1);
                }
            }

            SETTINGS_NET_TERMINAL_PLUS = String.Concat(appDataDefaultFolder, Path.DirectorySeparatorChar, "FeedingPlant.xml");

            // Must run after the data folder exists, since the crash report folder is created
            // inside it.
            InitialiseLogging(appDataDefaultFolder);

            // Set up here rather than in OnStartup so the reporter exists before any handler that
            // shows it can run.
            InitialiseExceptionReporter();
        }

        #endregion

        #region Overriden Methods

        /// <summary>
        /// Runs the Application by loading a Unity container as well as setting up an
        /// AppDomain with a exception handling method attached.
        /// </summary>
        /// <param name="eventArgs">StartupEventArgs</param>
        protected override void OnStartup(StartupEventArgs eventArgs)
        {
            // The language from the settings is applied first, so the splash is shown in it.
            CyneVan.ViewModels.MainWindowViewModel.SelectLanguageUICommand.Execute(ConfigurationManager.AppSettings["StartupLanguage"].ToLowerInvariant());

            // The CultureManager is capable of adapting to changes to the current culture
            String appendString = CultureManager.UICulture.TwoLetterISOLanguageName == "de" || CultureManager.UICulture.TwoLetterISOLanguageName == "fr" ? "_" + CultureManager.UICulture.TwoLetterISOLanguageName : String.Empty;

            // Passing true closes the splash automatically once the main window has loaded. German
            // and French get their own image; every other culture falls back to the unsuffixed
            // one.
            new SplashScreen(String.Format("/Images/splashscreen{0}.png", appendString)).Show(true);
            // Initialising the DispatcherHelper for MVVM messaging
            DispatcherHelper.Initialize();

            UnityContainer = new UnityContainer();

            UnityConfigurationSection section = (UnityConfigurationSection)ConfigurationManager.GetSection("unity");

            // Only the container named "real" in the unity section is applied; a missing section
            // makes the cast yield null and this call throws.
            section.Configure(UnityContainer, "real");

            // Attaching event handler to exceptions
            AppDomain.CurrentDomain.UnhandledException += (sender, unhandledExceptionEventArgs) =>
                {
                    // Exception belongs to the current domain
                    Exception unhandledException = (Exception)unhandledExceptionEventArgs.ExceptionObject;

                    // Logged before the message box, so the details are on disk even if the user
                    // never answers it.
                    LogExceptions(unhandledException);

                    if (MessageBox.Show(CyneVan.Resources.Views.MainWindow.TEXT_MESSAGEBOX_UNRECOVERABLE_EXCEPTION_OCCURED,
                                        CyneVan.Resources.Views.MainWindow.HEADER_MESSAGEBOX_UNRECOVERABLE_EXCEPTION_OCCURED,
                                        MessageBoxButton.YesNo,
                                        MessageBoxImage.Error) == MessageBoxResult.Yes)
                    {
                        // This event can be raised on a non-UI thread, so the report window is
                        // marshalled to the UI dispatcher captured by DispatcherHelper.Initialize.
                        DispatcherHelper.UIDispatcher.Invoke(new Action(() => exceptionReporter.Show(unhandledException)));
                    }

                    // The process is terminating anyway after this event; exiting explicitly ends
                    // it with code 1 once the report is closed.
                    Environment.Exit(1);
                };
        }
        #endregion

        #region Private Methods

        private void NetTerminalPlusDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LogExceptions(e.Exception);

            if (MessageBox.Show(CyneVan.Resources.Views.MainWindow.TEXT_MESSAGEBOX_EXCEPTION_OCCURED,
                                CyneVan.Resources.Views.MainWindow.HEADER_MESSAGEBOX_EXCEPTION_OCCURED,
                                MessageBoxButton.YesNo, 
                                MessageBoxImage.Error) == MessageBoxResult.Yes)
            {
                DispatcherHelper.UIDispatcher.Invoke(new Action(() => exceptionReporter.Show(e.Exception)));
            }

            // Marking it handled keeps the application running after UI thread errors, unlike the
            // AppDomain handler which always exits.
            e.Handled = true;
        }

        /// <summary>
        /// Logs every inner exception (including the base exception, e.g. the
        /// passed exception
        /// </summary>
        /// <param name="exception">Exception</param>
        private void LogExceptions(Exception exception)
        {
            // Walks the whole InnerException chain, outermost first, writing source, message and
            // stack trace of each level.
            do
            {
                Logger.Debug(exception.Source);
                Logger.Debug(exception.Message);
                Logger.Debug(exception.StackTrace);
                
                exception = exception.InnerException;
            }
            while (exception != null);
        }

        private static void InitialiseLogging(String appDataDefaultFolder)
        {
            // Crash logs go to a CrashReports subfolder; failure to create it ends the process
            // like the data folder check.
            if (!Directory.Exists(appDataDefaultFolder + Path.DirectorySeparatorChar + "CrashReports"))
            {
                try
                {
                    Directory.CreateDirectory(appDataDefaultFolder + Path.DirectorySeparatorChar + "CrashReports");
                }
                catch (UnauthorizedAccessException exception)
                {
                    MessageBox.Show(DeviceTreeViewModel.TEXT_MESSAGEBOX_ERROR_CREATING_CRASH_REPORT_DIRECTORYFormat(appDataDefaultFolder + Path.DirectorySeparatorChar + "CrashReports"),
                                    DeviceTreeViewModel.HEADER_MESSAGEBOX_ERROR_CREATING_CRASH_REPORT_DIRECTORY, 
                                    MessageBoxButton.OK, 
                                    MessageBoxImage.Error);
                       
                    Environment.Exit(1);
                }
            }
            // File name is stamped to the minute at type initialisation, so each start gets its
            // own log; e.g. 9 March 2024 14:05 gives NetTerminalPlus20240309_1405.log. Two starts
            // within the same minute share one file. The time is read once, so its parts agree.
            DateTime now = DateTime.Now;
            LogFileInfo = new FileInfo(String.Format("{0}{1}CrashReports{1}NetTerminalPlus{2:d4}{3:d2}{4:d2}_{5:d2}{6:d2}.log", appDataDefaultFolder, 
                                                    Path.DirectorySeparatorChar, now.Year, now.Month, now.Day, now.Hour, now.Minute));

            LoggingConfiguration loggingConfig = new LoggingConfiguration();
           
            FileTarget fileTarget = new FileTarget();
            loggingConfig.AddTarget("file", fileTarget);

            fileTarget.FileName = LogFileInfo.FullName;
            // Only the time of day is written per line, as the date is already in the file name.
            fileTarget.Layout = @"${date:format=HH\:mm\:ss} ${message}";

            // Trace is the lowest level, so every message from every logger reaches the file.
            LoggingRule rule = new LoggingRule("*", LogLevel.Trace, fileTarget);
            loggingConfig.LoggingRules.Add(rule);

            // Assigning the configuration replaces any NLog configuration loaded from files.
            LogManager.Configuration = loggingConfig;

            Logger = LogManager.GetCurrentClassLogger();
        }

        private static void InitialiseExceptionReporter()
        {
            exceptionReporter = new ExceptionReporter();
            // Settings from the application configuration are read first, so the values set below
            // override them.
            exceptionReporter.ReadConfig();
            exceptionReporter.Config.ShowFullDetail = false;

            exceptionReporter.Config.TitleText = "NetTerminal Plus - Error Report";
            // A screenshot is attached to each report, capturing whatever is on screen when it is
            // shown.
            exceptionReporter.Config.TakeScreenshot = true;
            exceptionReporter.Config.ShowFlatButtons = false;
            exceptionReporter.Config.CompanyName = "BraleNix GmbH";
            exceptionReporter.Config.ShowLessMoreDetailButton = true;
            exceptionReporter.Config.AppName = "NetTerminal Plus";
            // Version comes from the running assembly, so reports always match the deployed build.
            exceptionReporter.Config.AppVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            exceptionReporter.Config.AppAssembly = System.Reflection.Assembly.GetExecutingAssembly();
        }

        #endregion
    }
}

using CyneVan.Controllers;
using Magellan;
using Magellan.Framework;
using System.Windows;

namespace CyneVan.Views.ModalWindows.GatewayWizard {
    /// <summary>
    /// Interaction logic for GatewayWizardWindow.xaml
    /// </summary>
    public partial class GatewayWizardWindow : Window {
        /// <summary>
        /// [ctor] Set up the wizard navigation and
        /// navigate to the first step.
        /// </summary>
        public GatewayWizardWindow() {
            // MainFrame is null until this runs, so it must come before CreateNavigator.
            InitializeComponent();

            // setup navigation
            var factory = new AsyncControllerFactory();
            // This name must match the route's controller default, "GatewayWizard".
            factory.Register("GatewayWizard", () => new GatewayWizardController());
            var routeCatalog = new ControllerRouteCatalog(factory);
            // {action} picks the controller method, e.g. "gatewayWizard/Step1" runs Step1.
            routeCatalog.MapRoute("gatewayWizard/{action}", new { controller = "GatewayWizard" });

            var navigatorFactory = new NavigatorFactory(routeCatalog);
            navigator = navigatorFactory.CreateNavigator(this.MainFrame);
            // The pages in the frame work on the wizard's view model.
            MainFrame.Navigated += (sender, e) => ((FrameworkElement)e.Content).DataContext = DataContext;

            // kick it off
            navigator.Navigate<GatewayWizardController>(x => x.Step1());
        }

        private readonly INavigator navigator;

        /// <summary>
        /// Shows the second step of the wizard.
        /// </summary>
        public void ShowStep2() {
            navigator.Navigate<GatewayWizardController>(x => x.Step2());
        }
    }
}

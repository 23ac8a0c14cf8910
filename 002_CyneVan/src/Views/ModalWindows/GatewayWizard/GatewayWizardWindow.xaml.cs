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
            var navigator = navigatorFactory.CreateNavigator(this.MainFrame);

            // kick it off
            navigator.Navigate<GatewayWizardController>(x => x.Step1());
        }
    }
}

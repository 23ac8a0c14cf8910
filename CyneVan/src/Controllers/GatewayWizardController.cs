/*
 * Magellan controller for a two-page wizard: Step1 opens the first page and clears navigation
 * history, and Step2 opens the second.
 */
using Magellan.Framework;
using System.Windows;

namespace CyneVan.Controllers
{
    internal class GatewayWizardController : Controller
    {
        public ActionResult Step1()
        {
            return Page("AddGatewayWizardStep1View").ClearNavigationHistory();
        }

        public ActionResult Step2()
        {
            return Page("AddGatewayWizardStep2View");
        }
    }
}

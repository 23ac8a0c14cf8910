/*
 * Embeds the WPF terminal view in a Windows Forms control, building its gateway, location and
 * feeder from the constructor arguments. The gateway view model's client feeds the terminal view
 * model, and Guid and TerminalClient expose the feeder's identifier and that same client.
 */
using System;
using System.Windows.Forms.Integration;
using CyneVan.DataModel;
using CyneVan.Keyboards;
using CyneVan.ViewModels;

namespace CyneVan.Views.WinForms
{
    public class TerminalHost : ElementHost
    {
        private readonly Feeder feeder;
        private readonly GatewayViewModel gatewayViewModel;
        
        public TerminalHost(string ipAddressGateway = "192.168.1.1", int portNumberGateway = 30001, int canAddressTerminal = 1, KeyboardType keyboardType = KeyboardType.FIFTEEN_KEYS)
        {
            Gateway gateway = new Gateway("Gateway 1", ipAddressGateway, portNumberGateway);
            gatewayViewModel = new GatewayViewModel(gateway, new LocationViewModel(new Location("Location 1"), new FeedingPlantViewModel(new System.Collections.ObjectModel.Collection<Location>())));

            // The CAN address and keyboard type are used only here, reaching the terminal through
            // the feeder passed to its view model.
            feeder = new Feeder("Feeder 1", canAddressTerminal, keyboardType);

            var terminal = new Terminal(new TerminalViewModel(gatewayViewModel.TerminalClient, feeder, 8, 21));
            Child = terminal;
            // Only this host's own location, gateway and feeder exist; its gateway is connected here.
            gatewayViewModel.Connect();
        }

        public Guid Guid
        {
            get { return feeder.Guid; }
        }

        public SyteLix.NetTerminal.TerminalClient TerminalClient
        {
            get { return gatewayViewModel.TerminalClient; }
        }
    }
}

/*
 * Backs the dialog for adding or editing a gateway, which holds the description, the IP address, a
 * port limited to 30000 to 30003, connection and reconnect flags, and an optional nested feeder
 * dialog model. Defaults are derived from the gateway number. IDataErrorInfo flags an empty
 * description and an empty or malformed IP address. The close command is enabled only when those
 * checks pass and, if AddFeeder is set, the nested feeder description is filled in.
 */
using System;
using System.ComponentModel;
using Cinch;
using System.IO.Ports;
using MEFedMVVM.ViewModelLocator;
using System.ComponentModel.Composition;
using System.Text.RegularExpressions;

namespace CyneVan.ViewModels.ModalWindows
{
    [ExportViewModel("GatewayParametersViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class GatewayParametersViewModel : ViewModelBase, IDataErrorInfo
    {
        #region Feldvariablen
        private string descriptionGateway;
        private String ipAddressGateway;
        private int portNumberGateway;
        private Boolean isConnected;
        /// <summary>
        /// Reconnecting and adding a feeder together with the gateway are both on by default.
        /// </summary>
        private Boolean tryReconnect = true;
        private Boolean addFeeder = true;
        private FeederParametersViewModel feederParametersViewModel;
        #endregion

        #region Konstruktoren

        public GatewayParametersViewModel(int numberNewGateway, FeederParametersViewModel feederParametersViewModel)
        {
            
            this.descriptionGateway = CyneVan.Resources.Views.ModalWindows.GatewayParameterControl.TEXT_DEFAULT_TEXTBOX_DESCRIPTION_GATEWAYFormat(numberNewGateway);
            // The gateway number becomes the last part of the default IP address. For example,
            // gateway 5 gets an address ending in ".5". A number above 255 would fail the IP
            // pattern, so closing stays disabled until the address is edited.
            this.ipAddressGateway = string.Format("192.168.1.{0}", numberNewGateway);
            this.portNumberGateway = 30001;

            this.feederParametersViewModel = feederParametersViewModel;

            ChangePortNumberGateway = new SimpleCommand<int, int>(
                delegate (int commandParameter)
                {
                    switch (commandParameter)
                    { 
                        case -1:
                            // Decrementing is disabled at 30000 and incrementing at 30003, which
                            // match the setter's limits.
                            return (PortNumberGateway > 30000);
                        
                        case 1:
                            return (PortNumberGateway < 30003);

                        default:
                            return true;
                    }
                },
                delegate(int inOrDecrement)
                {
                     PortNumberGateway += inOrDecrement;
                });

            this.CloseAddOrEditGatewayPopupCommand = new SimpleCommand<object, bool?>(CanExecuteCloseGatewayPopupCommand,
               delegate(bool? result)
               {
                   CloseActivePopUpCommand.Execute(result);
               });

        }
        #endregion

        #region Properties

        public SimpleCommand<int, int> ChangePortNumberGateway
        {
            get;
            private set;
        }

        public SimpleCommand<object, bool?> CloseAddOrEditGatewayPopupCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Exposes the nested feeder parameters, so the same dialog can collect a first feeder.
        /// </summary>
        public FeederParametersViewModel FeederParameterViewModel
        {
            get
            {
                return feederParametersViewModel;  
            }
        }

        public string DescriptionGateway
        {
            get
            {
                return this.descriptionGateway;
            }

            set
            {
                if (value == descriptionGateway)
                    return;
                
                descriptionGateway = value;
                NotifyPropertyChanged("DescriptionGateway");
            }
        }

        public string IPAddressGateway
        {
            get
            {
                return this.ipAddressGateway;
            }

            set
            {
                if (value == ipAddressGateway)
                    return;

                ipAddressGateway = value;
                NotifyPropertyChanged("IPAddressGateway");
            }
        }

        public int PortNumberGateway
        {
            get 
            {
                return this.portNumberGateway;
            }

            set 
            {
                // An equal value or one outside 30000 to 30003 is silently ignored, with no
                // notification.
                if (value == portNumberGateway || value < 30000 || value > 30003)
                    return;

                portNumberGateway = value;
                NotifyPropertyChanged("PortNumberGateway");
            }
        }
        
        public Boolean IsConnected 
        {
            get
            {
                return isConnected;
            }
            set
            {
                if (value == isConnected)
                    return;

                isConnected = value;
                NotifyPropertyChanged("IsConnected");
            }
        }

        public Boolean TryReconnect
        {
            get
            {
                return tryReconnect;
            }

            set
            {
                if (value == tryReconnect)
                    return;

                tryReconnect = value;

                NotifyPropertyChanged("TryReconnect");
            }
        }

        public Boolean AddFeeder
        {
            get { return addFeeder; }
            set { 
            
                if (value == addFeeder)
                    return;

                addFeeder = value; 
                NotifyPropertyChanged("AddFeeder");
            }
        }
        #endregion

        #region Interface IDataErrorInfo
        
        public string this[string columnName]
        {
            get
            {
                string result = null;

                switch (columnName)
                {
                    case "DescriptionGateway":
                        if (string.IsNullOrEmpty(DescriptionGateway))
                            result = CyneVan.Resources.Views.ModalWindows.GatewayParameterControl.TEXT_ERROR_MESSAGE_TEXTBOX_DESCRIPTION_GATEWAY_EMPTY;

                        break;

                    case "IPAddressGateway":
                        if (string.IsNullOrEmpty(IPAddressGateway))
                            result = CyneVan.Resources.Views.ModalWindows.GatewayParameterControl.TEXT_ERROR_MESSAGE_TEXTBOX_IP_ADDRESS_GATEWAY_EMPTY;
                        else
                        {
                            // Accepts exactly four dot-separated numbers from 0 to 255, each one
                            // to three digits long, and leading zeros such as "01" pass. A last
                            // part of 256 fails, because it matches none of the alternatives.
                            Regex regEx = new Regex(@"^(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
                            
                            if (!regEx.IsMatch(IPAddressGateway) && !string.IsNullOrEmpty(IPAddressGateway))
                                result = CyneVan.Resources.Views.ModalWindows.GatewayParameterControl.TEXT_ERROR_MESSAGE_IP_ADDRESS_GATEWAY_INVALID;
                        }
                        break;
                }

                return result;
            }

        }

        /// <summary>
        /// Null means no object-level error. Validation is reported per property through the
        /// indexer.
        /// </summary>
        public string Error
        {
            get { return null; }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Repeats the indexer's description and IP checks, so the close button is disabled while
        /// either error is shown.
        /// </summary>
        private bool CanExecuteCloseGatewayPopupCommand(object obj)
        {
            if ( string.IsNullOrEmpty(IPAddressGateway)  ||
                 string.IsNullOrEmpty(DescriptionGateway) )
                return false;

            // Prüfen ob die IPAdresse in der Form 192.168.1.0 gültig ist
            Regex regEx = new Regex(@"^(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
            if (!regEx.IsMatch(IPAddressGateway))
                    return false;

            // Falls der Benutzer auch einen Feeder hinzufügen will -> Feederbeschreibung geprüfen.
            if (AddFeeder && feederParametersViewModel != null && string.IsNullOrEmpty(feederParametersViewModel.DescriptionFeeder))
            {
                return false;
            }

            return true;
        }

        #endregion

    }
}

/*
 * Keeps one location node of the device tree in step with its data object and the XML database.
 * The constructor wraps each stored gateway in a GatewayViewModel and starts a connect for each.
 * The commands lead to Insert, Add, Delete, DeleteAllChildren and ChangeProperties. Each of these
 * edits the view-model Children and Location.Children together, calls DataAccess.XmlDatabase.Save,
 * and sends messenger notifications such as "RefreshCollection", "RemoveLocation" and the tab
 * "Add"/"Remove" messages. Removal paths run DisconnectGateways first, because it reaches the
 * gateways and feeder tabs through Children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MEFedMVVM.ViewModelLocator;

using GalaSoft.MvvmLight;
using Cinch;
using CyneVan.DataModel;

using CyneVan.Views.ModalWindows.GatewayWizard;
using CyneVan.Views.ModalWindows;
using CyneVan.ViewModels.ModalWindows;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;

namespace CyneVan.ViewModels
{
    /// <summary>
    /// A <see cref="LocationViewModel"/> everything related to the tree structure.
    /// </summary>
    [ExportViewModel("LocationViewModel")]
    public class LocationViewModel : DeviceViewModel
    {
        /// <summary>
        /// The data object that this node mirrors. Its Children list must hold the same gateways,
        /// in the same order, as this node's Children, because every edit changes both lists and
        /// then saves.
        /// </summary>
        public CyneVan.DataModel.Location Location
        {
            get;
            set;
        }

        /// <summary>
        /// The parent is the feeding-plant root. Gateways are wrapped in data order. Each
        /// GatewayViewModel constructor also builds its feeders and opens their tabs, so loading a
        /// location has UI side effects before any connect starts.
        /// </summary>
        public LocationViewModel(CyneVan.DataModel.Location location, FeedingPlantViewModel parentFeedingPlant)
            : base(parentFeedingPlant)
        {
            this.Location = location;
            Name = location.Name;

            foreach (DataModel.Gateway gateway in location.Children)
            {
                Children.Add(new GatewayViewModel(gateway, this));
            }

            // Every loaded gateway starts connecting as soon as its location is built; each
            // connect runs in the background, so construction does not wait.
            foreach (GatewayViewModel gatewayViewModel in Children)
            {
                gatewayViewModel.ConnectGatewayCommand.Execute(null);
            }


            AddGatewayAutoSearchFeedersCommand = new SimpleCommand<object, object>(
                (obj) => 
                    {
                        // Always disabled, so its empty action is never reached through the UI.
                        return false;  
                    }, 
                (obj) =>
                    {
                            
                    });


            // The wizard path (Insert) adds a bare gateway and then connects it.
            AddGatewayWizardCommand = new SimpleCommand<object, IUIVisualizerService>(this.Insert);

            // The combined path (Add) can also create the gateway's first feeder in the same
            // dialog.
            AddGatewayCommand = new SimpleCommand<object, IUIVisualizerService>(this.Add);

            // The bool command parameter reaches Delete as isConfirmationNeeded. The CanExecute
            // lambda ignores its argument and only counts sibling locations: with two locations
            // the command is enabled, with one it is disabled.
            DeleteLocationCommand = new SimpleCommand<object, bool>(
                (isCommandEnabled) =>
                    {
                        // The last remaining location can never be deleted; Delete repeats this
                        // check with a warning message.
                        if (Parent.Children.Count <= 1)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }, this.Delete);

            // Enabled only while this location has at least one gateway; the argument is ignored.
            DeleteAllGatewaysCommand = new SimpleCommand<object, IMessageBoxService>(
                (obj) => isDeleteAllGatewaysCommandEnabled(obj),
                this.DeleteAllChildren);

            LocationPropertiesCommand = new SimpleCommand<object, IUIVisualizerService>(this.ChangeProperties);
        }




        #region Property Commands


        public SimpleCommand<object, object> AddGatewayAutoSearchFeedersCommand
        {
            get;
            private set;
        }

        public SimpleCommand<object, IUIVisualizerService> AddGatewayWizardCommand
        {
            get;
            private set;
        }

        public SimpleCommand<object, IUIVisualizerService> AddGatewayCommand
        {
            get;
            private set;
        }
        public SimpleCommand<object, bool> DeleteLocationCommand
        {
            get;
            private set;
        }
        public SimpleCommand<object, IMessageBoxService> DeleteAllGatewaysCommand
        {
            get;
            private set;
        }
        public SimpleCommand<object, IUIVisualizerService> LocationPropertiesCommand
        {
            get;
            private set;
        }
        #endregion Property Commands


        #region CommandMethods

        public override void Delete(bool isConfirmationNeeded)
        {
            // This check runs again here because Delete is public and can be called without going
            // through CanExecute. With exactly one location, the user only sees a warning and
            // nothing changes.
            if (Parent.Children.Count == 1)
            {
                MessageBox.Show(
                    Resources.ViewModel.Devices.LocationViewModel.TEXT_MESSAGEBOX_WARNING_CANNOT_DELETE_LAST_LOCATION,
                    Resources.ViewModel.Devices.LocationViewModel.HEADER_MESSAGEBOX_WARNING_CANNOT_DELETE_LAST_LOCATION,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }
            else if (Location.Children.Count > 0)
            {
                MessageBoxResult result = MessageBox.Show(
                    Location.Children.Count == 1 ? Resources.ViewModel.Devices.LocationViewModel.TEXT_MESSAGEBOX_CONFIRMATION_DELETE_LOCATION_WITH_GATEWAY : string.Format(Resources.ViewModel.Devices.LocationViewModel.TEXT_MESSAGEBOX_CONFIRMATION_DELETE_LOCATION_WITH_GATEWAYS, Location.Children.Count),
                    Resources.ViewModel.Devices.LocationViewModel.HEADER_MESSAGEBOX_CONFIRMATION_DELETE_LOCATION,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);
                if (result == MessageBoxResult.No)
                {
                    return;
                }
            }
            else
            {
                // An empty location is deleted without asking unless the caller requested
                // confirmation.
                if (isConfirmationNeeded)
                {
                    MessageBoxResult result = MessageBox.Show(
                        Resources.ViewModel.Devices.LocationViewModel.TEXT_MESSAGEBOX_CONFIRMATION_DELETE_LOCATION,
                        Resources.ViewModel.Devices.LocationViewModel.HEADER_MESSAGEBOX_CONFIRMATION_DELETE_LOCATION,
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question);
                    if (result == MessageBoxResult.No)
                    {
                        return;
                    }
                }
            }


            // Gateways are disconnected and their feeder tabs closed while they are still
            // children, before this node leaves the tree.
            DisconnectGateways();

            // The tree node is removed first. The "RemoveLocation" message follows, then the data
            // removal and the save.
            Parent.Children.Remove(this);
            Messenger.Default.Send(new NotificationMessage<LocationViewModel>(this, this, "Remove location"), "RemoveLocation");
            // Locations are removed from the database root list directly, not through a parent
            // data object as gateways and feeders are.
            DataAccess.XmlDatabase.Locations.Remove(this.Location);
            DataAccess.XmlDatabase.Save();
        }

        /// <summary>
        /// Does nothing and shows no prompt when the location has no gateways. After Yes, the view
        /// and data lists are cleared together and saved in one call.
        /// </summary>
        public override void DeleteAllChildren(IMessageBoxService messageBoxService)
        {
            if (Children.Count > 0)
            {
                if (messageBoxService.ShowYesNo(Resources.ViewModel.Devices.LocationViewModel.TEXT_MESSAGEBOX_CONFIRMATION_DELETE_ALL_GATEWAYS, CustomDialogIcons.Question) == CustomDialogResults.No)
                {
                    return;
                }

                // Must run before Children.Clear, since it walks Children to reach each gateway
                // and its feeder tabs.
                DisconnectGateways();
                Children.Clear();
                Location.Children.Clear();
                DataAccess.XmlDatabase.Save();
                // Raised by hand because clearing Children does not set HasChildren through its
                // property.
                NotifyPropertyChanged("HasChildren");
            }
        }

        /// <summary>
        /// For each gateway, executes its disconnect command and sends a "Remove" message for every
        /// feeder tab, with this location as sender. No data is removed and nothing is saved here;
        /// callers do that afterwards.
        /// </summary>
        private void DisconnectGateways()
        {
            foreach (var child in Children)
            {

                ((GatewayViewModel)child).DisconnectGatewayCommand.Execute(null);
                // Every gateway child must be a GatewayViewModel and every grandchild a
                // FeederViewModel, or the casts throw.
                foreach (var feeder in child.Children)
                {
                    Messenger.Default.Send(new NotificationMessage<Telerik.Windows.Controls.RadPane>(this, ((FeederViewModel)feeder).FeederTab, "RemoveNotify"), "Remove");
                }
            }
        }

        /// <summary>
        /// Same rule as the gateway's delete-all-feeders check, one level up: false only for zero
        /// gateways.
        /// </summary>
        private bool isDeleteAllGatewaysCommandEnabled(object obj)
        {
            if (Children.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Only the name can be edited. The view is registered for this call alone and unregistered
        /// at the end, whether the dialog is accepted or cancelled.
        /// </summary>
        public override void ChangeProperties(IUIVisualizerService uiVisualizerService)
        {

            uiVisualizerService.Register("LocationPropertiesView", typeof(LocationPropertiesView));
            // The dialog view model receives this node itself rather than copied values.
            LocationParametersViewModel viewModel = new LocationParametersViewModel(this);

            // The view-model name is set and announced before the data name is copied and saved,
            // in the same order as the gateway's ChangeProperties.
            if (uiVisualizerService.ShowDialog("LocationPropertiesView", viewModel) == true)
            {
                Name = viewModel.DescriptionLocation;
                Messenger.Default.Send(new NotificationMessage<DeviceViewModel>(this, this, "Name of location changed"), "RefreshCollection");
                this.Location.Name = viewModel.DescriptionLocation;
                DataAccess.XmlDatabase.Save();
            }

            uiVisualizerService.Unregister("LocationPropertiesView");
        }

        public override void Insert(IUIVisualizerService uiVisualizerService)
        {

            uiVisualizerService.Register("AddGatewayWizard", typeof(GatewayWizardWindow));
            // Children.Count + 1 is the next running number; for example, 2 existing gateways
            // gives 3. A null feeder view model means the wizard creates no feeder.
            GatewayParametersViewModel viewModel = new GatewayParametersViewModel(this.Children.Count + 1, null);
            if (uiVisualizerService.ShowDialog("AddGatewayWizard", viewModel) == true)
            {
                // The IP address is passed as the string from the dialog, and the data-model
                // constructor turns it into the gateway's address.
                CyneVan.DataModel.Gateway gateway = new DataModel.Gateway(viewModel.DescriptionGateway, viewModel.IPAddressGateway, viewModel.PortNumberGateway);
                // Building the view model creates its TerminalClient for the new endpoint. A new
                // gateway has no feeders, so no tabs open.
                GatewayViewModel gatewayViewModel = new GatewayViewModel(gateway, this);
                Children.Add(gatewayViewModel);
                // The view model is added before the data object; both must be in place before
                // Save so the file matches the tree.
                Location.Children.Add(gateway);
                CyneVan.DataAccess.XmlDatabase.Save();
                // The connect starts only after the save, so it never holds up storing the
                // gateway.
                gatewayViewModel.ConnectGatewayCommand.Execute(null);

                Messenger.Default.Send(new NotificationMessage<DeviceViewModel>(this, this, "Gateway added"), "RefreshCollection");
            }
            // Raised even when the dialog is cancelled, which is harmless because nothing changed.
            NotifyPropertyChanged("HasChildren");
            uiVisualizerService.Unregister("AddGatewayWizard");



        }

        /// <summary>
        /// Creates a gateway and, if the user asked for one, its first feeder, all from one dialog.
        /// </summary>
        public override void Add(IUIVisualizerService uiVisualizerService)
        {
            uiVisualizerService.Register("AddGatewayAndFeederView", typeof(AddGatewayAndFeederView));
            // The embedded feeder dialog starts at running number 1, since the new gateway has no
            // feeders yet.
            GatewayParametersViewModel viewModel = new GatewayParametersViewModel(this.Children.Count + 1, new FeederParametersViewModel(1));
            if (uiVisualizerService.ShowDialog("AddGatewayAndFeederView", viewModel) == true)
            {
                CyneVan.DataModel.Gateway gateway = new DataModel.Gateway(viewModel.DescriptionGateway, viewModel.IPAddressGateway, viewModel.PortNumberGateway);

                GatewayViewModel gatewayViewModel = new GatewayViewModel(gateway, this);

                Children.Add(gatewayViewModel);
                // The feeder goes into gatewayViewModel.Children before the connect below runs.
                // Because of that, the blinking and final IsConnected values, which the gateway
                // pushes to all its children, also reach this feeder.
                if(viewModel.AddFeeder)
                {
                   CyneVan.DataModel.Feeder feeder = new DataModel.Feeder(viewModel.FeederParameterViewModel.DescriptionFeeder, viewModel.FeederParameterViewModel.CANAddressTerminal, viewModel.FeederParameterViewModel.SelectedKeyboardType);
                   FeederViewModel feederViewModel = new FeederViewModel(feeder, gatewayViewModel);
                   gatewayViewModel.Children.Add(feederViewModel);
                   gateway.Children.Add(feeder);
                   // The tab message uses this location as sender, while the gateway's own
                   // AddFeeder sends it from the gateway.
                   Messenger.Default.Send(new NotificationMessage<Telerik.Windows.Controls.RadPane>(this, feederViewModel.FeederTab, "Title"), "Add");
                }
                // The gateway is attached to the location only after its optional feeder, so a
                // single Save stores both.
                Location.Children.Add(gateway);
                CyneVan.DataAccess.XmlDatabase.Save();
                // Connecting happens after saving, so a slow or failed connect never delays
                // persisting the new gateway.
                gatewayViewModel.ConnectGatewayCommand.Execute(null);
                Messenger.Default.Send(new NotificationMessage<DeviceViewModel>(this, this, "Gateway and feeder added"), "RefreshCollection");
            }
            // Raised even when the dialog is cancelled, as in Insert.
            NotifyPropertyChanged("HasChildren");
            uiVisualizerService.Unregister("AddGatewayAndFeederView");
        }
        #endregion CommandMethods
    }
}

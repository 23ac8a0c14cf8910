/*
 * Wraps a Feeder data object as a tree node under a GatewayViewModel and owns a terminal pane
 * built on the gateway's terminal client. Context-menu and double-click commands lead to Activate,
 * which asks the pane host through Messenger, with the token "Activate", to bring the pane
 * forward. Delete and ChangeProperties change the view model and the underlying Feeder or Gateway
 * data together and then call XmlDatabase.Save. Delete also sends the pane with the token "Remove"
 * so it can be closed.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Telerik.Windows.Controls;
using Cinch;
using CyneVan.DataModel;
using CyneVan.Helpers.GUI;
using CyneVan.Resources.ViewModel.Devices;
using CyneVan.Views;
using CyneVan.Views.ModalWindows;
using CyneVan;
using CyneVan.ViewModels.ModalWindows;
using CyneVan.Resources.Views;
using CyneVan.DataAccess;

namespace CyneVan.ViewModels
{
    public class FeederViewModel : DeviceViewModel
    {
        #region Data
        private readonly TerminalViewModel terminalViewModel;
        private bool isConnected = true;
        #endregion // Data

        /// <summary>
        /// Both arguments must be non-null: the feeder's name is read and the gateway's
        /// TerminalClient is handed to the terminal view model.
        /// </summary>
        public FeederViewModel(Feeder feeder, GatewayViewModel parentGateway)
            : base(parentGateway)
        {
            Feeder = feeder;
            Name = feeder.Name;

            ActivateFeederViaContextMenuCommand = new SimpleCommand<Object, Object>(dummyParameter => Activate());
            ActivateFeederViaDoubleClickCommand = new RelayCommand<EventArgs>(Activate);
            DeleteFeederCommand = new SimpleCommand<Object, bool>(Delete);
            FeederPropertiesCommand = new SimpleCommand<Object, IUIVisualizerService>(ChangeProperties);

            // terminalViewModel is set inside this expression so that ChangeProperties and
            // RefreshTerminal can later reach the same terminal that the tab shows.
            FeederTab = new Terminal(terminalViewModel = new TerminalViewModel(parentGateway.TerminalClient, feeder, 8,21))
                            {
                                Title = Name
                            };
        }

        #region Properties
        public Feeder Feeder { get; set; }
        
        public string FeederParameters
        {
            // Reads Feeder.Handheld.CanAddress on every get, so Handheld must be set before the
            // tooltip binds.
            get { return Resources.Views.DeviceTree.TOOLTIP_FEEDER_NODEFormat(Feeder.Handheld.CanAddress);}
        }
        
        public LocalizedRadPane FeederTab { get; set; }
        
        public bool IsConnected
        {
            get { return isConnected; }
            set
            {
                if(value != isConnected)
                {
                    isConnected = value;
                    NotifyPropertyChanged("IsConnected");
                }
            }
        }
        #endregion // Properties

        #region Commands
        public SimpleCommand<Object, Object> ActivateFeederViaContextMenuCommand { get; private set; }
        public RelayCommand<EventArgs> ActivateFeederViaDoubleClickCommand { get; private set; }
        public SimpleCommand<Object, bool> DeleteFeederCommand { get; private set; }
        public SimpleCommand<Object, IUIVisualizerService> FeederPropertiesCommand { get; private set; }
        #endregion // Commands
    
        #region Abstract implementations
        public override void Delete(bool isConfirmationNeeded)
        {
            // The && short-circuits, so no box is shown when confirmation is not needed, and only
            // an answer of No stops the delete.
            if(isConfirmationNeeded && MessageBox.Show(Resources.ViewModel.Devices.FeederViewModel.TEXT_MESSAGEBOX_CONFIRMATION_DELETE_FEEDER,
                                Resources.ViewModel.Devices.FeederViewModel.HEADER_MESSAGEBOX_CONFIRMATION_DELETE_FEEDER, 
                                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }

            // Removes the node from the view tree and then the feeder from the gateway's data
            // before saving. The cast holds because the constructor always passes a
            // GatewayViewModel as parent.
            Parent.Children.Remove(this);
            ((GatewayViewModel)Parent).Gateway.Children.Remove(Feeder);
            XmlDatabase.Save();

            Messenger.Default.Send(new NotificationMessage<RadPane>(this, FeederTab, "RemoveNotify"), "Remove");
            // Assigning the property to itself fires the parent's HasChildren notification so its
            // expander updates after the removal.
            Parent.HasChildren = Parent.HasChildren;
        }

        public override void DeleteAllChildren(IMessageBoxService messageBoxService)
        {
        }

        public override void ChangeProperties(IUIVisualizerService uiVisualizerService)
        {
           uiVisualizerService.Register("FeederPropertiesView", typeof(FeederPropertiesView));

            var vm = new FeederParametersViewModel(Children.Count + 1)
                         {
                             DescriptionFeeder = Name, 
                             CANAddressTerminal = Feeder.Handheld.CanAddress,
                         };
            vm.SelectedKeyboardType = Feeder.Handheld.KeyboardType;
            // Registration happens just before the dialog is shown and is undone at the end of the
            // method, so each call registers the view again.
            bool? dialogResult = uiVisualizerService.ShowDialog("FeederPropertiesView", vm);

            // Changes are applied only on an explicit true; a null or false result leaves the view
            // state and the data untouched.
            if (dialogResult != null && dialogResult == true)
            {
                Name = vm.DescriptionFeeder;
                
                FeederTab.Title = vm.DescriptionFeeder;
                
                terminalViewModel.KeyboardType = vm.SelectedKeyboardType;
                terminalViewModel.SetKeyboard(vm.SelectedKeyboardType);
                terminalViewModel.SetCanAddress(vm.CANAddressTerminal);
                // The view-side changes (name, tab title, keyboard, CAN address) are made and
                // announced before the Feeder data is updated and saved.
                Messenger.Default.Send(new NotificationMessage<DeviceViewModel>(this, this, "Name of feeder changed"), "RefreshCollection");

                Feeder.Name = vm.DescriptionFeeder;
                Feeder.Handheld.CanAddress = vm.CANAddressTerminal;
                Feeder.Handheld.KeyboardType = vm.SelectedKeyboardType;             
                XmlDatabase.Save();
            }

            // Runs whether or not the dialog was confirmed.
            uiVisualizerService.Unregister("FeederPropertiesView");
        }

        public override void Insert(IUIVisualizerService uiVisualizerService)
        {
        }

        public override void Activate()
        {
            Messenger.Default.Send(new NotificationMessage<RadPane>(this, FeederTab, "ActivationNotify"), "Activate");
        }
        #endregion // Abstract implementations

        #region Miscellaneous
        /// <summary>
        /// Forwards to the terminal owned by this feeder's tab.
        /// </summary>
        public void RefreshTerminal()
        {
            terminalViewModel.RefreshDisplay();
        }

        public void Activate(EventArgs mouseButtonEventArgs)
        {
            // The cast throws if the event args are not mouse-button args; only a left-button
            // double click activates the pane.
            MouseButtonEventArgs m = (MouseButtonEventArgs)mouseButtonEventArgs;
            if (m.ChangedButton == MouseButton.Left && m.ClickCount == 2)
            {
                Activate();
            }
        }
        #endregion // Miscellaneous
    }
}

/*
 * Keeps the device tree's view of locations, gateways and feeders, and lets the user add a
 * location, clear the whole tree or act on the selected node from the keyboard. The constructor
 * does all the wiring: it subscribes to messenger messages, tagged with the tokens
 * "RemoveLocation" and "RefreshCollection", and builds the three commands. Tree changes are made
 * on feedingPlantViewModel.Children, and any change to the location list is also written through
 * XmlDatabase and saved. After each change the IsPopulated and HintEmptyLocation notifications are
 * raised so the view re-reads those computed properties.
 */
using Cinch;
using CyneVan.DataAccess;
using CyneVan.DataModel;
using CyneVan.ViewModels.ModalWindows;
using CyneVan.Views.ModalWindows;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Telerik.Windows.Controls;

namespace CyneVan.ViewModels
{
    public class DeviceTreeViewModel : Cinch.ViewModelBase
    {
        /// <summary>
        /// Parent node that owns the location view models, and whose Children list is changed here
        /// when locations are added, removed or cleared.
        /// </summary>
        private FeedingPlantViewModel feedingPlantViewModel;

        public DeviceTreeViewModel(ObservableCollection<DeviceViewModel> locations, FeedingPlantViewModel feedingPlantViewModel)
        {
            this.feedingPlantViewModel = feedingPlantViewModel;
            this.TreeDataSource = locations;
            // The messenger token means only messages sent with "RemoveLocation" reach this
            // handler, which takes the location out of the tree and re-evaluates IsPopulated.
            Messenger.Default.Register<NotificationMessage<LocationViewModel>>(this,
                      "RemoveLocation", locationViewModel =>
                      {
                          feedingPlantViewModel.Children.Remove(locationViewModel.Content);
                          NotifyPropertyChanged("IsPopulated");
                      });

            Messenger.Default.Register<NotificationMessage<DeviceViewModel>>(this,
                     "RefreshCollection", RefreshDeviceCollectionView);

            AddLocationCommand = new SimpleCommand<object, IUIVisualizerService>(
               delegate(IUIVisualizerService uiVisualizerService)
               {
                   LocationViewModel locationViewModel = null;
                   // The view is registered only while the dialog is open, and it is unregistered
                   // after the dialog closes whether the user confirmed or cancelled.
                   uiVisualizerService.Register("AddLocationView", typeof(AddLocationView));

                   // The proposed location number is one past the stored count. For example, with
                   // two stored locations the dialog suggests location 3.
                   var locationParametersViewModel = new LocationParametersViewModel(XmlDatabase.Locations.Count+1);

                   var result = uiVisualizerService.ShowDialog("AddLocationView", locationParametersViewModel);
                   // ShowDialog returns a nullable bool, so a closed or cancelled dialog (null or
                   // false) adds nothing and saves nothing.
                   if (result.HasValue && result.Value)
                   {
                       Location newLocation = new Location(locationParametersViewModel.DescriptionLocation);

                       locationViewModel = new LocationViewModel(newLocation, this.feedingPlantViewModel);
                       feedingPlantViewModel.Children.Add(locationViewModel);

                       // The new location goes into both the tree and the stored list, and Save
                       // writes the list at once.
                       XmlDatabase.Locations.Add(newLocation);
                       XmlDatabase.Save();
                   }
                   uiVisualizerService.Unregister("AddLocationView");
                   // Both notifications are raised even on cancel, so the view always re-reads the
                   // computed properties.
                   NotifyPropertyChanged("IsPopulated");
                   NotifyPropertyChanged("HintEmptyLocation");

               });

            ClearDeviceTreeCommand = new SimpleCommand<object, object>(CanExecuteClearDeviceTreeCommand,
                delegate
                {
                    // Clearing happens only after the user confirms. Answering No leaves the tree
                    // and the stored data unchanged.
                    if (MessageBox.Show(CyneVan.Resources.ViewModel.DeviceTreeViewModel.TEXT_MESSAGEBOX_CONFIRMATION_DELETE_DEVICE_TREE, CyneVan.Resources.ViewModel.DeviceTreeViewModel.HEADER_MESSAGEBOX_CONFIRMATION_DELETE_DEVICE_TREE,
                            MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                        return;
                    
                    // Each entry is cast to LocationViewModel, each location child to
                    // GatewayViewModel, and each gateway child to FeederViewModel. Every feeder's
                    // tab is asked to close, and every gateway is disconnected, before the nodes
                    // are deleted.
                    foreach (LocationViewModel location in TreeDataSource)
                    {
                        foreach (GatewayViewModel gateway in location.Children)
                        {
                            foreach (FeederViewModel feeder in gateway.Children)
                            {
                                Messenger.Default.Send<NotificationMessage<RadPane>>(new NotificationMessage<RadPane>(this, feeder.FeederTab,"RemoveNotify"),
                                     "Remove");
                            }
                            gateway.DisconnectGatewayCommand.Execute(null);
                        }
                    }
                    // After the view models and the stored locations are emptied, one default
                    // location numbered 1 is created and saved, so a cleared tree still holds
                    // exactly one location.
                    feedingPlantViewModel.DeleteAllChildren(new WPFMessageBoxService());
                    XmlDatabase.Locations.Clear();

                    Location newLocation = new Location(CyneVan.Resources.Views.ModalWindows.AddLocationView.TEXT_DEFAULT_TEXTBOX_DESCRIPTION_LOCATIONFormat(1));

                    LocationViewModel locationViewModel = new LocationViewModel(newLocation, feedingPlantViewModel);
                    feedingPlantViewModel.Children.Add(locationViewModel);

                    XmlDatabase.Locations.Add(newLocation);
                    XmlDatabase.Save();
                    NotifyPropertyChanged("IsPopulated");
                    NotifyPropertyChanged("HintEmptyLocation");
                        
                });

            KeyPressedCommand = new SimpleCommand<object, EventToCommandArgs>(
                x =>
                {
                    // Assumes the event that triggered the command carries KeyEventArgs.
                    Key key = ((KeyEventArgs)x.EventArgs).Key;
                    switch (key)
                    {
                        case Key.Return:
                            // Return, Insert, Delete, Add and Subtract act only when no modifier
                            // key is held and a node is selected, so Ctrl or Shift combinations
                            // are ignored.
                            if (SelectedViewModel != null && ModifierKeys.None == Keyboard.Modifiers)
                                SelectedViewModel.Activate();
                            break;
                        case Key.Insert:
                            if (SelectedViewModel != null && ModifierKeys.None == Keyboard.Modifiers)
                                SelectedViewModel.Insert(new WPFUIVisualizerService());
                            break;
                        case Key.Delete:
                            if (SelectedViewModel != null && ModifierKeys.None == Keyboard.Modifiers)
                                SelectedViewModel.Delete(true);
                            break;
                        case Key.Add:
                            if (SelectedViewModel != null && ModifierKeys.None == Keyboard.Modifiers)
                                SelectedViewModel.Add(new WPFUIVisualizerService());
                            break;
                        case Key.Subtract:
                        case Key.OemMinus:
                            if (SelectedViewModel != null && ModifierKeys.None == Keyboard.Modifiers)
                                SelectedViewModel.DeleteAllChildren(new WPFMessageBoxService());
                            break;
                        // WPF reports Key.System when Alt is part of the keystroke, so any Alt
                        // combination on a selected node opens its properties.
                        case Key.System:
                            if (SelectedViewModel != null && System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Alt)
                                SelectedViewModel.ChangeProperties(new WPFUIVisualizerService());
                            break;
                        // Ctrl+O connects the selected node and Ctrl+W disconnects it. Any other
                        // modifier set does nothing.
                        case Key.O:
                            if (SelectedViewModel != null && System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Control )
                                SelectedViewModel.Connect();
                            break;
                        case Key.W:
                            if (SelectedViewModel != null && System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Control )
                                SelectedViewModel.Disconnect();
                            break;
                    }
                });
        }

    #region Properties

        public ObservableCollection<DeviceViewModel> TreeDataSource
        {
            get;
            set;
        }

        public SimpleCommand<object, IUIVisualizerService> AddLocationCommand
        {
            get;
            private set;
        }

        public SimpleCommand<object, object> ClearDeviceTreeCommand
        {
            get;
            private set;
        }

        public DeviceViewModel SelectedViewModel
        {
            get;
            set;
        }

        /// <summary>
        /// True whenever there is more than one entry, or one entry that has children. For example,
        /// a single location with no gateways gives false, while two empty locations give true.
        /// </summary>
        public bool IsPopulated
        {
            get
            {
                if (TreeDataSource.Count == 0 || (TreeDataSource.Count == 1 && !TreeDataSource[0].HasChildren))
                    return false;

                return true;
            }
        }

        /// <summary>
        /// With no locations, the hint names the add-location button. Otherwise it names the first
        /// location, regardless of how many locations exist.
        /// </summary>
        public string HintEmptyLocation
        {
            get 
            {
                if (feedingPlantViewModel.Children.Count == 0)
                    return CyneVan.Resources.Views.DeviceTree.TEXTBOX_HINT_NO_LOCATION_DEFINEDFormat(
                                     CyneVan.Resources.Views.DeviceTree.TEXT_BUTTON_ADD_LOCATION);

                return CyneVan.Resources.Views.DeviceTree.TEXTBOX_HINT_EMPTY_LOCATIONFormat(
                                     feedingPlantViewModel.Children[0].Name); 
                
            }

        }
        
 	    public SimpleCommand<object, EventToCommandArgs> KeyPressedCommand
 	    {
 	         get;
             private set;
 	    }
    #endregion

    #region Private Methods
        /// <summary>
        /// Refresh re-applies the default collection view's sorting, filtering and grouping to
        /// TreeDataSource, then IsPopulated is re-read.
        /// </summary>
        private void RefreshDeviceCollectionView(NotificationMessage<DeviceViewModel> message)
        {
            ICollectionView dataView = CollectionViewSource.GetDefaultView(this.TreeDataSource);
            dataView.Refresh();

            NotifyPropertyChanged("IsPopulated");
        }

        /// <summary>
        /// The clear command is disabled only while the tree has no entries at all.
        /// </summary>
        private bool CanExecuteClearDeviceTreeCommand(object obj)
        {
            if (TreeDataSource.Count == 0)
                return false;

            return true;
        }
    #endregion
        
        
    }
}

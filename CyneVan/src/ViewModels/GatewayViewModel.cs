/*
 * Represents one gateway in the device tree and backs its context-menu commands. It holds the
 * gateway data object, a terminal client built from the gateway's IP address and port, and one
 * FeederViewModel child per stored feeder. A connect attempt runs on a BackgroundWorker while a
 * separate thread blinks IsConnected through the UI dispatcher; the completion handler stops the
 * blink and writes the real state, which the IsConnected setter pushes to every feeder. Adding,
 * deleting and editing change both the view-model tree and the data model, save the XML database,
 * and send Messenger notifications that add or remove feeder tabs or refresh collections.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cinch;
using SyteLix.NetTerminal;
using GalaSoft.MvvmLight;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using CyneVan.Views.ModalWindows;
using CyneVan.ViewModels.ModalWindows;
using Microsoft.Practices.Unity;
using System.Net.Sockets;
using System.ComponentModel;

namespace CyneVan.ViewModels
{
    /// <summary>
    /// Everything in <see cref="GatewayViewModel"/> deals with the tree structure and the context menu
    /// </summary>
    public class GatewayViewModel: DeviceViewModel
    {
        #region Properties

        public CyneVan.DataModel.Gateway Gateway
        {
            get;
            set;
        }

        /// <summary>
        /// just for formatting the tooltip
        /// </summary>
        public string GatewayParameters
        {
            get
            { 
                // Reads Gateway on each call, so the tooltip follows address and port changes made
                // in ChangeProperties.
                return string.Format(Resources.Views.DeviceTree.TOOLTIP_GATEWAY_NODE, Gateway.IPAddress, Gateway.PortNumber); 
            }
        }

        public SyteLix.NetTerminal.TerminalClient TerminalClient
        {
            get;
            set;
        }

        /// <summary>
        /// Performs connect and close for TerminalClient; after an attempt its IsConnected is
        /// copied into this view model's IsConnected.
        /// </summary>
        private TerminalClientThread terminalClientThread;

        // Set while a connect attempt runs; a second attempt cannot start until it has finished.
        private bool connectionInProgress;

        private bool isConnected;
        public bool IsConnected
        {
            get
            {
                return isConnected;
            }

            // PropertyChanged is raised only on a real change, but the value is pushed to every
            // child on each assignment; each child is cast to FeederViewModel, so any other child
            // type throws InvalidCastException.
            set
            {
                if (value != isConnected)
                {
                    isConnected = value;
                    NotifyPropertyChanged("IsConnected");
                }
                foreach (DeviceViewModel feederViewModel in this.Children)
                {
                    ((FeederViewModel)feederViewModel).IsConnected = value;
                }
            }
        }

        #endregion Properties

        #region ctor


        public GatewayViewModel(CyneVan.DataModel.Gateway gateway, LocationViewModel parentLocation)
         : base(parentLocation)
        {
            this.Gateway = gateway;
            this.Name = gateway.Name;
            // The client is built once here from the stored endpoint; ChangeProperties later
            // retargets it by setting its address and port.
            this.TerminalClient = new TerminalClient(this.Gateway.IPAddress, this.Gateway.PortNumber);
            this.terminalClientThread = new TerminalClientThread();


            foreach (CyneVan.DataModel.Feeder feeder in gateway.Children)
            {
                FeederViewModel feederViewModel = new FeederViewModel(feeder, this);
                Children.Add(feederViewModel);
                // Each stored feeder's tab is announced with the token "Add", in the same order as
                // gateway.Children.
                Messenger.Default.Send(new NotificationMessage<Telerik.Windows.Controls.RadPane>(this, feederViewModel.FeederTab, "Title"), "Add");
            }

            // The can-execute delegate returns true, so auto search is enabled at all times.
            AutoSearchFeedersCommand = new SimpleCommand<object, object>(
                (theObject) => true,
                (
                (dummyObject) =>
                {
                    Microsoft.Practices.Unity.UnityContainer unityContainer = CyneVan.NetTerminalPlusApp.UnityContainer;
                   // Resolves IFeederScan from the Unity container, overriding the constructor
                   // parameters named logAction and gateway.
                   DataModel.IFeederScan feederScan = unityContainer.Resolve<DataModel.IFeederScan>(
                                new Microsoft.Practices.Unity.ParameterOverrides()
                                { { "logAction", "dd" }, { "gateway", Gateway } }
                                );


                    foreach (CyneVan.DataModel.Feeder feeder in feederScan.AllHandhelds)
                    {
                        // AddFeeder saves the database once per found handheld.
                        AddFeeder(feeder);
                    }

                }
                )
                );

            // Wizard and plain add end in the same dialog, because Insert forwards to Add.
            AddFeederWizardCommand = new SimpleCommand<object, IUIVisualizerService>(this.Insert);

            AddFeederCommand = new SimpleCommand<object, IUIVisualizerService>(this.Add);

            DeleteGatewayCommand = new SimpleCommand<object, bool>(this.Delete);

            // Enabled only while the gateway has at least one feeder child.
            DeleteAllFeedersCommand = new SimpleCommand<object, IMessageBoxService>(
                (obj) => isDeleteAllFeedersCommandEnabled(obj),
                this.DeleteAllChildren);

            ConnectGatewayCommand = new SimpleCommand<object, object>(
                (obj) => 
                    { 
                        // While a connect attempt runs, IsConnected flips but connectionInProgress
                        // stays true, so the command stays disabled throughout the blink.
                        return !IsConnected && !connectionInProgress; 
                    }, 
                (obj) =>
                    {
                        ConnectToGateway();
                    }
                    );

            DisconnectGatewayCommand = new SimpleCommand<object, object>(
                (obj) => 
                    { 
                        // During a connect attempt IsConnected alternates, so this command's
                        // enabled state alternates with it.
                        return IsConnected; 
                    },
                (obj) =>
                    {
                        DisconnectFromGateway();
                    });

            GatewayPropertiesCommand = new SimpleCommand<object, IUIVisualizerService>(this.ChangeProperties);



        }

         /// <summary>
         /// Returns at once; the outcome is only visible once the worker's completion handler has
         /// run.
         /// </summary>
         void ConnectToGateway()
        {
            // Shared by the blink thread and the completion handler; the completion handler sets
            // it back to false, so the blink loop ends once the connect attempt finishes.
            connectionInProgress = true;
            // While the connect attempt runs, IsConnected is toggled every 300 ms so the tree
            // shows a blinking state; because of this, IsConnected means nothing until
            // RunWorkerCompleted has run. The toggle runs on the UI thread, where the feeders are
            // added and deleted, and not after the attempt has finished.
            Thread checkConnectionThread = new Thread(
                (dummyObject) => 
                    {
                        while(connectionInProgress)
                        {
                            // Invoke blocks this thread until the toggle has run on the UI thread,
                            // so toggles cannot pile up; together with the sleep this gives one
                            // flip per roughly 300 ms.
                            DispatcherHelper.UIDispatcher.Invoke(new Action(() => { if (connectionInProgress) IsConnected = !IsConnected; }));
                            Thread.Sleep(300);
                        }
                    });
            // A Thread created this way is a foreground thread, so it keeps the process alive
            // until its loop ends.
            checkConnectionThread.Start();

            BackgroundWorker backgroundWorker = new BackgroundWorker(){WorkerReportsProgress = false, WorkerSupportsCancellation = false};
            backgroundWorker.DoWork += new DoWorkEventHandler(
                (object sender, DoWorkEventArgs args) => 
                    {
                        try
                        {
                            // Runs on a worker thread; a SocketException is swallowed, so a failed
                            // attempt shows only as terminalClientThread.IsConnected being false
                            // afterwards.
                            terminalClientThread.Connect(TerminalClient);  
                        }
                        catch(SocketException e)
                        {
                            System.Diagnostics.Debug.WriteLine("do nothing on error");
                            // No Error Message -> see Bug #188
                        }
                    }
                );

            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                (object sender, RunWorkerCompletedEventArgs args) =>
                    {
                        // Stop the blink loop before the real state is written.
                        connectionInProgress = false;
                        // Replaces whatever value the blink left with the actual connection state,
                        // and the setter passes it on to every feeder.
                        IsConnected = terminalClientThread.IsConnected;
                        if (IsConnected)
                        {
                            // Terminals are refreshed only after a successful connect.
                            TerminalClient.RefreshAllTerminals();
                        }
                    }
                );


            // The completion handler runs when the DoWork delegate returns, whether Connect
            // succeeded or threw.
            backgroundWorker.RunWorkerAsync();
        }

         void DisconnectFromGateway()
        {
            terminalClientThread.Close();
            // Setting false pushes the state to every feeder and makes the connect command
            // executable again.
            IsConnected = false;
        }

        ~GatewayViewModel()
        {
            // Runs on the finalizer thread when the view model is garbage collected.
            terminalClientThread.Close();
        }

        #endregion ctor

        #region Property Commands


        public SimpleCommand<object, object> AutoSearchFeedersCommand
        {
            get;
            private set;
        }


        public SimpleCommand<object, IUIVisualizerService> AddFeederWizardCommand
        {
            get;
            private set;
        }
        public SimpleCommand<object, IUIVisualizerService> AddFeederCommand
        {
            get;
            private set;
        }
        public SimpleCommand<object, bool> DeleteGatewayCommand
        {
            get;
            private set;
        }
        public SimpleCommand<object, IMessageBoxService> DeleteAllFeedersCommand
        {
            get;
            private set;
        }
        public SimpleCommand<object, object> ConnectGatewayCommand
        {
            get;
            private set;
        }
        public SimpleCommand<object, object> DisconnectGatewayCommand
        {
            get;
            private set;
        }
        public SimpleCommand<object, IUIVisualizerService> GatewayPropertiesCommand
        {
            get;
            private set;
        }
        #endregion Property Commands

        #region CommandMethods

        /// <summary>
        /// Confirmation is chosen from the data model's feeder count: with feeders a warning is
        /// shown whatever isConfirmationNeeded says; with none a question is shown only if
        /// isConfirmationNeeded is true. Answering No leaves everything unchanged.
        /// </summary>
        public override void Delete(bool isConfirmationNeeded)
        {
            if (Gateway.Children.Count > 0)
            {

                // With one feeder the singular text is used; with three, the plural text is
                // formatted with 3.
                MessageBoxResult result = MessageBox.Show(
                    Gateway.Children.Count == 1 ? Resources.ViewModel.Devices.GatewayViewModel.TEXT_MESSAGEBOX_CONFIRMATION_DELETE_GATEWAY_WITH_FEEDER : string.Format(Resources.ViewModel.Devices.GatewayViewModel.TEXT_MESSAGEBOX_CONFIRMATION_DELETE_GATEWAY_WITH_FEEDERS, Gateway.Children.Count),
                    Resources.ViewModel.Devices.GatewayViewModel.HEADER_MESSAGEBOX_CONFIRMATION_DELETE_GATEWAY,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);
                if (result == MessageBoxResult.No)
                {
                    return;
                }
            }
            else
            {
                if (isConfirmationNeeded)
                {
                    MessageBoxResult result = MessageBox.Show(
                        Resources.ViewModel.Devices.GatewayViewModel.TEXT_MESSAGEBOX_CONFIRMATION_DELETE_GATEWAY,
                        Resources.ViewModel.Devices.GatewayViewModel.HEADER_MESSAGEBOX_CONFIRMATION_DELETE_GATEWAY,
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question);
                    if (result == MessageBoxResult.No)
                    {
                        return;
                    }
                }
            }



            // Must run while Children still lists the feeders, because the tabs are found through
            // them.
            RemoveAllFeederTabs();

            Parent.Children.Remove(this);

            ((LocationViewModel)Parent).Location.Children.Remove(Gateway);
            // Saved after the gateway is removed from its location, so the stored file no longer
            // contains it; Parent is assumed to be a LocationViewModel.
            DataAccess.XmlDatabase.Save();
            // Assigns the property its own value so its setter runs after the child was removed.
            Parent.HasChildren = Parent.HasChildren;
            Messenger.Default.Send(new NotificationMessage<DeviceViewModel>(this, this, "Gateway deleted"), "RefreshCollection");
            // The connection is closed last, after the node has left the tree and the database.
            DisconnectFromGateway();


        }

        public override void DeleteAllChildren(IMessageBoxService messageBoxService)
        {
            // With no children nothing is asked and nothing changes.
            if (Children.Count > 0)
            {
                if (messageBoxService.ShowYesNo(Resources.ViewModel.Devices.GatewayViewModel.TEXT_MESSAGEBOX_CONFIRMATION_DELETE_ALL_FEEDERS, CustomDialogIcons.Question) == CustomDialogResults.No)
                {
                    return;
                }

                // Must precede Children.Clear, since it iterates Children to find each feeder tab.
                RemoveAllFeederTabs();

                Children.Clear();
                // Both the view-model list and the data-model list are cleared so the saved file
                // matches the tree.
                Gateway.Children.Clear();
                DataAccess.XmlDatabase.Save();
                NotifyPropertyChanged("HasChildren");
            }
        }

        private void RemoveAllFeederTabs()
        {
            // Sends each feeder's tab with the token "Remove"; every child is cast to
            // FeederViewModel.
            foreach (var child in Children)
            {
                Messenger.Default.Send(new NotificationMessage<Telerik.Windows.Controls.RadPane>(this, ((FeederViewModel)child).FeederTab, "RemoveNotify"), "Remove");
            }
        }

        private bool isDeleteAllFeedersCommandEnabled(object obj)
        {
            // Equivalent to Children.Count > 0.
            if (Children.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public override void ChangeProperties(IUIVisualizerService uiVisualizerService)
        {
            uiVisualizerService.Register("GatewayPropertiesView", typeof(GatewayPropertiesView));
            // The first argument is the child count plus one, e.g. 3 with two feeders.
            GatewayParametersViewModel viewModel = new GatewayParametersViewModel(Children.Count + 1, null)
            {
                DescriptionGateway = this.Name,
                IPAddressGateway = this.Gateway.IPAddress.ToString(),
                PortNumberGateway = this.Gateway.PortNumber,
                IsConnected = this.IsConnected
            };


            // ShowDialog yields a nullable bool, so comparing with true treats both false and null
            // as cancel.
            if (uiVisualizerService.ShowDialog("GatewayPropertiesView", viewModel) == true)
            {
               
                this.Name = viewModel.DescriptionGateway;
                Messenger.Default.Send(new NotificationMessage<DeviceViewModel>(this, this, "Name of gateway changed"), "RefreshCollection");

                this.Gateway.Name = viewModel.DescriptionGateway;
                // IPAddress.Parse throws FormatException for text that is not an IP address.
                this.Gateway.IPAddress = System.Net.IPAddress.Parse(viewModel.IPAddressGateway);
                this.Gateway.PortNumber = viewModel.PortNumberGateway;

                DataAccess.XmlDatabase.Save();

                // Disconnects before the client is given the new address and port.
                DisconnectFromGateway();
                this.TerminalClient.IPAddress = this.Gateway.IPAddress;
                this.TerminalClient.PortNumber = this.Gateway.PortNumber;
                this.terminalClientThread.Close();

                // Calls ConnectToGateway directly, without the connect command's can-execute
                // check.
                if(viewModel.TryReconnect)
                {
                    ConnectToGateway();
                }

            }

            // The view is registered for the duration of one dialog only.
            uiVisualizerService.Unregister("GatewayPropertiesView");
        }

        /// <summary>
        /// Adds a feeder through the feeder dialog, as Add does.
        /// </summary>
        public override void Insert(IUIVisualizerService uiVisualizerService)
        {
            Add(uiVisualizerService);
        }

        public override void Add(IUIVisualizerService uiVisualizerService)
        {
            uiVisualizerService.Register("FeederParametersView", typeof(AddFeederView));
            // The first argument is the child count plus one, e.g. 1 for a gateway with no
            // feeders.
            FeederParametersViewModel viewModel = new FeederParametersViewModel(Children.Count + 1);

            if (uiVisualizerService.ShowDialog("FeederParametersView", viewModel) == true)
            {
                // The feeder is built from the dialog's description, CAN address and selected
                // keyboard type.
                AddFeeder(new DataModel.Feeder(viewModel.DescriptionFeeder, viewModel.CANAddressTerminal, viewModel.SelectedKeyboardType));
            }


            uiVisualizerService.Unregister("FeederParametersView");
        }

        /// <summary>
        /// Puts a feeder below this gateway, stores it and opens its tab.
        /// </summary>
        private void AddFeeder(CyneVan.DataModel.Feeder feeder)
        {
            FeederViewModel feederViewModel = new FeederViewModel(feeder, this);
            // During a connect attempt this copies the current blink value; the completion handler
            // then overwrites it with the real state through the setter.
            feederViewModel.IsConnected = IsConnected;
            // The feeder goes into both the view-model tree and the data model before saving, so
            // the stored file includes it.
            Children.Add(feederViewModel);
            Gateway.Children.Add(feeder);
            DataAccess.XmlDatabase.Save();
            // The tab is announced with the token "Add", as in the constructor.
            Messenger.Default.Send(new NotificationMessage<Telerik.Windows.Controls.RadPane>(this, feederViewModel.FeederTab, "Title"), "Add");
            // Called after the tab has been announced.
            feederViewModel.RefreshTerminal();
            NotifyPropertyChanged("HasChildren");
        }

        public override void Connect()
        {
            // Uses the command's can-execute check, so it does nothing while connected or while an
            // attempt runs.
            if (ConnectGatewayCommand.CanExecute(null))
            {
                ConnectToGateway();
            }
        }

        public override void Disconnect()
        {
            // Unlike Connect, no state check is made first.
            DisconnectFromGateway();
        }

        #endregion CommandMethods

    }
}

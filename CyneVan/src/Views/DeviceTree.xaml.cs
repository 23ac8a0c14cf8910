namespace CyneVan.Views {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    
    /// <summary>
    /// View of the device tree that displays all defined locations using TreeView.
    /// </summary>
    public sealed partial class DeviceTree {
        private bool isInitialised;

        private CyneVan.ViewModels.DeviceTreeViewModel viewModel;

        /// <summary>
        /// <para type="description">Initializes a new instance of the <see cref="DeviceTree"/> class.</para>
        /// </summary>
        public DeviceTree() {
            this.InitializeComponent();
        }

        private void DeviceTreeViewLoaded(object sender, RoutedEventArgs eventArgs) {
            // Loaded fires again whenever the control re-enters the visual tree. The flag keeps
            // the view models and DataContext from being rebuilt.
            if (!this.isInitialised) {
                var feedingPlantViewModel = new CyneVan.ViewModels.FeedingPlantViewModel(
                    CyneVan.DataAccess.XmlDatabase.Locations);

                this.viewModel = new CyneVan.ViewModels.DeviceTreeViewModel(
                    feedingPlantViewModel.Children, feedingPlantViewModel);

                this.DataContext = this.viewModel;
                this.isInitialised = true;
            }            
        }

        private void SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> eventArgs) {
            // A selection that is not a DeviceViewModel fails the cast and leaves
            // SelectedViewModel unchanged. A null selection passes the cast and clears it.
            try {
                this.viewModel.SelectedViewModel =
                    (CyneVan.ViewModels.DeviceViewModel)eventArgs.NewValue;
            }
            catch (System.InvalidCastException) { }
        }

        private void DeviceTreePreviewKeyDown(object sender, KeyEventArgs keyEventArgs) {
            // Every key goes to the view model first, so Alt+Enter still reaches the properties.
            this.viewModel.KeyPressedCommand.Execute(
                new Cinch.EventToCommandArgs(sender, this.viewModel.KeyPressedCommand, null, keyEventArgs));

            // While Alt is held, keys arrive as Key.System. Handling them stops the tree from
            // reacting.
            if (keyEventArgs.Key == Key.System &&
                        Keyboard.Modifiers == ModifierKeys.Alt) {
                keyEventArgs.Handled = true;
            }         
        }

        /// <summary>
        /// A double click with the left button on a feeder opens its terminal tab.
        /// </summary>
        private void FeederMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArgs) {
            var feeder = (CyneVan.ViewModels.FeederViewModel)((FrameworkElement)sender).DataContext;
            feeder.ActivateFeederViaDoubleClickCommand.Execute(eventArgs);
        }
    }
}

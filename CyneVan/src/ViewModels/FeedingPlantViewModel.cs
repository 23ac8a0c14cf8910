/*
 * Builds the root node of the device tree from a collection of locations. It has no parent and
 * wraps each location in a LocationViewModel whose parent is this node. Of its command methods
 * only DeleteAllChildren acts; Delete, ChangeProperties and Insert do nothing here.
 */
using MEFedMVVM.ViewModelLocator;
using CyneVan.DataModel;

using System.Collections.ObjectModel;
using Cinch;

namespace CyneVan.ViewModels
{
    /// <summary>
    /// Literally, the root node for the TreeView
    /// </summary>
    [ExportViewModel("FeedingPlantViewModel")]
    public class FeedingPlantViewModel : DeviceViewModel
    {

        /// <summary>
        /// Initializes all child device nodes for the TreeView 
        /// </summary>
        public FeedingPlantViewModel(Collection<Location> locations)
            : base(null)
        {
            foreach (Location location in locations)
            {
                // Children keep the order of the locations collection.
                LocationViewModel locationViewModel = new LocationViewModel(location, this);
                Children.Add(locationViewModel);
            }

        }



        #region CommandMethods

        public override void Delete(bool isConfirmationNeeded)
        {
        }

        public override void DeleteAllChildren(IMessageBoxService messageBoxService)
        {
            // Only the child view models are removed; no location is removed from the data model
            // and nothing is saved.
            Children.Clear();
        }

        public override void ChangeProperties(IUIVisualizerService uiVisualizerService)
        {
        }

        public override void Insert(IUIVisualizerService uiVisualizerService)
        {
        }

        #endregion CommandMethods
    }
}

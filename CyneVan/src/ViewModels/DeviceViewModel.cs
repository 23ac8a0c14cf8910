/*
 * Base node for a tree of device view models, where each node keeps a parent fixed at construction
 * (null for a root) and an observable list of children that subclasses fill. Subclasses must
 * supply delete, delete-all-children, edit-properties and insert behaviour, while Add, Connect,
 * Disconnect and Activate do nothing unless overridden. IsSelected and HasChildren raise change
 * notifications so bound tree views stay in step.
 */
using System.Collections.ObjectModel;
using Cinch;

namespace CyneVan.ViewModels
{
    public abstract class DeviceViewModel : ViewModelBase
    {
        #region Data
        private readonly ObservableCollection<DeviceViewModel> children;
        private readonly DeviceViewModel parent;
        private bool isSelected;
        #endregion // Data

        #region Abstract methods
        public abstract void Delete(bool isConfirmationNeeded);
        public abstract void DeleteAllChildren(IMessageBoxService messageBoxService);
        public abstract void ChangeProperties(IUIVisualizerService uiVisualizerService);
        public abstract void Insert(IUIVisualizerService uiVisualizerService);
        #endregion // Abstract methods

        #region Constructor
        /// <summary>
        /// Creates a root node, since Parent stays null.
        /// </summary>
        protected DeviceViewModel()
            : this(null)
        {
        }

        protected DeviceViewModel(DeviceViewModel parent)
        {
            this.parent = parent;
            children = new ObservableCollection<DeviceViewModel>();
        }
        #endregion // Constructor

        #region Properties
        public ObservableCollection<DeviceViewModel> Children
        {
            get 
            { 
                return children;
            }
        }

        public DeviceViewModel Parent
        {
            get 
            { 
                return parent;
            }
        }

        public string Name { get; set; }

        public bool IsSelected
        {
            get 
            { 
                return isSelected; 
            }
            set
            {
                // Notifies only on a real change, so setting the same value twice raises no event.
                if(value != isSelected)
                {
                    isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        public bool HasChildren
        {
            // Computed from Children.Count on each read, so it needs no backing field.
            get
            {
                if (Children.Count == 0) return false;
                return true;
            }
            // The assigned value is ignored; setting this only raises the notification, which
            // makes bindings re-read the count after children were added or removed.
            set
            {
                NotifyPropertyChanged("HasChildren");
            }
        }
        #endregion // Properties
    
        public virtual void Add(IUIVisualizerService uiVisualizerService)
        {
        }

        public virtual void Disconnect()
        {
        }

        public virtual void Connect()
        {
        }

        public virtual void Activate()
        {
        }
    }
}

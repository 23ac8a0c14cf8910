using System.Collections.ObjectModel;

namespace CyneVan.DataModel
{
    /// <summary>
    /// NodeBase class is base for all node instances inside the device tree.
    /// The main focus lies in providing a string property for the name of the actual node and a list of children
    /// which allows to represent nodes in a hierarchy.
    /// </summary>
    public class NodeBase
    {
        /// <summary>
        /// Children is created empty here; only subclasses can replace it.
        /// </summary>
        public NodeBase(string deviceName)
        {
            Name = deviceName;
            Children = new Collection<NodeBase>();
        }

        public string Name { get; set; }

        /// <summary>
        /// Gets a collection of child nodes for this node
        /// </summary>
        public Collection<NodeBase> Children { get; protected set; }
    }
}

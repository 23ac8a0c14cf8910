using CyneVan.Logic;
namespace CyneVan.DataModel
{
    /// <summary>
    /// Location class serves as data model for a location node inside the device tree
    /// </summary>
    public class Location : NodeBase
    {
        /// <summary>
        /// Top node of the device tree; Children holds gateways.
        /// </summary>
        public Location(string locationName) : base(locationName)
        {
        }
    }
}

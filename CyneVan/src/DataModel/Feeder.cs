using System;
using CyneVan.Logic;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyneVan.Keyboards;

namespace CyneVan.DataModel
{
    /// <summary>
    /// Represents a data model for the feeder business object
    /// </summary>
    public class Feeder : NodeBase
    {
        /// <summary>
        /// Each new feeder gets a fresh Guid and its own handheld whose name derives from the
        /// feeder name.
        /// </summary>
        public Feeder(string feederName = "Feeder", int canAddressTerminal = 0x01, KeyboardType keyboardType = KeyboardType.FIFTEEN_KEYS)
            : base(feederName)
        {
            Guid = System.Guid.NewGuid();
            Handheld = new Handheld(string.Format("Handheld {0}", feederName), canAddressTerminal, keyboardType);
        }

        public Guid Guid { get; set; }

        public Handheld Handheld { get; set; }
    }

    /// <summary>
    /// Represents a virtual feeder scan that provides a list of predefined handhelds
    /// </summary>
    class VirtualFeederScan : Collection<Feeder>, IFeederScan
    {
        /// <summary>
        /// Returns a fixed result of two default fifteen-key feeders at CAN address 1 and never
        /// touches a bus.
        /// </summary>
        public VirtualFeederScan()
        {
            Initialize();
        }

        public IFeederScan ScanBusForHandhelds()
        {
            return this;
        }

        /// <summary>
        /// Returns a list of all previously found Feeder
        /// </summary>
        public List<Feeder> AllHandhelds
        {
            get { return this.ToList(); }
        }

        /// <summary>
        /// Initializes the scan result with two 15 keys feeders
        /// </summary>
        void Initialize()
        {
            // Both entries are equal in settings but differ in Guid.
            Add(new Feeder());
            Add(new Feeder("Feeder", 1, KeyboardType.FIFTEEN_KEYS));
        }
    }
}

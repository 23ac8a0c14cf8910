using CyneVan.Logic;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SyteLix.NetTerminal;
namespace CyneVan.DataModel
{
    /// <summary>
    /// Represents an actual arrangement of handheld feeders
    /// </summary>
    class FeederScan : Collection<Feeder>, IFeederScan
    {
        /// <summary>
        /// The collection starts empty and ScanBusForHandhelds adds nothing, so AllHandhelds is
        /// always empty here.
        /// </summary>
        public FeederScan()
        {
            ScanBusForHandhelds();
        }

        /// <summary>
        /// Initializes the scan result
        /// </summary>
        public IFeederScan ScanBusForHandhelds()
        {
            return this;
        }

        /// <summary>
        /// Returns a list of all previously found Feeder
        /// </summary>
        public List<Feeder> AllHandhelds
        {
            get { return this.ToList<Feeder>(); }
        }
    }
}

using System.Collections.Generic;

namespace CyneVan.DataModel
{
    /// <summary>
    /// A search for the handhelds behind a gateway; AllHandhelds holds a feeder for each one found.
    /// </summary>
    public interface IFeederScan
    {
        IFeederScan ScanBusForHandhelds();

        List<Feeder> AllHandhelds { get; }
    }
}

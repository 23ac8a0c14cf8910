using System.Net;
using CyneVan.Logic;
using SyteLix.NetTerminal;
namespace CyneVan.DataModel
{
    /// <summary>
    /// Gateway class provides to data model for a gateway node in the device tree.
    /// </summary> 
    public class Gateway : NodeBase
    {
        /// <summary>
        /// Defaults match those used when loading the settings file.
        /// </summary>
        public Gateway(string gatewayName = "Gateway", string ipAddress = "192.168.1.1", int portNumber = 30000) : base(gatewayName)
        {
            Name = gatewayName;

            // TryParse should not be used here, because user inputs are validated by regex
            IPAddress = IPAddress.Parse(ipAddress);

            PortNumber = portNumber; // Validated by regex in Feeder VM
        }

        public int PortNumber { get; set; }

        public IPAddress IPAddress { get; set; }
    }
}

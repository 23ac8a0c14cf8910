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
        private readonly Gateway gateway;
        private readonly NLog.Logger logger;

        /// <summary>
        /// Scans the CAN bus behind the gateway at once; logAction names the log that the scan
        /// writes to.
        /// </summary>
        public FeederScan(Gateway gateway, string logAction)
        {
            this.gateway = gateway;
            this.logger = NLog.LogManager.GetLogger(logAction);
            ScanBusForHandhelds();
        }

        /// <summary>
        /// Initializes the scan result
        /// </summary>
        public IFeederScan ScanBusForHandhelds()
        {
            Clear();
            using (var socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp))
            {
                socket.Connect(gateway.IPAddress, gateway.PortNumber);
                var scanner = new SyteLix.Communication.CANBusScanner(new SyteLix.Communication.SocketGateway(socket)) { ScanTime = 3000 };
                scanner.Scan();
                int[,] nodes = scanner.GetCANTypeList();
                for (int i = 0; i < nodes.GetLength(0); i++)
                {
                    logger.Trace("Node at CAN address {0}: {1}", nodes[i, 0], scanner.GetSoftwareName(nodes[i, 0]));
                    // Type 0x15 is a handheld terminal.
                    if (nodes[i, 1] == 0x15)
                    {
                        Add(new Feeder(string.Format("Feeder {0}", nodes[i, 0]), nodes[i, 0]));
                    }
                }
            }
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

using System.Net.Sockets;

namespace SyteLix.Communication
{
    /// <summary>
    /// IGateway over the Ethernet-CAN gateway's TCP link, framed by GatewayReader and GatewayWriter,
    /// so that CAN jobs such as the bus scan run through the gateway.
    /// </summary>
    public class SocketGateway : IGateway
    {
        private readonly Socket socket;
        private readonly GatewayReader reader;
        private readonly GatewayWriter writer;

        public SocketGateway(Socket socket)
        {
            this.socket = socket;
            // A read waits only briefly, as a CAN card's read does; callers poll.
            reader = new GatewayReader(socket) { Timeout = 20 };
            writer = new GatewayWriter(socket);
        }

        public CANMessageFilter Filter
        {
            get { return reader.Filter; }
            set { reader.Filter = value; }
        }

        public bool ReadCANMessage(CANMessage message)
        {
            return reader.ReadCANMessage(message);
        }

        public bool WriteCANMessage(CANMessage message)
        {
            writer.WriteCANMessage(message);
            return true;
        }

        public void Close()
        {
            socket.Close();
        }

        public void DiscardInBuffer()
        {
            byte[] buffer = new byte[256];
            while (socket.Available > 0)
            {
                socket.Receive(buffer);
            }
        }
    }
}

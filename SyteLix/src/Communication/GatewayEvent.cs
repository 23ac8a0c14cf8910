using System;
using System.Net.Sockets;
using System.Threading;

namespace SyteLix.Communication
{
    /// <summary>
    /// The gateway's TCP link, read in the background. Each CAN frame and each version reply that
    /// arrives is raised as a Message event. The framing is that of GatewayReader and GatewayWriter.
    /// </summary>
    public class GatewayEvent
    {
        private readonly Socket socket;
        private readonly GatewayReader reader;
        private readonly GatewayWriter writer;
        private readonly Thread receiveThread;
        private volatile bool closing;

        public GatewayEvent(Socket socket)
        {
            this.socket = socket;
            this.reader = new GatewayReader(socket);
            this.writer = new GatewayWriter(socket);
            this.receiveThread = new Thread(this.Receive) { IsBackground = true };
            this.receiveThread.Start();
        }

        /// <summary>
        /// Occurs when a CAN frame or a version reply has been received.
        /// </summary>
        public event EventHandler<GatewayEventArgs> Message;

        public void WriteGatewayVersionMessage()
        {
            lock (this.writer)
            {
                this.writer.WriteGatewayVersionMessage();
            }
        }

        public void WriteCANMessage(CANMessage message)
        {
            lock (this.writer)
            {
                this.writer.WriteCANMessage(message);
            }
        }

        /// <summary>
        /// Stops the background reader. The socket itself stays with its owner.
        /// </summary>
        public void Close()
        {
            this.closing = true;
            if (Thread.CurrentThread != this.receiveThread)
            {
                this.receiveThread.Join(1000);
            }
        }

        private void Receive()
        {
            byte[] first = new byte[1];
            try
            {
                while (!this.closing)
                {
                    if (this.socket.Available == 0)
                    {
                        Thread.Sleep(5);
                        continue;
                    }

                    // The first byte tells the kind of message; the reader then syncs on it.
                    this.socket.Receive(first, 1, SocketFlags.Peek);
                    GatewayEventArgs args = new GatewayEventArgs();
                    if (first[0] == 0x01)
                    {
                        CANMessage message = new CANMessage();
                        if (this.reader.ReadCANMessage(message))
                        {
                            args.CANMessage = message;
                        }
                    }
                    else if (first[0] == 0x04)
                    {
                        args.GatewayVersion = this.reader.ReadGatewayVersion();
                    }
                    else
                    {
                        this.socket.Receive(first, 1, SocketFlags.None);
                        continue;
                    }

                    EventHandler<GatewayEventArgs> handler = this.Message;
                    if (handler != null && (args.IsCANMessageAvailable || args.IsGatewayVersionAvailable))
                    {
                        handler(this, args);
                    }
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }

    /// <summary>
    /// What the gateway sent: a CAN frame or its version.
    /// </summary>
    public class GatewayEventArgs : EventArgs
    {
        public CANMessage CANMessage { get; set; }

        public string GatewayVersion { get; set; }

        public bool IsCANMessageAvailable
        {
            get { return this.CANMessage != null; }
        }

        public bool IsGatewayVersionAvailable
        {
            get { return this.GatewayVersion != null; }
        }
    }
}

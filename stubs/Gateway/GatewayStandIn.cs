// Stand-in for the Ethernet-CAN gateway with handheld feeder terminals behind it. It is a TCP server
// on 127.0.0.1 that speaks the gateway's framing: 04 00 01 05 asks for the version, 04 00 01 03 for
// the MAC address, and 01 00 0D + ID(4) + data(8) + length(1) carries a CAN frame either way.
// Each terminal behind it has a screen with a menu. A refresh request (01 04 ...) makes the terminal
// send its whole screen: size, clear, cursor, text, LED, one special letter and code page. A key
// frame (14 state key) moves the menu (Up and Down of the twelve-key layout) and shows the last key.
// A bus scan's identifier request (01) is answered with the handheld's type (15) and version.
//
// Run: mono GatewayStandIn.exe PORT [CAN address ...]
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GatewayStandIn
{
    /// <summary>One handheld terminal: its screen and what it was last sent.</summary>
    public class Terminal
    {
        public const int Rows = 4;
        public const int Columns = 16;
        public const byte KeyUp = 4;
        public const byte KeyDown = 7;
        public static readonly string[] MenuItems = { "Feeding", "Animals", "Service" };

        public Terminal(int address)
        {
            Address = address;
        }

        public int Address { get; private set; }

        public int Selected { get; private set; }

        public int LastKey { get; private set; } = -1;

        public int Refreshes { get; private set; }

        public bool LEDOn { get { return LastKey >= 0; } }

        /// <summary>The screen as the terminal shows it.</summary>
        public string[] Screen()
        {
            string[] rows = new string[Rows];
            for (int i = 0; i < MenuItems.Length; i++)
            {
                rows[i] = ((i == Selected) ? "\x04" : " ") + MenuItems[i];
            }
            rows[Rows - 1] = LastKey < 0 ? "No key" : "Key " + LastKey.ToString("X2");
            for (int i = 0; i < Rows; i++)
            {
                rows[i] = rows[i].PadRight(Columns);
            }
            return rows;
        }

        /// <summary>Takes a frame sent to this terminal; true when the screen is to be sent.</summary>
        public bool Take(byte[] data, int length)
        {
            if (length >= 2 && data[0] == 0x01 && data[1] == 0x04)
            {
                Refreshes++;
                return true;
            }
            if (length >= 3 && data[0] == 0x14 && data[1] == 0)
            {
                LastKey = data[2];
                if (data[2] == KeyUp && Selected > 0) Selected--;
                if (data[2] == KeyDown && Selected < MenuItems.Length - 1) Selected++;
                return true;
            }
            return false;
        }

        /// <summary>The frames (data and length) that draw the screen.</summary>
        public List<byte[]> ScreenFrames()
        {
            List<byte[]> frames = new List<byte[]>();
            frames.Add(new byte[] { 0x14, 0x05, Rows, Columns });
            frames.Add(new byte[] { 0x14, 0x06, 0x00 });
            frames.Add(new byte[] { 0x14, 0x00, 0x00 });
            string[] screen = Screen();
            for (int row = 0; row < Rows; row++)
            {
                frames.Add(new byte[] { 0x14, 0x01, (byte)row, 0x00 });
                byte[] text = Encoding.ASCII.GetBytes(screen[row].TrimEnd());
                for (int i = 0; i < text.Length; i += 6)
                {
                    int n = Math.Min(6, text.Length - i);
                    byte[] frame = new byte[2 + n];
                    frame[0] = 0x14;
                    frame[1] = 0x02;
                    Array.Copy(text, i, frame, 2, n);
                    frames.Add(frame);
                }
            }
            frames.Add(new byte[] { 0x0A, (byte)(LEDOn ? 1 : 0) });
            // Special letter 1: a glyph whose rows are the selected menu index as bits.
            byte pattern = (byte)(0x80 >> Selected);
            frames.Add(new byte[] { 0x14, 0x03, 0x01, 0x00, pattern, pattern, pattern, pattern });
            frames.Add(new byte[] { 0x14, 0x04, 0x01, 0x00, pattern, pattern, pattern, pattern });
            return frames;
        }
    }

    /// <summary>The gateway: a TCP server on 127.0.0.1.</summary>
    public class Gateway : IDisposable
    {
        public const string Version = "V01.07";
        public static readonly byte[] MAC = { 0x00, 0x50, 0xC2, 0x12, 0x34, 0x56 };

        private readonly TcpListener listener;
        private readonly Thread acceptThread;
        private volatile bool stopping;

        public Gateway(int port, params int[] addresses)
        {
            foreach (int address in addresses)
            {
                Terminals.Add(new Terminal(address));
            }
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            acceptThread = new Thread(Accept) { IsBackground = true };
            acceptThread.Start();
        }

        public List<Terminal> Terminals { get; } = new List<Terminal>();

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        /// <summary>When false, the gateway ignores version and MAC requests.</summary>
        public bool AnswersVersion { get; set; } = true;

        public int VersionRequests { get; private set; }

        public void Dispose()
        {
            stopping = true;
            listener.Stop();
        }

        private void Accept()
        {
            try
            {
                while (!stopping)
                {
                    Socket client = listener.AcceptSocket();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private static bool ReadExactly(Socket socket, byte[] buffer, int count)
        {
            int got = 0;
            while (got < count)
            {
                int n = socket.Receive(buffer, got, count - got, SocketFlags.None);
                if (n == 0) return false;
                got += n;
            }
            return true;
        }

        private void Serve(Socket socket)
        {
            byte[] head = new byte[3];
            byte[] body = new byte[16];
            try
            {
                while (!stopping && ReadExactly(socket, head, 3))
                {
                    if (head[0] == 0x04 && head[1] == 0x00 && head[2] == 0x01)
                    {
                        if (!ReadExactly(socket, body, 1)) return;
                        VersionRequests++;
                        if (!AnswersVersion) continue;
                        byte[] payload = body[0] == 0x05 ? Encoding.ASCII.GetBytes(Version) : MAC;
                        byte[] reply = new byte[4 + payload.Length];
                        reply[0] = 0x04;
                        reply[2] = (byte)(payload.Length + 1);
                        reply[3] = (byte)(body[0] == 0x05 ? 0x06 : 0x04);
                        payload.CopyTo(reply, 4);
                        socket.Send(reply);
                    }
                    else if (head[0] == 0x01 && head[1] == 0x00 && head[2] == 0x0D)
                    {
                        if (!ReadExactly(socket, body, 13)) return;
                        uint id = (uint)((body[0] << 24) | (body[1] << 16) | (body[2] << 8) | body[3]);
                        byte[] data = new byte[8];
                        Array.Copy(body, 4, data, 0, 8);
                        int address = Address(id);
                        foreach (Terminal terminal in Terminals)
                        {
                            if (terminal.Address == address && data[0] == 0x01 && body[12] == 1)
                            {
                                // The identifier request of a bus scan: a handheld (type 15) answers.
                                socket.Send(Frame(terminal.Address, new byte[] { 0x01, 0x15, 0x00, 0x02, 0x04, 0x00, 0x07 }, 0));
                            }
                            else if (terminal.Address == address && terminal.Take(data, body[12]))
                            {
                                foreach (byte[] frame in terminal.ScreenFrames())
                                {
                                    socket.Send(Frame(terminal.Address, frame));
                                }
                            }
                        }
                    }
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                socket.Close();
            }
        }

        /// <summary>The CAN address in an identifier: bits 8..1, in reversed bit order.</summary>
        public static int Address(uint id)
        {
            int address = 0;
            for (int bit = 0; bit < 8; bit++)
            {
                address |= (int)((id >> (8 - bit)) & 1) << bit;
            }
            return address;
        }

        /// <summary>A frame of priority 2, by default from the terminal's master to the terminal (direction 1).</summary>
        public static byte[] Frame(int address, byte[] data, uint direction = 1)
        {
            uint id = (2u << 9) | direction;
            for (int bit = 0; bit < 8; bit++)
            {
                id |= (uint)((address >> bit) & 1) << (8 - bit);
            }
            byte[] frame = new byte[16];
            frame[0] = 0x01;
            frame[2] = 0x0D;
            frame[3] = (byte)(id >> 24);
            frame[4] = (byte)(id >> 16);
            frame[5] = (byte)(id >> 8);
            frame[6] = (byte)id;
            Array.Copy(data, 0, frame, 7, data.Length);
            frame[15] = (byte)data.Length;
            return frame;
        }

        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            List<int> addresses = new List<int>();
            for (int i = 1; i < args.Length; i++) addresses.Add(int.Parse(args[i]));
            if (addresses.Count == 0) addresses.Add(1);
            using (new Gateway(port, addresses.ToArray()))
            {
                Console.WriteLine("Gateway stand-in on 127.0.0.1:{0}, terminals at CAN address {1}", port, string.Join(", ", addresses));
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}

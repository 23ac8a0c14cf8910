// Base of the serial-line device stand-ins. A device is handed to the library's protocol clients as
// its SyteLix.Communication.ISerialPort: what the client writes reaches the device at once, and what
// the device answers waits in the port's input until the client reads it. Mono cannot open a
// pseudo-terminal, so this takes the place of the serial line and the device behind it.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Threading;
using SyteLix.Communication;

namespace Devices
{
    public abstract class SerialDevice : ISerialPort
    {
        private readonly Queue<byte> toHost = new Queue<byte>();
        private readonly StringBuilder line = new StringBuilder();

        protected SerialDevice()
        {
            NewLine = "\r\n";
            Encoding = Encoding.ASCII;
            ReadTimeout = 1000;
            BaudRate = 9600;
            DataBits = 8;
            StopBits = StopBits.One;
            PortName = "COM1";
        }

        /// <summary>When set, the device answers nothing.</summary>
        public bool Silent { get; set; }

        public int BaudRate { get; set; }
        public int DataBits { get; set; }
        public Handshake Handshake { get; set; }
        public Encoding Encoding { get; set; }
        public string NewLine { get; set; }
        public bool IsOpen { get; private set; }
        public Parity Parity { get; set; }
        public string PortName { get; set; }
        public int ReadTimeout { get; set; }
        public int WriteTimeout { get; set; }
        public StopBits StopBits { get; set; }
        public string FriendlyName { get; set; }
        public string DisplayName { get { return PortName; } }

        public int BytesToRead
        {
            get { lock (toHost) return toHost.Count; }
        }

        public int BytesToWrite
        {
            get { return 0; }
        }

        public void Open() { IsOpen = true; }

        public void Close() { IsOpen = false; }

        public void DiscardInBuffer()
        {
            lock (toHost) toHost.Clear();
        }

        public void DiscardOutBuffer() { }

        public int Read(byte[] buffer, int offset, int count)
        {
            lock (toHost)
            {
                int n = 0;
                while (n < count && toHost.Count > 0)
                {
                    buffer[offset + n++] = toHost.Dequeue();
                }
                return n;
            }
        }

        /// <summary>Reads up to NewLine; throws TimeoutException after ReadTimeout, as SerialPort does.</summary>
        public string ReadLine()
        {
            StringBuilder text = new StringBuilder();
            byte[] one = new byte[1];
            int start = Environment.TickCount;
            while (true)
            {
                if (Read(one, 0, 1) == 1)
                {
                    text.Append((char)one[0]);
                    if (text.Length >= NewLine.Length && text.ToString().EndsWith(NewLine))
                    {
                        return text.ToString(0, text.Length - NewLine.Length);
                    }
                    continue;
                }
                if (Environment.TickCount - start > ReadTimeout)
                {
                    throw new TimeoutException("The device did not answer.");
                }
                Thread.Sleep(1);
            }
        }

        public void Write(string text)
        {
            byte[] bytes = Encoding.GetBytes(text);
            Write(bytes, 0, bytes.Length);
        }

        public void Write(char[] buffer, int offset, int count)
        {
            byte[] bytes = Encoding.GetBytes(buffer, offset, count);
            Write(bytes, 0, bytes.Length);
        }

        public void WriteLine(string text)
        {
            Write(text + NewLine);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            byte[] bytes = new byte[count];
            Array.Copy(buffer, offset, bytes, 0, count);
            Receive(bytes);
        }

        public FTDIDriver.FT_STATUS Reset()
        {
            return FTDIDriver.FT_STATUS.FT_OK;
        }

        /// <summary>Takes the bytes that the client wrote.</summary>
        protected abstract void Receive(byte[] bytes);

        /// <summary>Splits what was received into lines, for line-based devices.</summary>
        protected void ReceiveLines(byte[] bytes, Action<string> handleLine)
        {
            line.Append(Encoding.GetString(bytes));
            string text = line.ToString();
            int end;
            while ((end = text.IndexOf(NewLine, StringComparison.Ordinal)) >= 0)
            {
                string received = text.Substring(0, end);
                text = text.Substring(end + NewLine.Length);
                line.Clear().Append(text);
                handleLine(received);
            }
        }

        /// <summary>The device puts bytes on the line to the client.</summary>
        protected void Send(params byte[] bytes)
        {
            if (Silent) return;
            lock (toHost)
            {
                foreach (byte b in bytes) toHost.Enqueue(b);
            }
        }

        protected void SendLine(string text)
        {
            Send(Encoding.GetBytes(text + NewLine));
        }
    }
}

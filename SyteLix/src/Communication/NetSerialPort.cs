/*
 * Adapts the framework SerialPort to ISerialPort. Its ISerialPort members are implemented
 * explicitly, and each forwards to the inherited SerialPort member of the same name, so code
 * holding an ISerialPort works with a real port. It adds a FriendlyName for display and orders
 * ports by name through IComparable. Reset does nothing and returns FT_NOT_SUPPORTED.
 */
using System;
using System.IO.Ports;
using System.Text;

namespace SyteLix.Communication
{
    /// <summary>
    /// By inheriting from the SerialPort class we can resue all the functions that tie into managed code
    /// and underlying unmanaged code.
    /// implemented class for zentevik protocol
    /// </summary>
    public class NetSerialPort : SerialPort, IComparable, ISerialPort
    {
        public NetSerialPort() : base()
        {
            // FriendlyName starts empty rather than null because DisplayName reads its Length.
            FriendlyName = String.Empty;
        }

        public NetSerialPort(string portName)
            : base(portName)
        {
            FriendlyName = String.Empty;
        }


        public string FriendlyName { get; set; }

        public string DisplayName
        {
            // Example: port COM3 with friendly name USB gives "COM3: USB"; with an empty name the
            // colon is left out and the result is "COM3 " with a trailing space.
            get { return String.Format("{0}{2} {1}", this.PortName, this.FriendlyName, this.FriendlyName.Length == 0 ? String.Empty : ":"); }
        }

        public FTDIDriver.FT_STATUS Reset()
        {
            return FTDIDriver.FT_STATUS.FT_NOT_SUPPORTED;
        }

        int IComparable.CompareTo(object objectComparator)
        {
            // The argument is cast to ISerialPort, so any other type throws InvalidCastException;
            // ports are ordered by string.Compare of their names.
            return string.Compare(this.PortName, ((ISerialPort)objectComparator).PortName);
        }

        /// <summary>
        /// Inside an explicit implementation, this.BaudRate names the inherited SerialPort
        /// property, not this interface member, so the accessor forwards instead of calling itself;
        /// the same holds for every member below.
        /// </summary>
        int  ISerialPort.BaudRate
        {
            get
            {
                return this.BaudRate;
            }
            set
            {
                this.BaudRate = value;
            }
        }

        int ISerialPort.BytesToRead
        {
            get { return this.BytesToRead; }
        }

        int ISerialPort.BytesToWrite
        {
            get { return this.BytesToWrite; }
        }

        int ISerialPort.DataBits
        {
            get
            {
                return this.DataBits;
            }
            set
            {
                this.DataBits = value;
            }
        }

        Handshake ISerialPort.Handshake
        {
            get
            {
                return this.Handshake;
            }
            set
            {
                this.Handshake = value;
            }
        }

        Encoding ISerialPort.Encoding
        {
            get
            {
                return this.Encoding;
            }
            set
            {
                this.Encoding = value;
            }
        }

        string ISerialPort.NewLine
        {
            get
            {
                return this.NewLine;
            }
            set
            {
                this.NewLine = value;
            }
        }

        bool ISerialPort.IsOpen
        {
            get { return this.IsOpen; }
        }

        Parity ISerialPort.Parity
        {
            get
            {
                return this.Parity;
            }
            set
            {
                this.Parity = value;
            }
        }

        string ISerialPort.PortName
        {
            get
            {
                return this.PortName;
            }
            set
            {
                this.PortName = value;
            }
        }

        int ISerialPort.ReadTimeout
        {
            get
            {
                return this.ReadTimeout;
            }
            set
            {
                this.ReadTimeout = value;
            }
        }

        int ISerialPort.WriteTimeout
        {
            get
            {
                return this.WriteTimeout;
            }
            set
            {
                this.WriteTimeout = value;
            }
        }

        StopBits ISerialPort.StopBits
        {
            get
            {
                return this.StopBits;
            }
            set
            {
                this.StopBits = value;
            }
        }

        void ISerialPort.Open()
        {
            this.Open();
        }

        void ISerialPort.Close()
        {
            this.Close();
        }

        void ISerialPort.DiscardInBuffer()
        {
            this.DiscardInBuffer();
        }

        void ISerialPort.DiscardOutBuffer()
        {
            this.DiscardOutBuffer();
        }

        int ISerialPort.Read(byte[] buffer, int offset, int count)
        {
            return this.Read(buffer, offset, count);
        }
        string ISerialPort.ReadLine()
        {
            return this.ReadLine();
        }

        void ISerialPort.Write(string text)
        {
            this.Write(text);
        }

        void ISerialPort.Write(byte[] buffer, int offset, int count)
        {
            this.Write(buffer, offset, count);
        }

        void ISerialPort.Write(char[] buffer, int offset, int count)
        {
            this.Write(buffer, offset, count);
        }

        void ISerialPort.WriteLine(string text)
        {
            this.WriteLine(text);
        }
    }
}

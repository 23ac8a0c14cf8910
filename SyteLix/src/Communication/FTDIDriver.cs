/*
 * Drives a USB serial adapter through the native ftd2xx.dll library and exposes it as an
 * ISerialPort with SerialPort-style members. Line settings and timeouts are cached in fields.
 * Setters push them to the device at once while a handle is open, and Open applies them all after
 * opening the device by SerialNumber. Read and Write pin managed arrays and pass pointers to the
 * library, and the line and text methods build on them with Encoding and NewLine. Static helpers
 * look for the DLL in the system folder and ask WMI for a matching USB hub.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace SyteLix.Communication
{
    /// <summary>
    /// Klasse ist kompatibel zur C#-Klasse SerialPort
    /// </summary>
    public class FTDIDriver : ISerialPort, IComparable
    {
        /// <summary>
        /// This name is used by every DllImport below and is compared with file names by
        /// SearchFTDIDriverInterface.
        /// </summary>
        private const string DLLName = "ftd2xx.dll";

        /// <summary>
        /// Enumeration für die Anzahl der Daten-Bits dar
        /// </summary>
        private enum FT_DATA
        {
            /// <summary>
            /// 7-Bit-Wort
            /// </summary>
            BITS7 = 7,

            /// <summary>
            /// 8-Bit-Wort
            /// </summary>
            BITS8 = 8
        };

        /// <summary>
        /// Enumeration für Paritätsmodus
        /// </summary>
        private enum FT_PARITY
        {
            /// <summary>
            /// Keine Parität
            /// </summary>
            NONE = 0,

            /// <summary>
            /// Ungerade Parität
            /// </summary>
            ODD = 1,

            /// <summary>
            /// Gerade Parität
            /// </summary>
            EVEN = 2,

            /// <summary>
            /// Mark Parität
            /// </summary>
            MARK = 3,

            /// <summary>
            /// Space Parität
            /// </summary>
            SPACE = 4
        };

        /// <summary>
        /// Enumeration für die Anzahl von Stoppbits 0 bedeutet 1 bit, 2 bedeutet 2 bit
        /// </summary>
        private enum FT_STOP
        {
            /// <summary>
            /// These values go straight into the stop-bits byte of FT_SetDataCharacteristics: 0
            /// means one stop bit and 2 means two. There is no value for one and a half.
            /// </summary>
            BITS1 = 0,
            BITS2 = 2
        }

        /// <summary>
        /// Enumeration für die Information des Devices
        /// </summary>
        private enum FT_FLAGS
        {

            OPENED = 0x00000001,
            HISPEED = 0x00000002
        }

        /// <summary>
        /// Members take implicit values 0, 1, 2… in declaration order, and that numbering maps each
        /// native return code to a name. FT_OK must stay 0, and inserting or reordering members
        /// changes the meaning of every returned code.
        /// </summary>
        public enum FT_STATUS
        {
            FT_OK,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR,
            FT_INSUFFICIENT_RESOURCES,
            FT_INVALID_PARAMETER,
            FT_INVALID_BAUD_RATE,

            FT_DEVICE_NOT_OPENED_FOR_ERASE,
            FT_DEVICE_NOT_OPENED_FOR_WRITE,
            FT_FAILED_TO_WRITE_DEVICE,
            FT_EEPROM_READ_FAILED,
            FT_EEPROM_WRITE_FAILED,
            FT_EEPROM_ERASE_FAILED,
            FT_EEPROM_NOT_PRESENT,
            FT_EEPROM_NOT_PROGRAMMED,
            FT_INVALID_ARGS,
            FT_NOT_SUPPORTED,

            FT_OTHER_ERROR
        };

        /// <summary>
        /// Enumeration für das Handshake-Protokoll(BIT-Maske)
        /// </summary>
        private enum FT_FLOW
        {
            /// <summary>
            /// These are bit-mask values for FT_SetFlowControl; Open passes 0, which is NONE.
            /// </summary>
            NONE = 0x0000,
            RTSCTS = 0x0100,
            DTRDSR = 0x0200,
            XONXOFF = 0x0400

        }

        /// <summary>
        /// These are separate mask bits for FT_Purge, so DiscardInBuffer and DiscardOutBuffer each
        /// clear only one queue.
        /// </summary>
        private enum FT_PURGE
        {
            RX = 1,
            TX = 2
        }

        /// <summary>
        /// Open uses SERIAL_NUMBER, which makes FT_OpenEx read its first argument as a
        /// zero-terminated serial number.
        /// </summary>
        [Flags]
        private enum FT_OPEN_BY
        {
            SERIAL_NUMBER = 0x00000001,
            DESCRIPTION = 0x00000002,
            LOCATION = 0x00000004
        }

        /// <summary>
        /// Mirrors one native device-list entry field by field, with the byte arrays embedded
        /// inline. This lets an array of these structs be pinned and filled directly by
        /// FT_GetDeviceInfoList, so the layout must match the native entry exactly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
        private unsafe struct FT_DEVICE_LIST_INFO_NODE
        {
            public uint Flags;
            public uint Type;
            public uint ID;
            public uint LocId;
            public fixed byte SerialNumber[16];
            public fixed byte Description[64];
            public uint FtHandle;
        }

        /// <summary>
        /// This is the managed copy that GetDeviceInfoList returns, with the fixed byte arrays
        /// turned into strings and the handle left out.
        /// </summary>
        public struct DEVICE_LIST_INFO_NODE
        {
            public uint Flags;
            public uint Type;
            public uint ID;
            public uint LocId;
            public string SerialNumber;
            public string Description;
        }

        [DllImport(DLLName)]
        private unsafe static extern FT_STATUS FT_GetDeviceInfoList(FT_DEVICE_LIST_INFO_NODE* pDest, out int lpdwNumDevs);

        [DllImport(DLLName)]
        private static extern FT_STATUS FT_SetTimeouts(UInt32 ftHandle, UInt32 readTimeout, UInt32 writeTimeout);

        [DllImport(DLLName)]
        private static extern FT_STATUS FT_OpenEx(byte[] pArg1, uint flags, out UInt32 ftHandle);

        [DllImport(DLLName)]
        private static extern FT_STATUS FT_Close(UInt32 ftHandle);

        /// <summary>
        /// Takes a raw pointer, so the buffer must stay pinned for the call and offset plus count
        /// must stay inside it.
        /// </summary>
        [DllImport(DLLName)]
        private unsafe static extern FT_STATUS FT_Read(UInt32 ftHandle, byte* lpBuffer, Int32 dwBytesToRead, out Int32 lpBytesReturned);


        [DllImport(DLLName)]
        private unsafe static extern FT_STATUS FT_Write(UInt32 ftHandle, byte* lpBuffer, Int32 dwBytesToWrite, out Int32 lpBytesWritten);

        [DllImport(DLLName)]
        private static extern FT_STATUS FT_SetBaudRate(UInt32 ftHandle, UInt32 baudRate);

        [DllImport(DLLName)]
        private static extern FT_STATUS FT_SetDataCharacteristics(UInt32 ftHandle, byte wordLength, byte stopBits, byte parity);

        [DllImport(DLLName)]
        private static extern FT_STATUS FT_SetFlowControl(UInt32 ftHandle, UInt16 flowControl, byte xOnChar, byte xOffChar);

        [DllImport(DLLName)]
        private static extern FT_STATUS FT_Purge(UInt32 ftHandle, UInt32 mask);

        [DllImport(DLLName)]
        private static extern FT_STATUS FT_CyclePort(UInt32 ftHandle);

        [DllImport(DLLName)]
        private static extern FT_STATUS FT_GetStatus(UInt32 ftHandle, out Int32 dwRxBytes, out Int32 dwTxBytes, out Int32 dwEventDWord);

        [DllImport(DLLName)]
        private static extern FT_STATUS FT_GetDriverVersion(UInt32 ftHandle, out int lpdwVersion);

        [DllImport(DLLName)]
        private static extern FT_STATUS FT_GetLibraryVersion(out int lpdwVersion);

        [DllImport(DLLName)]
        private static extern FT_STATUS FT_CreateDeviceInfoList(out int lpdwNumDevs);

        [DllImport(DLLName)]
        private static extern FT_STATUS FT_SetLatencyTimer(UInt32 ftHandle, byte ucTimer);

        /// <summary>
        /// Set by Open on success and cleared by Close only when the native close succeeds; the
        /// setters check it before touching the device.
        /// </summary>
        private bool isOpen;
        private uint baudRate;                          // 19200
        private FT_DATA dataBits;                       // 8
        private FT_PARITY parity;                       // Keine Parität
        private FT_STOP stopBits;                       // 1
        /// <summary>
        /// Both timeouts are milliseconds for FT_SetTimeouts. readTimeout is never set in the
        /// constructor, so it starts at 0, which ReadLine treats as no limit.
        /// </summary>
        private uint readTimeout;                      // notwendig ReadLine
        private uint writeTimeout;                     // notwendig ReadLine

        /// <summary>
        /// The defaults are 19200 baud, 8 data bits, no parity, one stop bit, UTF-8 and the
        /// platform newline, and nothing reaches the device until Open. Open finds the device by
        /// SerialNumber, so callers set SerialNumber first.
        /// </summary>
        public FTDIDriver()
        {
            this.NewLine = Environment.NewLine;
            this.Encoding = Encoding.UTF8;
            this.baudRate = 19200;
            this.dataBits = FT_DATA.BITS8;                     // 8
            this.parity = FT_PARITY.NONE;                      // Keine Parität
            this.stopBits = FT_STOP.BITS1;                     // 1
            this.writeTimeout = 0;
            this.isOpen = false;
            this.PortName = "US232R";
            this.SerialNumber = String.Empty;
            this.DeviceType = -1;
            // These fixed 4096-byte work buffers are shared by ReadLine and WriteLine, which
            // bounds the length of a line either can handle.
            this.receiveBuffer = new byte[4096];
            this.sendBuffer = new byte[4096];
        }

        public bool IsOpen 
        {
            get 
            {
                return this.isOpen;
            }
        }

        public string PortName 
        { 
            get; 
            set; 
        }

        public string FriendlyName 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Example: PortName "US232R", FriendlyName "Probe" and SerialNumber "A1" give "US232R:
        /// Probe. Serial number: A1". With no FriendlyName the colon is dropped, giving "US232R .
        /// Serial number: A1".
        /// </summary>
        public string DisplayName
        {
            get
            {
                return String.Format("{0}{2} {1}. Serial number: {3}", this.PortName, this.FriendlyName, 
                                    String.IsNullOrEmpty(this.FriendlyName) ? String.Empty : ":", this.SerialNumber);
            }
        }

        public string SerialNumber 
        { 
            get; 
            set; 
        }


        public int DeviceType 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Filled by FT_OpenEx in Open and passed to every device call.
        /// </summary>
        private uint ftHandle;

        public Version DriverVersion 
        { 
            get 
            {
                int iDriverVersion;
                if (isOpen && (FT_GetDriverVersion(this.ftHandle, out iDriverVersion) == FT_STATUS.FT_OK))
                {
                    return new Version((iDriverVersion & 0x00ff0000) >> 16, (iDriverVersion & 0x0000ff00) >> 8, (iDriverVersion & 0x000000ff), 0);
                }
                return new Version(0,0,0,0);
            }
        }

        /// <summary>
        /// Uses the same byte split as DriverVersion, but needs no open device.
        /// </summary>
        public Version LibraryVersion 
        { 
            get 
            {
                int iLibraryVersion;
                if (FT_GetLibraryVersion(out iLibraryVersion) == FT_STATUS.FT_OK)
                {
                    return new Version((iLibraryVersion & 0x00ff0000) >> 16, (iLibraryVersion & 0x0000ff00) >> 8, (iLibraryVersion & 0x000000ff), 0);
                }
                return new Version(0,0,0,0);                
            }
        }

        /// <summary>
        /// FT_CreateDeviceInfoList builds the driver's device list and returns its length, and
        /// GetDeviceInfoList relies on this running first. A failed call counts as 0 devices.
        /// </summary>
        public int NumDevice
        {
            get
            {
                int devices;
                if (FT_CreateDeviceInfoList(out devices) != FT_STATUS.FT_OK)
                {
                    devices = 0;
                }
                return devices;
            }
        }
        #region Serial Methods

        /// <summary>
        /// Stores the value and sends it to the device only while open. The native status is not
        /// checked, so the getter reports the cached value.
        /// </summary>
        public int BaudRate 
        { 
            get
            {
                return (int)this.baudRate;
            }
            set
            {
                this.baudRate = (uint)value;
                if (this.IsOpen)
                {
                    FT_SetBaudRate(this.ftHandle, this.baudRate);
                }
            }
        }

        /// <summary>
        /// Only 7 and 8 are accepted; any other value keeps the old setting, yet the
        /// characteristics are still resent while open.
        /// </summary>
        public int DataBits 
        {
            get
            {
                if (this.dataBits == FT_DATA.BITS7)
                {
                    return 7;
                }
                else
                {
                    return 8; // BITS8
                }
            }
            set
            {
                switch (value)
                {
                    case 8: this.dataBits = FT_DATA.BITS8;
                            break;
                    case 7: this.dataBits = FT_DATA.BITS7;
                            break;
                }
                if (this.IsOpen)
                {
                    FT_SetDataCharacteristics(this.ftHandle, (byte)this.dataBits, (byte)this.stopBits, (byte)this.parity);
                }
            }
        }

        /// <summary>
        /// Maps between the framework Parity enum and the native codes; an unrecognised value in
        /// the setter keeps the old parity.
        /// </summary>
        public Parity Parity 
        { 
            get
            {
                switch (this.parity)
                {
                    case FT_PARITY.NONE: return Parity.None;
                    case FT_PARITY.ODD: return Parity.Odd;
                    case FT_PARITY.EVEN: return Parity.Even;
                    case FT_PARITY.MARK: return Parity.Mark;
                    case FT_PARITY.SPACE: return Parity.Space;
                    default: return Parity.None;
                }
            }
            set
            {
                switch (value)
                {
                    case Parity.None: this.parity = FT_PARITY.NONE;
                                      break;
                    case Parity.Odd: this.parity = FT_PARITY.ODD;
                                      break;
                    case Parity.Even: this.parity = FT_PARITY.EVEN;
                                      break;
                    case Parity.Mark: this.parity = FT_PARITY.MARK;
                                      break;
                    case Parity.Space: this.parity = FT_PARITY.SPACE;
                                      break;
                }
                if (this.IsOpen)
                {
                    FT_SetDataCharacteristics(this.ftHandle, (byte)this.dataBits, (byte)this.stopBits, (byte)this.parity);
                }            
            }
        }

        /// <summary>
        /// The native side knows only one or two stop bits, so None and OnePointFive both become
        /// one. The getter's None branch is reached only if the field holds some other value.
        /// </summary>
        public StopBits StopBits 
        { 
            get
            {
                switch (this.stopBits)
                {
                    case FT_STOP.BITS1: return StopBits.One;
                    case FT_STOP.BITS2: return StopBits.Two;
                    default: return StopBits.None;
                }
            }
            set
            {
                switch (value)
                {
                    case StopBits.None: this.stopBits = FT_STOP.BITS1;
                                        break;
                    case StopBits.One: this.stopBits = FT_STOP.BITS1;
                                        break;
                    case StopBits.OnePointFive: this.stopBits = FT_STOP.BITS1;
                                        break;
                    case StopBits.Two: this.stopBits = FT_STOP.BITS2;
                                        break;
                }
                if (this.IsOpen)
                {
                    FT_SetDataCharacteristics(this.ftHandle, (byte)this.dataBits, (byte)this.stopBits, (byte)this.parity);
                }
            }
        }

        /// <summary>
        /// FT_SetTimeouts sets both timeouts together, so changing either one resends both cached
        /// values. A negative value wraps when cast to uint; for example, -1 becomes 4294967295.
        /// </summary>
        public int ReadTimeout 
        {
            get
            {
                return (int)this.readTimeout;
            }
            set
            {
                this.readTimeout = (uint)value;
                if (this.IsOpen)
                {
                    FT_SetTimeouts(this.ftHandle, this.readTimeout, this.writeTimeout);
                }
            }
        }

        public int WriteTimeout 
        {
            get
            {
                return (int)this.writeTimeout;
            }
            set
            {
                this.writeTimeout = (uint)value;
                if (this.IsOpen)
                {
                    FT_SetTimeouts(this.ftHandle, this.readTimeout, this.writeTimeout);
                }
            }
        }

        public Handshake Handshake { get; set; }

        public string NewLine { get; set; }

        public Encoding Encoding { get; set; }

        /// <summary>
        /// FT_GetStatus reports the receive queue, transmit queue and event status in one call. A
        /// failed query reads as 0, the same as an empty queue.
        /// </summary>
        public int BytesToRead 
        {
            get
            {
                int bytesRead;
                int bytesWritten;
                int eventStatus;
                if (FT_GetStatus(this.ftHandle, out bytesRead, out bytesWritten, out eventStatus) != FT_STATUS.FT_OK)
                {
                    return 0;
                }
                return bytesRead;
            }
        }

        /// <summary>
        /// Makes the same query as BytesToRead, but returns the transmit queue length.
        /// </summary>
        public int BytesToWrite 
        {
            get
            {
                int bytesRead = 0;
                int bytesWritten = 0;
                int eventStatus = 0;
                if (FT_GetStatus(this.ftHandle, out bytesRead, out bytesWritten, out eventStatus) != FT_STATUS.FT_OK)
                {
                    return 0;
                }
                return bytesWritten;
            }
        }

        /// <summary>
        /// isOpen is cleared first so that a failed open never shows the previous state.
        /// </summary>
        public void Open()
        {
            isOpen = false;

            // The native call reads a zero-terminated ASCII string; for example, "A1" becomes 0x41
            // 0x31 0x00.
            int length = this.SerialNumber.Length;
            byte[] serialNumber = new byte[length + 1];
            Encoding.ASCII.GetBytes(this.SerialNumber, 0, length, serialNumber, 0);
            serialNumber[length] = 0x00;

            if (FT_OpenEx(serialNumber, (uint)FT_OPEN_BY.SERIAL_NUMBER, out ftHandle) == FT_STATUS.FT_OK)
            {
                // isOpen is set before configuring so that Close can undo a failure partway
                // through.
                isOpen = true;
                try
                {
                    // The cached settings are applied in order: timeouts, baud rate, data
                    // characteristics, flow control off, then a latency timer of 2. The first
                    // failing step throws, the catch closes the handle, and Open returns quietly,
                    // so callers must check IsOpen afterward.
                    if (FT_SetTimeouts(ftHandle, this.readTimeout, this.writeTimeout) != FT_STATUS.FT_OK)
                    {
                        throw new OperationCanceledException();
                    }

                    if (FT_SetBaudRate(ftHandle, this.baudRate) != FT_STATUS.FT_OK)
                    {
                        throw new OperationCanceledException();
                    }

                    if (FT_SetDataCharacteristics(ftHandle, (byte)dataBits, (byte)stopBits, (byte)parity) != FT_STATUS.FT_OK)
                    {
                        throw new OperationCanceledException();
                    }

                    if (FT_SetFlowControl(ftHandle, (ushort)0, 0, 0) != FT_STATUS.FT_OK)
                    {
                        throw new OperationCanceledException();
                    }

                    if (FT_SetLatencyTimer(ftHandle, 0x02) != FT_STATUS.FT_OK)
                    {
                        throw new OperationCanceledException();
                    }
                }
                catch(OperationCanceledException)
                {
                    this.Close();
                }
            }
        }

        /// <summary>
        /// If FT_Close fails, the object still reports itself as open.
        /// </summary>
        public void Close()
        {
            if (FT_Close(ftHandle) == FT_STATUS.FT_OK)
            {
                isOpen = false;
            }
        }

        /// <summary>
        /// Drops bytes the driver has received but not yet handed out.
        /// </summary>
        public void DiscardInBuffer()
        {
            FT_Purge(ftHandle, (uint)FT_PURGE.RX);
        }

        /// <summary>
        /// Drops bytes still queued for sending.
        /// </summary>
        public void DiscardOutBuffer()
        {
            FT_Purge(ftHandle, (uint)FT_PURGE.TX);
        }

        /// <summary>
        /// Pins the buffer and passes the address of element offset, so the driver writes straight
        /// into the array. Returns the count the driver reports, or 0 if the call fails.
        /// </summary>
        public unsafe int Read(byte[] buffer, int offset, int count)
        {
            int bytesRead;
            fixed (byte* bufferPointer = buffer)
            {
                if (FT_Read(this.ftHandle, &bufferPointer[offset], count, out bytesRead) != FT_STATUS.FT_OK)
                {
                    bytesRead = 0;
                }
            }
            return bytesRead;            
        }

        /// <summary>
        /// Pins the buffer the same way as Read and sends count bytes from offset; the native
        /// status and byte count are not returned.
        /// </summary>
        public unsafe void Write(byte[] buffer, int offset, int count)
        {
            int bytesWritten;
            fixed (byte* bufferPointer = buffer)
            {
                FT_Write(this.ftHandle, &bufferPointer[offset], count, out bytesWritten);
            }
        }

        byte[] receiveBuffer;
        byte[] sendBuffer;

        /// <summary>
        /// Reads one byte at a time and, after each byte, checks whether the last bytes match the
        /// encoded NewLine; the text before the match is returned. Example with "\r\n": after 'O',
        /// 'K', '\r', '\n' arrive, receiveIndex is 4, bytes 2 and 3 match, and bytes 0–1 decode to
        /// "OK".
        /// </summary>
        public string ReadLine()
        {
            int receiveIndex = 0;
            int index;
            byte[] buffer = Encoding.GetBytes(this.NewLine);

            byte[] dataBuffer = new byte[1];
            bool test;

            int tickCount = Environment.TickCount;

            // A ReadTimeout of 0 waits for the whole line without a time limit.
            while (this.ReadTimeout == 0 || (Environment.TickCount - tickCount) <= this.ReadTimeout)
            {
                if (this.BytesToRead > 0)
                {
                    // BytesToRead is queried again on each pass while i grows, so this loop can
                    // stop before the queue is empty. receiveIndex lives outside the while loop,
                    // so the outer loop keeps collecting.
                    for (int i = 0; i < this.BytesToRead; i++)
                    {
                        this.Read(dataBuffer, 0, 1);
                        this.receiveBuffer[receiveIndex] = dataBuffer[0];
                        receiveIndex++;

                        // The comparison only starts once at least as many bytes as the terminator
                        // has arrived.
                        if (receiveIndex >= buffer.Length)
                        {
                            index = (receiveIndex - buffer.Length);
                            test = false;
                            foreach (byte data in buffer)
                            {
                                if (this.receiveBuffer[index] != data)
                                {
                                    test = true;
                                }
                                index++;
                            }
                            if (!test)
                            {
                                // Returns at once, so any bytes after the terminator stay in the
                                // driver queue for the next read.
                                return this.Encoding.GetString(this.receiveBuffer, 0, (receiveIndex - buffer.Length));
                            }
                        }
                    }
                }
                else
                {
                    Thread.Sleep(10);
                }
            }
            // On timeout the partial bytes are discarded, and the empty result looks the same as
            // an empty line.
            return String.Empty;
        }

        /// <summary>
        /// Encodes the text with the current Encoding and adds no NewLine.
        /// </summary>
        public void Write(string text)
        {
            byte[] buffer = this.Encoding.GetBytes(text);
            Write(buffer, 0, buffer.Length);
        }

        public void Write(char[] buffer, int offset, int count)
        {
            byte[] bytes = this.Encoding.GetBytes(buffer, offset, count);
            Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Lists the adapters that the driver sees, with their serial numbers and descriptions.
        /// </summary>
        public unsafe DEVICE_LIST_INFO_NODE[] GetDeviceInfoList()
        {
            // Reading NumDevice calls FT_CreateDeviceInfoList, which must happen before
            // FT_GetDeviceInfoList, and its count sizes the native array.
            int count = this.NumDevice;
            FT_DEVICE_LIST_INFO_NODE[] nodes = new FT_DEVICE_LIST_INFO_NODE[count];
            if (count == 0)
            {
                return new DEVICE_LIST_INFO_NODE[0];
            }
            fixed (FT_DEVICE_LIST_INFO_NODE* nodePointer = nodes)
            {
                // The native call fills the pinned array and writes back how many entries it
                // filled, and that count sizes the managed list.
                if (FT_GetDeviceInfoList(nodePointer, out count) != FT_STATUS.FT_OK)
                {
                    return new DEVICE_LIST_INFO_NODE[0];
                }
                DEVICE_LIST_INFO_NODE[] list = new DEVICE_LIST_INFO_NODE[count];
                for (int i = 0; i < count; i++)
                {
                    FT_DEVICE_LIST_INFO_NODE* node = &nodePointer[i];
                    list[i].Flags = node->Flags;
                    list[i].Type = node->Type;
                    list[i].ID = node->ID;
                    list[i].LocId = node->LocId;
                    // Inside the pinned struct the fixed buffers act as pointers, and
                    // PtrToStringAnsi reads up to the first zero byte.
                    list[i].SerialNumber = Marshal.PtrToStringAnsi((IntPtr)node->SerialNumber);
                    list[i].Description = Marshal.PtrToStringAnsi((IntPtr)node->Description);
                }
                return list;
            }
        }

        /// <summary>
        /// Copies the encoded text and NewLine into sendBuffer so that both leave in one Write; for
        /// example, "AT" with "\r\n" sends 4 bytes.
        /// </summary>
        public void WriteLine(string text)
        {
            int lengthText;

            byte[] buffer = Encoding.GetBytes(text);

            lengthText = buffer.Length;
            Array.Copy(buffer, this.sendBuffer, lengthText);

            buffer = Encoding.GetBytes(this.NewLine);
            Array.Copy(buffer, 0, this.sendBuffer, lengthText, buffer.Length);

            Write(this.sendBuffer, 0, lengthText + buffer.Length);
        }

        /// <summary>
        /// Asks the driver to cycle the USB port and returns the raw status without changing
        /// isOpen.
        /// </summary>
        public FT_STATUS Reset()
        {
            return FT_CyclePort(ftHandle);
        }

        /// <summary>
        /// Returns false if the DLL is not in the system folder. Otherwise the first WMI USB hub
        /// whose Name contains "SyteLix", "USB Serial Converter" or "US232R" decides the result
        /// through FTDIDriverStatus, and the result is false if no hub matches.
        /// </summary>
        public static bool IsFTDIDriverAvailable()
        {
            string selectStatement;

            selectStatement = "select * from win32_usbhub";

            bool ftdiAvailable = SearchFTDIDriverInterface();
            if (ftdiAvailable == false)
            {
                return false;
            }

            ManagementObjectSearcher query = new ManagementObjectSearcher(new SelectQuery(selectStatement));
            ManagementObjectCollection hubs = query.Get();
            ManagementObject mo = null;
            System.Collections.IEnumerator en = hubs.GetEnumerator();
            while (en.MoveNext())
            {
                mo = (ManagementObject)en.Current;
                PropertyDataCollection properties = mo.Properties;

                foreach (PropertyData pd in properties)
                {
                    if (pd.Name != null)
                    {
                        if ((pd.Name == "Name") && (mo[pd.Name] != null))
                        {
                            string value = mo[pd.Name].ToString();
                            if (value.Contains("SyteLix"))
                                {
                                    return FTDIDriverStatus(mo, properties);
                                }
                            else if (value.Contains("USB Serial Converter") || value.Contains("US232R"))
                                {
                                    return FTDIDriverStatus(mo, properties);
                                }
                        }
                    }
                }
                mo.Dispose();
            }
            return false;
        }

        /// <summary>
        /// Fails if ConfigManagerErrorCode is present and not 0, or if Status is present and not
        /// "OK"; a missing or null property does not fail the check.
        /// </summary>
        private static bool FTDIDriverStatus(ManagementObject mo, PropertyDataCollection properties)
        {
            foreach (PropertyData pd in properties)
            {
                if (pd.Name != null)
                {
                    if ((pd.Name == "ConfigManagerErrorCode") && (mo[pd.Name] != null))
                    {
                        if (mo[pd.Name].ToString() != "0")
                        {
                            return false;
                        }
                    }
                    else if ((pd.Name == "Status") && (mo[pd.Name] != null))
                    {
                        if (mo[pd.Name].ToString() != "OK")
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Compares the name of each file directly in the system folder with DLLName, using
        /// case-sensitive equality.
        /// </summary>
        private static bool SearchFTDIDriverInterface()
        {
            string[] searchpath = Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.System));
            foreach (string file in searchpath)
            {
                if (Path.GetFileName(file) == FTDIDriver.DLLName)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// Orders ports by PortName with a culture-sensitive String.Compare. The argument is cast
        /// to ISerialPort, so any other type throws InvalidCastException.
        /// </summary>
        int IComparable.CompareTo(object objectComparator)
        {
            return String.Compare(this.PortName, (((ISerialPort)objectComparator)).PortName);
        }

        #endregion
    }
}

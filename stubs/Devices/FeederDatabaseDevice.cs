// Stand-in for a feeder's database as it answers the feeder-database protocol, on its serial line
// (FeederDatabaseDevice, an ISerialPort) and as CCD command 40 of its CAN node (FeederNode).
// Requests are 5 bytes with a CRC-16: R 00 05 starts the connection, R 'c' n initialises the
// database for machine n, R 00 00 ends it; T/B/G/N/C with a record number read a 128-byte record;
// t/b/g/n/c prepare a write, and the 128 data bytes with their CRC follow. Replies echo the request
// with its CRC, a read adds the record and its CRC, and an error is F with a 16-bit code. It keeps
// what it is written and answers reads from what it holds.
using System;
using System.Collections.Generic;
using System.Linq;
using SyteLix.Math;

namespace Devices
{
    public class FeederDatabaseStore
    {
        public const int NotConnected = 0x0001, NoRecord = 0x0002, BadChecksum = 0x0003, Locked = 0x0010;

        private readonly CRCChecksum crc = new CRCChecksum
        {
            CRCMethod = CRCChecksum.Method.TABLE_FAST, Order = 16, Polynom = 0x1021, InitValue = 0,
            Direct = true, RefIn = true, RefOut = true, XORValue = 0
        };
        private char pendingType;
        private int pendingNumber;

        /// <summary>The records: type letter (B, T, G, N, C) and number to 128 bytes.</summary>
        public Dictionary<Tuple<char, int>, byte[]> Records { get; } = new Dictionary<Tuple<char, int>, byte[]>();

        public bool Connected { get; private set; }
        public int MachineNumber { get; private set; } = -1;

        /// <summary>When set, every request is answered with the error code Locked.</summary>
        public bool IsLocked { get; set; }

        public byte[] this[char type, int number]
        {
            get { byte[] r; return Records.TryGetValue(Tuple.Create(type, number), out r) ? r : null; }
            set { Records[Tuple.Create(type, number)] = value; }
        }

        /// <summary>How many bytes the next request has: 130 after a prepared write, else 5.</summary>
        public int ExpectedLength
        {
            get { return pendingType != '\0' ? 130 : 5; }
        }

        private byte[] WithCrc(params byte[] data)
        {
            uint sum = crc.ComputeChecksum(data, 0, data.Length);
            return data.Concat(new[] { (byte)(sum >> 8), (byte)sum }).ToArray();
        }

        private byte[] Error(int code)
        {
            pendingType = '\0';
            return WithCrc((byte)'F', (byte)(code >> 8), (byte)code);
        }

        private bool CrcOk(byte[] data, int count)
        {
            return crc.ComputeChecksum(data, 0, count) == (uint)(data[count] << 8 | data[count + 1]);
        }

        public byte[] Answer(byte[] request)
        {
            if (IsLocked) return Error(Locked);
            if (pendingType != '\0')
            {
                if (!CrcOk(request, 128)) return Error(BadChecksum);
                this[pendingType, pendingNumber] = request.Take(128).ToArray();
                byte[] reply = WithCrc((byte)char.ToLower(pendingType), (byte)(pendingNumber >> 8), (byte)pendingNumber);
                pendingType = '\0';
                return reply;
            }
            if (!CrcOk(request, 3)) return Error(BadChecksum);
            char command = (char)request[0];
            int number = request[1] << 8 | request[2];
            byte[] echo = request.Take(5).ToArray();
            if (command == 'R')
            {
                if (request[1] == 0x00 && request[2] == 0x05) Connected = true;
                else if (request[1] == 'c') MachineNumber = request[2];
                else if (request[1] == 0x00 && request[2] == 0x00) Connected = false;
                return echo;
            }
            if (!Connected) return Error(NotConnected);
            if ("TBGNC".IndexOf(command) >= 0)
            {
                byte[] record = this[command, number];
                if (record == null) return Error(NoRecord);
                return echo.Concat(WithCrc(record)).ToArray();
            }
            if ("tbgnc".IndexOf(command) >= 0)
            {
                pendingType = char.ToUpper(command);
                pendingNumber = number;
                return echo;
            }
            return Error(NoRecord);
        }
    }

    /// <summary>The feeder's database on its serial line.</summary>
    public class FeederDatabaseDevice : SerialDevice
    {
        private readonly List<byte> input = new List<byte>();

        public FeederDatabaseStore Database { get; } = new FeederDatabaseStore();

        protected override void Receive(byte[] bytes)
        {
            input.AddRange(bytes);
            while (input.Count >= Database.ExpectedLength)
            {
                int length = Database.ExpectedLength;
                byte[] request = input.Take(length).ToArray();
                input.RemoveRange(0, length);
                Send(Database.Answer(request));
            }
        }
    }
}

// Stand-in for a node running the BL32 bootloader, on the CAN bus. It is the server side of MCNet:
// the connection setup (C0 size -> C1 size), messages of 7 bytes behind a header with a 5-bit
// sequence number, bit 6 for "no acknowledge wanted" and bit 5 for the end of a message, and the
// acknowledge E0|next expected number. Requests are [00|01, command, ...] and replies
// [00|01, command, 01 and data] or [.., .., 00, error code]. It has flash sectors and a RAM block;
// unwritten and erased bytes read 0xFF. Transfers go to and from memory by blocks, and TransferExit
// reports the CRC-32 of the transferred bytes. It keeps what it is written.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SyteLix.Collections;
using SyteLix.Communication;
using SyteLix.Math;

namespace Devices
{
    public class BL32Node : CANNode
    {
        private const int MCNetPriority = 3;
        private const byte OK = 0x01;
        private readonly CRCChecksum crc = new CRCChecksum
        {
            CRCMethod = CRCChecksum.Method.TABLE_FAST, Order = 32, Polynom = 0x04C11DB7, InitValue = 0xFFFFFFFF,
            Direct = true, RefIn = true, RefOut = true, XORValue = 0
        };
        private readonly List<byte> request = new List<byte>();
        private int expected;
        private int bufferSize = 31;
        private readonly List<byte[]> outgoing = new List<byte[]>();
        private int sendSequence;
        private int sentUpTo;

        // The open transfer: direction, where it goes, how many bytes, the next block, its bytes.
        private bool transferActive;
        private bool download;
        private uint transferAddress;
        private int transferLength;
        private uint nextBlock;
        private readonly List<byte> transferred = new List<byte>();
        private int blockPayload;

        public BL32Node(int address) : base(address, 0x03, new Version(1, 5, 2))
        {
            Flash = new List<MemoryArea> { new MemoryArea(0, 0x00000, 0x8000), new MemoryArea(1, 0x08000, 0x8000) };
            RAM = new MemoryArea(1, 0x40000000, 0x2000);
            BlockSize = 0x200;
        }

        public List<MemoryArea> Flash { get; private set; }
        public MemoryArea RAM { get; set; }
        public int BlockSize { get; set; }
        public bool SupportsCompression { get; set; }
        public Dictionary<uint, byte> Memory { get; } = new Dictionary<uint, byte>();
        public HashSet<int> Protected { get; } = new HashSet<int>();
        public uint? GoAddress { get; private set; }
        public int LargestDownload { get; private set; }
        public int Resets { get; private set; }
        public int MailboxMessage { get; private set; }

        /// <summary>Acknowledges to leave out, as if they were lost on the bus.</summary>
        public int DropAcknowledges { get; set; }

        /// <summary>Replies to send with wrong sequence numbers, each message asking for an acknowledge.</summary>
        public int MisnumberReplies { get; set; }

        /// <summary>Downloads to store with one byte spoiled, as after a fault on the way.</summary>
        public int SpoilDownloads { get; set; }

        /// <summary>Download and upload requests to refuse with an address range error.</summary>
        public int RefuseTransfers { get; set; }

        /// <summary>When set, every erase is refused as if the sectors were protected.</summary>
        public bool RefuseErase { get; set; }

        public byte this[uint address]
        {
            get { byte b; return Memory.TryGetValue(address, out b) ? b : (byte)0xFF; }
        }

        protected override void Handle(CANMessage message)
        {
            if (message.Priority != MCNetPriority) return;
            byte header = message.Data[0];
            if ((header & 0xC0) == 0xC0 && message.Length == 2)
            {
                bufferSize = message.Data[1] & 0x1F;
                expected = 0;
                sendSequence = 0;
                request.Clear();
                outgoing.Clear();
                Send(MCNetPriority, 0xC1, (byte)bufferSize);
            }
            else if ((header & 0xA0) == 0xA0 && message.Length == 1)
            {
                Acknowledged(header & 0x1F);
            }
            else if ((header & 0x80) == 0)
            {
                int sequence = header & 0x1F;
                bool wantsAck = (header & 0x40) == 0;
                if (sequence != expected)
                {
                    Send(MCNetPriority, (byte)(0xE0 | expected));
                    return;
                }
                request.AddRange(message.Data.Skip(1).Take(message.Length - 1));
                expected = (expected + 1) % 32;
                if (wantsAck)
                {
                    if (DropAcknowledges > 0) DropAcknowledges--;
                    else Send(MCNetPriority, (byte)(0xE0 | expected));
                }
                if ((header & 0x20) != 0)
                {
                    byte[] reply = Answer(request.ToArray());
                    request.Clear();
                    Reply(reply);
                }
            }
        }

        private void Reply(byte[] data)
        {
            outgoing.Clear();
            int count = (data.Length + 6) / 7;
            if (MisnumberReplies > 0)
            {
                MisnumberReplies--;
                for (int i = 0; i < count; i++)
                {
                    byte head = (byte)((sendSequence + 16 + i) % 32 | (i == count - 1 ? 0x20 : 0x00));
                    Send(MCNetPriority, new byte[] { head }.Concat(data.Skip(i * 7).Take(7)).ToArray());
                }
                return;
            }
            for (int i = 0; i < count; i++)
            {
                byte[] chunk = data.Skip(i * 7).Take(7).ToArray();
                byte head = (byte)((sendSequence + i) % 32);
                if (i == count - 1) head |= 0x20;
                else if ((i + 1) % bufferSize != 0) head |= 0x40;
                outgoing.Add(new byte[] { head }.Concat(chunk).ToArray());
            }
            sentUpTo = 0;
            SendBatch();
        }

        /// <summary>Sends up to and including the next message that wants an acknowledge.</summary>
        private void SendBatch()
        {
            while (sentUpTo < outgoing.Count)
            {
                byte[] frame = outgoing[sentUpTo++];
                Send(MCNetPriority, frame);
                if ((frame[0] & 0x40) == 0) break;
            }
        }

        private void Acknowledged(int next)
        {
            if (outgoing.Count == 0) return;
            if (sentUpTo == outgoing.Count && next == ((outgoing[outgoing.Count - 1][0] & 0x1F) + 1) % 32)
            {
                sendSequence = next;
                outgoing.Clear();
                return;
            }
            if (sentUpTo < outgoing.Count && (outgoing[sentUpTo][0] & 0x1F) == next)
            {
                SendBatch();
                return;
            }
            // The client still expects an earlier message: send again from there.
            for (int i = sentUpTo - 1; i >= 0; i--)
            {
                if ((outgoing[i][0] & 0x1F) == next)
                {
                    sentUpTo = i;
                    SendBatch();
                    return;
                }
            }
        }

        private static uint Word(byte[] d, int at)
        {
            return (uint)(d[at] << 24 | d[at + 1] << 16 | d[at + 2] << 8 | d[at + 3]);
        }

        private static byte[] Bytes(uint value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        private byte[] Range(uint address, uint length)
        {
            byte[] data = new byte[length];
            for (uint i = 0; i < length; i++) data[i] = this[address + i];
            return data;
        }

        private IEnumerable<MemoryArea> Sectors(uint address, uint length)
        {
            return Flash.Where(s => s.StartAddress < address + length && address < s.StartAddress + s.Size);
        }

        private byte[] Answer(byte[] d)
        {
            byte group = d[0], command = d[1];
            Func<byte, byte[]> error = code => new byte[] { group, command, 0x00, code };
            Func<byte[], byte[]> ok = data => new byte[] { group, command, OK }.Concat(data).ToArray();
            if (group == 0x01 && command == 0x01)
            {
                byte[] hw = Encoding.ASCII.GetBytes("BL32"), sw = Encoding.ASCII.GetBytes("BOOT");
                return ok(new[] { (byte)(hw.Length << 4 | sw.Length) }.Concat(hw).Concat(sw).ToArray());
            }
            if (group == 0x01 && command == 0x00)
            {
                if (d[2] != 1) return error(0x07);
                byte[] name = Encoding.ASCII.GetBytes("BL32"), version = Encoding.ASCII.GetBytes(Version.ToString(3));
                return ok(new byte[] { Type, (byte)(name.Length << 4 | version.Length) }.Concat(name).Concat(version).ToArray());
            }
            if (group != 0x00) return error(0x08);
            switch (command)
            {
                case 0x00:
                case 0x01:
                    if (d[2] == 0x01 && !SupportsCompression) return error(0x0F);
                    if (d[3] != 0x44) return error(0x0A);
                    if (RefuseTransfers > 0)
                    {
                        RefuseTransfers--;
                        return error(0x01);
                    }
                    download = command == 0x00;
                    transferAddress = Word(d, 4);
                    transferLength = (int)Word(d, 8);
                    if (download) LargestDownload = Math.Max(LargestDownload, transferLength);
                    transferActive = true;
                    nextBlock = 0;
                    transferred.Clear();
                    blockPayload = BlockSize - (download ? 7 : 8);
                    return ok(new byte[] { 0x20, (byte)(BlockSize >> 8), (byte)BlockSize });
                case 0x02:
                    if (!transferActive) return error(0x04);
                    if (download)
                    {
                        uint block = Word(d, 3);
                        if (block != nextBlock) return error(0x02);
                        byte[] payload = d.Skip(7).ToArray();
                        if (d[2] == 0x01)
                        {
                            var lzo = new LZOCompress();
                            lzo.Init();
                            byte[] unpacked = new byte[BlockSize * 2];
                            if (lzo.DecompressSafe(payload, 0, unpacked, 0, payload.Length) != LZOCompress.LZOReturnCode.OK) return error(0x0A);
                            payload = unpacked.Take((int)lzo.ReturnLength).ToArray();
                        }
                        if (SpoilDownloads > 0 && transferred.Count == 0)
                        {
                            SpoilDownloads--;
                            payload[0] ^= 0xFF;
                        }
                        transferred.AddRange(payload);
                        nextBlock++;
                        return ok(Bytes(block));
                    }
                    else
                    {
                        uint block = Word(d, 2);
                        if (block != nextBlock) return error(0x02);
                        uint from = transferAddress + (uint)(block * blockPayload);
                        int count = Math.Min(blockPayload, transferLength - (int)(block * blockPayload));
                        if (count <= 0) return error(0x02);
                        byte[] payload = Range(from, (uint)count);
                        transferred.AddRange(payload);
                        nextBlock++;
                        return ok(new byte[] { 0x00 }.Concat(Bytes(block)).Concat(payload).ToArray());
                    }
                case 0x03:
                    if (!transferActive) return error(0x04);
                    transferActive = false;
                    if (download)
                    {
                        for (int i = 0; i < transferred.Count; i++) Memory[transferAddress + (uint)i] = transferred[i];
                    }
                    return ok(Bytes(crc.ComputeChecksum(transferred.ToArray(), 0, transferred.Count)));
                case 0x04:
                    byte[] range = Range(Word(d, 3), Word(d, 7));
                    return ok(Bytes(crc.ComputeChecksum(range, 0, range.Length)));
                case 0x05:
                    uint eraseAt = Word(d, 3), eraseLength = Word(d, 7);
                    if (RefuseErase || Sectors(eraseAt, eraseLength).Any(s => Protected.Contains(s.AreaNumber))) return error(0x0C);
                    foreach (MemoryArea s in Sectors(eraseAt, eraseLength))
                        for (uint a = s.StartAddress; a < s.StartAddress + s.Size; a++) Memory.Remove(a);
                    return ok(new byte[0]);
                case 0x06:
                    uint target = Word(d, 3), source = Word(d, 7), length = Word(d, 11);
                    if (Range(target, length).Any(b => b != 0xFF)) return error(0x05);
                    byte[] copy = Range(source, length);
                    for (uint i = 0; i < length; i++) Memory[target + i] = copy[i];
                    return ok(new byte[0]);
                case 0x07:
                    GoAddress = Word(d, 3);
                    return ok(new byte[0]);
                case 0x08:
                    byte[] cpu = Encoding.ASCII.GetBytes("LPC2378");
                    return ok(new[] { (byte)(cpu.Length << 4 | 4) }.Concat(cpu).Concat(Bytes(0x1700FF35)).Concat(new byte[] { 0x2E, 0xE0 }).ToArray());
                case 0x09:
                    if (d[3] != 0x00) return error(0x06);
                    List<MemoryArea> areas = d[2] == 0x00 ? Flash : new List<MemoryArea> { RAM };
                    List<byte> list = new List<byte> { d[2], d[3], (byte)areas.Count, 0x42 };
                    foreach (MemoryArea a in areas)
                    {
                        list.Add((byte)a.AreaNumber);
                        list.AddRange(Bytes(a.StartAddress));
                        list.Add((byte)(a.Size / 1024 >> 8));
                        list.Add((byte)(a.Size / 1024));
                    }
                    return ok(list.ToArray());
                case 0x0A:
                    return ok(new byte[] { (byte)(Range(Word(d, 3), Word(d, 7)).All(b => b == 0xFF) ? 0x01 : 0x00) });
                case 0x0B:
                    Resets++;
                    return ok(new byte[0]);
                case 0x0C:
                    foreach (MemoryArea s in Sectors(Word(d, 3), Word(d, 7)))
                    {
                        if (d[11] != 0) Protected.Add(s.AreaNumber); else Protected.Remove(s.AreaNumber);
                    }
                    return ok(new byte[0]);
                case 0x0D:
                    // One external flash chip: vendor code BF, device code 258D, 8-bit organisation.
                    return ok(new byte[] { 0x12, 0xBF, 0x25, 0x8D, 0x01, 0x08 });
                case 0x0E:
                    MailboxMessage = d[4] << 8 | d[5];
                    return ok(new byte[0]);
                default:
                    return error(0x08);
            }
        }
    }
}

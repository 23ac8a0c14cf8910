// Stand-in for a microcontroller in its Zentevik ISP bootloader, on a serial line. It answers the
// text commands line by line with their return codes: ? and the Synchronized handshake, A (echo),
// U (unlock), J (part ID), K (boot code version), B (baud rate), P (prepare), E (erase), I (blank
// check), M (compare), C (copy RAM to flash), G (go), W (write RAM, UU lines with a byte-sum check
// line after every 20 lines) and R (read memory, the same way back). Flash and RAM are one address
// space; unwritten and erased bytes read 0xFF. It keeps what it is written.
using System;
using System.Collections.Generic;
using System.Linq;
using SyteLix.Math;

namespace Devices
{
    public class ZentevikDevice : SerialDevice
    {
        private const int Success = 0, InvalidCommand = 1, CountError = 6, InvalidSector = 7, SectorNotBlank = 8,
            NotPrepared = 9, CompareError = 10, CmdLocked = 15, InvalidCode = 16, InvalidBaudRate = 17, InvalidStopBit = 18;

        private readonly UUCoder coder = new UUCoder();
        private readonly List<Tuple<uint, uint>> sectors;
        private readonly HashSet<int> prepared = new HashSet<int>();
        private int handshake;
        private bool unlocked;

        // Write RAM: where the current group goes, how many bytes are still due, the group so far.
        private bool receiving;
        private uint groupAddress;
        private int due;
        private readonly List<byte> group = new List<byte>();
        private int groupLines;

        // Read memory: the bytes still to send and the group last sent.
        private bool sending;
        private uint sendAddress;
        private int sendDue;
        private int groupLength;

        /// <param name="sectors">Start address and size of each flash sector, by sector number.</param>
        public ZentevikDevice(uint partID, params Tuple<uint, uint>[] sectors)
        {
            PartID = partID;
            this.sectors = sectors.ToList();
            BootCodeVersion = new Version(2, 12);
        }

        public uint PartID { get; private set; }
        public Version BootCodeVersion { get; set; }
        public bool Echo { get; private set; }
        public int BaudRateSet { get; private set; }
        public uint? GoAddress { get; private set; }
        public Dictionary<uint, byte> Memory { get; } = new Dictionary<uint, byte>();

        public byte this[uint address]
        {
            get { byte b; return Memory.TryGetValue(address, out b) ? b : (byte)0xFF; }
        }

        protected override void Receive(byte[] bytes)
        {
            ReceiveLines(bytes, HandleLine);
        }

        private void Code(int code)
        {
            SendLine(code.ToString());
        }

        private bool Sectors(string[] p, out int first, out int last)
        {
            first = int.Parse(p[1]);
            last = int.Parse(p[2]);
            return first <= last && first >= 0 && last < sectors.Count;
        }

        private void HandleLine(string text)
        {
            if (receiving) { ReceiveData(text); return; }
            if (sending) { SendNext(text == "OK"); return; }
            if (handshake < 3)
            {
                if (text == "?") { handshake = 1; SendLine("Synchronized"); }
                else if (handshake == 1 && text == "Synchronized") { handshake = 2; SendLine("OK"); }
                else if (handshake == 2) { handshake = 3; SendLine("OK"); }
                return;
            }
            if (Echo) SendLine(text);
            string[] p = text.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            int first, last;
            switch (p.Length > 0 ? p[0] : "")
            {
                case "A":
                    Echo = p[1] == "1";
                    Code(Success);
                    break;
                case "U":
                    unlocked = p[1] == "23130";
                    Code(unlocked ? Success : InvalidCode);
                    break;
                case "J":
                    Code(Success);
                    SendLine(PartID.ToString());
                    break;
                case "K":
                    Code(Success);
                    SendLine(BootCodeVersion.Minor.ToString());
                    SendLine(BootCodeVersion.Major.ToString());
                    break;
                case "B":
                    int baud = int.Parse(p[1]), stop = int.Parse(p[2]);
                    if (!new[] { 9600, 19200, 38400, 57600, 115200, 230400 }.Contains(baud)) Code(InvalidBaudRate);
                    else if (stop != 1 && stop != 2) Code(InvalidStopBit);
                    else { BaudRateSet = baud; Code(Success); }
                    break;
                case "P":
                    if (!Sectors(p, out first, out last)) { Code(InvalidSector); break; }
                    for (int s = first; s <= last; s++) prepared.Add(s);
                    Code(Success);
                    break;
                case "E":
                    if (!unlocked) { Code(CmdLocked); break; }
                    if (!Sectors(p, out first, out last)) { Code(InvalidSector); break; }
                    if (Enumerable.Range(first, last - first + 1).Any(s => !prepared.Contains(s))) { Code(NotPrepared); break; }
                    for (int s = first; s <= last; s++)
                        for (uint a = sectors[s].Item1; a < sectors[s].Item1 + sectors[s].Item2; a++) Memory.Remove(a);
                    prepared.Clear();
                    Code(Success);
                    break;
                case "I":
                    if (!Sectors(p, out first, out last)) { Code(InvalidSector); break; }
                    uint start = sectors[first].Item1, end = sectors[last].Item1 + sectors[last].Item2;
                    uint word = start;
                    while (word < end && this[word] == 0xFF && this[word + 1] == 0xFF && this[word + 2] == 0xFF && this[word + 3] == 0xFF) word += 4;
                    if (word >= end) { Code(Success); break; }
                    Code(SectorNotBlank);
                    SendLine((word - start).ToString());
                    SendLine(((uint)(this[word] | this[word + 1] << 8 | this[word + 2] << 16 | this[word + 3] << 24)).ToString());
                    break;
                case "M":
                    uint a1 = uint.Parse(p[1]), a2 = uint.Parse(p[2]), count = uint.Parse(p[3]);
                    uint offset = 0;
                    while (offset < count && this[a1 + offset] == this[a2 + offset]) offset++;
                    if (offset >= count) { Code(Success); break; }
                    Code(CompareError);
                    SendLine((offset & ~3u).ToString());
                    break;
                case "C":
                    if (!unlocked) { Code(CmdLocked); break; }
                    uint flash = uint.Parse(p[1]), ram = uint.Parse(p[2]);
                    int length = int.Parse(p[3]);
                    bool ready = true;
                    for (int s = 0; s < sectors.Count; s++)
                    {
                        bool overlaps = sectors[s].Item1 < flash + length && flash < sectors[s].Item1 + sectors[s].Item2;
                        if (overlaps && !prepared.Contains(s)) ready = false;
                    }
                    if (!ready) { Code(NotPrepared); break; }
                    byte[] copy = Enumerable.Range(0, length).Select(i => this[ram + (uint)i]).ToArray();
                    for (int i = 0; i < length; i++) Memory[flash + (uint)i] = copy[i];
                    prepared.Clear();
                    Code(Success);
                    break;
                case "G":
                    if (!unlocked) { Code(CmdLocked); break; }
                    GoAddress = uint.Parse(p[1]);
                    Code(Success);
                    break;
                case "W":
                    groupAddress = uint.Parse(p[1]);
                    due = int.Parse(p[2]);
                    if (due % 4 != 0) { Code(CountError); break; }
                    group.Clear();
                    groupLines = 0;
                    receiving = true;
                    Code(Success);
                    break;
                case "R":
                    sendAddress = uint.Parse(p[1]);
                    sendDue = int.Parse(p[2]);
                    if (sendDue % 4 != 0) { Code(CountError); break; }
                    sending = true;
                    groupLength = 0;
                    Code(Success);
                    SendNext(true);
                    break;
                default:
                    Code(InvalidCommand);
                    break;
            }
        }

        private void ReceiveData(string text)
        {
            if (groupLines > 0 && (groupLines % 20 == 0 || group.Count >= due))
            {
                // The check line: the byte sum of the lines since the last one.
                if (int.Parse(text) == group.Sum(b => b))
                {
                    foreach (byte b in group) Memory[groupAddress++] = b;
                    due -= group.Count;
                    receiving = due > 0;
                    SendLine("OK");
                }
                else
                {
                    SendLine("RESEND");
                }
                group.Clear();
                groupLines = 0;
                return;
            }
            byte[] decoded = new byte[45];
            coder.Decode(text, decoded, 0, decoded.Length);
            group.AddRange(decoded.Take(Math.Min(text[0] - 0x20, due - group.Count)));
            groupLines++;
        }

        private void SendNext(bool accepted)
        {
            if (accepted)
            {
                sendAddress += (uint)groupLength;
                sendDue -= groupLength;
                if (sendDue <= 0 && groupLength > 0) { sending = false; return; }
                groupLength = Math.Min(sendDue, 20 * 45);
            }
            int sum = 0;
            for (int i = 0; i < groupLength; i += 45)
            {
                byte[] chunk = Enumerable.Range(i, Math.Min(45, groupLength - i)).Select(k => this[sendAddress + (uint)k]).ToArray();
                sum += chunk.Sum(b => b);
                SendLine(coder.Encode(chunk, 0, chunk.Length));
            }
            SendLine(sum.ToString());
        }
    }
}

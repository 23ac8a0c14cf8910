// Stand-in for a feeder controller that speaks BTwo on its serial line. Framed messages are
// 00 00 0B 02 [target length sender data CRC-16] 0B 03 with 0B doubled inside; the reply carries
// ACK (02), NACK (03), unknown command (04) or the command's own answer. After FlashUpdate it takes
// the raw flashing phase: a sync frame, then per set-address command blocks of
// [length|0x80 on the last][data][CRC], each answered 06 or 15, and the end frame 81 FF, after
// which it reports the flash result. It keeps what it is sent: its memory, parameters and mailbox.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SyteLix.Math;

namespace Devices
{
    public class BTwoDevice : SerialDevice
    {
        private readonly List<byte> input = new List<byte>();
        private readonly CRCChecksum crc = new CRCChecksum
        {
            CRCMethod = CRCChecksum.Method.TABLE_FAST, Order = 16, Polynom = 0x1021, InitValue = 0,
            Direct = true, RefIn = true, RefOut = true, XORValue = 0
        };
        private bool bootloader;
        private bool synchronized;
        private bool blocksExpected;
        private uint address;
        private bool flashFailed;

        public BTwoDevice()
        {
            SoftwareVersion = "V1.23";
            MachineCode = "FT40/02.04-0815 Feeding station".PadRight(40);
            Versions = new Dictionary<int, string> { { 1, "V 02.15.003" }, { 2, "V 01.02   " } };
            Parameters = new int[9];
            ReceiveBufferSize = 128;
        }

        public string SoftwareVersion { get; set; }
        public string MachineCode { get; set; }
        public Dictionary<int, string> Versions { get; private set; }
        public int[] Parameters { get; private set; }
        public int ReceiveBufferSize { get; set; }
        public int BaudrateIndex { get; private set; } = -1;
        public int MailboxReceiver { get; private set; }
        public int MailboxMessage { get; private set; }
        public int BackupProgress { get; private set; } = -1;
        public bool TransferEnded { get; private set; }
        public int BlockSize { get; private set; }

        /// <summary>Data blocks to answer with NAK before taking them, as after line noise.</summary>
        public int RejectBlocks { get; set; }

        /// <summary>The flash memory: address to byte.</summary>
        public SortedDictionary<uint, byte> Memory { get; } = new SortedDictionary<uint, byte>();

        public bool FlashEnded { get; private set; }

        /// <summary>Command codes this firmware does not know; they are answered 04.</summary>
        public HashSet<byte> Unsupported { get; } = new HashSet<byte>();

        protected override void Receive(byte[] bytes)
        {
            input.AddRange(bytes);
            while (input.Count > 0 && (input[0] == 0x00 ? TakeFrame() : TakeRawBlock())) { }
        }

        private bool TakeFrame()
        {
            if (input.Count < 4) return false;
            List<byte> body = new List<byte>();
            for (int i = 4; i < input.Count; i++)
            {
                if (input[i] != 0x0B) { body.Add(input[i]); continue; }
                if (i + 1 >= input.Count) return false;
                if (input[i + 1] == 0x0B) { body.Add(0x0B); i++; continue; }
                input.RemoveRange(0, i + 2);
                Handle(body.ToArray());
                return true;
            }
            return false;
        }

        private bool TakeRawBlock()
        {
            int n = input[0] & 0x7F;
            if (input.Count < n + 3) return false;
            byte[] block = input.Take(n + 3).ToArray();
            input.RemoveRange(0, n + 3);
            uint sum = (uint)(block[n + 1] << 8 | block[n + 2]);
            if (crc.ComputeChecksum(block, 0, n + 1) != sum)
            {
                Send(0x15);
                return true;
            }
            if (!synchronized)
            {
                synchronized = bootloader;
                BlockSize = n;
                Send((byte)(synchronized ? 0x06 : 0x15));
            }
            else if (blocksExpected)
            {
                if (RejectBlocks > 0)
                {
                    RejectBlocks--;
                    Send(0x15);
                    return true;
                }
                for (int i = 0; i < n; i++) Memory[address++] = block[1 + i];
                blocksExpected = (block[0] & 0x80) == 0;
                Send(0x06);
            }
            else if (block[0] == 0x81 && block[1] == 0xFF)
            {
                FlashEnded = true;
                bootloader = false;
                Send(0x06);
                Reply(0x10, 0x02, (byte)(flashFailed ? 0x00 : 0x01));
            }
            else
            {
                flashFailed = true;
                Send(0x15);
            }
            return true;
        }

        private void Reply(params byte[] data)
        {
            List<byte> body = new List<byte> { 0x00, (byte)data.Length, 0x00 };
            body.AddRange(data);
            uint sum = crc.ComputeChecksum(body.ToArray(), 0, body.Count);
            body.Add((byte)(sum >> 8));
            body.Add((byte)sum);
            List<byte> frame = new List<byte> { 0x0B, 0x02 };
            foreach (byte b in body)
            {
                frame.Add(b);
                if (b == 0x0B) frame.Add(b);
            }
            frame.Add(0x0B);
            frame.Add(0x03);
            Send(frame.ToArray());
        }

        private static byte[] Ascii(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        private void Handle(byte[] body)
        {
            int length = body.Length - 5;
            if (length < 1 || body[1] != length || crc.ComputeChecksum(body, 0, body.Length - 2) != (uint)(body[body.Length - 2] << 8 | body[body.Length - 1]))
            {
                Reply(0x03);
                return;
            }
            byte[] d = body.Skip(3).Take(length).ToArray();
            switch (Unsupported.Contains(d[0]) ? -1 : d[0])
            {
                case 0x05:
                    Reply(0x05);
                    break;
                case 0x06:
                    Reply(new byte[] { 0x06 }.Concat(Ascii(SoftwareVersion.PadRight(5).Substring(0, 5))).ToArray());
                    break;
                case 0x16:
                    string version;
                    if (Versions.TryGetValue(d[1], out version))
                        Reply(new byte[] { 0x16, d[1], 0x01 }.Concat(Ascii(version.PadRight(15).Substring(0, 15))).ToArray());
                    else
                        Reply(0x03);
                    break;
                case 0x08:
                    Reply(new byte[] { 0x08 }.Concat(Ascii(MachineCode.PadRight(40).Substring(0, 40))).ToArray());
                    break;
                case 0x07:
                    if (d[1] > 7) { Reply(0x03); break; }
                    BaudrateIndex = d[1];
                    Reply(0x07);
                    break;
                case 0x18:
                    Reply(0x18, (byte)ReceiveBufferSize);
                    break;
                case 0x19:
                    MailboxReceiver = d[1];
                    MailboxMessage = d[2] << 8 | d[3];
                    Reply(0x19);
                    break;
                case 0x15:
                    if (d[1] >= Parameters.Length) { Reply(0x03); break; }
                    int value = Parameters[d[1]];
                    Reply(0x15, d[1], (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
                    break;
                case 0x14:
                    if (d[1] >= Parameters.Length) { Reply(0x03); break; }
                    Parameters[d[1]] = d[2] << 24 | d[3] << 16 | d[4] << 8 | d[5];
                    Reply(0x02);
                    break;
                case 0x33:
                    if (d[1] == 0x00) { BackupProgress = 0; Reply(0x02); }
                    else if (d[1] == 0x01 && BackupProgress >= 0) { BackupProgress = Math.Min(100, BackupProgress + 25); Reply(0x33, (byte)BackupProgress); }
                    else if (d[1] == 0x02) { BackupProgress = -1; Reply(0x02); }
                    else Reply(0x03);
                    break;
                case 0x00:
                    TransferEnded = true;
                    Reply(0x02);
                    break;
                case 0x10:
                    if (length == 2)
                    {
                        bootloader = true;
                        synchronized = false;
                        flashFailed = false;
                        FlashEnded = false;
                        Reply(0x10);
                    }
                    else if (length == 6 && d[1] == 0xA0 && synchronized)
                    {
                        address = (uint)(d[2] << 24 | d[3] << 16 | d[4] << 8 | d[5]);
                        blocksExpected = true;
                        Reply(0x02);
                    }
                    else
                    {
                        Reply(0x03);
                    }
                    break;
                default:
                    Reply(0x04);
                    break;
            }
        }
    }
}

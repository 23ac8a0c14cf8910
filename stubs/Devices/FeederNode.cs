// Stand-in for a feeder's controller as a node on the CAN bus. It answers the node commands of
// SyteLix.Communication.CANCommand: start the bootloaders (16 00 / 16 04), the software identifier
// (32, answered as CCD fragments), and the database backup (33 00 start, 33 01 progress, 33 02
// delete). As CCD command 40 it answers the feeder-database protocol from its FeederDatabaseStore.
// It keeps what it was asked.
using System;
using System.Collections.Generic;
using System.Text;
using SyteLix.Communication;

namespace Devices
{
    public class FeederNode : CANNode
    {
        private const byte DatabaseCommand = 40;
        private readonly List<byte> ccd = new List<byte>();

        public FeederNode(int address) : base(address, 0x16, new Version(2, 4, 7))
        {
            Identifiers = new Dictionary<int, string> { { 1, "IFS V02.04.007" } };
        }

        public Dictionary<int, string> Identifiers { get; private set; }

        public FeederDatabaseStore Database { get; } = new FeederDatabaseStore();

        /// <summary>The bootloader the node was asked to start: 0 for its own, 4 for Zentevik; -1 none.</summary>
        public int Bootloader { get; private set; } = -1;

        /// <summary>When set, the node refuses to start a bootloader.</summary>
        public bool RefuseBootloader { get; set; }

        /// <summary>Backup progress in percent; -1 when no backup exists.</summary>
        public int BackupProgress { get; private set; } = -1;

        /// <summary>When set, a started backup fails.</summary>
        public bool BackupFails { get; set; }

        protected override void Handle(CANMessage message)
        {
            switch (message.Data[0])
            {
                case DatabaseCommand:
                    byte[] request = CollectCCD(message, ccd);
                    if (request != null) SendCCD(DatabaseCommand, Database.Answer(request));
                    break;
                case 0x16:
                    if (!RefuseBootloader) Bootloader = message.Data[1];
                    Send(CANPriority.Low, 0x16, (byte)(RefuseBootloader ? 0x01 : 0x00));
                    break;
                case 0x32:
                    string name;
                    if (Identifiers.TryGetValue(message.Data[1], out name))
                    {
                        List<byte> data = new List<byte> { message.Data[1], 0x00 };
                        data.AddRange(Encoding.ASCII.GetBytes(name));
                        SendCCD(0x32, data.ToArray());
                    }
                    break;
                case 0x33:
                    if (message.Data[1] == 0x00) BackupProgress = 0;
                    else if (message.Data[1] == 0x01 && BackupProgress >= 0) BackupProgress = Math.Min(100, BackupProgress + 50);
                    else if (message.Data[1] == 0x02) BackupProgress = -1;
                    Send(CANPriority.Low, 0x33, (byte)(BackupFails && message.Data[1] != 0x02 ? 0xFF : Math.Max(0, BackupProgress)));
                    break;
            }
        }
    }
}

/*
 * Builds and parses BTwo command 0x33, which starts a feeder database backup, asks for its
 * progress or deletes it, depending on DatabaseTask.
 */
using System;

namespace SyteLix.Communication.BTwo
{
    public class FeederDatabaseCommand : ISerialCommand
    {
        public enum Task
        {
            StartBackup,
            ReceiveProgress,
            Delete
        }

        #region ISerialCommand Member

        public int Progress { get; private set; }
        public Task DatabaseTask { get; set; }
        public BTwoCommandStatus Status { get; set; }

        public int Create(byte[] data)
        {
            data[0] = 0x33;

            // The sub-command byte is 0 to start, 1 to query progress and 2 to delete;
            // CANCommand's feeder methods send the same codes over CAN.
            switch (DatabaseTask)
            {
                case Task.StartBackup:
                    data[1] = 0x00;
                    break;
                case Task.ReceiveProgress:
                    data[1] = 0x01;
                    break;
                case Task.Delete:
                    data[1] = 0x02;
                    break;
            }

            return 2;    
        }

        public bool Parse(byte[] data)
        {
            switch (data[0])
            {
                case 0x02: // POS_ACK
                    Status = BTwoCommandStatus.POSITIVE_ACKNOWLEDGE;
                    return true;

                case 0x03: // NEG_ACK
                    Status = BTwoCommandStatus.NEGATIVE_ACKNOWLEDGE;
                    return true;

                case 0x33:
                    // Raw progress byte from the reply. CANCommand's backup loop treats 0xFF as
                    // failure and 100 or more as done, but this parser applies no such check.
                    Progress = data[1];
                    Status = BTwoCommandStatus.SUCCESS;
                    return true;

                case 0x04: // Unknown
                    Status = BTwoCommandStatus.UNKNOWN_COMMAND;
                    break;
            }

            return false;
        }

        #endregion
    }
}

/*
 * Builds a four-byte SET_MAILBOX request (command, receiver, 16-bit message) and turns the first
 * byte of the reply into a status.
 */
namespace SyteLix.Communication.BTwo
{
    public class SetMailboxCommand : ISerialCommand
    {
        public BTwoCommandStatus Status { get; set; }
        public int Message { get; set; }
        public int Receiver { get; set; }

        /// <summary>
        /// Fills the caller's buffer, which must hold at least 4 bytes, and returns how many bytes
        /// were written.
        /// </summary>
        public int Create(byte[] data)
        {
            data[0] = 0x19; // SET_MAILBOX
            // Only the low 8 bits of Receiver are kept, so 300 (0x12C) goes out as 0x2C.
            data[1] = (byte)Receiver;
            // Message goes out big-endian in its low 16 bits; 0x0A5C goes out as 0A 5C.
            data[2] = (byte)((Message >> 8) & 0xff);
            data[3] = (byte)(Message & 0xff);
            return 4;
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

                case 0x19: // SET_MAILBOX
                    Status = BTwoCommandStatus.SUCCESS;
                    return true;

                case 0x04: // Unknown
                    Status = BTwoCommandStatus.UNKNOWN_COMMAND;
                    // Sets Status but still returns false; any other first byte returns false and
                    // leaves Status unchanged.
                    break;
            }

            return false;
        }
    }

}

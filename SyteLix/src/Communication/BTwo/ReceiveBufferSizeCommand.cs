/*
 * Asks the device for its receive buffer size with the one-byte BTwo request 0x18 and stores the
 * answer.
 */
namespace SyteLix.Communication.BTwo
{
    public class ReceiveBufferSizeCommand : ISerialCommand
    {
        public int BufferSize { get; private set; }
        public BTwoCommandStatus Status { get; set; }


        public int Create(byte[] data)
        {
            data[0] = 0x18; // RECEIVE_BUFFSIZE
            return 1;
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

                case 0x18: // RECEIVE_BUFFSIZE
                    // The size comes from a single byte, so it ranges from 0 to 255.
                    BufferSize = data[1];
                    Status = BTwoCommandStatus.SUCCESS;
                    return true;

                case 0x04: // Unknown
                    Status = BTwoCommandStatus.UNKNOWN_COMMAND;
                    break;
            }

            return false;
        }
    }
}

/*
 * Parses the flash-result reply of the BTwo protocol; Create returns 0, so this command adds no
 * payload bytes and only interprets an answer.
 */
namespace SyteLix.Communication.BTwo
{
    public class FlashResultCommmand : ISerialCommand
    {
        public BTwoCommandStatus Status { get; set; }

        public int Create(byte[] data)
        {
            return 0;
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

                case 0x10: // FLASH_RESULT
                    // Byte 1 must be 2, and byte 2 then decides: 0x01 gives FLASH_SUCCESS and
                    // anything else FLASH_FAILED. Both return true because the reply itself was
                    // understood, so callers must check Status rather than the return value.
                    if (data[1] == 2)
                    {
                        byte result = data[2];

                        if (result == 0x01)
                        {
                            Status = BTwoCommandStatus.FLASH_SUCCESS;
                            return true;
                        }
                        else
                        {
                            Status = BTwoCommandStatus.FLASH_FAILED;
                            return true;
                        }
                    }
                    else
                    {
                        Status = BTwoCommandStatus.UNKNOWN_COMMAND;
                        return false;
                    }

                case 0x04: // Unknown
                    Status = BTwoCommandStatus.UNKNOWN_COMMAND;
                    break;
            }
            
            return false;
        }
    }
}

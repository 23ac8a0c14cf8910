/*
 * Result codes of MC-NET commands, in two ranges: the low codes 0x00 to 0x10 and a second range
 * starting at 0x3E8.
 */
namespace SyteLix.Communication.MCNet
{
    /// <summary>
    /// MC-NET result codes.
    /// </summary>
    public enum MCNetCommandStatus
    {
	    OK = 0x00,
	    INVALID_ADDRESS_RANGE = 0x01,
        INVALID_BLOCK_NUMBER = 0x02,
        DATA_TRANSFER_ACTIVE = 0x03,
        DATA_TRANSFER_INACTIVE = 0x04,
        FLASH_MEMORY_NOT_ERASED = 0x05,
        INVALID_MEMORY_TYPE = 0x06,
        INVALID_PROGRAM_NUMBER = 0x07,
        UNKOWN_COMMAND = 0x08,
        FLASH_MEMORY_NOT_PROGRAMMED = 0x09,
        INVALID_PROTOCOL_FRAME = 0x0A,
        PROTECT_NOT_CHANGED = 0x0B,
        PROTECT = 0x0C,
        ILLEGAL = 0x0D,
        ILLEGAL_MACHINECODE = 0x0E,
        COMPRESS_NOT_SUPPORT = 0x0F,
        INVALID_MAILBOX = 0x10,
        /// <summary>
        /// 0x3E8 is 1000 decimal, so NONE and the codes after it stay far from the low range.
        /// </summary>
        NONE = 0x3E8,
        NOT_CORRECT_COMMAND = 0x3E9,
        ERROR_AVAILABLE = 0x3EA,
        INVALID_LENGTH_BYTE = 0x3EB,
	    COMPRESS_ERROR = 0x3EC
    }
}

namespace SyteLix.Communication.Zentevik
{
    /// <summary>
    /// ISP return codes.
    /// </summary>
    public enum ISPReturnCode
    {
        /// <summary>
        /// UNKNOWN_ERROR is -1, outside the numeric return codes from 0 to 19.
        /// </summary>
        UNKNOWN_ERROR = -1,

        /// <summary>
        /// Return codes 0 to 19 keep their numbers; parsed codes map directly to this enum.
        /// </summary>
        CMD_SUCCESS = 0,

        INVALID_COMMAND = 1,

        SRC_ADDR_ERROR = 2,

        DST_ADDR_ERROR = 3,

        SRC_ADDR_NOT_MAPPED = 4,

        DST_ADDR_NOT_MAPPED = 5,

        COUNT_ERROR = 6,

        INVALID_SECTOR = 7,

        SECTOR_NOT_BLANK = 8,

        SECTOR_NOT_PREPARED_FOR_WRITE_OPERATION = 9,

        COMPARE_ERROR = 10,

        BUSY = 11,

        PARAM_ERROR = 12,

        ADDR_ERROR = 13,

        ADDR_NOT_MAPPED = 14,

        CMD_LOCKED = 15,

        INVALID_CODE = 16,

        INVALID_BAUD_RATE = 17,

        INVALID_STOP_BIT = 18,

        CODE_READ_PROTECTION_ENABLED = 19
    }

    /// <summary>
    /// Interface which represents a executable command for zentevik protocol.
    /// </summary>
    public interface IZentevikCommand
    {

        /// <summary>
        /// Processes the command.
        /// </summary>
        /// <remarks>
        /// Call SetCommand(IZentevikCommand command) to set the command.
        /// </remarks>
        void ProcessCommand(ZentevikProtocolClient client);
    }
}

namespace SyteLix.Communication.FeederDatabaseProtocol
{
    /// <summary>
    /// States of commands and replies.
    /// </summary>
    public enum FeederDatabaseCommandStatus
    {
        /// <summary>
        /// unknown status.
        /// </summary>
        UNKNOWN,

        /// <summary>
        /// successfully generated or parsed command.
        /// </summary>
        SUCCESS,

        /// <summary>
        /// wrong message length <LNGE>.
        /// </summary>
        WRONG_MESSAGE_LENGTH,

        /// <summary>
        /// wrong checksum <CHK>.
        /// </summary>
        WRONG_CHECKSUM,

        /// <summary>
        /// wrong message ID.
        /// </summary>
        WRONG_MESSAGE_ID,

        /// <summary>
        /// error response.
        /// </summary>
        ERROR_MESSAGE
    }
}

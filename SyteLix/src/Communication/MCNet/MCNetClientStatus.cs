namespace SyteLix.Communication.MCNet
{
    /// <summary>
    /// States for the client.
    /// </summary>
    public enum MCNetClientStatus
    {
        /// <summary>
        /// Values are explicit, so reordering keeps their numbers.
        /// </summary>
        NONE = 0,

        OK = 1,

        DISCONNECT = 2,

        TIMEOUT = 3,

        NO_RECEIVE = 4
    }
}

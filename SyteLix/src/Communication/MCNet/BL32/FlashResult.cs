namespace SyteLix.Communication.MCNet.BL32
{
    /// <summary>
    /// Flash result code.
    /// </summary>
    public enum FlashResult
    {
        /// <summary>
        /// Failed is 0 and so is the default value.
        /// </summary>
        Failed,
        Verified,
        Programmed
    }
}

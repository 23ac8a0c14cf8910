/*
 * States a feeder client reports: unknown, success or timeout.
 */
namespace SyteLix.Communication.FeederDatabaseProtocol
{
    /// <summary>
    /// Client-Status.
    /// </summary>
    public enum FeederClientStatus
    {
        UNKNOWN,
        SUCCESS,
        TIMEOUT
    }
}

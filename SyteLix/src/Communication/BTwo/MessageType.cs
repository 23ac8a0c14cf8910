/*
 * Names the two kinds of serial traffic: a message and an acknowledge.
 */
namespace SyteLix.Communication.BTwo
{
    public enum MessageType
    {
        SERIAL_MESSAGE,
        SERIAL_ACKNOWLEDGE
    }
}

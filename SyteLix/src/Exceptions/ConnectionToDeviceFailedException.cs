/*
 * An exception with a fixed localized message and header text, optionally wrapping an inner cause.
 */
using System;

namespace SyteLix.Exceptions
{
    public class ConnectionToDeviceFailedException : FTApplicationException
    {
        public ConnectionToDeviceFailedException()
            : this(null)
        { }

		public ConnectionToDeviceFailedException(Exception innerException) 
    : base(Exceptions.TEXT_MESSAGE_BOX_CONNECTION_FAILED ,innerException)
        {
            Data.Add("HeaderText", Exceptions.HEADER_MESSAGE_BOX_CONNECTION_FAILED);
            // The "Device" entry holds the header resource string, the same value as "HeaderText".
            Data.Add("Device", Exceptions.HEADER_MESSAGE_BOX_CONNECTION_FAILED);
        }
    }
}

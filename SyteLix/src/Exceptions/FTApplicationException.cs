using System;

namespace SyteLix.Exceptions
{
    /// <summary>
    /// Base of the library's exceptions. Each carries its header text and details in Data.
    /// </summary>
    public class FTApplicationException : ApplicationException
    {
        public FTApplicationException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}

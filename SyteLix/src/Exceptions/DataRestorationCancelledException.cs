/*
 * An exception with a fixed localized message whose Data carries the matching header text; the
 * inner cause is optional.
 */
using System;

namespace SyteLix.Exceptions
{
    public class DataRestorationCancelledException : FTApplicationException
    {
        public DataRestorationCancelledException()
            : this(null)
        { }

		public DataRestorationCancelledException(Exception innerException) 
			: base(Exceptions.TEXT_DATA_RESTORATION_CANCELLED_BY_USER, innerException)
        {
            Data.Add("HeaderText", Exceptions.HEADER_DATA_RESTORATION_CANCELLED_BY_USER);
        }
    }
}

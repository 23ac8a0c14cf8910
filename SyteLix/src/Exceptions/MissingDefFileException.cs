/*
 * An exception for a missing def file. The message is formatted from the file name and directory,
 * and the header text from the file name. Data also keeps the file and the feeder version.
 */
using System;
using System.IO;

namespace SyteLix.Exceptions
{
    public class MissingDefFileException : FTApplicationException
    {
        public MissingDefFileException(FileInfo defFileInfo, Version feederVersion) : this(defFileInfo, feederVersion, null)        {}

		public MissingDefFileException(FileInfo defFileInfo, Version feederVersion, Exception innerException)
    : base(string.Format(Exceptions.TEXT_ERROR_MISSING_DEF_FILEFormat(defFileInfo.Name, defFileInfo.DirectoryName)), innerException)
        {
            Data.Add("HeaderText", Exceptions.HEADER_ERROR_MISSING_DEF_FILEFormat(defFileInfo.Name));
            Data.Add("DefFileInfo", defFileInfo);
            Data.Add("FeederVersion", feederVersion);
        }
    }
}

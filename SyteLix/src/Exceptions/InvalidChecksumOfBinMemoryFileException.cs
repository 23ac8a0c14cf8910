/*
 * An exception whose message is formatted from the bin memory file's name and directory; Data
 * keeps the header text and the FileInfo.
 */
using System;
using System.IO;


namespace SyteLix.Exceptions
{
    public class InvalidChecksumOfBinMemoryFileException : FTApplicationException
    {
        public InvalidChecksumOfBinMemoryFileException(FileInfo BinMemoryFile)
            : this(BinMemoryFile, null)
        { }

        /// <summary>
        /// The file info must not be null, because Name and DirectoryName are read in the base
        /// call.
        /// </summary>
        public InvalidChecksumOfBinMemoryFileException(FileInfo binMemoryFileInfo, Exception innerException)
            : base(Exceptions.TEXT_ERROR_INVALID_CHECKSUM_BIN_MEMORY_FILEFormat(binMemoryFileInfo.Name, binMemoryFileInfo.DirectoryName), innerException)
        {
            Data.Add("HeaderText", Exceptions.HEADER_ERROR_INVALID_CHECKSUM_BIN_MEMORY_FILE);
	        Data.Add("FileInfo", binMemoryFileInfo);
        }
    }
}

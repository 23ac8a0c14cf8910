/*
 * An exception for a missing application file. Its message is formatted from the file name and
 * directory, and Data holds the header text and the FileInfo.
 */
using System;
using System.IO;

using SyteLix.FeederDatabase;

namespace SyteLix.Exceptions
{
    public class SoftwareFileNotFoundException : FTApplicationException
    {
        public SoftwareFileNotFoundException(FileInfo softwareFileInfo)
            : this(softwareFileInfo, null)
        { }

        public SoftwareFileNotFoundException(FileInfo softwareFileInfo, Exception innerException)
            : base(Exceptions.TEXT_ERROR_APP_DATA_SOFTWARE_FILE_NOT_FOUNDFormat(softwareFileInfo.Name, softwareFileInfo.DirectoryName), innerException)
        {
            Data.Add("HeaderText", Exceptions.HEADER_ERROR_APP_DATA_SOFTWARE_FILE_NOT_FOUND);
            Data.Add("FileInfo", softwareFileInfo);
        }
    }

    /// <summary>
    /// Adds nothing to its base: the message, header and Data entries are those of
    /// SoftwareFileNotFoundException, built with no inner exception.
    /// </summary>
    public class ZentevikRestartProgramNotFoundException : SoftwareFileNotFoundException
	{
		public ZentevikRestartProgramNotFoundException(FileInfo zentevikRestartProgramFile)
			: base(zentevikRestartProgramFile)
		{
		}
	}
}

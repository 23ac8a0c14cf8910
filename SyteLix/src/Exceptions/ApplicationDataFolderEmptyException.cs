/*
 * An exception whose localized message contains the full path of the folder; Data carries the
 * header text and the folder itself.
 */
using System;
using System.IO;

using SyteLix.FeederDatabase;

namespace SyteLix.Exceptions
{
    public class ApplicationDataFolderEmptyException : FTApplicationException
    {
        public ApplicationDataFolderEmptyException(DirectoryInfo applicationDataFolder)
            : this(applicationDataFolder , null)
        { }

        /// <summary>
        /// The folder must not be null, because its FullName is read while the base message is
        /// built, before the body runs.
        /// </summary>
        public ApplicationDataFolderEmptyException(DirectoryInfo applicationDataFolder, Exception innerException)
            : base(Exceptions.TEXT_ERROR_APP_DATA_SOFTWARE_FOLDER_EMPTYFormat(applicationDataFolder.FullName), innerException)
        {
            Data.Add("HeaderText", Exceptions.HEADER_ERROR_APP_DATA_SOFTWARE_FOLDER_EMPTY);
            Data.Add("ApplicationDataFolder", applicationDataFolder);
        }
    }
}

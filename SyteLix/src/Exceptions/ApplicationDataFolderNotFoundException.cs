/*
 * An exception whose localized message contains the folder's full path; Data holds the header
 * resource text under "HeaderText" and the DirectoryInfo under "ApplicationDataFolder".
 */
using System;
using System.IO;

using SyteLix.FeederDatabase;

namespace SyteLix.Exceptions
{
    public class ApplicationDataFolderNotFoundException : FTApplicationException
    {
        public ApplicationDataFolderNotFoundException(DirectoryInfo applicationDataFolder )
            : this(applicationDataFolder, null)
        { }

        public ApplicationDataFolderNotFoundException(DirectoryInfo applicationDataFolder, Exception innerException)
            : base(Exceptions.TEXT_ERROR_FOLDER_BELOW_APP_DATA_NOT_FOUNDFormat(applicationDataFolder.FullName), innerException)
        {
            Data.Add("HeaderText", Exceptions.HEADER_ERROR_FOLDER_BELOW_APP_DATA_NOT_FOUND);
            Data.Add("ApplicationDataFolder", applicationDataFolder);
        }
    }
}

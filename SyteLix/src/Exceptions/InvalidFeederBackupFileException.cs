/*
 * An exception whose message is formatted from the backup file's full path; Data holds the header
 * text under "HeaderText" and the FileInfo under "FileInfo".
 */
using System;
using System.IO;
using SyteLix.FeederDatabase;

namespace SyteLix.Exceptions
{
    public class InvalidFeederBackupFileException : FTApplicationException
    {
        public InvalidFeederBackupFileException(FileInfo backupFile)
            : this(backupFile, null)
        { }

        public InvalidFeederBackupFileException(FileInfo backupFile, Exception innerException)
            : base(Exceptions.TEXT_ERROR_INVALID_VERSION_FEEDER_BACKUP_FILEFormat(backupFile.FullName), innerException)
        {
            Data.Add("HeaderText", Exceptions.HEADER_ERROR_INVALID_VERSION_FEEDER_BACKUP_FILE);
            Data.Add("FileInfo", backupFile);
        }
    }
}

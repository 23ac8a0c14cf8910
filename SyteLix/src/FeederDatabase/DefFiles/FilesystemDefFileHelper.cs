/*
 * Looks for the def file of a feeder version inside a fixed directory.
 * DatabaseHelper.GetDefFileInfo resolves its path. The helper either reports whether that file
 * exists or throws when it does not.
 */
using System;
using System.IO;
using SyteLix.Exceptions;

namespace SyteLix.FeederDatabase.DefFiles
{
    public class FilesystemDefFileHelper : IDefFileHelper
    {
        private DirectoryInfo defFileDirectoryInfo;

        public FilesystemDefFileHelper(DirectoryInfo defFileDirectoryInfo)
        {
            this.defFileDirectoryInfo = defFileDirectoryInfo;
        }

        public bool ExistsDefFile(Version highFeederApplicationVersion)
        {
            return System.IO.File.Exists(DatabaseHelper.GetDefFileInfo(highFeederApplicationVersion, defFileDirectoryInfo).FullName);
        }

        /// <summary>
        /// This is the throwing form of ExistsDefFile. It resolves the same path and raises
        /// MissingDefFileException, carrying the file and the version, when the file is absent.
        /// </summary>
        public void CheckDefFileAvailablility(Version highFeederApplicationVersion)
        {
            FileInfo defFileInfo = DatabaseHelper.GetDefFileInfo(highFeederApplicationVersion, defFileDirectoryInfo);

            if (!System.IO.File.Exists(defFileInfo.FullName))
            {
                throw new MissingDefFileException(defFileInfo, highFeederApplicationVersion);
            }
        }
    }
}

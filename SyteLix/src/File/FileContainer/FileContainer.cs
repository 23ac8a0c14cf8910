/*
 * Packs the contents of a working directory into a zip archive and unpacks such archives back into
 * it, using Ionic.Zip. An archive is accepted only if it holds an entry named
 * ContentsFile.DefaultFileName. Extract also checks that every entry would land inside the working
 * directory before it empties that directory and extracts. GetContainerList scans a folder for
 * such archives and derives a version from each file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Ionic.Zip;

namespace SyteLix.File.FileContainer
{
    public class FileContainer
    {
        public string WorkingDirectory { get; set; }

        #region public method
        /// <summary>
        /// Deletes every subdirectory recursively and every file, but keeps WorkingDirectory
        /// itself.
        /// </summary>
        public void ClearWorkingDirectory()
        {
            foreach (string directoryName in Directory.GetDirectories(WorkingDirectory))
            {
                Directory.Delete(directoryName, true);
            }

            foreach (string fileName in Directory.GetFiles(WorkingDirectory))
            {
                System.IO.File.Delete(fileName);
            }
        }
        #endregion

        #region public method
        public void Create(string outputFileName)
        {
            using (ZipFile zip = new ZipFile())
            {
                zip.AddDirectory(WorkingDirectory);
                zip.Save(outputFileName);
            }
        }
        #endregion

        #region public method
        /// <summary>
        /// Returns false and leaves the working directory untouched when the contents file is
        /// missing or any entry would resolve outside it. The directory is cleared and filled only
        /// after both checks pass.
        /// </summary>
        public bool Extract(string fileName)
        {
            bool exist = false;

            using (ZipFile zip = ZipFile.Read(fileName))
            {
                foreach (var entry in zip)
                {
                    if (entry.FileName == ContentsFile.DefaultFileName)
                    {
                        exist = true;
                        break;
                    }
                }

                if (exist == true)
                {
                    foreach (var entry in zip)
                    {
                        if (!IsInsideDirectory(WorkingDirectory, entry.FileName))
                        {
                            return false;
                        }
                    }

                    ClearWorkingDirectory();
                    zip.ExtractAll(WorkingDirectory);
                }
            }

            return exist;
        }
        #endregion

        #region private method
        /// <summary>
        /// Resolves the entry against the base and tests for the base prefix. The appended
        /// separator stops a sibling such as "C:\work2\a" from matching the base "C:\work". An
        /// empty base means the current directory, and the comparison ignores case.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string entryName)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);

            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            string targetPath = Path.GetFullPath(Path.Combine(basePath, entryName));

            return targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        #region public method
        public Tuple<string, Version>[] GetContainerList(string directoryName)
        {
            bool exist;
            List<Tuple<string, Version>> tupleList = new List<Tuple<string, Version>>();

            foreach (string fileName in Directory.GetFiles(directoryName, "*.zip"))
            {
                exist = false;

                using (ZipFile zip = ZipFile.Read(fileName))
                {
                    foreach (var entry in zip)
                    {
                        if (entry.FileName == ContentsFile.DefaultFileName)
                        {
                            exist = true;
                            break;
                        }
                    }

                    if (exist == true)
                    {
                        FileInfo info = new FileInfo(fileName);

                        string displayName = info.Name;

                        // The version is the text after the last underscore up to the last dot,
                        // with dashes turned into dots, so "Firmware_1-2-3.zip" gives 1.2.3. With
                        // no underscore, the whole name before the extension is used. Text that
                        // isn't a version makes new Version throw.
                        int pos = displayName.LastIndexOf("_");
                        displayName = displayName.Substring(pos + 1);

                        pos = displayName.LastIndexOf(".");
                        displayName = displayName.Substring(0, pos);

                        displayName = displayName.Replace("-", ".");

                        Tuple<string, Version> tuple = new Tuple<string, Version>(fileName, new Version(displayName));

                        tupleList.Add(tuple);
                    }
                }
            }

            return tupleList.ToArray();
        }
        #endregion
    }
}

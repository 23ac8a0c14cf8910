/*
 * Derives the DEF file name and path expected for a feeder firmware version, and parses such a
 * version out of a machine code string. GetDefFileInfo puts the folder in front of GetDefFileName,
 * which fills its pattern from MaxStations and the version parts.
 */
using System;
using System.IO;

using SyteLix.Exceptions;

namespace SyteLix.FeederDatabase
{
    public class DatabaseHelper
    {
        public static FileInfo GetDefFileInfo(Version feederVersion, DirectoryInfo directoryDefFiles)
        {
            // The folder and the name are joined with the platform separator, and nothing checks
            // that the file exists.
            return new FileInfo(directoryDefFiles + Path.DirectorySeparatorChar.ToString() + GetDefFileName(feederVersion));
        }

        public static string GetDefFileName(Version feederVersion)
        {
	        return string.Format("UPM_#H{0}-{1}-######_{2:00}-{3:00}{4}.DEF",
			        MaxStations(feederVersion),
			        feederVersion.Major > 3 ? 250 : 150,
			        feederVersion.Major, 
			        feederVersion.Minor,
			        feederVersion.Revision == 0 ? string.Empty : string.Format("-{0:000}", feederVersion.Revision));
        }

        public static Version GetVersion(string versionInfoMachineCode)
        {
            int major = 0, minor = 0, build = 0, revision = 0;
            System.Text.RegularExpressions.Regex r;
            System.Text.RegularExpressions.Match m;

            // Groups 3 to 6 become major, minor, build and revision; the dot between minor and
            // build is optional.
            r = new System.Text.RegularExpressions.Regex(@"[KMP]H[48]-[12]50-(ME|AH)(GZ|IV)## (\d{2})\.(\d{2})\.?(\d{3})(\d{3})");

            // Match searches anywhere in the string, so "KH8-250-MEGZ## 04.01.002003" yields
            // version 4.1.2.3.
            m = r.Match(versionInfoMachineCode);
            if (m.Success)
            {
                int.TryParse(m.Groups[3].Value, out major);
                int.TryParse(m.Groups[4].Value, out minor);
                int.TryParse(m.Groups[5].Value, out build);
                int.TryParse(m.Groups[6].Value, out revision);
            }
	        else
	        {
		        // A non-matching code throws instead of returning a zero version.
		        throw new InvalidMachineCodeException(versionInfoMachineCode);
	        }
        	
            return new Version(major, minor, build, revision);
        }

        /// <summary>
        /// Below 2.4 gives 2, below 4.0 gives 4, otherwise 8.
        /// </summary>
        private static int MaxStations(Version feederVersion)
        {
            if (feederVersion < new Version(2, 4, 0, 0)) { return 2; }
            else if (feederVersion < new Version(4, 0, 0, 0)) { return 4; }
            return 8;
        }


    }
        
    
}

using System;

namespace SyteLix.FeederDatabase.DefFiles
{
    /// <summary>
    /// Checks for the def file that belongs to a feeder application version.
    /// </summary>
    public interface IDefFileHelper
    {
        /// <summary>
        /// Checks the availability several file.
        /// </summary>
        /// <param name="highFeederApplicationVersion">The feeder application version.</param>
        void CheckDefFileAvailablility(Version highFeederApplicationVersion);

        /// <summary>
        /// True when a def file exists for that version.
        /// </summary>
        bool ExistsDefFile(Version highFeederApplicationVersion);
    }
}

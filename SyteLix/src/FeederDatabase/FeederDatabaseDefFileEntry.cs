using System;
using SyteLix.Communication.FeederDatabaseProtocol;

namespace SyteLix.FeederDatabase
{
    /// <summary>
    /// Describes one field of a data set in the def file.
    /// </summary>
    public struct FeederDatabaseDefFileEntry
    {
        /// <summary>
        /// Which kind of data set this field belongs to.
        /// </summary>
        public DataSetType Type;
        public int ID;
        public string ValueName;
        public int FieldType;
        /// <summary>
        /// Zero-based start and length of the value in the record.
        /// </summary>
        public int ValueBegin;
        public int ValueLength;
        /// <summary>
        /// Zero-based array start and count; both are 0 when the def line has no array columns.
        /// </summary>
        public int ArrayStart;
        public int ArrayCount;
    }
}

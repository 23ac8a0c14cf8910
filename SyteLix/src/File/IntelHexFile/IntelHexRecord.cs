namespace SyteLix.File.IntelHexFile
{
    /// <summary>
    /// Represents the structure for Intel Hex Record types.
    /// </summary>
    public enum IntelHexRecordType
    {
        /// <summary>
        /// These values are the enum's own numbering, each one above the record type byte of the
        /// Intel hex format; converting needs an explicit mapping.
        /// </summary>
        UNKNOWN = 0,

        DATA_RECORD = 1,

        END_OF_FILE_RECORD = 2,

        EXTENDED_SEGMENT_ADDRESS_RECORD = 3,

        START_SEGMENT_ADDRESS_RECORD = 4,

        EXTENDED_LINEAR_ADDRESS_RECORD = 5,
        
        START_LINEAR_ADDRESS_RECORD = 6
    }

    /// <summary>
    /// Structure for normal intel hex records.
    /// </summary>
    public struct IntelHexRecord
    {
        public IntelHexRecordType RecordType;
        /// <summary>
        /// Offset is the record address field; Data holds the payload bytes.
        /// </summary>
        public int Offset;
        public byte[] Data;
    }
}

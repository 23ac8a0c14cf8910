/*
 * Names the value types of a field and describes one field by name, type, start position and
 * length.
 */
using System;

namespace SyteLix.Collections
{
    public enum DynamicStructEntryType
    {
        INT32,
        INT64,
        STRING
    }

    public struct DynamicStructEntry
    {
        public string Name;
        public DynamicStructEntryType Type;
        public int Begin;
        public int Length;
    }
}

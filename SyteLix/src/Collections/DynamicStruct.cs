/*
 * Stores fixed-size binary records in a growable memory stream and reads or writes named fields
 * inside them. Each record is a 4-byte big-endian ID followed by BlockSize data bytes, so record i
 * starts at i * (BlockSize + 4). The entry list gives each named field's position and length
 * within the data bytes, and whether it is read as a 32-bit integer, a 64-bit integer or, for any
 * other type, as text. SetBlockSize must run before any block call because it allocates the
 * register. Field access goes through SelectBlock, which copies one record's data into the
 * register and caches its ID; SetValue edits the register and writes it back to the stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace SyteLix.Collections
{
    public class DynamicStruct
    {
        /// <summary>
        /// Field layouts in insertion order; name lookups take the first entry with a matching
        /// name.
        /// </summary>
        List<DynamicStructEntry> elementList;
        MemoryStream memStream;
        int blockSize;
        int blockIDSize;
        /// <summary>
        /// Working copy of the selected record's data bytes, allocated by SetBlockSize and null
        /// until then.
        /// </summary>
        byte[] register;
        /// <summary>
        /// Number of valid records; after Clear the stream may still hold older bytes past this
        /// count.
        /// </summary>
        int blockCount;
        /// <summary>
        /// ID of the record currently held in register, or -1 when nothing is cached.
        /// </summary>
        int selectedBlockID;
        /// <summary>
        /// Stream position of the selected record's first data byte, just past its ID; SetValue
        /// writes the register back here.
        /// </summary>
        long blockOffset;
      
        public DynamicStruct()
        {
            elementList = new List<DynamicStructEntry>();
            memStream = new MemoryStream();
            blockIDSize = 4;
            selectedBlockID = -1;
        }

        public int BlockSize
        {
            get { return blockSize; }
        }

        public int DataSetCount
        {
            get { return blockCount; }
        }

        public DynamicStructEntry[] VariableList
        {  
            get { return elementList.ToArray(); }
        }

        /// <summary>
        /// Every offset calculation uses blockSize + 4 as the record stride, so records stored
        /// under an earlier size are read from the wrong offsets if this changes after data is
        /// added.
        /// </summary>
        public void SetBlockSize(int blockSize)
        {
            this.blockSize = blockSize;

            register = new byte[this.blockSize + blockIDSize];
        }


        public void AddElement(DynamicStructEntry entry)
        {
            elementList.Add(entry);
        }

        public string[] GetElementNameList()
        {
            List<string> nameList = new List<string>();

            for (int i = 0; i < elementList.Count; i++ )
            {
                nameList.Add(elementList[i].Name);
            }
            return nameList.ToArray();
        }

        /// <summary>
        /// Reads each record's 4-byte ID in storage order and rebuilds it big-endian; for example,
        /// the bytes 00 00 01 02 give 258.
        /// </summary>
        public int[] GetBlockIDList()
        {
            List<int> idList = new List<int>();

            for (int ii = 0; ii < blockCount; ii++)
            {
                memStream.Seek(ii * (blockSize + blockIDSize), SeekOrigin.Begin);

                int id = memStream.ReadByte();

                id <<= 8;
                id |= memStream.ReadByte();
                id <<= 8;
                id |= memStream.ReadByte();
                id <<= 8;
                id |= memStream.ReadByte();

                idList.Add(id);
            }

            return idList.ToArray();
        }

        /// <summary>
        /// Only rewinds and resets the count; the stream keeps its length and old bytes, and later
        /// AddBlock calls overwrite them from offset 0. Resetting selectedBlockID drops the cached
        /// register so that it cannot serve data from before the clear.
        /// </summary>
        public void Clear()
        {
            memStream.Seek(0, SeekOrigin.Begin);
            blockCount = 0;
            selectedBlockID = -1;
        }
        

        /// <summary>
        /// Appends after the last record, wherever a read has left the stream position.
        /// </summary>
        public void AddBlock(int id, byte[] data, int offset)
        {
            // Exactly BlockSize bytes are taken from data starting at offset, so data must hold at
            // least offset + BlockSize bytes. The ID is written most significant byte first,
            // matching how GetBlockIDList and SelectBlock decode it.
            memStream.Seek(blockCount * (blockSize + blockIDSize), SeekOrigin.Begin);
            memStream.WriteByte((byte)((id >> 24) & 0xff));
            memStream.WriteByte((byte)((id >> 16) & 0xff));
            memStream.WriteByte((byte)((id >> 8) & 0xff));
            memStream.WriteByte((byte)(id & 0xff));

            memStream.Write(data, offset, blockSize);

            blockCount++;
        }

        /// <summary>
        /// Loads the record through SelectBlock, so a repeat call for the cached ID copies from the
        /// register without touching the stream.
        /// </summary>
        public void GetBlock(int id, byte[] data, int offset)
        {
            SelectBlock(id);

            Array.Copy(register, 0, data, offset, blockSize);
        }

        /// <summary>
        /// Finds the first entry with the given name, loads the record and decodes that field from
        /// the register. Returns a pair of two nulls when no entry has the name.
        /// </summary>
        public Tuple<string, object> GetValue(int id, string name)
        {
            for (int i = 0; i < elementList.Count; i++)
            {
                if (name == elementList[i].Name)
                {
                    SelectBlock(id);

                    if (elementList[i].Type == DynamicStructEntryType.INT32)
                    {
                        return Tuple.Create(elementList[i].Name, GetInt32(elementList[i].Begin, elementList[i].Length).Item2);
                    }
                    else if (elementList[i].Type == DynamicStructEntryType.INT64)
                    {
                        return Tuple.Create(elementList[i].Name, GetInt64(elementList[i].Begin, elementList[i].Length).Item2);
                    }
                    else
                    {
                        return Tuple.Create(elementList[i].Name, GetString(elementList[i].Begin, elementList[i].Length).Item2);
                    }
                }
            }

            return Tuple.Create<string, object>(null, null);
        }

        public bool SetValue(int id, Tuple<string, object> p)
        {
            return SetValue(id, p.Item1, p.Item2);
        }

        /// <summary>
        /// Returns false for a null value, an unknown name or an ID that is not stored. The value
        /// must be boxed as exactly the field's type (an int for INT32, a long for INT64, a string
        /// otherwise), or the unboxing cast throws InvalidCastException; for example, a boxed int
        /// passed for an INT64 field throws.
        /// </summary>
        public bool SetValue(int id, string valueName, object value)
        {
            if (value == null)
                return false;

            for (int i = 0; i < elementList.Count; i++)
            {
                if (valueName == elementList[i].Name)
                {
                    if (!SelectBlock(id))
                    {
                        return false;
                    }

                    if (elementList[i].Type == DynamicStructEntryType.INT32)
                    {
                        int newValue = (int) value;
                        SetInt32(newValue, elementList[i].Begin, elementList[i].Length);
                    }
                    else if (elementList[i].Type == DynamicStructEntryType.INT64)
                    {
                        long newValue = (long) value;
                        SetInt64(newValue, elementList[i].Begin, elementList[i].Length);
                    }
                    else
                    {
                        string newValue = (string) value;
                        SetString(newValue, elementList[i].Begin, elementList[i].Length);
                    }

                    // The edit exists only in the register until this write-back of the whole data
                    // part; the cache stays valid because register and stream now agree.
                    memStream.Seek(blockOffset, SeekOrigin.Begin);
                    memStream.Write(register, 0, blockSize);
                    
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Scans linearly from the first record, so with duplicate IDs the earliest record wins. On
        /// a hit, the stream sits just past the ID, and that position is saved as blockOffset
        /// before the data bytes are read. When nothing matches it returns false and leaves the
        /// previous selection and register untouched.
        /// </summary>
        private bool SelectBlock(int id)
        {
            int ident = 0;

            // Cache hit: the register already holds this record, so the stream is not read.
            if (id == selectedBlockID)
                return true;

            for (int ii = 0; ii < blockCount; ii++)
            {
                memStream.Seek(ii * (blockSize + blockIDSize), SeekOrigin.Begin);

                ident = memStream.ReadByte();

                ident <<= 8;
                ident |= memStream.ReadByte();
                ident <<= 8;
                ident |= memStream.ReadByte();
                ident <<= 8;
                ident |= memStream.ReadByte();

                if (ident == id)
                {
                    selectedBlockID = ident;

                    blockOffset = memStream.Position;

                    memStream.Read(register, 0, blockSize);
                    
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Decodes length bytes big-endian from the register; for example, the bytes 01 2C give
        /// 300. With a length above 4, the earlier bytes are shifted out of the int.
        /// </summary>
        private Tuple<string, object> GetInt32(int startIndex, int length)
        {
            int result = register[startIndex];
            startIndex++;

            for (int i = 1; i < length; i++)
            {
                result <<= 8;
                result |= register[startIndex++];
            }

            return Tuple.Create<string, object>(null, result);
        }


        /// <summary>
        /// Same big-endian decoding into a long, so up to 8 bytes keep every bit.
        /// </summary>
        private Tuple<string, object> GetInt64(int startIndex, int length)
        {
            long result = register[startIndex];
            startIndex++;

            for (int i = 1; i < length; i++)
            {
                result <<= 8;
                result |= register[startIndex++];
            }

            return Tuple.Create<string, object>(null, result);
        }

        /// <summary>
        /// Maps each byte to the char with the same code, giving exactly length characters,
        /// including any padding spaces written by SetString.
        /// </summary>
        private Tuple<string, object> GetString(int startIndex, int length)
        {
            StringBuilder sb = new StringBuilder();
            sb = sb.Append((char)register[startIndex++]);

            for (int ii = 1; ii < length; ii++)
            {
                sb = sb.Append((char)register[startIndex++]);
            }

            return Tuple.Create<string, object>(null, sb.ToString());
        }

        /// <summary>
        /// Writes value big-endian from the field's last byte backwards, and drops the high bytes
        /// when length is below 4; for example, 300 in 2 bytes gives 01 2C. The arithmetic shift
        /// fills extra leading bytes with the sign, so -1 in 6 bytes gives all FF.
        /// </summary>
        private void SetInt32(int value, int startIndex, int length)
        {
            int end = startIndex + length - 1;

            register[end] = (byte)(value & 0xff);
            value >>= 8;

            end--;
            for (int ii = 1; ii < length; ii++)
            {
                register[end] = (byte)(value & 0xff);
                value >>= 8;
                end--;
            }
        }

        private void SetInt64(long value, int startIndex, int length)
        {
            int end = startIndex + length - 1;

            register[end] = (byte)(value & 0xff);
            value >>= 8;

            end--;
            for (int ii = 1; ii < length; ii++)
            {
                register[end] = (byte)(value & 0xff);
                value >>= 8;
                end--;
            }
        }

        /// <summary>
        /// Stores the low 8 bits of each char, truncates to length and pads a shorter string with
        /// spaces (0x20). An empty string throws IndexOutOfRangeException because value[0] is read
        /// before any length check.
        /// </summary>
        private void SetString(string value, int startIndex, int length)
        {
            int pos = 0;

            register[startIndex] = (byte)value[pos];
            startIndex++;
            pos++;

            for (int ii = 1; ii < length; ++ii)
            {
                if (pos < value.Length)
                    register[startIndex] = (byte)value[pos];
                else
                    register[startIndex] = 0x20;

                startIndex++;
                pos++;
            }
        }
    }
}

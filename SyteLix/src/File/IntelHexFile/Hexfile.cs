/*
 * Converts firmware images between Intel HEX text and an in-memory list of address-tagged
 * sections, and stores those sections in a binary file. IntelHexFileReader turns each line into an
 * IntelHexRecord after checking its checksum and length. BinMemoryFile.ConvertToBin folds the
 * records into MemoryDataArea sections, joining near neighbours with fill bytes, and ConvertToHex
 * writes the sections back out through IntelHexFileWriter. ReadBinFile and WriteBinFile store each
 * section as big-endian start, length, data and CRC, and Partition cuts the sections to a list of
 * target areas. Each MemoryDataArea keeps its bytes in a MemoryStream whose position callers must
 * set with Seek before reading.
 */
using System;
using System.Collections.Generic;
using System.IO;

using SyteLix.Collections;
using SyteLix.Exceptions;
using SyteLix.Core;
using SyteLix.Math;


namespace SyteLix.File.IntelHexFile
{
    public class IntelHexFileReader
    {
        private StreamReader reader;
        /// <summary>
        /// Scratch space for one decoded line, reused by every ParseDataLine call. Its 1024 bytes
        /// bound the line length that is accepted.
        /// </summary>
        private byte[] buffer;
        /// <summary>
        /// Counts the lines read so far, and is used only to name the line in error messages.
        /// </summary>
        private int lineCounter;

        public IntelHexFileReader(FileStream stream)
        {
            buffer = new byte[1024];
            reader = new StreamReader(stream);
            lineCounter = 0;
        }

        public bool EndOfStream
        {
            get { return reader.EndOfStream; }
        }

        public void Close()
        {
            reader.Close();
        }

        /// <summary>
        /// At end of stream this returns a record with no fields filled in, so callers test
        /// EndOfStream first.
        /// </summary>
        public IntelHexRecord ReadRecord()
        {
            IntelHexRecord value = new IntelHexRecord();
            string line = reader.ReadLine();
            if (line != null)
            {
                lineCounter++;
                ParseDataLine(line, ref value);
            }

            return value;
            
        }

        private void ParseDataLine(string line, ref IntelHexRecord record)
        {
            // A valid line is one start character followed by whole hex pairs, so its length is
            // odd. The start character itself is not checked.
            if (line.Length % 2 == 0 || (line.Length - 1) / 2 > buffer.Length)
            {
                throw new IOException(String.Format("Wrong line format at line {0}", lineCounter));
            }

            // Counts the decoded bytes: count, two address bytes, type, data and checksum. For
            // example, a 43-character line holds 21 bytes, so its count byte must be 16.
            int lineLength = (line.Length - 1) / 2;
            string token;
            byte checkSum;
            int count;
            int i;
            int j;

            j = 0;
            for (i = 1; i < line.Length; i += 2)
            {
                token = line.Substring(i, 2);
                // Convert.ToByte throws a FormatException on a non-hex pair, and that exception is
                // not turned into the IOException used below.
                buffer[j] = Convert.ToByte(token, 16);
                j++;
            }

            // The checksum byte is part of the sum, so a correct line sums to 0 modulo 256 and
            // ComputeCheckSum returns 0.
            checkSum = ComputeCheckSum(buffer, lineLength);
            if (checkSum != 0x00) // check the checksum
            {
                throw new IOException(String.Format("Checksum error at line {0}", lineCounter));
            }
            count = buffer[0];
            if (count != (lineLength - 5))
            {
                throw new IOException(String.Format("Length error at line {0}", lineCounter));
            }

            // The offset is big-endian: bytes 0x12 and 0x34 give 0x1234.
            record.Offset = buffer[1];
            record.Offset <<= 8;
            record.Offset |= buffer[2];
            if (buffer[3] >= 0 && buffer[3] <= 5)
            {
                // The enum value is the file's record type plus one, and IntelHexFileWriter
                // subtracts the one again.
                record.RecordType = (IntelHexRecordType)(buffer[3] + 1);
            }
            else
            {
                record.RecordType = IntelHexRecordType.UNKNOWN;
            }
            record.Data = new byte[count];
            j = 0;
            // Copies everything between the type byte and the trailing checksum, which is count
            // bytes in all.
            for (i = 4; i < lineLength - 1; i++)
            {
                record.Data[j] = buffer[i];
                j++;
            }
        }

        /// <summary>
        /// Returns the two's complement of the low byte of the sum. Bytes summing to 0x1E2 give
        /// 0xE2, inverted 0x1D, plus one 0x1E, and 0xE2 + 0x1E wraps to 0.
        /// </summary>
        private byte ComputeCheckSum(byte[] array, int count)
        {
            int sum = 0;
            for (int i = 0; i < count; i++)
            {
                sum += array[i];
            }
            sum %= 256;
            sum = ~sum;
            return (byte)(((byte)sum) + 1);
        }

    }

    /// <summary>
    /// Writes records as uppercase hex lines through a StreamWriter, which buffers, so Close must
    /// be called for the text to reach the stream.
    /// </summary>
    public class IntelHexFileWriter
    {
        private StreamWriter writer;

        public IntelHexFileWriter(FileStream stream)
        {
            writer = new StreamWriter(stream);
        }

        public void Close()
        {
            writer.Close();
        }

        public void WriteRecord(IntelHexRecord record)
        {
            byte checksum = 0x00; // Prüfsumme
            // The byte layout matches what IntelHexFileReader parses: count, offset high, offset
            // low, type, then data. The checksum is appended only to the text.
            byte[] array = new byte[4 + record.Data.Length];

            array[0] = (byte)record.Data.Length;
            array[1] = (byte)(record.Offset >> 8);
            array[2] = (byte)(record.Offset);
            array[3] = (byte)((int)record.RecordType - 1);
            for (int i = 0; i < record.Data.Length; i++)
            {
                array[i + 4] = record.Data[i];
            }

            checksum = ComputeCheckSum(array);

            string line;
            line = ":";
            for (int i = 0; i < array.Length; i++)
            {
               line += String.Format("{0:X2}", Convert.ToInt32(array[i]));
            }
            line += String.Format("{0:X2}", Convert.ToInt32(checksum));
            writer.WriteLine(line);
        }

        /// <summary>
        /// Carries only the upper 16 bits of startAddress, so 0x08012345 writes data 08 01. The
        /// lower 16 bits must go into the offsets of the data records that follow.
        /// </summary>
        public void WriteExtendedLinearAddressRecord(uint startAddress)
        {
            IntelHexRecord record = new IntelHexRecord();
            record.RecordType = IntelHexRecordType.EXTENDED_LINEAR_ADDRESS_RECORD;
            record.Offset = 0x0000;
            record.Data = new byte[2];
            record.Data[0] = (byte)((startAddress & 0xFF000000) >> 24);
            record.Data[1] = (byte)((startAddress & 0x00FF0000) >> 16);
            this.WriteRecord(record);
        }

        /// <summary>
        /// ConvertToHex does not write this record, so callers add it after converting.
        /// </summary>
        public void WriteEndOfFileRecord()
        {
            IntelHexRecord record = new IntelHexRecord();
            record.RecordType = IntelHexRecordType.END_OF_FILE_RECORD;
            record.Offset = 0x0000;
            record.Data = new byte[0];
            this.WriteRecord(record);
        }

        /// <summary>
        /// Uses the same two's-complement sum as the reader, taken over count, offset, type and
        /// data.
        /// </summary>
        private byte ComputeCheckSum(byte[] array)
        {
            int sum = 0;
            for (int i = 0; i < array.Length; i++)
            {
                sum += array[i];
            }
            sum %= 256;
            sum = ~sum;
            return (byte)(((byte)sum) + 1);
        }
    }

    /// <summary>
    /// Holds a firmware image as a list of MemoryDataArea sections, each with its own start
    /// address, number and CRC.
    /// </summary>
    public class BinMemoryFile
    {
        /// <summary>
        /// Sections are kept in insertion order, and only SortSections and Partition sort them by
        /// start address.
        /// </summary>
        private List<MemoryDataArea> blockStructure;
        /// <summary>
        /// Holds clones of the Partition areas that received data, and stays null until Partition
        /// first runs.
        /// </summary>
        private List<MemoryArea> partitionTemplateList;
        /// <summary>
        /// Entry address taken from a start-address record in ConvertToBin. The StartAddress
        /// property does not return this field; it returns the first section's start.
        /// </summary>
        private UInt32 startAddress;

        public BinMemoryFile()
        {
            blockStructure = new List<MemoryDataArea>();
            this.FillByte = 0xFF;
            // In ConvertToBin, a gap of fewer than CountOfFillBytes bytes between data records is
            // padded with FillByte instead of opening a new section.
            this.CountOfFillBytes = 100;
            partitionTemplateList = null;
        }

        public BinMemoryFile(FileInfo fileInfoBinFile)
            : this()
        {
            // Set before reading so that a checksum exception can name the file.
            this.FileInfo = fileInfoBinFile;
            BinaryReader reader = new BinaryReader(new FileStream(fileInfoBinFile.FullName, FileMode.Open, FileAccess.Read)); 
            try
            {
                ReadBinFile(reader);
            }
            finally
            {
                reader.Close();
            }
        }

        public FileInfo FileInfo { get; set; }

        public byte FillByte { get; set; }

        public Int32 CountOfFillBytes { get; set; }

        public Int32 CountOfSections
        {
            get { return blockStructure.Count; }
        }

        public UInt32 StartAddress
        {
            get 
            {
                if (blockStructure.Count > 0)
                {
                    return blockStructure[0].StartAddress;
                }
                return 0;
            }
        }

        public MemoryArea [] PartitionTemplateList
        {
            get
            {
                if (partitionTemplateList == null || partitionTemplateList.Count == 0)
                {
                    return null;
                }
                return partitionTemplateList.ToArray();
            }
        }

        public void Clear()
        {
            this.blockStructure.Clear();
            this.startAddress = 0;
        }

        /// <summary>
        /// Sums the section sizes, so gaps between sections are not counted.
        /// </summary>
        public UInt32 Size()
        {
            UInt32 value = 0;
            for (int i = 0; i < blockStructure.Count; i++)
			{
			    value += blockStructure[i].Size;
			}
            return value;
        }

        /// <summary>
        /// Collects every section that carries the number, since after Partition without merging
        /// one area can own several. Returns an empty array if there are none.
        /// </summary>
        public MemoryDataArea [] GetSectionByNumber(Int32 areaNumber)
        {
            List<MemoryDataArea> areaList = new List<MemoryDataArea>();
            for (int i = 0; i < blockStructure.Count; i++)
            {
                if (blockStructure[i].AreaNumber == areaNumber)
                {
                    areaList.Add(blockStructure[i]);
                }
            }
            return areaList.ToArray();
        }

        public IEnumerator<MemoryDataArea> GetEnumerator()
        {
            return this.blockStructure.GetEnumerator();
        }

        public void AddSection(MemoryDataArea newSection)
        {
            blockStructure.Add(newSection);
        }

        public void SortSections()
        {
            // Orders the sections by StartAddress through MemoryDataArea's comparers.
            blockStructure.Sort();
        }

        /// <summary>
        /// Reads records until the stream ends or an end-of-file record arrives. It returns false
        /// at once on an unsupported record type or on an address record with too little data. In
        /// that case the sections built so far stay in place without checksums.
        /// </summary>
        public Boolean ConvertToBin(IntelHexFileReader reader)
        {
            MemoryDataArea area = null; // Aktuelle Region
            IntelHexRecord record;  // Aktueller Datensatz
            Boolean rt = true;
            UInt32 extendedLinearAddress = 0; // Lineare Adresse, erweiterte Adresse(EX32)
            UInt32 currentFlashAddress = 0;  // Aktuelle Ziel-Adresse bei ext. Addressierung
            // MaxValue is only a placeholder here, because the first data record always opens a
            // section before this value is compared.
            UInt32 lastFlashAddress = UInt32.MaxValue;   // Letzte Ziel-Adresse im BINF-File
            Byte[] fillBuffer = new Byte[] { this.FillByte };
            int areaNumber = 1;
            // Only the first data record uses this flag. Later sections start only through the gap
            // test below.
            Boolean newMemoryDataArea = true;

            extendedLinearAddress = 0;

            while (reader.EndOfStream == false)
            {
                record = reader.ReadRecord();

                if (record.RecordType == IntelHexRecordType.DATA_RECORD)
                {
                    // Builds the full address: base 0x08010000 plus offset 0x0100 gives
                    // 0x08010100.
                    currentFlashAddress = extendedLinearAddress + (UInt32)record.Offset;
                    if (newMemoryDataArea == true)  // Wenn im BINF-File beim letzten Record-Typ ein Addressenwechsel 
                    {                               // stattgefunden hat, wird ein neuer Record hinzugefügt
                        area = new MemoryDataArea(areaNumber);
                        blockStructure.Add(area);
                        areaNumber++;
                        area.StartAddress = currentFlashAddress;
                        newMemoryDataArea = false;
                    }
                    else
                    {                                // Sonst hänge den Daten-Record an den vorhandenen Record mit an.
                        // Unsigned subtraction: a record below the previous end wraps to a huge
                        // value and opens a new section, as does a gap of CountOfFillBytes or more.
                        if ((currentFlashAddress - lastFlashAddress) < CountOfFillBytes)
                        {
                            // Example: the previous record ended at 0x1010 and this one starts at
                            // 0x1020, so 16 fill bytes keep the section contiguous. A record that
                            // follows directly writes no fill bytes.
                            for (int i = 0; i < currentFlashAddress - lastFlashAddress; i++)
                            {
                                area.Write(fillBuffer, 0, 1);
                            }
                        }
                        else if (currentFlashAddress != lastFlashAddress)
                        {
                            MemoryDataArea newDataRecord = new MemoryDataArea(areaNumber);
                            blockStructure.Add(newDataRecord);
                            areaNumber++;
                            area = newDataRecord;
                            area.StartAddress = currentFlashAddress;
                        }
                    }

                    // Records the exclusive end address of this record, which is compared with the
                    // next record's start.
                    lastFlashAddress = currentFlashAddress + (UInt32)(record.Data.Length);

                    area.Write(record.Data, 0, record.Data.Length);
                }
                else if (record.RecordType == IntelHexRecordType.EXTENDED_SEGMENT_ADDRESS_RECORD)
                {
                    if (record.Data.Length < 2)
                    {
                        return false;
                    }
                    // The segment base is the 16-bit value times 16, so data 12 00 gives 0x12000.
                    extendedLinearAddress = (UInt32)(record.Data[0]);
                    extendedLinearAddress <<= 8;
                    extendedLinearAddress |= record.Data[1];
                    extendedLinearAddress <<= 4;
                }
                else if (record.RecordType == IntelHexRecordType.EXTENDED_LINEAR_ADDRESS_RECORD)
                {
                    if (record.Data.Length < 2)
                    {
                        return false;
                    }
                    // The linear base is the 16-bit value shifted into the upper half, so data 08
                    // 01 gives 0x08010000.
                    extendedLinearAddress = (UInt32)(record.Data[0]);
                    extendedLinearAddress <<= 8;
                    extendedLinearAddress |= record.Data[1];
                    extendedLinearAddress <<= 16;
                }
                else if ((record.RecordType == IntelHexRecordType.START_SEGMENT_ADDRESS_RECORD) ||
                        (record.RecordType == IntelHexRecordType.START_LINEAR_ADDRESS_RECORD))
                {
                    if (record.Data.Length < 4)
                    {
                        return false;
                    }
                    // Both kinds of start record are stored as one big-endian 32-bit value in the
                    // startAddress field, and no section is affected.
                    startAddress = record.Data[0];
                    startAddress <<= 8;
                    startAddress |= record.Data[1];
                    startAddress <<= 8;
                    startAddress |= record.Data[2];
                    startAddress <<= 8;
                    startAddress |= record.Data[3];
                }
                else if (record.RecordType == IntelHexRecordType.END_OF_FILE_RECORD)
                {
                    rt = true;
                    break;
                }
                else
                {
                    return false;
                }
            }
            // Prüfsumme berechnen
            IEnumerator<MemoryDataArea> it = blockStructure.GetEnumerator();

            // Checksums are computed only after all the data is in, because each Write changes the
            // section.
            while (it.MoveNext())
            {
                area = it.Current;
                area.ComputeChecksum();
            }

            return rt;
        }

        /// <summary>
        /// For each section, writes an extended linear address record, then data records of at most
        /// 16 bytes. No end-of-file record is written. An empty section still yields one data
        /// record with no data.
        /// </summary>
        public void ConvertToHex(IntelHexFileWriter writer)
        {
            UInt32 dataLen = 0;  // Länge der zu schreibenden Daten
            UInt32 flashAddr = 0; // Zieladresse im Flash
            UInt32 nextFlashAddr; // Die nächste Zieladresse
            UInt32 blockBoundaryAddress; // Addresse, die an der Grenze eines Speicherblocks liegt
            UInt32 length; // Anzahl der zu schreibenden Daten
            // Reused for every full 16-byte chunk. WriteRecord turns the bytes into text at once,
            // so the next Read may overwrite them.
            Byte[] defaultData = new byte[16]; // Default Daten, wenn SD-Karten-Datei leer

            IntelHexRecord record = new IntelHexRecord();
            record.RecordType = IntelHexRecordType.DATA_RECORD;

            IEnumerator<MemoryDataArea> it = blockStructure.GetEnumerator();

            while (it.MoveNext())
            {
                MemoryDataArea area = it.Current;

                // Reading must start at the section's first byte, because earlier writes or
                // checksum runs can leave the stream position elsewhere.
                area.Seek(0, SeekOrigin.Begin);

                dataLen = area.Size;
                flashAddr = area.StartAddress;

                // Only the upper 16 bits of the section start go into this record, and the lower
                // bits become the data records' offsets.
                writer.WriteExtendedLinearAddressRecord(flashAddr);
                do
                {
                    if (dataLen < 16)
                    {
                        length = dataLen;
                    }
                    else
                    {
                        length = 16;
                    }
                    nextFlashAddr = flashAddr + length;

                    // Grenze des Flash-Blocks erkannt
                    blockBoundaryAddress = flashAddr | 0xFFFF;
                    // If a chunk runs past the last byte of the current 64 KB page, it is cut there
                    // so that the 16-bit offset does not wrap. For example, at 0x1FFF8 only 8
                    // bytes are written, then a new address record follows.
                    if (blockBoundaryAddress < nextFlashAddr)
                    {
                        length = blockBoundaryAddress - flashAddr + 1;
                        record.Data = new Byte[length];
                        area.Read(record.Data, 0, (int)length);
                        record.Offset = (int)(flashAddr & 0xFFFF);
                        writer.WriteRecord(record);
                        dataLen -= length;
                        flashAddr += length;
                        if (dataLen > 0)
                        {
                            // Announces the next 64 KB page, for example 0x00020000 after the page
                            // that ends at 0x1FFFF.
                            writer.WriteExtendedLinearAddressRecord(flashAddr);
                        }
                    }
                    else
                    {
                        if (length == 16)
                        {
                            record.Data = defaultData;
                        }
                        else
                        {
                            record.Data = new Byte[length];
                        }
                        area.Read(record.Data, 0, (int)length);
                        record.Offset = (int)(flashAddr & 0xFFFF);
                        writer.WriteRecord(record);
                        dataLen -= length;
                        flashAddr += length;
                    }

                } while (dataLen > 0);
            }
        }

        /// <summary>
        /// Each section is stored as a 4-byte big-endian start address, a 4-byte big-endian length,
        /// the data and a 4-byte big-endian CRC. Sections are numbered from 1 in file order, and
        /// reading stops quietly when fewer than 8 header bytes remain.
        /// </summary>
        public void ReadBinFile(BinaryReader reader)
        {
            const Int32 bufferSize = 1024 * 4;
            byte[] buffer = new byte[bufferSize];
            Int32 sectionNumber = 0;
            Int32 length = 0;
            UInt32 startAddress = 0;
            UInt32 checksum;
            MemoryDataArea currentSection;
            ArrayIndexer arrayIndexer = new ArrayIndexer();

            while (true)
            {
                sectionNumber++;
                Int32 count = reader.Read(buffer, 0, 8);
                if (count != 8)
                {
                    break;
                }
                // Read block start
                startAddress = buffer[0];
                startAddress <<= 8;
                startAddress |= buffer[1];
                startAddress <<= 8;
                startAddress |= buffer[2];
                startAddress <<= 8;
                startAddress |= buffer[3];

                // Read length
                length = buffer[4];
                length <<= 8;
                length |= buffer[5];
                length <<= 8;
                length |= buffer[6];
                length <<= 8;
                length |= buffer[7];


                
                currentSection = new MemoryDataArea(sectionNumber);
                currentSection.StartAddress = startAddress;

                // The inner loop reads the data in the chunk sizes ArrayIndexer supplies, and
                // stops when it reports a size of 0.
                arrayIndexer.Init(0, length, bufferSize);

                while (arrayIndexer.Size != 0)
                {
                    count = reader.Read(buffer, 0, arrayIndexer.Size);
                    // Writes only as many bytes as Read returned, which may be fewer than were
                    // asked for.
                    currentSection.Write(buffer, 0, count);
                    arrayIndexer.Next();
                }

                // Read checksum
                count = reader.Read(buffer, 0, 4);

                if (count != 4)
                {
                    throw new InvalidChecksumOfBinMemoryFileException(this.FileInfo);
                }

                // checksum berechnen
                checksum = buffer[0];
                checksum <<= 8;
                checksum |= buffer[1];
                checksum <<= 8;
                checksum |= buffer[2];
                checksum <<= 8;
                checksum |= buffer[3];
                
                // The stored CRC is compared with one recomputed over the bytes actually read. A
                // mismatch or a short CRC field throws, and the sections read before it stay in
                // the list.
                currentSection.ComputeChecksum();

                if (checksum != currentSection.Checksum)
                {
                    throw new InvalidChecksumOfBinMemoryFileException(this.FileInfo);
                }

                blockStructure.Add(currentSection);
            }
        }

        /// <summary>
        /// Writes the same layout that ReadBinFile reads.
        /// </summary>
        public void WriteBinFile(BinaryWriter writer)
        {
            int chunkSize = 1024 * 4;
            byte[] buffer = new byte[chunkSize];
            int count;

            foreach (MemoryDataArea area in blockStructure)
            {
                // ComputeChecksum leaves the stream position after the data, so the Seek that
                // follows is needed before the data is copied out.
                area.ComputeChecksum();
                area.Seek(0, SeekOrigin.Begin);
                // Write block start
                writer.Write((byte)((area.StartAddress & 0xFF000000) >> 24));
                writer.Write((byte)((area.StartAddress & 0x00FF0000) >> 16));
                writer.Write((byte)((area.StartAddress & 0x0000FF00) >> 8));
                writer.Write((byte)((area.StartAddress & 0x000000FF)));

                // Write length
                writer.Write((byte)((area.Size & 0xFF000000) >> 24));
                writer.Write((byte)((area.Size & 0x00FF0000) >> 16));
                writer.Write((byte)((area.Size & 0x0000FF00) >> 8));
                writer.Write((byte)((area.Size & 0x000000FF)));

                // Write data
                do
                {
                    // A read shorter than chunkSize marks the end of the section. If the size is a
                    // multiple of 4096, the last pass reads and writes 0 bytes.
                    count = area.Read(buffer, 0, chunkSize);
                    writer.Write(buffer, 0, count);
                } while (count >= chunkSize);
                
                // Write checksum
                writer.Write((byte)(((area.Checksum & 0xFF000000) >> 24)));
                writer.Write((byte)(((area.Checksum & 0x00FF0000) >> 16)));
                writer.Write((byte)(((area.Checksum & 0x0000FF00) >> 8)));
                writer.Write((byte)(((area.Checksum & 0x000000FF))));
            }
        }

        /// <summary>
        /// Cuts the sorted sections to the given areas. For each area, every overlapping section
        /// contributes its overlapping part as a new section tagged with the area's number, or is
        /// reused whole when it lies fully inside the area. Sections outside all the areas are
        /// dropped. The pieces are then merged per area or kept apart, replace the section list and
        /// get fresh checksums.
        /// </summary>
        public Boolean Partition(MemoryArea [] areaList, Boolean mergeSection)
        {
            byte[] buffer = new byte[1024 * 4];
            List<MemoryDataArea> resultList = new List<MemoryDataArea>();
            UInt32 startAddress = 0;
            Int64 byteRestCount = 0;
            Int64 sectionOffset = 0;
            List<MemoryDataArea> sectionStack = new List<MemoryDataArea>();

            // The template list is reset even when areaList is null and false is returned.
            if (partitionTemplateList == null)
            {
                this.partitionTemplateList = new List<MemoryArea>();
            }
            else
            {
                this.partitionTemplateList.Clear();
            }

            if (areaList == null)
            {
                return false;
            }

            

            // Sorting keeps each area's pieces in address order, which MergeSection relies on for
            // its padding.
            blockStructure.Sort();

            for (int i = 0; i < areaList.Length; i++)
            {
                sectionStack.Clear();
                for (int j = 0; j < blockStructure.Count; j++)
                {
                    if (blockStructure[j].IsAddressInside(areaList[i].StartAddress))
                    {
                        // Wurde der Block zerteilt und liegen Teile 
                        // des Blocks unserhalb des Bereiches 
                        // dann lege den Teil, der nicht 
                        // im Datenbereich liegt zurück
                        if (blockStructure[j].IsAddressInside(areaList[i].EndAddress))
                        {
                            // The area lies inside this section, so area.Size bytes are copied
                            // starting at the area's offset within the section.
                            MemoryDataArea newDataRecord = new MemoryDataArea(areaList[i].AreaNumber);
                            startAddress = areaList[i].StartAddress;
                            byteRestCount = areaList[i].Size;

                            // Example: a section at 0x1000 and an area at 0x1200 give offset
                            // 0x200.
                            sectionOffset = areaList[i].StartAddress - blockStructure[j].StartAddress;
                            newDataRecord.StartAddress = startAddress;
                            blockStructure[j].Seek((uint)sectionOffset, SeekOrigin.Begin);

                            do
                            {
                                int count = blockStructure[j].Read(buffer, 0, buffer.Length);
                                // Copies whole buffers while the remainder allows, then writes
                                // only the remainder of the last buffer.
                                if (byteRestCount >= count)
                                {
                                    byteRestCount -= count;
                                    newDataRecord.Write(buffer, 0, count);
                                }
                                else
                                {
                                    newDataRecord.Write(buffer, 0, (int)byteRestCount);
                                    break;
                                }

                            } while (byteRestCount > 0);

                            sectionStack.Add(newDataRecord);

                        }
                        else
                        {
                            // DataRecord zerteilen an der rechten Seite des Testbereiches

                            MemoryDataArea newDataRecord = new MemoryDataArea(areaList[i].AreaNumber);
                            startAddress = areaList[i].StartAddress;
                            // The area starts here but ends beyond the section, so the copy runs
                            // to the section end. A section at 0x1000–0x1FFF and an area from
                            // 0x1800 give 0x800 bytes.
                            byteRestCount = (blockStructure[j].EndAddress - areaList[i].StartAddress) + 1;
                            sectionOffset = areaList[i].StartAddress - blockStructure[j].StartAddress;

                            newDataRecord.StartAddress = startAddress;
                            blockStructure[j].Seek((uint)sectionOffset, SeekOrigin.Begin);

                            do
                            {
                                int count = blockStructure[j].Read(buffer, 0, buffer.Length);
                                if (byteRestCount >= count)
                                {
                                    byteRestCount -= count;
                                    newDataRecord.Write(buffer, 0, count);
                                }
                                else
                                {
                                    newDataRecord.Write(buffer, 0, (int)byteRestCount);
                                    break;
                                }

                            } while (byteRestCount > 0);

                            sectionStack.Add(newDataRecord);
                        }
                    }
                    else
                        if (blockStructure[j].IsAddressInside(areaList[i].EndAddress))
                    {
                        // The section starts inside the area and runs past its end, so the copy
                        // runs from the section start. A section from 0x2000 and an area ending at
                        // 0x27FF give 0x800 bytes.
                        MemoryDataArea newDataRecord = new MemoryDataArea(areaList[i].AreaNumber);
                        startAddress = blockStructure[j].StartAddress;
                        byteRestCount = (areaList[i].EndAddress - blockStructure[j].StartAddress) + 1;
                        sectionOffset = 0;

                        newDataRecord.StartAddress = startAddress;
                        blockStructure[j].Seek((uint)sectionOffset, SeekOrigin.Begin);

                        do
                        {
                            int count = blockStructure[j].Read(buffer, 0, buffer.Length);
                            if (byteRestCount >= count)
                            {
                                byteRestCount -= count;
                                newDataRecord.Write(buffer, 0, count);
                            }
                            else
                            {
                                newDataRecord.Write(buffer, 0, (int)byteRestCount);
                                break;
                            }

                        } while (byteRestCount > 0);
                        sectionStack.Add(newDataRecord);
                    }
                    // Ist der Datenbereich vollständig im Testbereich
                    // dann lege ihn unverändert zurück
                    else
                        if ((areaList[i].IsAddressInside(blockStructure[j].StartAddress) &&
                            areaList[i].IsAddressInside(blockStructure[j].EndAddress)))
                    {
                        // The section object itself is reused and only relabelled.
                        blockStructure[j].AreaNumber = areaList[i].AreaNumber;
                        sectionStack.Add(blockStructure[j]);
                    }
                }   // Of For
                // With merging, an area yields at most one section, and an area with no pieces
                // yields none.
                if (mergeSection == true)
                {
                    MemoryDataArea newDataSection = MergeSection(sectionStack, areaList[i]);
                    if (newDataSection != null)
                    {
                        resultList.Add(newDataSection);
                    }
                }
                else
                {
                    for (Int32 j = 0; j < sectionStack.Count; j++)
                    {
                        resultList.Add(sectionStack[j]);
                    }
                }
            }   // Of For

            this.blockStructure.Clear();
            this.blockStructure = resultList;

            for (Int32 i = 0; i < blockStructure.Count; i++)
            {
                blockStructure[i].ComputeChecksum();
            }

            for (Int32 i = 0; i < areaList.Length; i++)
            {
                for (Int32 j = 0; j < blockStructure.Count; j++)
                {
                    if (areaList[i].AreaNumber == blockStructure[j].AreaNumber)
                    {
                        // Only areas that ended up with data are recorded, once each, as clones.
                        partitionTemplateList.Add((MemoryArea)areaList[i].Clone());
                        break;
                    }
                }
            }


            return true;
        }

        /// <summary>
        /// Joins the pieces into the first one by appending at its end, so stack[0] itself is
        /// changed and returned. Gaps are filled with 0xFF, not FillByte: a first piece at 0x1000
        /// with 0x10 bytes and a next piece at 0x1020 give 16 fill bytes.
        /// </summary>
        private static MemoryDataArea MergeSection(List<MemoryDataArea> stack, MemoryArea area)
        {
            if (stack.Count == 0)
            {
                return null;
            }

            if (stack.Count == 1)
            {
                return stack[0];
            }

            byte[] buffer = new byte[1024];
            MemoryDataArea result = stack[0];

            result.Seek(0, SeekOrigin.End);
            byte[] fillBuffer = new byte[] {(byte)255};

            // Fülle nicht gemappte Bereiche zwischen den Sections mit '0xFF' auf.
            for (Int32 i = 1; i < stack.Count; i++)
            {
                UInt32 j;

                for (j = (result.StartAddress + result.Size); j < stack[i].StartAddress; j++)
                {
                    result.Write(fillBuffer, 0, 1);
                }
                stack[i].Seek(0, SeekOrigin.Begin);

                Int32 length;
                do
                {
                    // Copies in 1 KB chunks, and a short read ends the piece.
                    length = stack[i].Read(buffer, 0, buffer.Length);
                    result.Write(buffer, 0, (length));
                } while (length >= buffer.Length);
            }
            return result;
        }
    }
}

namespace SyteLix.Collections
{
    /// <summary>
    /// Pairs a growable MemoryStream with a MemoryArea that holds the number, start and size. Write
    /// keeps the size equal to the stream length, and ordering by StartAddress lets List.Sort put
    /// sections in address order.
    /// </summary>
    public class MemoryDataArea: System.Collections.IComparer, IComparable, IComparer<MemoryDataArea>, IComparable<MemoryDataArea>
    {
        private MemoryStream memStream;
        private MemoryArea area;
        private UInt32 checksum;
        private CRCChecksum crc;

        public MemoryDataArea(Int32 sectionNumber)
        {
            area = new MemoryArea(sectionNumber);
            memStream = new MemoryStream();

            // Every instance gets identical CRC settings, so the CRC stored by WriteBinFile
            // matches what ReadBinFile recomputes. Changing any setting makes existing files fail
            // that check.
            crc = new CRCChecksum();
            crc.CRCMethod = CRCChecksum.Method.TABLE_FAST;
            crc.Order = 32;
            crc.Polynom = 0x04C11DB7;
            crc.InitValue = 0xFFFFFFFF;
            crc.Direct = true;
            crc.RefIn = true;
            crc.RefOut = true;
            crc.XORValue = 0;
        }

        public Int32 AreaNumber 
        {
            get 
            {
                return this.area.AreaNumber;
            }
            set
            {
                this.area.AreaNumber = value;
            }
        }

        public UInt32 StartAddress
        {
            get
            {
                return this.area.StartAddress;
            }
            set
            {
                this.area.StartAddress = value;
            }
        }

        public UInt32 EndAddress 
        {
            get
            {
                return this.area.EndAddress;
            }
        }

        public UInt32 Size
        {
            get
            {
                return this.area.Size;
            }
        }

        public UInt32 Checksum
        {
            get
            {
                return this.checksum;
            }
        }

        public MemoryArea MemoryAreaInfo
        {
            get
            {
                // Returns a clone, so changes made to it do not reach this section.
                return (MemoryArea)this.area.Clone();
            }
        }

        public Boolean IsAddressInside(UInt32 address)
        {
            return area.IsAddressInside(address);
        }

        public void Seek(UInt32 offset, SeekOrigin loc)
        {
            memStream.Seek(offset, loc);
        }

        /// <summary>
        /// Does nothing when the address lies outside the section.
        /// </summary>
        public void SeekToAddress(UInt32 address)
        {
            if (this.area.IsAddressInside(address))
            {
                UInt32 offset = address - this.area.StartAddress;
                memStream.Seek(offset, SeekOrigin.Begin);
            }
        }

        public int Read(byte[] data, int offset, int count)
        {
            return this.memStream.Read(data, offset, count);
        }

        public void Write(byte[] data, int offset, int count)
        {
            this.memStream.Write(data, offset, count);
            // Size follows the stream length, so writing after seeking back overwrites bytes
            // without growing the section.
            this.area.Size = (uint)this.memStream.Length;
        }

        public void ComputeChecksum()
        {
            // The stored checksum is updated only here, so later Writes leave it stale until this
            // runs again.
            checksum = this.ComputeChecksum(0, (Int32)area.Size);
        }

        /// <summary>
        /// Leaves the stream position after the bytes it read. Callers must Seek before reading
        /// again.
        /// </summary>
        public UInt32 ComputeChecksum(int offset, int count)
        {
            const int bufferSize = 1024;
            byte[] buffer = new byte[1024];
            int len;


            // Returns 0 for an offset at or past the end, which covers every offset on an empty
            // section.
            if (offset >= area.Size)
            {
                return 0;
            }

            this.memStream.Seek(offset, SeekOrigin.Begin);

            crc.StartChecksum();
            do
            {
                // Each read asks for at most the remaining count, so the loop stops once count
                // reaches 0 or the stream ends.
                len = this.Read(buffer, 0, System.Math.Min(bufferSize, count));
                if (len > 0)
                {
                    crc.ContinueChecksum(buffer, 0, len);
                    count -= len;
                }
                
            } while (len > 0);

            return crc.EndChecksum();
        }


        /// <summary>
        /// Both Compare overloads and both CompareTo overloads order by StartAddress only, and
        /// equal starts compare as 0. The object overloads throw InvalidCastException for other
        /// types.
        /// </summary>
        public int Compare(object x, object y)
        {
            MemoryDataArea a = (MemoryDataArea)x;
            MemoryDataArea b = (MemoryDataArea)y;

            if (a.StartAddress < b.StartAddress)
            {
                return -1;
            }
            else
                if (a.StartAddress > b.StartAddress)
                {
                    return 1;
                }
            return 0;
        }

        public int Compare(MemoryDataArea x, MemoryDataArea y)
        {
            if (x.StartAddress < y.StartAddress)
            {
                return -1;
            }
            else if (x.StartAddress > y.StartAddress)
            {
                return 1;
            }
            return 0;
        }

        public int CompareTo(MemoryDataArea other)
        {
            return this.StartAddress.CompareTo(other.StartAddress);
        }

        public int CompareTo(object other)
        {
            MemoryDataArea rtm = (MemoryDataArea)other;
            return this.StartAddress.CompareTo(rtm.StartAddress);
        }

    }
}

/*
 * Merges several Intel hex firmware files into one hex file and can write a header table into each
 * image's first section, linking the images and listing checksums of their sections. Create loads
 * the inputs in order and finds, for each image, the start address of the one after it, using
 * LastStartAddress for the last. It then lets FillTable patch each header and writes every image
 * followed by an end-of-file record. MultipleHexFileReader uses the linked addresses to split the
 * merged file again. The query members read the list that Create builds.
 */
namespace SyteLix.File.IntelHexFile
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using SyteLix.Math;
    using SyteLix.Collections;

    public class MultipleHexFileWriter
    {
        #region Konstruktor
        public MultipleHexFileWriter()
        {
            countOfFillBytes = 0;
            createTable = true;
            // CRC settings for the header checksums: 32-bit, polynomial 0x04C11DB7, start value
            // 0xFFFFFFFF, reflected input and output, and no final XOR.
            crc = new CRCChecksum();
            crc.CRCMethod = CRCChecksum.Method.TABLE_FAST;
            crc.Order = 32;
            crc.Polynom = 0x04C11DB7;
            crc.InitValue = UInt32.MaxValue;
            crc.Direct = true;
            crc.RefIn = true;
            crc.RefOut = true;
            crc.XORValue = 0;
            lastStartAddress = 0;
        }
        #endregion

        #region oeffentliche Eigenschaften
        public int FileCount { get { return fileList.Count; } }
        #endregion

        #region oeffentliche Eigenschaften
        /// <summary>
        /// Each BinMemoryFile receives this value before conversion, so it must be set before
        /// Create to take effect.
        /// </summary>
        public int FillBytesNum
        {
            get { return countOfFillBytes; }
            set { countOfFillBytes = value; }
        }
        #endregion


        #region oeffentliche Eigenschaften
        public bool CreateTable
        {
            get { return createTable; }
            set { createTable = value; }
        }
        #endregion

        #region oeffentliche Eigenschaften
        /// <summary>
        /// Written as the next-image address of the last image, which has no following image to
        /// supply one.
        /// </summary>
        public UInt32 LastStartAddress
        {
            get { return lastStartAddress; }
            set { lastStartAddress = value; }
        }
        #endregion
        #region oeffentliche Methoden
        /// <summary>
        /// fileNumber is 1-based, and an out-of-range number gives null.
        /// </summary>
        public BinMemoryFile GetFile(int fileNumber)
        {
            if ((fileNumber < 1) || (fileNumber > fileList.Count))
            {
                return null;
            }

            return fileList[fileNumber - 1];
        }

        public UInt32 GetStartAddress(int fileNumber)
        {
            if ((fileNumber >= 1) && (fileNumber <= fileList.Count))
            {
                return fileList[fileNumber - 1].StartAddress;
            }

            return 0;
        }

        public MachineCodeInfo GetMachineCodeInfo(int fileNumber)
        {
            if ((fileNumber < 1) || (fileNumber > fileList.Count))
            {
                return null;
            }

            IEnumerator<MemoryDataArea> blockEnumerator = fileList[fileNumber - 1].GetEnumerator();

            blockEnumerator.MoveNext();
            MemoryDataArea memory = blockEnumerator.Current;

            byte[] block = new byte[512];
            memory.Seek(0, SeekOrigin.Begin);
            memory.Read(block, 0, 336);

            MachineCodeInfo info = new MachineCodeInfo();
            info.Read(block, 256);

            return info;
        }
        #endregion

        #region oeffentliche Methoden
 
        public void Create(FileInfo[] fileNames, string outputFileName)
        {
            // Lade alle Firmware-Binaerdateien
            fileList = new List<BinMemoryFile>();

            for (int i = 0; i < fileNames.Length; i++)
            {
                fileList.Add(new BinMemoryFile { FileInfo = fileNames[i] });
                fileList[i].CountOfFillBytes = countOfFillBytes;

                FileStream fs = new FileStream(fileNames[i].FullName, FileMode.Open, FileAccess.Read);
                IntelHexFileReader reader = new IntelHexFileReader(fs);
                try
                {
                    fileList[i].ConvertToBin(reader);
                }
                finally
                {
                    reader.Close();
                }
            }

            // Entry i holds the start address of image i+1. An empty fileNames array makes the
            // write to the last index throw.
            UInt32[] nextStartAddress = new UInt32[fileList.Count];

            for (int i = 0; i < fileList.Count - 1; i++)
            {
                nextStartAddress[i] = fileList[i + 1].StartAddress;
            }

            nextStartAddress[fileNames.Length - 1] = lastStartAddress;

            // Erstelle die Tabelle fuer jede Datei.
            if (createTable == true)
            {
                for (int i = 0; i < fileList.Count; i++)
                {
                    FillTable(fileList[i], nextStartAddress[i]);
                }
            }

            // Schreibe die zusammengeführte Datei als Hex-Datei.
            FileStream hexStreamFile = new FileStream(outputFileName, FileMode.Create, FileAccess.Write);
            IntelHexFileWriter writer = new IntelHexFileWriter(hexStreamFile);

            // Images are written in input order, which is the order the next-address chain
            // assumes.
            for (int i = 0; i < fileList.Count; i++)
            {
                fileList[i].ConvertToHex(writer);
            }

            writer.WriteEndOfFileRecord();
            writer.Close();
        }

        /// <summary>
        /// Writes a header, little-endian, into the first 512 bytes of the first section: the next
        /// image's start address at 384, the entry count at 388, then 12-byte entries of start
        /// address, size and checksum. The first section yields two entries, one for its first 384
        /// bytes and one for everything from byte 512 on; each later section yields one. Bytes 384
        /// to 511 fall under no checksum, and ten entries fit between 392 and 511.
        /// </summary>
        private void FillTable(BinMemoryFile file, UInt32 nextStartAddress)
        {
            const int startPositionOfAddress = 384;

            IEnumerator<MemoryDataArea> blockEnumerator = file.GetEnumerator();

            blockEnumerator.MoveNext();

            byte[] block = new byte[512];
            MemoryDataArea memory = blockEnumerator.Current;
            memory.Seek(0, SeekOrigin.Begin);
            memory.Read(block, 0, 512);

            int index = startPositionOfAddress;

            // Write Base Address of the next section
            index = UintToBin(index, nextStartAddress, block);
            index = UintToBin(index, (uint)(file.CountOfSections + 1), block);

            // Covers bytes 0 to 383 only, which the writes above leave unchanged.
            UInt32 blockCheckSum = crc.ComputeChecksum(block, 0, startPositionOfAddress);

            index = UintToBin(index, memory.StartAddress, block);
            index = UintToBin(index, startPositionOfAddress, block);
            index = UintToBin(index, blockCheckSum, block);

            // Assumes a first section of at least 512 bytes.
            UInt32 size = memory.Size - 512;
            blockCheckSum = memory.ComputeChecksum(512, (int)size);
            index = UintToBin(index, memory.StartAddress + 512, block);
            index = UintToBin(index, size, block);
            index = UintToBin(index, blockCheckSum, block);

            while (blockEnumerator.MoveNext() == true)
            {
                memory = blockEnumerator.Current;
                size = memory.Size;
                blockCheckSum = memory.Checksum;

                index = UintToBin(index, memory.StartAddress, block);
                index = UintToBin(index, size, block);
                index = UintToBin(index, blockCheckSum, block);
            }

            // memory now refers to the last section, so the enumerator is rewound to write the
            // patched block back into the first one.
            blockEnumerator.Reset();
            blockEnumerator.MoveNext();
            memory = blockEnumerator.Current;
            memory.Seek(0, SeekOrigin.Begin);
            memory.Write(block, 0, 512);
        }

        #endregion oeffentliche Methoden

        #region private Methoden
        /// <summary>
        /// Stores value little-endian and returns index + 4; for example, 0x00020000 at 384 writes
        /// 00 00 02 00.
        /// </summary>
        private int UintToBin(int index, UInt32 value, byte[] data)
        {
            data[index] = (byte)(value & 0xFF);
            index++;

            data[index] = (byte)((value & 0xFF00) >> 8);
            index++;

            data[index] = (byte)((value & 0xFF0000) >> 16);
            index++;

            data[index] = (byte)((value & 0xFF000000) >> 24);
            index++;

            return index;
        }
        #endregion private Methoden

        #region privater Variablen
        private List<BinMemoryFile> fileList;
        private bool createTable;
        private int countOfFillBytes;
        private UInt32 lastStartAddress;
        private CRCChecksum crc;
        #endregion privater Variablen
    }
}

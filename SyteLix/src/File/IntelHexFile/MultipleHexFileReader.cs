/*
 * Reads one Intel hex file that holds several firmware images in a row and splits its memory
 * sections back into one BinMemoryFile per image. The split follows a chain: at offset 0x0180, the
 * first section of each image carries the start address of the next image, as
 * MultipleHexFileWriter.FillTable writes it. The query methods take a 1-based image number and
 * read the header of that image's first section: machine code info from offset 256, and the
 * checksum table after the next-address word. Numbers outside 1 to FileCount give null.
 */
namespace SyteLix.File.IntelHexFile
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using SyteLix.Collections;

    public class MultipleHexFileReader
    {
        #region Konstruktor und Destruktor
        public MultipleHexFileReader()
        {
            memoryFileList = new List<BinMemoryFile>();
        }
        #endregion

        #region oeffentliche Methoden
        public int FileCount { get { return memoryFileList.Count; } }

        public MemoryDataArea[] GetFileSectionList(int fileNumber)
        {
            if ((fileNumber < 1) || (fileNumber > memoryFileList.Count))
            {
                return null;
            }

            List<MemoryDataArea> list = new List<MemoryDataArea>();

            IEnumerator<MemoryDataArea> blockEnumerator = memoryFileList[fileNumber - 1].GetEnumerator();
            while (blockEnumerator.MoveNext() == true)
            {
                MemoryDataArea memory = blockEnumerator.Current;
                list.Add(memory);
            }

            return list.ToArray();
        }

        public MachineCodeInfo GetMachineCodeInfo(int fileNumber)
        {
            if ((fileNumber < 1) || (fileNumber > memoryFileList.Count))
            {
                return null;
            }

            IEnumerator<MemoryDataArea> blockEnumerator = memoryFileList[fileNumber - 1].GetEnumerator();

            blockEnumerator.MoveNext();
            MemoryDataArea memory = blockEnumerator.Current;

            // Only the first 336 bytes are loaded, and MachineCodeInfo.Read parses from offset 256
            // within them.
            byte[] block = new byte[512];
            memory.Seek(0, SeekOrigin.Begin);
            memory.Read(block, 0, 336);

            MachineCodeInfo info = new MachineCodeInfo();
            info.Read(block, 256);

            return info;
        }

        public Tuple<uint, uint, uint>[] GetChecksumTable(int fileNumber)
        {
            if ((fileNumber < 1) || (fileNumber > memoryFileList.Count))
            {
                return null;
            }

            IEnumerator<MemoryDataArea> blockEnumerator = memoryFileList[fileNumber - 1].GetEnumerator();

            blockEnumerator.MoveNext();
            MemoryDataArea memory = blockEnumerator.Current;

            // 384 Byte + 128 Byte + 256 Byte = 768 Byte
            byte[] block = new byte[768];
            memory.Seek(0, SeekOrigin.Begin);
            memory.Read(block, 0, block.Length);

            // Die Tabelle beginnt bei Adresse 0x0180 + 4
            List<Tuple<uint, uint, uint>> list = new List<Tuple<uint, uint, uint>>();

            // After the next-address word at 0x0180 comes a 32-bit entry count at 0x0184, then
            // that many 12-byte entries from 0x0188, each holding a start address, a size and a
            // checksum. The 768-byte block has room for 31 entries.
            int index = 0x0184;
            uint count = Read32BitValue(block, index);
            index += 4;

            for (int i = 0; i < count; i++)
            {
                uint sectionStartAddress = Read32BitValue(block, index);
                index += 4;
                uint sectionSize = Read32BitValue(block, index);
                index += 4;
                uint sectionChecksum = Read32BitValue(block, index);
                index += 4;

                list.Add(Tuple.Create<uint, uint, uint>(sectionStartAddress, sectionSize, sectionChecksum));
            }

            return list.ToArray();
        }
        #endregion oeffentliche Methoden

        #region oeffentliche Methoden
        /// <summary>
        /// Always returns true; open or conversion failures surface as exceptions. The previous
        /// split is cleared only after conversion has succeeded, so a failed read keeps the old
        /// images.
        /// </summary>
        public bool ReadHexFile(string fileName)
        {
            FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);

            IntelHexFileReader reader = new IntelHexFileReader(fileStream);

            BinMemoryFile memoryFile = new BinMemoryFile();
            try
            {
                memoryFile.ConvertToBin(reader);
            }
            finally
            {
                reader.Close();
            }

            // Liste loeschen
            memoryFileList.Clear();

            // Aufteilung der Sektionen in Firmware-Sektionsdateien vornehmen.
            CreateSectionFileList(memoryFile);

            return true;
        }
        #endregion oeffentliche Methoden

        #region private Methoden
        /// <summary>
        /// The first section always opens image 1. Each later section whose StartAddress equals the
        /// address read from the current image's header starts a new image and supplies the next
        /// address; all other sections are appended to the current image. For example, if image 1's
        /// header holds 0x00020000, the section starting at 0x00020000 opens image 2.
        /// </summary>
        private void CreateSectionFileList(BinMemoryFile memoryFile)
        {
            IEnumerator<MemoryDataArea> blockEnumerator = memoryFile.GetEnumerator();

            blockEnumerator.MoveNext();
            MemoryDataArea memory = blockEnumerator.Current;

            byte[] block = new byte[512];
            memory.Seek(0, SeekOrigin.Begin);
            memory.Read(block, 0, block.Length);

            uint nextStartAddress = Read32BitValue(block, 0x0180);

            BinMemoryFile file = new BinMemoryFile();
            memoryFileList.Add(file);

            file.AddSection(memory);

            while (blockEnumerator.MoveNext() == true)
            {
                memory = blockEnumerator.Current;

                if (memory.StartAddress == nextStartAddress)
                {
                    file = new BinMemoryFile();
                    memoryFileList.Add(file);

                    memory.Seek(0, SeekOrigin.Begin);
                    memory.Read(block, 0, block.Length);

                    nextStartAddress = this.Read32BitValue(block, 0x0180);
                }

                file.AddSection(memory);
            }
        }

        /// <summary>
        /// Assembles a little-endian 32-bit value from four bytes: 0x78, 0x56, 0x34, 0x12 at offset
        /// give 0x12345678.
        /// </summary>
        private uint Read32BitValue(byte[] data, int offset)
        {
            int p = offset;
            uint v;

            v = data[p + 3];
            v <<= 8;

            v |= data[p + 2];
            v <<= 8;

            v |= data[p + 1];
            v <<= 8;

            v |= data[p];

            return v;
        }
        #endregion private Methoden

        #region private Variablen
        private List<BinMemoryFile> memoryFileList;
        #endregion
    }
}

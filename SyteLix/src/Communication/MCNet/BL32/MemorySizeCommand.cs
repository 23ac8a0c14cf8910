namespace SyteLix.Communication.MCNet.BL32
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using SyteLix.Collections;
    using SyteLix.Math;

    /// <summary>
    /// Lese Speichergröße.
    /// 
    /// <Tabelle border="1" width="100%" align="center">
    ///     <listheader>
    ///         <term>Name</term>
    ///         <description>Start</description>
    ///         <description>Beschreibung</description>
    ///     </listheader>
    ///     <item>
    ///         <term>KommandoWert</term>
    ///         <description>0x0000 0000</description>
    ///         <description>0x0009</description>
    ///     </item>
    ///     <item>
    ///         <term>SpeicherArt</term>
    ///         <description>0x0000 0002</description>
    ///         <description>0x00: Flash-Speicher; 0x01: RAM-Speicher</description>
    ///     </item>
    ///     <item>
    ///         <term>Ort des Speichers</term>
    ///         <description>0x0000 0003</description>
    ///         <description>0x00: Interner Speicher; 0x01: Externer Speicher.</description>
    ///     </item>
    /// </Tabelle>
    /// 
    /// Antwort:
    /// 
    /// <Tabelle border="1" width="100%" align="center">
    ///     <listheader>
    ///         <term>Name</term>
    ///         <description>Start</description>
    ///         <description>Beschreibung</description>
    ///     </listheader>
    ///     <item>
    ///         <term>KommandoWert</term>
    ///         <description>0x0000 0000</description>
    ///         <description>0x0009</description>
    ///     </item>
    ///     <item>
    ///         <term>Gültigkeit Antwort</term>
    ///         <description>0x0000 0002</description>
    ///         <description>0x00: Nicht OK; 0x01: Ok.</description>
    ///     </item>
    ///     <item>
    ///         <term>SpeicherArt</term>
    ///         <description>0x0000 0003</description>
    ///         <description>0x00: Flash-Speicher; 0x01: RAM-Speicher</description>
    ///     </item>
    ///     <item>
    ///         <term>Ort des Speichers</term>
    ///         <description>0x0000 0004</description>
    ///         <description>0x00: Interner Speicher; 0x01: Externer Speicher.</description>
    ///     </item>
    ///     <item>
    ///         <term>AnzahlSektoren</term>
    ///         <description>0x0000 0005</description>
    ///         <description>0x00 - 0xFF. Anzahl der Sektoren die folgen.</description>
    ///     </item>
    ///     <item>
    ///         <term>Längenbyte Startadresse, Speichergrösse</term>
    ///         <description>0x0000 0006</description>
    ///         <description>High: 0x00 - 0x0F; Startadresse; Low: 0x00 - 0x0F; Speichergrösse</description>
    ///     </item>
    ///     <item>
    ///         <term>Sektortyp</term>
    ///         <description>0x0000 0007</description>
    ///         <description>Typ des Sektors</description>
    ///     </item>
    ///     <item>
    ///         <term>Startadresse</term>
    ///         <description>...</description>
    ///         <description>Big Endian, Most Significant Byte ist erstes Byte</description>
    ///     </item>
    ///     <item>
    ///         <term>Speichergrösse in kBytes</term>
    ///         <description>...</description>
    ///         <description>Big Endian, Most Significant Byte ist erstes Byte</description>
    ///     </item>
    ///     <item>
    ///         <term>weitere Speichersektoren</term>
    ///         <description>...</description>
    ///         <description></description>
    ///     </item>
    /// </Tabelle>
    /// </summary>
    public class MemorySizeCommand : IInstructionSet
    {
        public enum MemoryType
        {
            FLASH = 0,
            RAM = 1
        }
        public enum MemoryLocation
        {
            INTERN = 0,
            EXTERN = 1
        }

        private MCNetCommandStatus errorCode;
        private List<MemoryArea> memorySectionList;

        private int answerLength;

        public MemorySizeCommand()
        {
            memorySectionList = new List<MemoryArea>();
        }


        #region Implementierung von IInstructionSet

        public MCNetCommandStatus Status
        {
            get
            {
                return errorCode;
            }
        }

        public int AnswerLength
        {
            get
            {
                return answerLength;
            }
        }

        #endregion

        public MemoryType Type
        {
            get;
            set;
        }

        public MemoryLocation Location
        {
            get;
            set;
        }

        public MemoryArea[] MemorySectionList
        {
            get
            {
                return memorySectionList.ToArray();
            }
        }

        #region Implementierung von IInstructionSet

        /// <summary>
        /// Type and Location are written as their enum values: FLASH/RAM = 0/1 and INTERN/EXTERN =
        /// 0/1.
        /// </summary>
        public int Create(byte[] data)
        {
            data[0] = 0x00;
            data[1] = 0x09;

            data[2] = (byte)Type;
            data[3] = (byte)Location;

            return 4;
        }

        /// <summary>
        /// The answer is a list of sectors. One nibble pair in byte 6 sets the field widths for all
        /// of them, and each entry is one type byte, then the start address, then the size.
        /// </summary>
        public void Parse(byte[] data, int count)
        {
            answerLength = 0;

            if ((data[0] != 0x00) || (data[1] != 0x09))
            {
                errorCode = MCNetCommandStatus.NOT_CORRECT_COMMAND;
                return;
            }

            if (data[2] == 0x00)
            {
                errorCode = (MCNetCommandStatus)data[3];
                return;
            }

            // Type
            int receivedType = data[3];

            // Memory Location
            int receivedLocation = data[4];

            // Sections
            int sizeCount = data[5];

            // The high nibble gives the byte width of each start address, and the low nibble the
            // byte width of each size. Both are shared by all sectors.
            int startAddressSectorBytes = (data[6] & 0xF0) >> 4;
            int memorySectionSizeBytes = (data[6] & 0x0F);
            int baseOffset = 7;

            uint startAddress = 0;
            int type = 0;
            // Cleared before parsing, so only the sectors of the latest answer remain. A failed
            // answer keeps the previous list.
            memorySectionList.Clear();
            // With a count of 0 the list stays empty, and the answer is still OK.
            for (int i = 0; i < sizeCount; i++)
            {
                // The first byte of each entry is the sector type, and is passed to the MemoryArea
                // constructor.
                type = data[baseOffset];
                ++baseOffset;
                // The first byte is always consumed, even when the width nibble is 0.
                startAddress = data[baseOffset];

                ++baseOffset;
                for (int j = 1; j < startAddressSectorBytes; j++)
                {
                    startAddress <<= 8;
                    startAddress |= data[baseOffset];

                    ++baseOffset;
                }

                uint size = data[baseOffset];

                ++baseOffset;
                for (int j = 1; j < memorySectionSizeBytes; j++)
                {
                    size <<= 8;
                    size |= data[baseOffset];

                    ++baseOffset;
                }

                MemoryArea newMemoryArea = new MemoryArea(type);
                newMemoryArea.StartAddress = startAddress;
                // The device reports the size in kBytes. For example, 0x0040 becomes 65536 bytes.
                newMemoryArea.Size = size * 1024;

                memorySectionList.Add(newMemoryArea);
            }

            answerLength = count;
            errorCode = MCNetCommandStatus.OK;
        }

        #endregion
    }
}

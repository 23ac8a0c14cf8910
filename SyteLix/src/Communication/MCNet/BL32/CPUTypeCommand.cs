namespace SyteLix.Communication.MCNet.BL32
{
    using System;

    /// <summary>
    /// Lese CPU-Typ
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
    ///         <description>0x0008</description>
    ///     </item>
    /// </Tabelle>
    /// 
    /// Antwort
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
    ///         <description>0x0008</description>
    ///     </item>
    ///     <item>
    ///         <term>Gültigkeit Antwort</term>
    ///         <description>0x0000 0002</description>
    ///         <description>0x00: Nicht OK; 0x01: Ok.</description>
    ///     </item>
    ///     <item>
    ///         <term>Längenbyte CPU-Name, Längenbyte ID</term>
    ///         <description>0x0000 0003</description>
    ///         <description>
    ///         High: CPU-Name 0x00 - 0x0F
    ///         Low: ID 0x00 - 0x0F
    ///         </description>
    ///     </item>
    ///     <item>
    ///         <term>CPU-Name</term>
    ///         <description>0x0000 0004</description>
    ///         <description>Zeichen ohne Nullterminierung.</description>
    ///     </item>
    ///     <item>
    ///         <term>ID</term>
    ///         <description>0x0000 0004 + Längenbyte CPU-Name</description>
    ///         <description>Big Endian, erstes Byte ist Most Significant Byte.</description>
    ///     </item>
    ///     <item>
    ///         <term>Oszillatorfrequenz</term>
    ///         <description>Nach der ID</description>
    ///         <description>2 Bytes, Big Endian.</description>
    ///     </item>
    /// </Tabelle>
    /// 
    /// </summary>
    public class CPUTypeCommand : IInstructionSet
    {
        private MCNetCommandStatus errorCode;
        private string cpuName;
        private uint cpuID;
        private int xtalFrequency;

        private int answerLength;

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

        public string CPUName
        {
            get
            {
                return cpuName;
            }
        }

        public uint CPUID
        {
            get
            {
                return cpuID;
            }
        }

        public int XTALFrequency
        {
            get
            {
                return xtalFrequency;
            }
        }

        #region Implementierung von IInstructionSet

        /// <summary>
        /// This request carries only the command value 0x0008.
        /// </summary>
        public int Create(byte[] data)
        {
            data[0] = 0x00;
            data[1] = 0x08;

            return 2;
        }

        /// <summary>
        /// Lengths come from the nibbles of byte 3. With a high nibble of 3, the name is bytes 4 to
        /// 6 and the ID starts at byte 7.
        /// </summary>
        public void Parse(byte[] data, int count)
        {
            answerLength = 0;

            if ((data[0] != 0x00) || (data[1] != 0x08))
            {
                errorCode = MCNetCommandStatus.NOT_CORRECT_COMMAND;
                return;
            }

            if (data[2] == 0x00)
            {
                errorCode = (MCNetCommandStatus)data[3];
                return;
            }

            cpuName = string.Empty;
            // The high nibble gives the number of name characters, 0 to 15. Each byte becomes one
            // char without any encoding step.
            uint nameLength = (uint)((data[3] & 0xF0) >> 4);
            int offset = 4;
            for (int i = 0; i < nameLength; i++)
            {
                cpuName += (char)data[offset];
                offset++;
            }

            cpuID = 0;
            // The low nibble gives the number of ID bytes, read big endian. At least one byte is
            // always read, even when the nibble is 0, and a nibble above 4 shifts the earlier
            // bytes out of the uint.
            uint idLength = (uint)(data[3] & 0x0F);

            cpuID = data[offset];
            offset++;
            for (int i = 1; i < idLength; i++)
            {
                cpuID <<= 8;
                cpuID |= data[offset];
                offset++;
            }

            // The two bytes right after the ID hold the oscillator frequency, big endian. For
            // example, 0x1F 0x40 gives 8000.
            xtalFrequency = data[offset];
            offset++;
            xtalFrequency <<= 8;
            xtalFrequency |= data[offset];

            answerLength = count;
            errorCode = MCNetCommandStatus.OK;
        }

        #endregion
    }
}

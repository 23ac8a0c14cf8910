namespace SyteLix.Communication.MCNet.BL32
{
    using System;

    /// <summary>
    /// Erstellt eine Checksum über den angegeben Adressbereich.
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
    ///         <description>0x0004</description>
    ///     </item>
    ///     <item>
    ///         <term>Prüfmethode</term>
    ///         <description>0x0000 0002</description>
    ///         <description>Der Wert 0x44 gibt die Prüfmethode an.</description>
    ///     </item>
    ///     <item>
    ///         <term>Adresse ab der die Checksum gebildet wird</term>
    ///         <description>0x0000 0003</description>
    ///         <description>Big Endian, Byte 0x0000 0003 ist Most Significant Byte. Byte 0x0000 0006 ist Least Significant Byte. </description>
    ///     </item>
    ///     <item>
    ///         <term>Länge in Bytes</term>
    ///         <description>0x0000 0007</description>
    ///         <description>Big Endian, Byte 0x0000 0007 ist Most Significant Byte. Byte 0x0000 000A ist Least Significant Byte. </description>
    ///     </item>
    /// </Tabelle>
    /// 
    /// Antwort:
    /// 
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
    ///         <description>0x0004</description>
    ///     </item>
    ///     <item>
    ///         <term>Gültigkeit Antwort</term>
    ///         <description>0x0000 0002</description>
    ///         <description>0x00: Nicht OK; 0x01: Ok.</description>
    ///     </item>
    ///     <item>
    ///         <term>Checksum</term>
    ///         <description>0x0000 0003</description>
    ///         <description>Big Endian, Byte 0x0000 0003 ist Most Significant Byte. Byte 0x0000 0006 ist Least Significant Byte. </description>
    ///     </item>
    /// </Tabelle>
    /// </summary>
    public class CRCCommand : IInstructionSet
    {
        private MCNetCommandStatus errorCode;
        private uint address;
        private uint length;
        private uint checksum;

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

        public uint Address
        {
            get
            {
                return address;
            }
            set
            {
                address = value;
            }
        }

        public uint Length
        {
            get
            {
                return length;
            }
            set
            {
                length = value;
            }
        }

        public uint Checksum
        {
            get
            {
                return checksum;
            }
        }

        #region Implementierung von IInstructionSet

        /// <summary>
        /// Same layout as the erase and blank-check requests, with command value 0x0004. The
        /// caller's buffer must hold 11 bytes.
        /// </summary>
        public int Create(byte[] data)
        {
            data[0] = 0x00;
            data[1] = 0x04;

            data[2] = 0x44;

            // The range start, most significant byte first.
            data[3] = (byte)((address & 0xFF000000) >> 24);
            data[4] = (byte)((address & 0x00FF0000) >> 16);
            data[5] = (byte)((address & 0x0000FF00) >> 8);
            data[6] = (byte)(address & 0x000000FF);


            // The range length in bytes, big endian, in the same order as the address.
            data[7] = (byte)((length & 0xFF000000) >> 24);
            data[8] = (byte)((length & 0x00FF0000) >> 16);
            data[9] = (byte)((length & 0x0000FF00) >> 8);
            data[10] = (byte)(length & 0x000000FF);

            return 11;
        }

        /// <summary>
        /// On success, bytes 3 to 6 hold the checksum big endian. When the answer is rejected,
        /// Checksum keeps its earlier value.
        /// </summary>
        public void Parse(byte[] data, int count)
        {
            answerLength = 0;

            if ((data[0] != 0x00) || (data[1] != 0x04))
            {
                errorCode = MCNetCommandStatus.NOT_CORRECT_COMMAND;
                return;
            }

            if (data[2] == 0x00)
            {
                errorCode = (MCNetCommandStatus)data[3];
                return;
            }

            // Assembles the value MSB first. For example, 12 34 56 78 gives 0x12345678.
            checksum = data[3];
            checksum <<= 8;
            checksum |= data[4];
            checksum <<= 8;
            checksum |= data[5];
            checksum <<= 8;
            checksum |= data[6];

            answerLength = count;
            errorCode = MCNetCommandStatus.OK;
        }

        #endregion
    }
}

namespace SyteLix.Communication.MCNet.BL32
{
    using System;

    /// <summary>
    /// Lade Daten vom Prozessor in den PC.
    /// 
    /// Download ist vom PC zum Prozessor
    /// Upload ist vom Prozessor zum PC
    /// 
    /// Daten:
    /// <Tabelle border="1" width="100%" align="center">
    ///     <listheader>
    ///         <term>Name</term>
    ///         <description>Start</description>
    ///         <description>Beschreibung</description>
    ///     </listheader>
    ///     <item>
    ///         <term>KommandoWert</term>
    ///         <description>0x0000 0000</description>
    ///         <description>0x0001</description>
    ///     </item>
    ///     <item>
    ///         <term>Compress</term>
    ///         <description>0x0000 0002</description>
    ///         <description>0x00: Nicht Komprimiert; 0x01: Komprimierte Daten</description>
    ///     </item>
    ///     <item>
    ///         <term>Prüfmethode</term>
    ///         <description>0x0000 0003</description>
    ///         <description>Der Wert 0x44 gibt die Prüfmethode an.</description>
    ///     </item>
    ///     <item>
    ///         <term>Startadresse</term>
    ///         <description>0x0000 0004</description>
    ///         <description>Big Endian, Byte 0x0000 0004 ist Most Significant Byte. Byte 0x0000 0007 ist Least Significant Byte. </description>
    ///     </item>
    ///     <item>
    ///         <term>Länge</term>
    ///         <description>0x0000 0008</description>
    ///         <description>Big Endian, Byte 0x0000 0008 ist Most Significant Byte. Byte 0x0000 000B ist Least Significant Byte. </description>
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
    ///         <description>0x0001</description>
    ///     </item>
    ///     <item>
    ///         <term>Gültigkeit Antwort</term>
    ///         <description>0x0000 0002</description>
    ///         <description>0x00: Nicht OK; 0x01: Ok.</description>
    ///     </item>
    ///     <item>
    ///         <term>Längenbyte</term>
    ///         <description>0x0000 0003</description>
    ///         <description>Muss 0x20 sein.</description>
    ///     </item>
    ///     <item>
    ///         <term>Blockgrösse</term>
    ///         <description>0x0000 0004</description>
    ///         <description>Blockgrösse in der später Daten übertragen werden. Big Endian, Byte 0x0000 0004 ist Most Significant Byte. Byte 0x0000 0005 ist Least Significant Byte. </description>
    ///     </item>
    /// </Tabelle> 
    /// </summary>
    public class RequestUploadCommand : IInstructionSet
    {
        private MCNetCommandStatus errorCode;
        private uint address;
        private uint length;
        private int blockSize;

        private int answerLength;

        private bool compress;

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

        public bool Compress
        {
            get
            {
                return compress;
            }
            set
            {
                compress = value;
            }
        }

        public int BlockSize
        {
            get
            {
                return blockSize;
            }
        }

        #region Implementierung von IInstructionSet

        /// <summary>
        /// Same layout as the download request. Only the command value differs: 0x0001, from the
        /// processor to the PC.
        /// </summary>
        public int Create(byte[] data)
        {
            data[0] = 0x00;
            data[1] = 0x01;

            if (compress)
            {
                data[2] = 0x01;
            }
            else
            {
                data[2] = 0x00;
            }

            data[3] = 0x44;
            
            data[4] = (byte)((address & 0xFF000000) >> 24);
            data[5] = (byte)((address & 0x00FF0000) >> 16);
            data[6] = (byte)((address & 0x0000FF00) >> 8);
            data[7] = (byte)(address & 0x000000FF);

            data[8] = (byte)((length & 0xFF000000) >> 24);
            data[9] = (byte)((length & 0x00FF0000) >> 16);
            data[10] = (byte)((length & 0x0000FF00) >> 8);
            data[11] = (byte)(length & 0x000000FF);

            return 12;
        }

        /// <summary>
        /// The answer layout matches the download request, with a length byte of 0x20 followed by a
        /// 2-byte block size.
        /// </summary>
        public void Parse(byte[] data, int count)
        {
            answerLength = 0;

            if ((data[0] != 0x00) || (data[1] != 0x01))
            {
                errorCode = MCNetCommandStatus.NOT_CORRECT_COMMAND;
                return;
            }

            if (data[2] == 0x00)
            {
                errorCode = (MCNetCommandStatus)data[3];
                return;
            }

            // Any value other than 0x20 is rejected before the block size is read.
            if (data[3] != 0x20)
            {
                errorCode = MCNetCommandStatus.INVALID_LENGTH_BYTE;
                return;
            }

            // Two bytes, MSB first. For example, 01 00 gives 256.
            blockSize = data[4];
            blockSize <<= 8;
            blockSize |= data[5];

            answerLength = count;
            errorCode = MCNetCommandStatus.OK;
        }

        #endregion

    }
}

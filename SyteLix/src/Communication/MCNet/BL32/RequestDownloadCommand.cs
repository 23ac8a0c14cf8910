namespace SyteLix.Communication.MCNet.BL32
{
    using System;

    /// <summary>
    /// Fordert eine Datenübertragung vom PC zum Prozessor an.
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
    ///         <description>0x0000</description>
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
    ///         <description>0x0000</description>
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
    public class RequestDownloadCommand : IInstructionSet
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


        public int BlockSize
        {
            get
            {
                return blockSize;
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

        #region Implementierung von IInstructionSet

        /// <summary>
        /// Byte 2 is the compress flag (0x01 or 0x00) and byte 3 is the method byte. The whole
        /// request is 12 bytes.
        /// </summary>
        public int Create(byte[] data)
        {
            data[0] = 0x00;
            data[1] = 0x00;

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
        /// The device must confirm a length byte of exactly 0x20. Any other value is reported as
        /// INVALID_LENGTH_BYTE, and no block size is read.
        /// </summary>
        public void Parse(byte[] data, int count)
        {
            answerLength = 0;

            if ((data[0] != 0x00) || (data[1] != 0x00))
            {
                errorCode = MCNetCommandStatus.NOT_CORRECT_COMMAND;
                return;
            }

            if (data[2] == 0x00)
            {
                errorCode = (MCNetCommandStatus)data[3];
                return;
            }

            // This check runs only after the validity byte says OK, so device error codes are
            // reported first.
            if (data[3] != 0x20)
            {
                errorCode = MCNetCommandStatus.INVALID_LENGTH_BYTE;
                return;
            }


            // This is the block size for the later transfer blocks, big endian. For example, 02 00
            // gives 512.
            blockSize = data[4];
            blockSize <<= 8;
            blockSize |= data[5];

            answerLength = count;
            errorCode = MCNetCommandStatus.OK;
        }
        #endregion
    }
}

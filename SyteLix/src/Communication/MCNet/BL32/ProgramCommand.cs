namespace SyteLix.Communication.MCNet.BL32
{
    using System;

    /// <summary>
    /// Program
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
    ///         <description>0x0006</description>
    ///     </item>
    ///     <item>
    ///         <term>Prüfmethode</term>
    ///         <description>0x0000 0002</description>
    ///         <description>Der Wert 0x44 gibt die Prüfmethode an.</description>
    ///     </item>
    ///     <item>
    ///         <term>Zieladresse</term>
    ///         <description>0x0000 0003</description>
    ///         <description>Big Endian, Byte 0x0000 0003 ist Most Significant Byte. Byte 0x0000 0006 ist Least Significant Byte. </description>
    ///     </item>
    ///     <item>
    ///         <term>Quelladresse</term>
    ///         <description>0x0000 0007</description>
    ///         <description>Big Endian, Byte 0x0000 0007 ist Most Significant Byte. Byte 0x0000 000A ist Least Significant Byte. </description>
    ///     </item>
    ///     <item>
    ///         <term>Länge</term>
    ///         <description>0x0000 000B</description>
    ///         <description>Big Endian, Byte 0x0000 000B ist Most Significant Byte. Byte 0x0000 000E ist Least Significant Byte. </description>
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
    ///         <description>0x0006</description>
    ///     </item>
    ///     <item>
    ///         <term>Gültigkeit Antwort</term>
    ///         <description>0x0000 0002</description>
    ///         <description>0x00: Nicht OK; 0x01: Ok.</description>
    ///     </item>
    /// </Tabelle>
    /// </summary>
    public class ProgramCommand : IInstructionSet
    {
        private MCNetCommandStatus errorCode;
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

        /// <summary>
        /// Address zum Schreiben.
        /// </summary>
        public uint TargetAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Addresse Quelle.
        /// </summary>
        public uint SourceAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Länge in Bytes.
        /// </summary>
        public uint Length
        {
            get;
            set;
        }

        #region Implementierung von IInstructionSet

        /// <summary>
        /// A 15-byte request with the target, source and length fields, each 4 bytes big endian,
        /// after the 0x44 method byte.
        /// </summary>
        public int Create(byte[] data)
        {
            data[0] = 0x00;
            data[1] = 0x06;

            data[2] = 0x44;

            // Bytes 3 to 6 hold the target, where the data is written.
            data[3] = (byte)((TargetAddress & 0xFF000000) >> 24);
            data[4] = (byte)((TargetAddress & 0x00FF0000) >> 16);
            data[5] = (byte)((TargetAddress & 0x0000FF00) >> 8);
            data[6] = (byte)(TargetAddress & 0x000000FF);

            // Bytes 7 to 10 hold the source address that the data is taken from.
            data[7] = (byte)((SourceAddress & 0xFF000000) >> 24);
            data[8] = (byte)((SourceAddress & 0x00FF0000) >> 16);
            data[9] = (byte)((SourceAddress & 0x0000FF00) >> 8);
            data[10] = (byte)(SourceAddress & 0x000000FF);

            // Bytes 11 to 14 hold the byte count.
            data[11] = (byte)((Length & 0xFF000000) >> 24);
            data[12] = (byte)((Length & 0x00FF0000) >> 16);
            data[13] = (byte)((Length & 0x0000FF00) >> 8);
            data[14] = (byte)(Length & 0x000000FF);

            return 15;
        }

        /// <summary>
        /// An OK answer carries no payload beyond the validity byte.
        /// </summary>
        public void Parse(byte[] data, int count)
        {
            answerLength = 0;

            if ((data[0] != 0x00) || (data[1] != 0x06))
            {
                errorCode = MCNetCommandStatus.NOT_CORRECT_COMMAND;
                return;
            }

            if (data[2] == 0x00)
            {
                errorCode = (MCNetCommandStatus)data[3];
                return;
            }

            answerLength = count;
          
            errorCode = MCNetCommandStatus.OK;
        }

        #endregion

    }
}

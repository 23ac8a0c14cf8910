namespace SyteLix.Communication.MCNet.BL32
{
    using System;

    /// <summary>
    /// Setzt einen Überschreibschutzblock im Flash, bzw. hebt einen Überschreibschutzblock im Flash auf.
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
    ///         <description>0x000C</description>
    ///     </item>
    ///     <item>
    ///         <term>Prüfmethode</term>
    ///         <description>0x0000 0002</description>
    ///         <description>Der Wert 0x44 gibt die Prüfmethode an.</description>
    ///     </item>
    ///     <item>
    ///         <term>Startaddresse</term>
    ///         <description>0x0000 0003</description>
    ///         <description>Big Endian, Byte 0x0000 0003 ist Most Significant Byte. Byte 0x0000 0006 ist Least Significant Byte. </description>
    ///     </item>
    ///     <item>
    ///         <term>Länge</term>
    ///         <description>0x0000 0007</description>
    ///         <description>Big Endian, Byte 0x0000 0007 ist Most Significant Byte. Byte 0x0000 000A ist Least Significant Byte. </description>
    ///     </item>
    ///     <item>
    ///         <term>WriteProtect</term>
    ///         <description>0x0000 000B</description>
    ///         <description>0x00: Überschreibschutz aufheben; 0x01: Überschreibschutz aktiv.</description>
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
    ///         <description>0x000C</description>
    ///     </item>
    ///     <item>
    ///         <term>Gültigkeit Antwort</term>
    ///         <description>0x0000 0002</description>
    ///         <description>0x00: Nicht OK; 0x01: Ok.</description>
    ///     </item>
    /// </Tabelle>
    /// </summary>
    public class WriteProtectCommand : IInstructionSet
    {
        private MCNetCommandStatus errorCode;

        private uint address;

        private uint length;

        private int writeProtect;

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

        public int WriteProtect
        {
            get
            {
                return writeProtect;
            }
            set
            {
                writeProtect = value;
            }
        }

        #region Implementierung von IInstructionSet

        /// <summary>
        /// Same range layout as erase, with one more byte at 11: 0x00 removes the protection and
        /// 0x01 sets it.
        /// </summary>
        public int Create(byte[] data)
        {
            data[0] = 0x00;
            data[1] = 0x0C;

            data[2] = 0x44;

            data[3] = (byte)((address & 0xFF000000) >> 24);
            data[4] = (byte)((address & 0x00FF0000) >> 16);
            data[5] = (byte)((address & 0x0000FF00) >> 8);
            data[6] = (byte)(address & 0x000000FF);

            data[7] = (byte)((length & 0xFF000000) >> 24);
            data[8] = (byte)((length & 0x00FF0000) >> 16);
            data[9] = (byte)((length & 0x0000FF00) >> 8);
            data[10] = (byte)(length & 0x000000FF);

            // Only the low byte of WriteProtect is sent.
            data[11] = (byte)writeProtect;

            return 12;
        }

        /// <summary>
        /// An OK answer carries no further data.
        /// </summary>
        public void Parse(byte[] data, int count)
        {
            answerLength = 0;

            if ((data[0] != 0x00) || (data[1] != 0x0C))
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

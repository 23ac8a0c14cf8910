namespace SyteLix.Communication.MCNet.BL32
{
    using System;

    /// <summary>
    /// Erase Blöcke.
    /// 
    /// Daten
    /// <Tabelle border="1" width="100%" align="center">
    ///     <listheader>
    ///         <term>Name</term>
    ///         <description>Start</description>
    ///         <description>Beschreibung</description>
    ///     </listheader>
    ///     <item>
    ///         <term>KommandoWert</term>
    ///         <description>0x0000 0000</description>
    ///         <description>0x0005</description>
    ///     </item>
    ///     <item>
    ///         <term>Prüfmethode</term>
    ///         <description>0x0000 0002</description>
    ///         <description>Der Wert 0x44 gibt die Prüfmethode an.</description>
    ///     </item>
    ///     <item>
    ///         <term>Startadresse</term>
    ///         <description>0x0000 0003</description>
    ///         <description>Startadresse. Big Endian, Byte 0x0000 0003 ist Most Significant Byte. Byte 0x0000 0006 ist Least Significant Byte. </description>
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
    /// <Tabelle border="1" width="100%" align="center">
    ///     <listheader>
    ///         <term>Name</term>
    ///         <description>Start</description>
    ///         <description>Beschreibung</description>
    ///     </listheader>
    ///     <item>
    ///         <term>KommandoWert</term>
    ///         <description>0x0000 0000</description>
    ///         <description>0x0005</description>
    ///     </item>
    ///     <item>
    ///         <term>Gültigkeit Antwort</term>
    ///         <description>0x0000 0002</description>
    ///         <description>0x00: Nicht OK; 0x01: Ok.</description>
    ///     </item>
    /// </Tabelle>
    /// </summary>
    public class EraseCommand : IInstructionSet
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
        /// Adresse ab der gelöscht wird.
        /// </summary>
        public uint Address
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
        /// Requests an erase of Length bytes starting at Address. Request and answer are both
        /// checked against command value 0x0005.
        /// </summary>
        public int Create(byte[] data)
        {
            data[0] = 0x00;
            data[1] = 0x05;

            data[2] = 0x44;

            data[3] = (byte)((Address & 0xFF000000) >> 24);
            data[4] = (byte)((Address & 0x00FF0000) >> 16);
            data[5] = (byte)((Address & 0x0000FF00) >> 8);
            data[6] = (byte)(Address & 0x000000FF);

            // The length counts bytes, not sectors, following the Length property.
            data[7] = (byte)((Length & 0xFF000000) >> 24);
            data[8] = (byte)((Length & 0x00FF0000) >> 16);
            data[9] = (byte)((Length & 0x0000FF00) >> 8);
            data[10] = (byte)(Length & 0x000000FF);

            return 11;
        }

        /// <summary>
        /// Success carries no payload. Only the status byte and the status code on failure are
        /// used.
        /// </summary>
        public void Parse(byte[] data, int count)
        {
            answerLength = 0;

            if ((data[0] != 0x00) || (data[1] != 0x05))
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

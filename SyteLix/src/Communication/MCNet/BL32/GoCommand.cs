namespace SyteLix.Communication.MCNet.BL32
{
    using System;

    /// <summary>
    /// Jump to Address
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
    ///         <description>0x0007</description>
    ///     </item>
    ///     <item>
    ///         <term>Prüfmethode</term>
    ///         <description>0x0000 0002</description>
    ///         <description>Der Wert 0x40 gibt die Prüfmethode an.</description>
    ///     </item>
    ///     <item>
    ///         <term>Adresse in die Gesprungen wird.</term>
    ///         <description>0x0000 0003</description>
    ///         <description>Big Endian, Byte 0x0000 0003 ist Most Significant Byte. Byte 0x0000 0006 ist Least Significant Byte. </description>
    ///     </item>
    /// </Tabelle>
    /// 
    /// 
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
    ///         <description>0x0007</description>
    ///     </item>
    ///     <item>
    ///         <term>Gültigkeit Antwort</term>
    ///         <description>0x0000 0002</description>
    ///         <description>0x00: Nicht OK; 0x01: Ok.</description>
    ///     </item>
    /// </Tabelle>
    /// </summary>
    public class GoCommand : IInstructionSet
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
        /// Addresse wohin gesprungen wird.
        /// </summary>
        public uint Address
        {
            get;
            set;
        }

        #region Implementierung von IInstructionSet

        /// <summary>
        /// A 7-byte request. The check-method byte here is 0x40, not the 0x44 used by the range
        /// commands.
        /// </summary>
        public int Create(byte[] data)
        {
            data[0] = 0x00;
            data[1] = 0x07;

            data[2] = 0x40;

            // The jump target, written big endian.
            data[3] = (byte)((Address & 0xFF000000) >> 24);
            data[4] = (byte)((Address & 0x00FF0000) >> 16);
            data[5] = (byte)((Address & 0x0000FF00) >> 8);
            data[6] = (byte)(Address & 0x000000FF);

            return 7;
        }

        /// <summary>
        /// An OK answer only confirms that the device accepted the request.
        /// </summary>
        public void Parse(byte[] data, int count)
        {
            answerLength = 0;

            if ((data[0] != 0x00) || (data[1] != 0x07))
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

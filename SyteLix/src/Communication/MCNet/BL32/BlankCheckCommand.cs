namespace SyteLix.Communication.MCNet.BL32
{
    using System;

    using SyteLix.Collections;
    using SyteLix.Math;

    /// <summary>
    /// Prüft, ob ein Flash-Bereich leer ist.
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
    ///         <description>0x000A</description>
    ///     </item>
    ///     <item>
    ///         <term>Prüfmethode</term>
    ///         <description>0x0000 0002</description>
    ///         <description>Der Wert 0x44 gibt die Prüfmethode an.</description>
    ///     </item>
    ///     <item>
    ///         <term>Startadresse</term>
    ///         <description>0x0000 0003</description>
    ///         <description>Big Endian, Byte 0x0000 0003 ist Most Significant Byte. Byte 0x0000 0006 ist Least Significant Byte.</description>
    ///     </item>
    ///     <item>
    ///         <term>Länge</term>
    ///         <description>0x0000 0007</description>
    ///         <description>Big Endian, Byte 0x0000 0007 ist Most Significant Byte. Byte 0x0000 000A ist Least Significant Byte.</description>
    ///     </item>
    /// </Tabelle>
    /// 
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
    ///         <description>0x000A</description>
    ///     </item>
    ///     <item>
    ///         <term>Gültigkeit Antwort</term>
    ///         <description>0x0000 0002</description>
    ///         <description>0x00: Nicht OK; 0x01: Ok.</description>
    ///     </item>
    ///     <item>
    ///         <term>Flashsektoren leer</term>
    ///         <description>0x0000 0003</description>
    ///         <description>0x01: Flash ist leer; sonst nicht leer</description>
    ///     </item>
    /// </Tabelle>
    /// </summary>
    public class BlankCheckCommand : IInstructionSet
    {
        private MCNetCommandStatus errorCode;
        private bool isFlashSectorEmpty;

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
            get;
            set;
        }

        public uint Length
        {
            get;
            set;
        }

        public bool IsFlashSectorEmpty
        {
            get
            {
                return isFlashSectorEmpty;
            }
        }

        #region Implementierung von IInstructionSet

        /// <summary>
        /// Fills an 11-byte request: two command bytes, the check-method byte 0x44, then Address
        /// and Length big endian. The caller's buffer must hold at least 11 bytes. Returns the
        /// number of bytes to send.
        /// </summary>
        public int Create(byte[] data)
        {
            data[0] = 0x00;
            data[1] = 0x0A;

            data[2] = 0x44;

            // Most significant byte first. For example, Address 0x08004000 is written as 08 00 40
            // 00.
            data[3] = (byte)((Address & 0xFF000000) >> 24);
            data[4] = (byte)((Address & 0x00FF0000) >> 16);
            data[5] = (byte)((Address & 0x0000FF00) >> 8);
            data[6] = (byte)(Address & 0x000000FF);

            data[7] = (byte)((Length & 0xFF000000) >> 24);
            data[8] = (byte)((Length & 0x00FF0000) >> 16);
            data[9] = (byte)((Length & 0x0000FF00) >> 8);
            data[10] = (byte)(Length & 0x000000FF);

            return 11;
        }

        public void Parse(byte[] data, int count)
        {
            // Reset before any early return, so a rejected answer never leaves the length from an
            // earlier call.
            answerLength = 0;

            // The echoed command bytes must match; otherwise the answer belongs to a different
            // request.
            if ((data[0] != 0x00) || (data[1] != 0x0A))
            {
                errorCode = MCNetCommandStatus.NOT_CORRECT_COMMAND;
                return;
            }

            // A validity byte of 0x00 means the device refused. Byte 3 then carries its status
            // code, which is cast straight into MCNetCommandStatus.
            if (data[2] == 0x00)
            {
                errorCode = (MCNetCommandStatus)data[3];
                return;
            }

            // Only 0x01 counts as empty; every other value means not empty. If the answer is
            // rejected, the value from the previous call stays in place.
            isFlashSectorEmpty = (data[3] == 0x01);
            answerLength = count;
            errorCode = MCNetCommandStatus.OK;
        }

        #endregion

    }
}

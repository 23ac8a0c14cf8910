namespace SyteLix.Communication.MCNet.BL32
{
    using System;

    /// <summary>
    /// Beenden einer Transfersession eines Prozessors.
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
    ///         <description>0x0003</description>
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
    ///         <description>0x0003</description>
    ///     </item>
    ///     <item>
    ///         <term>Gültigkeit Antwort</term>
    ///         <description>0x0000 0002</description>
    ///         <description>0x00: Nicht OK; 0x01: Ok.</description>
    ///     </item>
    ///     <item>
    ///         <term>Checksumme über gesamten Datenstrom der Transfersession</term>
    ///         <description>0x0000 0003</description>
    ///         <description>Big Endian, Byte 0x0000 0003 ist Most Significant Byte. Byte 0x0000 0006 ist Least Significant Byte. </description>
    ///     </item>
    /// </Tabelle>
    /// </summary>
    public class TransferExitCommand : IInstructionSet
    {
        private MCNetCommandStatus errorCode;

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

        public uint Checksum
        {
            get
            {
                return checksum;
            }
        }

        #region Implementierung von IInstructionSet

        /// <summary>
        /// Ends the transfer session. The request is only the command value 0x0003.
        /// </summary>
        public int Create(byte[] data)
        {
            data[0] = 0x00;
            data[1] = 0x03;

            return 2;
        }

        /// <summary>
        /// On success, bytes 3 to 6 carry the device's checksum over the whole session's data
        /// stream, big endian, for comparison with the host's own.
        /// </summary>
        public void Parse(byte[] data, int count)
        {
            answerLength = 0;

            if ((data[0] != 0x00) || (data[1] != 0x03))
            {
                errorCode = MCNetCommandStatus.NOT_CORRECT_COMMAND;
                return;
            }

            if (data[2] == 0x00)
            {
                errorCode = (MCNetCommandStatus)data[3];
                return;
            }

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

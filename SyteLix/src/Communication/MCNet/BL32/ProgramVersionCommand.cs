namespace SyteLix.Communication.MCNet.BL32
{
    using System;

    /// <summary>
    /// Programmversion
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
    ///         <description>0x0100</description>
    ///     </item>
    ///     <item>
    ///         <term>Nummer des Programmes</term>
    ///         <description>0x0000 0002</description>
    ///         <description></description>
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
    ///         <description>0x0100</description>
    ///     </item>
    ///     <item>
    ///         <term>Gültigkeit Antwort</term>
    ///         <description>0x0000 0002</description>
    ///         <description>0x00: Nicht OK; 0x01: Ok.</description>
    ///     </item>
    ///     <item>
    ///         <term>Hardware-Code</term>
    ///         <description>0x0000 0003</description>
    ///         <description></description>
    ///     </item>
    ///     <item>
    ///         <term>Längenbyte MachineType, Längenbyte Versionsstring</term>
    ///         <description>0x0000 0004</description>
    ///         <description>High: MachineType 0x00 - 0x0F; Low: Versionsstring 0x00 - 0x0F</description>
    ///     </item>
    ///     <item>
    ///         <term>MachineType</term>
    ///         <description>0x0000 0005</description>
    ///         <description>Zeichen ohne Nullterminierung.</description>
    ///     </item>
    ///     <item>
    ///         <term>Version</term>
    ///         <description>0x0000 0005 + Längenbyte MachineType</description>
    ///         <description>Zeichen ohne Nullterminierung.</description>
    ///     </item>
    /// </Tabelle>
    /// </summary>
    public class ProgramVersionCommand : IInstructionSet
    {
        private MCNetCommandStatus errorCode;
        private int programNumber;
        private string machineType;
        private Version programVersion;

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

        public int ProgramNumber
        {
            get
            {
                return programNumber;
            }
            set
            {
                programNumber = value;
            }
        }

        public string Type
        {
            get
            {
                return machineType;
            }
        }

        public Version Version
        {
            get
            {
                return programVersion;
            }
        }

        #region Implementierung von IInstructionSet

        /// <summary>
        /// This command's value is 0x0100, so byte 0 is 0x01, unlike the 0x00-prefixed commands.
        /// The program number is cut to one byte.
        /// </summary>
        public int Create(byte[] data)
        {
            data[0] = 0x01;
            data[1] = 0x00;
            data[2] = (byte)programNumber;

            return 3;
        }

        /// <summary>
        /// Byte 3 holds the hardware code. The high nibble of byte 4 gives the length of the
        /// machine-type text and the low nibble the length of the version text.
        /// </summary>
        public void Parse(byte[] data, int count)
        {
            if ((data[0] != 0x01) || (data[1] != 0x00))
            {
                errorCode = MCNetCommandStatus.NOT_CORRECT_COMMAND;
                return;
            }

            if (data[2] == 0x00)
            {
                errorCode = (MCNetCommandStatus)data[3];
                return;
            }

            int hardwareType = data[3];

            machineType = string.Empty;
            int machineTypeNameLength = (data[4] & 0xF0) >> 4;
            int offset = 5;
            for (int i = 0; i < machineTypeNameLength; i++)
            {
                machineType += (char)data[offset];
                offset++;
            }

            string ver = string.Empty;
            // The variable is reused here for the length of the version text.
            machineTypeNameLength = data[4] & 0x0F;
            for (int i = 0; i < machineTypeNameLength; i++)
            {
                ver += (char)data[offset];
                offset++;
            }

            // The text must parse as System.Version, for example "1.2.3". An empty or malformed
            // string is reported as INVALID_LENGTH_BYTE.
            if (!Version.TryParse(ver, out programVersion))
            {
                errorCode = MCNetCommandStatus.INVALID_LENGTH_BYTE;
                return;
            }

            answerLength = count;
            errorCode = MCNetCommandStatus.OK;
        }

        #endregion
    }
}

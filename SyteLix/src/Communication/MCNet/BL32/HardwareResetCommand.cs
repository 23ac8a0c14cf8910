namespace SyteLix.Communication.MCNet.BL32
{
    /// <summary>
    /// Hardware Reset des Prozessors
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
    ///         <description>0x000B</description>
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
    ///         <description>0x000B</description>
    ///     </item>
    ///     <item>
    ///         <term>Gültigkeit Antwort</term>
    ///         <description>0x0000 0002</description>
    ///         <description>0x00: Nicht OK; 0x01: Ok.</description>
    ///     </item>
    /// </Tabelle>
    /// </summary>
    public class HardwareResetCommand : IInstructionSet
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

        #region Implementierung von IInstructionSet

        /// <summary>
        /// A reset carries no parameters, only the command value 0x000B.
        /// </summary>
        public int Create(byte[] data)
        {
            data[0] = 0x00;
            data[1] = 0x0B;

            return 2;
        }

        /// <summary>
        /// The same echo and validity checks as the other commands. A successful reset carries no
        /// data.
        /// </summary>
        public void Parse(byte[] data, int count)
        {
            answerLength = 0;

            if ((data[0] != 0x00) || (data[1] != 0x0B))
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

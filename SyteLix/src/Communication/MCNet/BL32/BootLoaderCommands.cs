/*
 * Defines two bootloader commands that build request frames and parse their answers through
 * IInstructionSet. Create writes the request into the caller's buffer from index 0 and returns its
 * length. Parse expects the first two answer bytes to echo the request's first two bytes and
 * treats a zero in byte 2 as failure, with byte 3 holding the status code. Otherwise it reads any
 * payload and sets Status to OK.
 */
namespace SyteLix.Communication.MCNet.BL32
{
    /// <summary>
    /// Verwaltet das Commando RequestHardwareType.
    /// </summary>
    public class RequestHardwareTypeCommand : IInstructionSet
    {
        MCNetCommandStatus errorCode;
        int answerLength;
        string hardwareType;
        string softwareType;

        public MCNetCommandStatus Status
        {
            get { return errorCode; }
        }

        public int AnswerLength
        {
            get { return answerLength; }
        }


        public string HardwareType
        {
            get { return hardwareType; }
        }

        public string SoftwareType
        {
            get { return softwareType; }
        }



        #region IInstructionSet-Member

        public int Create(byte[] data)
        {
            data[0] = 0x01;
            data[1] = 0x01;

            return 2;
        }

        public void Parse(byte[] data, int count)
        {
            // answerLength stays zero on every failure path and becomes count only on success.
            answerLength = 0;

            // Kommando gegen Kommando checken ob gleiche Kommandos
            if ((data[0] != 0x01) || (data[1] != 0x01))
            {
                errorCode = MCNetCommandStatus.NOT_CORRECT_COMMAND;
                return;
            }

            // Kommando nicht erfolgreich: Fehlercode uebernehmen
            if (data[2] == 0x00)
            {
                // On these early returns hardwareType and softwareType keep the values from an
                // earlier successful parse.
                errorCode = (MCNetCommandStatus)data[3];
                return;
            }

            int strIndex = 4;
            // Byte 3 packs two lengths: the high nibble counts hardware-type characters and the
            // low nibble software-type characters, so each string holds at most 15. For 0x32,
            // bytes 4 to 6 form the hardware type and bytes 7 and 8 the software type.
            uint codeLen = (uint)((data[3] & 0xF0) >> 4);
            hardwareType = string.Empty;
            if (codeLen > 0)
            {
                // Each byte becomes one char with the same numeric value.
                hardwareType += (char)data[strIndex];
                strIndex++;
                for (int i = 1; i < codeLen; i++)
                {
                    hardwareType += (char)data[strIndex];
                    strIndex++;
                }
            }

            codeLen = (uint)(data[3] & 0x0F);
            softwareType = string.Empty;
            if (codeLen > 0)
            {
                softwareType += (char)data[strIndex];
                strIndex++;
                for (int i = 1; i < codeLen; i++)
                {
                    softwareType += (char)data[strIndex];
                    strIndex++;
                }
            }


            answerLength = count;
            errorCode = MCNetCommandStatus.OK;
        }
        #endregion
    }


    /// <summary>
    /// Verwaltet das Commando SetMailbox.
    /// </summary>
    public class SetMailboxCommand : IInstructionSet
    {
        MCNetCommandStatus errorCode;
        int answerLength;
        int message;
        int receiver;

        public MCNetCommandStatus Status
        {
            get { return errorCode; }
        }

        public int AnswerLength
        {
            get { return answerLength; }
        }

        public int Message
        {
            get { return message; }
            set { message = value; }
        }

        public int Receiver
        {
            get { return receiver; }
            set { receiver = value; }
        }

        #region IInstructionSet Members

        public int Create(byte[] data)
        {
            data[0] = 0x00;
            data[1] = 0x0E;
            // The byte cast keeps only the low 8 bits of receiver.
            data[2] = (byte)receiver;
            data[3] = 0x20;
            // The low 16 bits of message are sent, high byte first.
            data[4] = (byte) ((message >> 8) & 0xFF);
            data[5] = (byte) (message & 0xFF);

            return 6;
        }

        /// <summary>
        /// The answer carries no payload, so only the echoed command bytes and the success flag are
        /// checked.
        /// </summary>
        public void Parse(byte[] data, int count)
        {
            answerLength = 0;

            // Kommando gegen Kommando checken ob gleiche Kommandos
            if ((data[0] != 0x00) || (data[1] != 0x0E))
            {
                errorCode = MCNetCommandStatus.NOT_CORRECT_COMMAND;
                return;
            }

            // Kommando nicht erfolgreich: Fehlercode uebernehmen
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

using System;

namespace SyteLix.Communication.Zentevik
{
    /// <summary> 
    /// Reads the content of memory.
    /// </summary>
    public class ReadMemoryCommand : IZentevikCommand
    {
        #region PROPERTIES

        /// <summary>Gets the return code as ISPReturnCode. </summary>
        public ISPReturnCode ReturnCode
        {
            get;
            private set;
        }

        /// <summary>Address.. </summary>
        public uint Address
        {
            get;
            set;
        }

        /// <summary>Length. </summary>
        public int Length
        {
            get;
            set;
        }

        #endregion PROPERTIES

        #region METHODES

        /// <summary>
        /// Handles all the communication between external class´es and ZentevikClient class. 
        /// This involves read and write data to Zentevik BootLoader.
        /// </summary>
        /// <param name="client">
        /// Zentevik client instance with installed communication transport interface 
        /// where the command is sent to.
        /// </param>
        public void ProcessCommand(ZentevikProtocolClient client)
        {
            string receiveString = String.Empty;

            int state = 0;
            // Set first so a caller sees a failure value if writing the request throws.
            ReturnCode = ISPReturnCode.UNKNOWN_ERROR;

            while (true)
            {
                switch (state)
                {
                    case 0:
                        {
                            // For example Address 268435456 and Length 16 send "R 268435456 16",
                            // with both numbers in decimal.
                            client.WriteLine(String.Format("R {0} {1}", Address, Length));
                            state = 1;
                            break;
                        }
                   
                    default:
                        {
                            goto finish;
                        }
                }
            }
        // Only the return-code line is read here; the memory data that follows a success is left
        // for the caller to read from the client.
        finish:
            int returnCode = 0;
            receiveString = client.ReadLine();
            try
            {
                returnCode = Convert.ToInt32(receiveString);
            }
            catch (FormatException)
            {
                // A non-numeric answer, such as an echoed command line, is mapped to -1,
                // UNKNOWN_ERROR.
                returnCode = -1;
            }
            ReturnCode = (ISPReturnCode)returnCode;

        }

        #endregion METHODES
    }
}

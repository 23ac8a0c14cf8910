using System;

namespace SyteLix.Communication.Zentevik
{
    /// <summary> 
    /// Writes the content of memory.
    /// the contents of memory to write valid return code is ISPReturnCode.CMD_SUCCESS. 
    /// </summary>
    public class WriteRAMCommand : IZentevikCommand
    {
        #region PROPERTIES

        /// <summary>Gets the return code as ISPReturnCode. </summary>
        public ISPReturnCode ReturnCode
        {
            get;
            private set;
        }

        /// <summary>Address. </summary>
        public uint Address
        {
            get;
            set;
        }

        /// <summary>Size of bytes that shall be written. </summary>
        public int Size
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
                            // For example Address 1073742336 and Size 512 send "W 1073742336 512".
                            // Only the return code is read here; the data must be sent by the
                            // caller after CMD_SUCCESS.
                            client.WriteLine(String.Format("W {0} {1}", Address, Size));
                            state = 1;
                            // The short pause gives the bootloader time to answer before the read.
                            System.Threading.Thread.Sleep(10);
                            break;
                        }

                    case 1:
                        {
                            int returnCode = 0;
                            receiveString = client.ReadLine();
                            // A non-numeric answer is mapped to -1, UNKNOWN_ERROR.
                            // BUSY is not retried here, unlike the prepare and erase commands.
                            try
                            {
                                returnCode = Convert.ToInt32(receiveString);
                            }
                            catch (FormatException)
                            {
                                returnCode = -1;
                            }
                            ReturnCode = (ISPReturnCode)returnCode;
                            goto finish;
                        }
                }
            }
        finish:
            ;
        }

        #endregion METHODES
    }
}

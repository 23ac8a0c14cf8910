using System;
using System.Linq;

namespace SyteLix.Communication.Zentevik
{
    /// <summary>
    /// Turns the echo of the BootLoader on or off.
    /// </summary>
    public class EchoCommand : IZentevikCommand
    {
        #region VARIABLES

        private ISPReturnCode ispReturnCode;

        #endregion VARIABLES

        #region PROPERTIES

        /// <summary>Gets the return code as ISPReturnCode. </summary>
        public ISPReturnCode ReturnCode
        {
            get { return ispReturnCode; }
        }

        /// <summary>
        /// Turn online Echo on or off.
        /// </summary>
        public bool Echo
        {
            get;
            set;
        }
        #endregion PROPERTIES

        #region METHODES


        /// <summary>
        /// Handles all the communication between external class´es and ZentevikClient class. 
        /// This involves read and write data to Zentevik BootLoader.
        /// Sends "A 1" to turn Echo on and "A 0" to turn it off.
        /// </summary>
        /// <param name="client">
        /// Zentevik client instance with installed communication transport interface 
        /// where the command is sent to.
        /// </param>
        public void ProcessCommand(ZentevikProtocolClient client)
        {
            string receiveString = string.Empty;
            string cmdString = string.Empty;
            // Starts pessimistic so a caller reading ReturnCode after an exception from the client
            // still sees a failure value.
            ispReturnCode = ISPReturnCode.UNKNOWN_ERROR;
            int state = 0;
            while (true)
            {
                switch (state)
                {
                    case 0:
                        {
                            if (Echo)
                            {
                                // The bootloader expects "A 1" to switch echo on; the same text is
                                // later used to recognise the echoed line.
                                cmdString = "A 1";
                                
                                client.WriteLine(cmdString);
                            }
                            else
                            {
                                cmdString = "A 0";
                                client.WriteLine(cmdString);
                            }
                            state = 1;
                            break;
                        }
                    case 1:
                        {
                            int returnCode = 0;
                            receiveString = client.ReadLine();
                            // With echo on, the bootloader first repeats the command line; any
                            // line containing "A 1" or "A 0" is skipped and the next line read.
                            // The first other line must be a decimal return code; anything
                            // else is mapped to -1, UNKNOWN_ERROR.
                            if(!receiveString.Contains(cmdString))
                            {
                                try
                                {
                                    returnCode = Convert.ToInt32(receiveString);
                                }
                                catch (FormatException)
                                {
                                    returnCode = -1;
                                }
                                ispReturnCode = (ISPReturnCode)returnCode;
                                goto finish;
                            }
                            break;
                        }
                    default:
                        goto finish;
                }
            }
        finish: ;

        }

        #endregion METHODES
    }
}

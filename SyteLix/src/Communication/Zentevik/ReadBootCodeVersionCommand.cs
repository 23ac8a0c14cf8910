using System;

namespace SyteLix.Communication.Zentevik
{
    /// <summary>
    /// Reads the boot code ISP version. 
    /// </summary>
    public class ReadBootCodeVersionCommand : IZentevikCommand
    {
        #region VARIABLES

        private string bootCode1;
        private string bootCode2;
        private ISPReturnCode ispReturnCode;

        #endregion VARIABLES

        #region PROPERTIES

        /// <summary>Gets the return code as ISPReturnCode. </summary>
        public ISPReturnCode ReturnCode
        {
            get { return ispReturnCode; }
        }

        /// <summary>Gets the Boot Code version number. </summary>
        public Version BootCodeVersionNumber
        {
            // The second line read becomes the major part and the first the minor part; answers
            // "5" then "2" give version 2.5.0.0. Before a successful ProcessCommand both fields
            // are null, and new Version then throws because ".." is not a valid version string.
            get { return new Version(bootCode2 + "." + bootCode1 + ".0.0"); }
        }
        #endregion PROPERTIES

        #region METHODES

        /// <summary>
        /// Handles all the communication between external class´es and ZentevikClient class. 
        /// This involves read and write data to Zentevik BootLoader.
        /// Read boot code ISP and store in Variable boot code 1 and boot code 2.
        /// </summary>
        /// <param name="client">
        /// Zentevik client instance with installed communication transport interface 
        /// where the command is sent to.
        /// </param>
        public void ProcessCommand(ZentevikProtocolClient client)
        {
            string receiveString = String.Empty;
            int state = 0;
            ispReturnCode = ISPReturnCode.UNKNOWN_ERROR;

            while (true)
            {
                switch (state)
                {
                    case 0:
                        {
                            client.WriteLine("K");
                            state = 1;
                            break;
                        }

                    case 1:
                        {
                            int returnCode = 0;
                            receiveString = client.ReadLine();
                            try
                            {
                                returnCode = Convert.ToInt32(receiveString);
                            }
                            catch (FormatException)
                            {
                                // A non-numeric answer, such as an echoed command line, is
                                // mapped to -1, UNKNOWN_ERROR.
                                returnCode = -1;
                            }

                            ispReturnCode = (ISPReturnCode)returnCode;
                            // On any failure code the version lines are not read, so bootCode1 and
                            // bootCode2 keep their earlier values.
                            if (ispReturnCode != ISPReturnCode.CMD_SUCCESS) goto finish;
                            state = 2;
                            break;
                        }

                    case 2:
                        {
                            // The first line after the return code is stored as bootCode1, which
                            // becomes the minor part of the version.
                            receiveString = client.ReadLine();
                            bootCode1 = receiveString;
                            state = 3;
                            break;
                        }

                    case 3:
                        {
                            goto end_of_loop;
                        }
                }
            }
        // The second line is read after the loop and becomes the major part of the version.
        end_of_loop:
            receiveString = client.ReadLine();
            bootCode2 = receiveString;
        finish:
            ;

        }

        #endregion METHODES
    }
}

using System;

namespace SyteLix.Communication.Zentevik
{
    /// <summary>
    /// Erases the sector.
    /// </summary>
    public class EraseSectorCommand : IZentevikCommand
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

        /// <summary>Start sector. </summary>
        public int StartSector
        {
            get;
            set;
        }

        /// <summary>End sector. </summary>
        public int EndSector
        {
            get;
            set;
        }

        #endregion PROPERTIES

        #region METHODES

        /// <summary>
        /// Handles all the communication between external class´es and ZentevikClient class. 
        /// This involves read and write data to Zentevik BootLoader.
        /// Erase the sector. The answer is read again as long as the BootLoader reports BUSY.
        /// </summary>
        /// <param name="client">
        /// Zentevik client instance with installed communication transport interface 
        /// where the command is sent to.
        /// </param>
        public void ProcessCommand(ZentevikProtocolClient client)
        {
            string receiveString = String.Empty;

            int state = 0;
            // Starts pessimistic so a caller reading ReturnCode after an exception from the client
            // still sees a failure value.
            ispReturnCode = ISPReturnCode.UNKNOWN_ERROR;
            while (true)
            {
                switch (state)
                {
                    case 0:
                        {
                            // For example StartSector 2 and EndSector 5 send "E 2 5". The range is
                            // sent as set; no check is made here that the start does not exceed
                            // the end.
                            receiveString = String.Format("E {0} {1}", StartSector, EndSector);
                            client.WriteLine(receiveString);
                            state = 1;
                            break;
                        }

                    case 1:
                        {
                            int returnCode = 0;
                            receiveString = client.ReadLine();
                            // A non-numeric answer, such as an echoed command line, is mapped to
                            // -1, UNKNOWN_ERROR; this command does not skip echo.
                            try
                            {
                                returnCode = Convert.ToInt32(receiveString);
                            }
                            catch (FormatException)
                            {
                                returnCode = -1;
                            }
                            ispReturnCode = (ISPReturnCode)returnCode;
                            // While the bootloader answers BUSY, state stays 1 and another line is
                            // read. The loop has no retry limit or timeout of its own, so it ends
                            // only through a non-BUSY code or an exception from the client.
                            if (ispReturnCode != ISPReturnCode.BUSY)
                            {
                                goto finish;
                            }
                            break;
                        }
                    default:
                        {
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

using System;

namespace SyteLix.Communication.Zentevik
{
    /// <summary>
    /// Prepare sector. Sent by the host to the flash ISP that a Flash Write/Erase operation
    /// is about to start.
    /// </summary>
    public class PrepareSectorCommand : IZentevikCommand
    {
        #region PROPERTIES

        /// <summary>Gets the return code as ISPReturnCode. </summary>
        public ISPReturnCode ReturnCode
        {
            get;
            private set;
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
        /// Write command Prepare sector. The answer is read again as long as the BootLoader reports BUSY.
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
            ReturnCode = ISPReturnCode.UNKNOWN_ERROR;

            while (true)
            {
                switch (state)
                {
                    case 0:
                        {
                            // For example StartSector 0 and EndSector 3 send "P 0 3". In the
                            // command set shown here, erase is sent with its own "E" command after
                            // this one.
                            receiveString = String.Format("P {0} {1}", StartSector, EndSector);
                            client.WriteLine(receiveString);
                            state = 1;
                            break;
                        }
                        
                    case 1:
                        {
                            int returnCode = 0;
                            receiveString = client.ReadLine();
                            // A non-numeric answer is mapped to -1, UNKNOWN_ERROR; this command
                            // does not skip an echoed line.
                            try
                            {
                                returnCode = Convert.ToInt32(receiveString);
                            }
                            catch (FormatException)
                            {
                                returnCode = -1;
                            }
                            ReturnCode = (ISPReturnCode)returnCode;
                            // While the answer is BUSY another line is read. The loop has no limit
                            // of its own, so it ends only through a non-BUSY code or an exception
                            // from the client.
                            if (ReturnCode != ISPReturnCode.BUSY)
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

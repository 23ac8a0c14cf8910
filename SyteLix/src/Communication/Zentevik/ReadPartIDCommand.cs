using System;


namespace SyteLix.Communication.Zentevik
{
    /// <summary>
    /// Reads the part identification number.
    /// </summary>
    public class ReadPartIDCommand : IZentevikCommand
    {
        #region VARIABLES

        private uint partID;
        private ISPReturnCode ispReturnCode; 

        #endregion VARIABLES

        #region PROPERTIES

        /// <summary>Gets the return code as ISPReturnCode. </summary>
        public ISPReturnCode ReturnCode
        {
            get { return ispReturnCode; }
        }

        /// <summary>Gets the part ID number. </summary>
        public uint PartIDNumber
        {
            get { return partID; }
        }
        #endregion PROPERTIES

        #region METHODES

        /// <summary>
        /// Handles all the communication between external class´es and ZentevikClient class. 
        /// This involves read and write data to Zentevik BootLoader.
        /// 
        /// Sends the command Read Part Identification number and, on success, stores the answer in Variable PartIdentification Number
        /// 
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
                            client.WriteLine("J");
                            state = 1;
                            break;
                        }
                    case 1:
                        {
                            int returnCode = 0;
                            receiveString = client.ReadLine();
                            try
                            {
                                // A non-numeric answer, such as an echoed "J", is mapped to -1.
                                // That value is cast to ISPReturnCode and is treated as failure
                                // unless it equals CMD_SUCCESS.
                                returnCode = Convert.ToInt32(receiveString);
                            }
                            catch (FormatException f)
                            {
                                returnCode = -1;
                            }

                            ispReturnCode = (ISPReturnCode)returnCode;
                            // The part-ID line is read only after CMD_SUCCESS; on failure partID
                            // keeps its earlier value.
                            if (ispReturnCode != ISPReturnCode.CMD_SUCCESS)
                                goto finish;
                            state = 2;                        
                            break;
                        }
                        
                    case 2:
                        {
                            goto end_of_loop;
                        }
                }
            }
        end_of_loop:
            receiveString = client.ReadLine();

            try
            {
                // The part ID is read as a decimal number. A non-numeric line gives 0, and a value
                // too large for uint throws OverflowException, which is not caught here.
                partID = Convert.ToUInt32(receiveString);
            }
            catch (FormatException f)
            {
                partID = 0;
            }

        finish:
            ;
        }

        #endregion METHODES
    }
}

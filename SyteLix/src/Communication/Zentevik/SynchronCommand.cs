using System;
using System.Linq;
using SyteLix.Core;

namespace SyteLix.Communication.Zentevik
{
    /// <summary>
    /// With the help of "Synchron" Command, you check if the BootLoader is In Sync mode.
    /// </summary>
    public class SynchronCommand : IZentevikCommand
    {
        #region PROPERTIES

        /// <summary>Gets the return code as ISPReturnCode. </summary>
        public ISPReturnCode ReturnCode
        {
            get;
            private set;
        }

        #endregion PROPERTIES

        #region METHODES

        /// <summary>
        /// Handles all the communication between external class´es and ZentevikClient class. 
        /// This involves read and write data to Zentevik BootLoader.
        /// 
        /// Sends "?", answers "Synchronized" and sends the crystal value "12000".
        /// If the BootLoader is already synchronized, the part ID is read instead.
        /// </summary>
        /// <param name="client">
        /// Zentevik client instance with installed communication transport interface 
        /// where the command is sent to.
        /// </param>
        public void ProcessCommand(ZentevikProtocolClient client)
        {
            string receiveString = String.Empty;
            int state = 0;
            // Every path that does not reach CMD_SUCCESS or the part-ID fallback leaves this
            // failure value in place.
            ReturnCode = ISPReturnCode.UNKNOWN_ERROR;
            while (true)
            {
                switch (state)
                {
                    case 0:
                        {
                            client.WriteLine("?");
                            state = 1;
                            break;
                        }                    
                        
                    case 1:
                        {

                            receiveString = client.ReadLine();
                            // "Synchronized" from the bootloader means it is waiting for the
                            // handshake; the same text is sent back to it.
                            if (receiveString.Contains("Synchronized"))
                            {
                                state = 2;
                                break;
                            }
                            // If the answer has neither "Synchronized" nor any "1" in it, the
                            // method returns with UNKNOWN_ERROR. A "1" is taken to mean the
                            // bootloader is already synchronised.
                            if (!receiveString.Contains("1"))
                                return;
                            state = 6; 
                            break;
                        }

                    case 2:
                        {
                            client.WriteLine("Synchronized");
                            state = 3;
                            break;
                        }

                    case 3:
                        {
                            receiveString = client.ReadLine();

                            // Lines without "OK" leave state at 3, so reading goes on until "OK"
                            // arrives or the client throws.
                            if (receiveString.Contains("OK"))
                            {
                                System.Threading.Thread.Sleep(5);
                                state = 4;
                            }
                            break;
                        }

                    case 4:
                        {
                            // This value is the crystal setting sent after the handshake, as the
                            // method summary describes.
                            client.WriteLine("12000");
                            state = 5;
                            break;
                        }

                    case 5:
                        {
                            receiveString = client.ReadLine();
                            // As in state 3, lines without "OK" are read again with no retry limit
                            // of its own.
                            if (receiveString.Contains("OK"))
                            {
                                ReturnCode = ISPReturnCode.CMD_SUCCESS;
                                return;
                            }
                            break;
                        }

                    case 6:
                        {
                            goto read_part_id;
                        }
                }
            }

        // If the bootloader is already synchronised, reading the part ID checks that it still
        // answers; that command's return code is taken as the result.
        read_part_id:
            ReadPartIDCommand part = new ReadPartIDCommand();
             part.ProcessCommand(client);
             ReturnCode = part.ReturnCode;
        }

        #endregion METHODES
    }
}

/*
 * Sends the two-byte flash-end frame 0x81 0xFF over a BTwoProtocol and waits for a single ACK byte
 * (0x06). A NAK (0x15) causes a resend after a two-second pause, and an empty read causes an
 * immediate resend. When either retry counter runs out, the method ends with REPEAT_ERROR.
 */
using System;
using System.Threading;

namespace SyteLix.Communication.BTwo
{
    public class FlashEndCommand
    {
        BTwoCommandStatus returnCode;
        BTwoConverter converter;

        public FlashEndCommand()
        {
            converter = new BTwoConverter();
        }

        public BTwoCommandStatus Status
        {
            get { return returnCode; }
        }
        

        public void ProcessCommand(BTwoProtocol reader)
        {
            reader.Type = MessageType.SERIAL_ACKNOWLEDGE;
            
            
            byte[] data = new byte[100];
            byte[] sendBuffer = new byte[100];
            
            int sendBuffLength;
            int readBuffLength;
            
            // Hardcodet Retries.
            int n_acknowledge_count = 10;
            // With these counts, the tenth NAK or the third empty read ends the loop; both
            // counters keep running across resends.
            int n_resync_count = 3;

            returnCode = BTwoCommandStatus.NONE;
            byte[] sendData = {0x81, 0xff};

            int step = 0;

            // The frame is encoded once and resent unchanged on every retry.
            converter.SetData(sendData, 0, 2);
            sendBuffLength = converter.ToSerialDataFrame(sendBuffer);

            while (true)
            {
                switch (step)
                {
                    case 0:
                        reader.WriteFrame(sendBuffer, 0, sendBuffLength);
                        step = 1;
                        break;

                    case 1:
                        readBuffLength = reader.Read(data);

                        if (readBuffLength > 0)
                        {
                            // Bytes other than ACK or NAK are ignored, and the loop reads again
                            // without resending.
                            switch (data[0])
                            {
                                case 6: // 06 ACK acknowledge  o.k. quittieren
                                    returnCode = BTwoCommandStatus.SUCCESS;
                                    return;

                                case 21: // 15 NAK aborted transfer / checksum error
                                    n_acknowledge_count--;

                                    if (n_acknowledge_count <= 0)
                                    {
                                        returnCode = BTwoCommandStatus.REPEAT_ERROR;
                                        return;
                                    }
                                    else
                                    {

                                        step = 0;
                                        // Pauses before the resend that follows a NAK.
                                        Thread.Sleep(2000);
                                    }
                                    break;

                            }
                        }
                        else
                        {
                            step = 0;
                            n_resync_count--;

                            if (n_resync_count <= 0)
                            {
                                returnCode = BTwoCommandStatus.REPEAT_ERROR;
                                return;
                            }

                        }
                        break;
                }
            }
        }

    }
}

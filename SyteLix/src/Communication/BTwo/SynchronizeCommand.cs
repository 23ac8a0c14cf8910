/*
 * Runs the BTwo synchronisation handshake. A frame made of a header byte (0x80 combined with
 * BlockSize) and BlockSize zero bytes is written one byte at a time, with a read after each byte.
 * An ACK ends with SUCCESS at once, and a NAK is answered with the 0x81 0xFF frame before a final
 * reply is read. If every byte goes out without an ACK, that final reply decides between SUCCESS,
 * NEGATIVE_ACKNOWLEDGE and NO_ANSWER.
 */
using System;

namespace SyteLix.Communication.BTwo
{
    public class SynchronizeCommand
    {
        BTwoCommandStatus returnCode;
        BTwoConverter converter;

        public SynchronizeCommand()
        {
            converter = new BTwoConverter();
        }

        public int BlockSize { get; set; }

        public BTwoCommandStatus Status
        {
            get { return returnCode; }
        }
        

        public void ProcessCommand(BTwoProtocol reader)
        {
            reader.Type = MessageType.SERIAL_ACKNOWLEDGE;

            // The array starts zero-filled, so everything after the header byte is zero; only the
            // first BlockSize + 1 bytes are encoded.
            byte[] data = new byte[BlockSize + 3];
            // The encoded frame has to fit into these 130 bytes.
            byte[] sendBuffer = new byte[130];
            byte[] receiveBuffer = new byte[100];

            int sendBuffLength = 0;
            int count = 0;

            data[0] = (byte) BlockSize;
            // For example, BlockSize 124 (0x7C) gives the header 0xFC; values from 128 upward
            // produce the same header as that value minus 128.
            data[0] = (byte)(0x80 | data[0]);

            converter.SetData(data, 0, BlockSize + 1);
            sendBuffLength = converter.ToSerialDataFrame(sendBuffer);
            

            int readBuffLength;
            returnCode = BTwoCommandStatus.NONE;

            int step = 0;

            while (step != 2)
            {
                switch (step)
                {
                    case 0:
                        if (sendBuffLength == 0)
                        {
                            step = 2;
                        }
                        else
                        {
                            Console.WriteLine(count);
                            // Sends one byte per pass, at position count, so the device can answer
                            // after any byte.
                            reader.WriteFrame(sendBuffer, count, 1);
                            step = 1;

                            sendBuffLength--;
                            count++;
                        }
                        break;

                    case 1:
                        readBuffLength = reader.Read(receiveBuffer);

                        if (readBuffLength > 0)
                        {
                            switch (receiveBuffer[0])
                            {
                                case 0x06: // 06 ACK acknowledge  o.k. quittieren
                                    returnCode = BTwoCommandStatus.SUCCESS;
                                    return;

                                case 0x15: // 15 NAK aborted transfer / checksum error
                                    byte[] sendData = { 0x81, 0xff };
                                    converter.SetData(sendData, 0,2);
                                    // receiveBuffer is reused to hold the outgoing frame, and the
                                    // read after the loop overwrites it.
                                    sendBuffLength = converter.ToSerialDataFrame(receiveBuffer);
                                    reader.WriteFrame(receiveBuffer, 0, sendBuffLength);
                                    step = 2;
                                    break;

                                default:
                                    // Any other reply byte, like an empty read, moves on to
                                    // sending the next byte.
                                    step = 0;
                                    break;
                            }
                        }
                        else
                        {
                            step = 0;
                        }
                        break;
                }
            }

            // Reached after a NAK or after the last byte; this reply alone sets the final status.
            readBuffLength = reader.Read(receiveBuffer);

            if (readBuffLength > 0)
            {
                switch (receiveBuffer[0])
                {
                    case 0x06: // 06 ACK acknowledge  o.k. quittieren
                        returnCode = BTwoCommandStatus.SUCCESS;
                        return;

                    case 0x15: // 15 NAK aborted transfer / checksum error
                        returnCode = BTwoCommandStatus.NEGATIVE_ACKNOWLEDGE;
                        return;

                    default:
                        returnCode = BTwoCommandStatus.NO_ANSWER;
                        return;
                }
            }
            else
            {
                returnCode = BTwoCommandStatus.NO_ANSWER;
                return;
            }
        }
    }
}

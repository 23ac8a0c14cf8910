/*
 * Sends a data block as text lines to a ZentevikProtocolClient, encoding it with a UUCodeReader.
 * After every 20 lines, and once more when the reader reaches the end, it writes a decimal
 * checksum of the bytes encoded since the last accepted group and waits for the reply. A line
 * containing OK moves on. Anything else rewinds the reader to the group start and sends the group
 * again after a 5 s pause. An empty block returns CMD_SUCCESS at once, and COMPARE_ERROR is
 * returned once the retries are used up.
 */
using System;
using SyteLix.Math;

namespace SyteLix.Communication.Zentevik
{
    /// <summary>
    /// Class that implements the Zentevik protocol for sending a data block.
    /// </summary>
    public class SendDataCommand : IZentevikCommand
    {
        private byte[] data;
        private int offset;
        private int count;
        private UUCodeReader uucoderReader;
       
        private ISPReturnCode ispReturnCode;

        /// <summary>
        /// Constructor of SendDataCommand
        /// </summary>
        public SendDataCommand()
        {
            // Number of rejected checksums allowed for the whole block; the counter is not reset
            // after an accepted group.
            this.RepeatReceive = 3;
            uucoderReader = new UUCodeReader();
        }

        public ISPReturnCode ReturnCode
        {
            get { return ispReturnCode; }
        }

        #region IZentevikCommand Member

        public uint Address
        {
            get;
            set;
        }

        public int RepeatReceive
        {
            get;
            set;
        }

        public void SetDataBlock(byte[] data, int offset, int count)
        {
            this.data = data;
            this.offset = offset;
            this.count = count;
        }
        public void ProcessCommand(ZentevikProtocolClient client)
        {
            string receivedLine = string.Empty;
            int state = 0;
            int remainingCount = RepeatReceive;
            ispReturnCode = ISPReturnCode.UNKNOWN_ERROR;

            // An empty block sends nothing, not even a checksum.
            if (count == 0)
            {
                ispReturnCode = ISPReturnCode.CMD_SUCCESS;
                return;
            }

            uucoderReader.SetData(data, offset, count);
            int startPosition = uucoderReader.Position;
            int lineCount = 0;
    
            while (true)
            {
                if (state == 0)
                {
                    receivedLine = uucoderReader.ReadLine();
                    
                    if (uucoderReader.Ready)
                    {
                        // Once the reader is Ready, the bytes encoded since the last OK get their
                        // own checksum even if they span fewer than 20 lines; if there are none,
                        // the block is done.
                        int dataCount = uucoderReader.Position - startPosition;
                        if (dataCount == 0)
                        {
                            // The last group was already accepted with its checksum.
                            state = 2;
                        }
                        else
                        {
                            int checksum = uucoderReader.ComputeChecksum(startPosition, dataCount);

                            // send checksum of the remaining lines
                            client.WriteLine(string.Format("{0}", checksum));
                            state = 1;
                        }
                    }
                    else
                    {
                        lineCount++;
                        client.WriteLine(receivedLine);

                        // lineCount keeps counting across groups and is not reset on a rewind, so
                        // checksums go out when the total number of sent lines reaches 20, 40 and
                        // so on.
                        if (lineCount % 20 == 0)
                        {
                            int dataCount = uucoderReader.Position - startPosition;
                            int checksum = uucoderReader.ComputeChecksum(startPosition, dataCount);

                            // send checksum of 20 lines at a time
                            client.WriteLine(string.Format("{0}", checksum));
                            state = 1;
                        }
                    }

                }
                else if (state == 1)
                {
                    receivedLine = client.ReadLine();

                    // Any reply containing OK counts as acceptance; every other line, including an
                    // empty one, is a rejection.
                    if (receivedLine.Contains("OK"))
                    {
                        ispReturnCode = ISPReturnCode.CMD_SUCCESS;
                        if (uucoderReader.Ready)
                        {
                            // success
                            state = 2;
                        }
                        else
                        {
                            startPosition = uucoderReader.Position;

                            state = 0;
                        }
                    }
                    else
                    {
                        ispReturnCode = ISPReturnCode.COMPARE_ERROR;
                        // Rewinding to startPosition makes the next pass re-encode the rejected
                        // group from its first byte.
                        uucoderReader.Position = startPosition;
                        state = 0;
                        remainingCount--;
                        if (remainingCount == 0)
                        {
                            // failure
                            ispReturnCode = ISPReturnCode.COMPARE_ERROR;
                            return;
                        }

                        // Pauses 5 s before the rejected group is sent again.
                        System.Threading.Thread.Sleep(5000);
                    }

                }
                else if (state == 2)
                {
                    return;
                }

                System.Threading.Thread.Sleep(20);
            }

        }

        #endregion
    }
}

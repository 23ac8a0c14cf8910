/*
 * Receives a data block as text lines from a ZentevikProtocolClient and decodes them through a
 * UUCodeWriter into the caller's buffer. Lines come in groups of up to 20. After each group, or
 * when the writer reports Ready, the next line is read as a decimal checksum and compared with the
 * writer's checksum of the bytes decoded since the group started. A match is answered with OK. A
 * mismatch is answered with RESEND, and the writer is rewound so the group is decoded again.
 * SetDataBlock must be called before ProcessCommand.
 */
using System;
using SyteLix.Math;


namespace SyteLix.Communication.Zentevik
{
    public class ReceiveDataCommand : IZentevikCommand
    {
        private byte[] data;
        private int offset;
        private int count;
        private UUCodeWriter uucoderWriter;
        
        private ISPReturnCode ispReturnCode;

        public ReceiveDataCommand ()
        {
            // Number of mismatches allowed; the counter is not reset after a good group, so it
            // bounds the mismatches for the whole block.
            this.RepeatReceive = 3;
            uucoderWriter = new UUCodeWriter();
        }


        public ISPReturnCode ReturnCode
        {
            get { return ispReturnCode; }
        }

        #region IZentevikCommand Member

        public uint Address
        {
            get ;
            set ;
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

            uucoderWriter.SetData(data, offset, count);
            int startPosition = uucoderWriter.Position;
            int lineCount = 0;

            while (true)
            {
                if (state == 0)
                {
                    receivedLine = client.ReadLine();
                    uucoderWriter.WriteLine(receivedLine);

                    lineCount++;

                    if ((lineCount % 20 == 0)
                        || (uucoderWriter.Ready))
                    {
                        state = 1;
                    }
                }
                else if (state == 1)
                {

                    receivedLine = client.ReadLine();

                    int dataCount = uucoderWriter.Position - startPosition;
                    int expectedChecksum = uucoderWriter.ComputeChecksum(startPosition, dataCount);

                    int actualChecksum = 0;
                    // The checksum line must be a decimal integer. Anything else is taken as -1,
                    // which no byte sum matches, so the group is asked for again.
                    try
                    {
                        actualChecksum = Convert.ToInt32(receivedLine);
                    }
                    catch (FormatException)
                    {
                        actualChecksum = -1;
                    }


                    if (expectedChecksum != actualChecksum)
                    {
                        client.WriteLine("RESEND");
                        // Rewinding to the group start makes the resent lines overwrite the
                        // rejected bytes.
                        uucoderWriter.Position = startPosition;
                        remainingCount--;
                        // With RepeatReceive 3 the third mismatch ends the command with
                        // COMPARE_ERROR.
                        if (remainingCount == 0)
                        {
                            ispReturnCode = ISPReturnCode.COMPARE_ERROR;
                            return;
                        }

                        state = 0;
                    }
                    else
                    {
                        client.WriteLine("OK");
                        startPosition = uucoderWriter.Position;
                        state = 0;

                        ispReturnCode = ISPReturnCode.CMD_SUCCESS;
                        if (uucoderWriter.Ready)
                        {
                            // success
                            return;
                        }
                    }
                }

                System.Threading.Thread.Sleep(20);
            }

        }


        #endregion
    }
}

/*
 * Sends a byte payload to a device as a series of CAN messages through a gateway, and reassembles
 * the reply. Each message carries the command number in byte 0, a fragment index in byte 1 and up
 * to six payload bytes after them. Fragments are numbered downward, so index 0 is always the last
 * one. Setting TargetAddress narrows the gateway's filter to one address, and WriteData sends to
 * that same address, so it is set before either transfer.
 */
using System;
using System.Threading;
using SyteLix.Core;

namespace SyteLix.Communication.CCD
{
    public class CCDProtocol
    {
        private IGateway gateway;
        private byte[] receiveBuffer;
        /// <summary>
        /// One message object is reused for every fragment read and sent, so ReadData and WriteData
        /// must not overlap on one instance.
        /// </summary>
        private CANMessage message;
        private ArrayIndexer indexer;
        private int targetAddress;

        public CCDProtocol(IGateway gateway)
        {
            this.gateway = gateway;
            this.message = new CANMessage();
            this.indexer = new ArrayIndexer();

            // Initialisierung
            this.Timeout = 5000;
            // There is one 7-byte slot for each possible one-byte fragment index (0–255): slot
            // byte 0 holds the payload length and bytes 1–6 hold the payload.
            this.receiveBuffer = new byte[256 * 7];
            this.CommandNumber = 40;
        }

        /// <summary>
        /// Writes the same value to the filter's min and max address, so only messages for this
        /// address pass the shared gateway filter.
        /// </summary>
        public int TargetAddress 
        {
            get
            {
                return this.targetAddress;
            }
            set
            {
                this.targetAddress = value;
                this.gateway.Filter.MinTargetAddress = value;
                this.gateway.Filter.MaxTargetAddress = value;
            }
        }

        public int Timeout 
        { 
            get; 
            set; 
        }

        public int CommandNumber 
        { 
            get; 
            set; 
        }


        /// <summary>
        /// Collects fragments until fragment 0 arrives or Timeout milliseconds pass, then copies
        /// them into data with the highest index first.
        /// </summary>
        public int ReadData(byte[] data, int offset, int count)
        {
            int tickCount = Environment.TickCount;

            int numBlocks = 0;
            int sourceSize = 0;

            // puffer vorher löschen
            for (int i = 0; i < this.receiveBuffer.Length; i++)
            {
                // The buffer is cleared so that length bytes left over from an earlier reply are
                // not read as received fragments.
                this.receiveBuffer[i] = 0x00;
            }

            while ((Environment.TickCount - tickCount) < this.Timeout)
            {
                if (this.gateway.ReadCANMessage(this.message) == true)
                {
                    // Only device replies that carry both header bytes and the current
                    // CommandNumber are used.
                    if (this.message.Direction != CANDirection.SlaveToMaster ||
                        this.message.Data.Length < 2 ||
                        this.message.Length < 2 ||
                        this.message.Data[0] != this.CommandNumber) 
                    {
                        continue;
                    }

                    int blockSize = System.Math.Min(this.message.Length - 2, System.Math.Min(6, this.message.Data.Length - 2));

                    // numBlocks ends up as the highest index seen, which is the first fragment of
                    // the reply.
                    if (this.message.Data[1] > numBlocks)
                    {
                        numBlocks = this.message.Data[1];
                    }
                    // Block[3]
                    // [0]  ... [6]
                    // [7]  ... [13]
                    // [14] ... [20]

                    Array.Copy(this.message.Data, 2, this.receiveBuffer, this.message.Data[1] * 7 + 1, blockSize);
                    this.receiveBuffer[this.message.Data[1] * 7] = (byte)blockSize;

                    // block 0 erhalten -> Telegram vollständig empfangen
                    if (this.message.Data[1] == 0x00)
                    {
                        // Fragment 0 is sent last, so receiving it ends collection even if time
                        // remains.
                        break;
                    }
                }
                else
                {
                    Thread.Sleep(10);
                }
            }

            int bytesRead = 0;
            for (int i = 0; i <= numBlocks; i++)
            {
                // Slots are read from numBlocks down to 0 and placed six bytes apart. Example: a
                // 14-byte reply arrives as fragments 2, 1 and 0 holding 6, 6 and 2 bytes; they
                // land at offset, offset+6 and offset+12, and 14 is returned.
                sourceSize = System.Math.Min((int)this.receiveBuffer[(numBlocks - i) * 7], 6);
                int destinationIndex = offset + i * 6;
                // Copying stops at the first slot that would run past data or past offset+count.
                if (destinationIndex < 0 || destinationIndex + sourceSize > System.Math.Min(data.Length, offset + count))
                {
                    break;
                }
                bytesRead += sourceSize;
                Array.Copy(this.receiveBuffer, (numBlocks - i) * 7 + 1, data, destinationIndex, sourceSize);
            }
                
            // Returns 0 if nothing matching arrived in time, because slot 0 keeps its cleared
            // length of 0.
            return bytesRead;
            
        }

        /// <summary>
        /// Splits count bytes from offset into fragments of up to six bytes, numbered from
        /// BlockCount−1 down to 0, and sends one message per fragment.
        /// </summary>
        public void WriteData(byte[] data, int offset, int count)
        {
            this.indexer.Init(offset, count, 6);

            // Erstes Byte steht für CommandNumber
            this.message.Data[0] = (byte)this.CommandNumber;
            // The header fields are set once; only the index, payload and Length (payload plus the
            // two header bytes) change per fragment.
            this.message.Address = this.targetAddress;
            this.message.Direction = CANDirection.MasterToSlave; // Kommando an Gerät
            this.message.Priority = CANPriority.High;

            for (int fragment = this.indexer.BlockCount - 1; this.indexer.Size != 0; fragment--)
            {
                this.message.Data[1] = (byte)fragment;
                Array.Copy(data, this.indexer.Index, this.message.Data, 2, this.indexer.Size);

                this.message.Length = this.indexer.Size + 2;

                this.gateway.WriteCANMessage(this.message);

                this.indexer.Next();
            }
        }

    }
}

/*
 * Builds and reads the record format MCNetProtocolClient sends over CAN. Outgoing data is cut into
 * 9-byte records in a 5500-byte stream: a header byte with a 5-bit sequence number and flag bits,
 * up to seven payload bytes, and the CAN length, which is payload plus one. The same stream
 * collects incoming records, and CopyBufferToData joins them back into contiguous bytes. The
 * 9-byte register is scratch space shared by all these methods, so CompareWithLastMessage checks
 * against whichever record was handled last. Timers compare Environment.TickCount with stored
 * start values.
 */
using System;
using System.IO;
using SyteLix.Core;

namespace SyteLix.Communication.MCNet
{
    internal class StaticProtocolFunctions
    {
        /// <summary>
        /// At seven payload bytes per record, a full 4096-byte request needs 586 records, which is
        /// 5274 of these 5500 bytes.
        /// </summary>
        private Byte[] sendBuffer;
        private MemoryStream sendBufferStream;
        /// <summary>
        /// The caller's array itself, set by SetData; CreateSendMessage reads from it and
        /// CopyBufferToData writes into it.
        /// </summary>
        private Byte[] data;
        /// <summary>
        /// Both counters wrap at 32 (MAX_CAN_MESSAGE_IN_BUFFER + 1), which fits the 5-bit header
        /// field. sendSequenceNumber is the number after the last record handed out;
        /// receiveSequenceNumber is the next number expected.
        /// </summary>
        private int sendSequenceNumber;
        private int receiveSequenceNumber;
        private int startAcknowledgeTimer;
        private int startReceiveTimer;
        /// <summary>
        /// One record: header, seven payload bytes, and the CAN length at index 8.
        /// </summary>
        private Byte[] register;
        /// <summary>
        /// Set by every CopyToBuffer call and read through IsReceiveSequenceNumberIsOk.
        /// </summary>
        private bool receiveSequenceNumberIsOK;
        private ArrayIndexer indexer;

        public StaticProtocolFunctions()
        {
            BufferSize = MCNetSettings.MAX_CAN_MESSAGE_IN_BUFFER;
            receiveSequenceNumber = 0;
            sendBuffer = new Byte[5500];
            sendBufferStream = new MemoryStream(sendBuffer);
            register = new Byte[9];
            indexer = new ArrayIndexer();
        }

        public int TargetAddress { get; set; }

        public int BufferSize { get; set; }

        public int TimerAcknowledge { get; set; }

        public int TimerReceive { get; set; }

        public void ResetSequenceNumber()
        {
            sendSequenceNumber = 0;
            receiveSequenceNumber = 0;
        }

        public void ResetAcknowledgeTimeout()
        {
            startAcknowledgeTimer = Environment.TickCount;
        }

        public Boolean IsAcknowledgeTimeout()
        {
            int tickCount = Environment.TickCount;
            // The comparison is strictly greater, so the timeout is reported once more than
            // TimerAcknowledge ms have passed since ResetAcknowledgeTimeout.
            if (tickCount - startAcknowledgeTimer > TimerAcknowledge)
            {
                return true;
            }
            return false;
        }

        public void ResetReceiveTimeout()
        {
            startReceiveTimer = Environment.TickCount;
        }

        public Boolean IsReceiveTimeout()
        {
            int tickCount = Environment.TickCount;
            if (tickCount - startReceiveTimer > TimerReceive)
            {
                return true;
            }
            return false;
        }

        public Boolean IsConnectionAcknowledgeMessage(CANMessage message)
        {
            // A connection acknowledge has both top bits of byte 0 set, carries the buffer size in
            // the low 5 bits of byte 1, and is exactly two bytes long.
            int bufferSize = message.Data[1] & 0x1F;
            if ((message.Data[0] & 0xC0) == 0xC0 &&
                bufferSize == BufferSize &&
                message.Length == 2)
            {
                return true;
            }
            return false;
        }

        public Boolean IsServerConnected(CANMessage message)
        {
            if ((message.Data[0] & 0x01) > 0)
            {
                return true;
            }
            return false;
        }

        public Boolean IsAcknowledgeRequestMessage(CANMessage message)
        {
            // Bit 6 (0x40) set means no acknowledge is wanted, so a clear bit counts as a request.
            if ((message.Data[0] & 0x40) == 0)
            {
                return true;
            }
            return false;
        }

        public Boolean IsEndOfMessage(CANMessage message)
        {
            // End of message needs bit 5 set and bit 7 clear; an acknowledge such as 0xA3 has both
            // bits set and so does not count.
            if ((message.Data[0] & 0x80) == 0 &&
                (message.Data[0] & 0x20) == 0x20)
            {
                return true;
            }
            return false;
        }

        public void SetData(Byte[] data, Int32 offset, Int32 count)
        {
            this.data = data;
            // Rewinds the record stream so the next CreateSendMessage or CopyToBuffer starts at 0,
            // and sets up the indexer over count bytes from offset with a chunk length of 7.
            sendBufferStream.Position = 0;
            indexer.Init(offset, count, MCNetSettings.CAN_MESSAGE_USER_DATA);
        }

        public void CreateConnectionSetupMessage(CANMessage message)
        {
            message.Direction = CANDirection.MasterToSlave;
            message.Address = TargetAddress;
            message.Priority = 3;
            message.Data[0] = 0xC0;
            message.Data[1] = (byte)(BufferSize & 0x1F);
            message.Length = 2;
        }

        public void CreateSendMessage()
        {
            // Numbering starts at the current sendSequenceNumber so the headers match the count
            // GetNextMessage keeps as records go out.
            int sendSequenceNumberMax = MCNetSettings.MAX_CAN_MESSAGE_IN_BUFFER + 1;

            int sequenceCounter = sendSequenceNumber;
            int counter = 0;
            sendBufferStream.Position = 0;
            while (true)
            {
                // prüfe, ob noch Nutzdaten für eine CAN-Message enthalten sind. Solange die ArrayIndex-Size == 0 ist, gibt es nichts mehr zu bearbeiten.
                if (indexer.Size == 0) break;

                // kopiere die Nutzdaten hinter das-HeaderByte (register[0]). Nutze die von ArrayIndex geforderte Startposition Index und Länge Size in den Quelldaten.
                Array.Copy(data, indexer.Index, register, 1, indexer.Size);
                // The CAN length is the payload plus the header byte; 7 payload bytes give 8.
                register[8] = (byte)(indexer.Size+1);
                


                counter++;

                // Advancing before the header is chosen shows whether this chunk was the last one.
                indexer.Next();

                if (indexer.Size == 0)
                {
                    // The last record gets the end-of-message bit 0x20 and leaves bit 6 clear, so
                    // it always requests an acknowledge.
                    register[0] = 0x00;
                    register[0] = (byte)(register[0] | (byte)sequenceCounter & 0x1F);

                    // letzte Message soll bestätigt werden
                    // jetzt ist aber bekannt, dass dies die letzte zu schreibende message ist. Somit kann das EOM (bit 5) gesetzt werden. 
                    register[0] = (byte)(register[0] | 0x20);

                    sendBufferStream.Write(register, 0, 9);
                    break;
                }

                // Example with BufferSize 3 and eight chunks from sequence 0: the headers are
                // 0x40, 0x41, 0x02, 0x43, 0x44, 0x05, 0x46, 0x27, so records 2, 5 and the last
                // request acknowledges.
                if (counter % BufferSize == 0)
                {
                    register[0] = 0x00;
                    register[0] = (byte)(register[0] | (byte)sequenceCounter & 0x1F);

                    // jede BufferSize-ste Message soll bestätigt werden

                    sendBufferStream.Write(register, 0, 9);
                }
                else
                {
                    register[0] = 0x00;
                    register[0] = (byte)(register[0] | (byte)sequenceCounter & 0x1F);
                    register[0] = (byte)(register[0] | 0x40); // Bit 6 gesetzt: keine Bestätigung angefordert
                    sendBufferStream.Write(register, 0, 9);
                }
                sequenceCounter = (sequenceCounter + 1) % sendSequenceNumberMax;
            }
            // Rewound so GetNextMessage starts at the first record.
            sendBufferStream.Position = 0;
        }

        /// <summary>
        /// Writes each 9-byte record as one line of hex bytes, then restores the stream position.
        /// Reading stops after the first read shorter than 9 bytes, so the dump covers all 5500
        /// bytes of the buffer, ending in a 1-byte line.
        /// </summary>
        public void SaveMessageBuffer(StreamWriter writer)
        {
            long position = sendBufferStream.Position;
            sendBufferStream.Position = 0;
            int bytesRead;
            do
            {
                bytesRead = sendBufferStream.Read(register, 0, 9);
                for (int i = 0; i < bytesRead; i++)
                {
                    writer.Write("{0:X2} ", register[i]);
                }
                writer.WriteLine();
            } while (bytesRead >= 9);
            sendBufferStream.Position = position;
        }

        /// <summary>
        /// Returns 2 for anything but a one-byte message with the 0xA0 bits set. Returns 0 when its
        /// number equals sendSequenceNumber, which is the number after the last record sent.
        /// Otherwise it rewinds through SetPosition and returns 1. Example: after records 0 to 2,
        /// 0xA3 gives 0 and 0xA1 rewinds to record 1.
        /// </summary>
        public int AnalyseAcknowledgeMessage(CANMessage message)
        {
            int sequenceNumber = message.Data[0] & 0x1F;
            if ((message.Data[0] & 0xA0) != 0xA0 || message.Length != 1)
            {
                return 2;
            }
            if (sequenceNumber == sendSequenceNumber)
            {
                return 0;
            }
            SetPosition(sequenceNumber);
            return 1;
        }

        public void GetNextMessage(CANMessage message)
        {
            // Reads the record at the current stream position, which SetPosition may have moved
            // back.
            sendBufferStream.Read(register, 0, 9);

            message.Direction = CANDirection.MasterToSlave;
            message.Address = TargetAddress;
            message.Priority = 3;
            message.Data[0] = register[0];
            message.Data[1] = register[1];
            message.Data[2] = register[2];
            message.Data[3] = register[3];
            message.Data[4] = register[4];
            message.Data[5] = register[5];
            message.Data[6] = register[6];
            message.Data[7] = register[7];
            message.Length = register[8];

            // Counts apart from the header, yet matches it, because CreateSendMessage numbered the
            // records starting from this same value.
            sendSequenceNumber = (sendSequenceNumber + 1) % (MCNetSettings.MAX_CAN_MESSAGE_IN_BUFFER + 1);
        }

        public void CopyToBuffer(CANMessage message)
        {
            // Only the expected number is added to the stream and advances receiveSequenceNumber.
            // A mismatch is dropped, sets the flag to false, and leaves register holding the last
            // stored record.
            int sequenceNumber = message.Data[0] & 0x1F;
            if (sequenceNumber == receiveSequenceNumber)
            {
                register[0] = message.Data[0];
                register[1] = message.Data[1];
                register[2] = message.Data[2];
                register[3] = message.Data[3];
                register[4] = message.Data[4];
                register[5] = message.Data[5];
                register[6] = message.Data[6];
                register[7] = message.Data[7];
                register[8] = (byte)message.Length;
                sendBufferStream.Write(register, 0, 9);
                receiveSequenceNumber = (receiveSequenceNumber + 1) % (MCNetSettings.MAX_CAN_MESSAGE_IN_BUFFER + 1);
                receiveSequenceNumberIsOK = true;
            }
            else
            {
                receiveSequenceNumberIsOK = false;
            }
        }

        public void CreateAcknowledgeMessage(CANMessage message)
        {
            message.Direction = CANDirection.MasterToSlave;
            message.Address = TargetAddress;
            message.Priority = 3;
            message.Data[0] = 0xE0;
            // 0xE0 includes the 0xA0 bits that AnalyseAcknowledgeMessage requires, and the low 5
            // bits carry the next expected number.
            message.Data[0] = (byte)(message.Data[0] | receiveSequenceNumber);
            message.Length = 1;
        }

        /// <summary>
        /// Compares all eight data bytes and the length with register, that is, with the record
        /// stored or read last.
        /// </summary>
        public Boolean CompareWithLastMessage(CANMessage message)
        {
            for (int i = 0; i < 8; i++)
            {
                if (message.Data[i] != register[i])
                {
                    return false;
                }
            }
            if (message.Length != register[8])
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads records from position 0 and appends Length minus 1 payload bytes from each, up to
        /// the first header with bit 5 set, and returns the total. Example: records of length 8, 8
        /// and 4 give 7 + 7 + 3 = 17 bytes.
        /// </summary>
        public int CopyBufferToData()
        {
            sendBufferStream.Position = 0;
            int counter = 0;
            do
            {
                sendBufferStream.Read(register, 0, 9);
                // die Nutzdaten stehen hinter dem Header-Byte und werden ohne Header fortlaufend in die Daten kopiert
                Array.Copy(register, 1, data, counter, register[8]-1);  
                counter = counter + register[8] - 1; // Ausgleich des Headerbytes
            } while ((register[0] & 0x20) <= 0);
            // wenn alle Nutzdaten (Datenblöcke mit Nutzdaten) geschrieben sind soll EOM gesetzt sein.
            return counter;
        }

        public Boolean IsReceiveSequenceNumberIsOk()
        {
            return receiveSequenceNumberIsOK;
        }

        /// <summary>
        /// Steps back one 9-byte record at a time, starting with the record before the current
        /// position, until a header has the wanted number. It then places the stream at that record
        /// and takes its number as sendSequenceNumber. If it passes the start of the stream first,
        /// it restores the position and returns false.
        /// </summary>
        private Boolean SetPosition(int sequenceCounter)
        {
            long startPosition = sendBufferStream.Position;
            long savePosition = startPosition;
            int messageSize = 9;

            int actualSequenceNumber;
            do
            {
                savePosition = savePosition - messageSize;
                if (savePosition < 0)
                {
                    sendBufferStream.Position = startPosition;
                    return false;
                }
                sendBufferStream.Position = savePosition;
                sendBufferStream.Read(register, 0, messageSize);
                actualSequenceNumber = register[0] & 0x1F;
            } while (actualSequenceNumber != sequenceCounter);
            sendBufferStream.Position = savePosition;
            sendSequenceNumber = actualSequenceNumber;
            return true;
        }
    }
}

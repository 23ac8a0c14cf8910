/*
 * Builds and parses the frames of one block-transfer step with command value 0x0002, in two
 * directions chosen by Type. For SEND, Create puts the block number and the caller's data into the
 * outgoing frame, LZO-compressed when that makes it shorter, and Parse reads back the acknowledged
 * block number. For RECEIVE, Create asks for a block by number, and Parse unpacks the returned
 * payload, compressed or not, into the caller's buffer. SetData must be called first in both
 * directions, because it names the buffer that Create reads from and Parse writes into. The
 * compressor and its scratch buffer are created once per object and reused by every call.
 */
namespace SyteLix.Communication.MCNet.BL32
{
    using System;

    using SyteLix.Math;

    /// <summary>
    /// Sende Daten an den Prozessor bzw. empfange Daten vom Prozessor.
    /// 
    /// Senden an den Prozessor:
    /// 
    /// <Tabelle border="1" width="100%" align="center">
    ///     <listheader>
    ///         <term>Name</term>
    ///         <description>Start</description>
    ///         <description>Beschreibung</description>
    ///     </listheader>
    ///     <item>
    ///         <term>KommandoWert</term>
    ///         <description>0x0000 0000</description>
    ///         <description>0x0002</description>
    ///     </item>
    ///     <item>
    ///         <term>Compress</term>
    ///         <description>0x0000 0002</description>
    ///         <description>0x00: Nicht Komprimiert; 0x01: Komprimierte Daten</description>
    ///     </item>
    ///     <item>
    ///         <term>Block Nummer</term>
    ///         <description>0x0000 0003</description>
    ///         <description>Big Endian, Byte 0x0000 0003 ist Most Significant Byte. Byte 0x0000 0006 ist Least Significant Byte. </description>
    ///     </item>
    ///     <item>
    ///         <term>Daten </term>
    ///         <description>Nach dem Header</description>
    ///         <description>Daten die an den Prozessor geschickt werden</description>
    ///     </item>
    /// </Tabelle>
    /// 
    /// Anfrage beim Empfangen:
    /// 
    /// <Tabelle border="1" width="100%" align="center">
    ///     <listheader>
    ///         <term>Name</term>
    ///         <description>Start</description>
    ///         <description>Beschreibung</description>
    ///     </listheader>
    ///     <item>
    ///         <term>KommandoWert</term>
    ///         <description>0x0000 0000</description>
    ///         <description>0x0002</description>
    ///     </item>
    ///     <item>
    ///         <term>Block Nummer</term>
    ///         <description>0x0000 0002</description>
    ///         <description>Big Endian, Byte 0x0000 0002 ist Most Significant Byte. Byte 0x0000 0005 ist Least Significant Byte. </description>
    ///     </item>
    /// </Tabelle>
    /// 
    /// Daten vom Prozessor:
    /// 
    /// <Tabelle border="1" width="100%" align="center">
    ///     <listheader>
    ///         <term>Name</term>
    ///         <description>Start</description>
    ///         <description>Beschreibung</description>
    ///     </listheader>
    ///     <item>
    ///         <term>KommandoWert</term>
    ///         <description>0x0000 0000</description>
    ///         <description>0x0002</description>
    ///     </item>
    ///     <item>
    ///         <term>Gültigkeit Antwort</term>
    ///         <description>0x0000 0002</description>
    ///         <description>0x00: Nicht OK; 0x01: Ok.</description>
    ///     </item>
    ///     <item>
    ///         <term>Compress</term>
    ///         <description>0x0000 0003</description>
    ///         <description>0x00: Nicht Komprimiert; 0x01: Komprimierte Daten</description>
    ///     </item>
    ///     <item>
    ///         <term>Block Nummer</term>
    ///         <description>0x0000 0004</description>
    ///         <description>Big Endian, Byte 0x0000 0004 ist Most Significant Byte. Byte 0x0000 0007 ist Least Significant Byte. </description>
    ///     </item>
    ///     <item>
    ///         <term>Daten </term>
    ///         <description>Nach dem Header</description>
    ///         <description>Daten die vom Prozessor kommen</description>
    ///     </item>
    /// </Tabelle>
    /// </summary>
    public class TransferDataCommand : IInstructionSet
    {
        /// <summary>
        /// Selects the frame layout for both Create and Parse, so it must hold the same value when
        /// the request is built and when its answer is parsed.
        /// </summary>
        public enum TransferDataType
        {
            SEND,
            RECEIVE
        }

        private MCNetCommandStatus errorCode;
        /// <summary>
        /// Set by the caller before Create and overwritten by Parse with the block number echoed in
        /// the answer. After a successful Parse it holds the processor's number, which need not
        /// equal the requested one.
        /// </summary>
        private uint blockNumber;

        /// <summary>
        /// Set by SetData and held by reference, not copied. In SEND it is the payload source; in
        /// RECEIVE it is the destination at transOffset. In RECEIVE transCount is not consulted, so
        /// the amount written depends only on the received frame.
        /// </summary>
        private byte[] transData;
        private int transOffset, transCount;
        private int answerLength;

        private bool compress;
        private TransferDataType type;

        private LZOCompress compressLib;
     
        /// <summary>
        /// Scratch output for compression, sized at twice the maximum buffer so that input which
        /// does not shrink still fits.
        /// </summary>
        private byte[] compressData;

        private CRCChecksum crc;

        public TransferDataCommand()
        {
            compressLib = new LZOCompress();
            // Init runs once here, and this same instance then serves every Compress and
            // DecompressSafe call of this object.
            compressLib.Init();

            compressData = new byte[MCNetSettings.MAX_BUFFER_SIZE * 2];

            // CRC-32, Polynom 0x04C11DB7.
            crc = new CRCChecksum();
            crc.CRCMethod = CRCChecksum.Method.TABLE_FAST;
            crc.Order = 32;
            crc.Polynom = 0x04C11DB7;
            crc.InitValue = 0xFFFFFFFF;
            crc.Direct = true;
            crc.RefIn = true;
            crc.RefOut = true;
            crc.XORValue = 0x0000000;
        }

        #region Implementierung von IInstructionSet

        public MCNetCommandStatus Status
        {
            get
            {
                return errorCode;
            }
        }

        public int AnswerLength
        {
            get
            {
                return answerLength;
            }
        }

        #endregion

        public uint BlockNumber
        {
            get
            {
                return blockNumber;
            }
            set
            {
                blockNumber = value;
            }
        }

        public TransferDataType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        public bool Compress
        {
            get
            {
                return compress;
            }
            set
            {
                compress = value;
            }
        }

        /// <summary>
        /// Must be called before Create in SEND and before Parse in RECEIVE. The array must stay
        /// untouched until that call returns, because only its reference is kept.
        /// </summary>
        public void SetData(byte[] data, int offset, int count)
        {
            transData = data;
            transOffset = offset;
            transCount = count;
        }

        #region Implementierung von IInstructionSet

        public int Create(byte[] data)
        {
            // A SEND frame holds the command bytes, the compress flag at byte 2 and the block
            // number at bytes 3 to 6, followed by the payload at the constant header length. The
            // flag is written last, once it is known whether compression paid off.
            if (type == TransferDataType.SEND)
            {
                data[0] = 0x00;
                data[1] = 0x02;

                data[3] = (byte)((blockNumber & 0xFF000000) >> 24);
                data[4] = (byte)((blockNumber & 0x00FF0000) >> 16);
                data[5] = (byte)((blockNumber & 0x0000FF00) >> 8);
                data[6] = (byte)(blockNumber & 0x000000FF);


                if (compress)
                {
                    LZOCompress.LZOReturnCode lzo = compressLib.Compress(transData, transOffset, compressData, 0, transCount);

                    if (lzo == LZOCompress.LZOReturnCode.OK)
                    {
                        // Compressed output is used only when it is strictly shorter than the
                        // input. For example, 1024 bytes that compress to 300 go out with flag
                        // 0x01 and a returned length of 300 plus the header. If they compress to
                        // 1100, or to exactly 1024, the raw 1024 bytes are sent with flag 0x00.
                        if (compressLib.ReturnLength >= transCount)
                        {
                            data[2] = 0x00;
                            Array.Copy(transData, transOffset, data, MCNetSettings.TRANSFER_DATA_DOWNLOAD_REQUEST_COMMAND_HEADER_LENGTH, transCount);
                        }
                        else
                        {
                            data[2] = 0x01;
                            Array.Copy(compressData, 0, data, MCNetSettings.TRANSFER_DATA_DOWNLOAD_REQUEST_COMMAND_HEADER_LENGTH, compressLib.ReturnLength);

                            return (int)compressLib.ReturnLength + MCNetSettings.TRANSFER_DATA_DOWNLOAD_REQUEST_COMMAND_HEADER_LENGTH;
                        }
                    }
                    else
                    {
                        // A failed compression is not reported as an error; the block simply goes
                        // out uncompressed.
                        data[2] = 0x00;
                        Array.Copy(transData, transOffset, data, MCNetSettings.TRANSFER_DATA_DOWNLOAD_REQUEST_COMMAND_HEADER_LENGTH, transCount);
                    }
                }
                else
                {
                    data[2] = 0x00;
                    Array.Copy(transData, transOffset, data, MCNetSettings.TRANSFER_DATA_DOWNLOAD_REQUEST_COMMAND_HEADER_LENGTH, transCount);
                }

                // Every uncompressed path ends here, so the returned length is the raw count plus
                // the header.
                return transCount + MCNetSettings.TRANSFER_DATA_DOWNLOAD_REQUEST_COMMAND_HEADER_LENGTH;
            }
            else
            {
                // The RECEIVE request has no compress byte, so the block number starts at byte 2
                // and the frame is always six bytes long.
                data[0] = 0x00;
                data[1] = 0x02;


                data[2] = (byte)((blockNumber & 0xFF000000) >> 24);
                data[3] = (byte)((blockNumber & 0x00FF0000) >> 16);
                data[4] = (byte)((blockNumber & 0x0000FF00) >> 8);
                data[5] = (byte)(blockNumber & 0x000000FF);

                return 6;
            }
        }

        public void Parse(byte[] data, int count)
        {
            // Reset first so that every early return below leaves AnswerLength at zero.
            answerLength = 0;

            if ((data[0] != 0x00) || (data[1] != 0x02))
            {
                errorCode = MCNetCommandStatus.NOT_CORRECT_COMMAND;
                return;
            }

            // A zero in byte 2 means the processor refused; byte 3 then carries its status code,
            // which is cast directly to the enum.
            if (data[2] == 0x00)
            {
                errorCode = (MCNetCommandStatus)data[3];
                return;
            }

            if (type == TransferDataType.SEND)
            {
                // In the SEND acknowledgment the block number sits at bytes 3 to 6, big-endian;
                // for example, 00 00 01 2C gives 300.
                blockNumber = data[3];
                blockNumber <<= 8;
                blockNumber |= data[4];
                blockNumber <<= 8;
                blockNumber |= data[5];
                blockNumber <<= 8;
                blockNumber |= data[6];

                answerLength = count;
                errorCode = MCNetCommandStatus.OK;
                return;
            }
            else
            {
                if (type == TransferDataType.RECEIVE)
                {
                    // In a RECEIVE answer byte 3 is the compress flag, so the block number moves
                    // one byte further, to bytes 4 to 7.
                    blockNumber = data[4];
                    blockNumber <<= 8;
                    blockNumber |= data[5];
                    blockNumber <<= 8;
                    blockNumber |= data[6];
                    blockNumber <<= 8;
                    blockNumber |= data[7];


                    // A frame no longer than the header carries no payload and is rejected before
                    // anything is written to transData.
                    if(count <= MCNetSettings.TRANSFER_DATA_UPLOAD_ANSWER_COMMAND_HEADER_LENGTH)
                    {
                        errorCode = MCNetCommandStatus.INVALID_LENGTH_BYTE;
                        return;
                    }

                    if (data[3] == 0x01)
                    {
                        // Decompresses count minus header bytes, taken from just after the header,
                        // into transData at transOffset.
                        LZOCompress.LZOReturnCode r = compressLib.DecompressSafe(
                            data,
                            MCNetSettings.TRANSFER_DATA_UPLOAD_ANSWER_COMMAND_HEADER_LENGTH,
                            transData,
                            transOffset,
                            count - MCNetSettings.TRANSFER_DATA_UPLOAD_ANSWER_COMMAND_HEADER_LENGTH
                            );

                        if (r != LZOCompress.LZOReturnCode.OK)
                        {
                            answerLength = 0;
                            errorCode = MCNetCommandStatus.COMPRESS_ERROR;
                            return;
                        }

                        // Counts the header plus the decompressed bytes rather than the received
                        // count, so in both branches AnswerLength equals the header plus the
                        // payload bytes placed in transData. For example, 200 compressed bytes
                        // that expand to 1024 give the header plus 1024.
                        answerLength = (MCNetSettings.TRANSFER_DATA_UPLOAD_ANSWER_COMMAND_HEADER_LENGTH + (int)compressLib.ReturnLength);

                        errorCode = MCNetCommandStatus.OK;

                        return;
                    }
                    else
                        if (data[3] == 0x00)
                        {
                            Array.Copy(
                                    data,
                                    MCNetSettings.TRANSFER_DATA_UPLOAD_ANSWER_COMMAND_HEADER_LENGTH,
                                    transData,
                                    transOffset,
                                    count - MCNetSettings.TRANSFER_DATA_UPLOAD_ANSWER_COMMAND_HEADER_LENGTH);

                            answerLength = count;

                            errorCode = MCNetCommandStatus.OK;

                            return;
                        }
                }
            }

            // Reached only when, in RECEIVE, the compress byte is neither 0x00 nor 0x01, or when
            // Type holds neither enum value.
            answerLength = 0;
            errorCode = MCNetCommandStatus.NOT_CORRECT_COMMAND;
        }

        #endregion
    }
}

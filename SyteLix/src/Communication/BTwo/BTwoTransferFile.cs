/*
 * Writes the memory areas of a binary image to a device through a BTwoClient, in chunks of at most
 * 4096 bytes. For each chunk, WriteMemory sends a set-address command and then a write-flash
 * command, and stops at the first reply that is neither SUCCESS nor a positive acknowledge; that
 * status is kept for the Status property. Flash places each area at its own start address and
 * reports progress, while WriteFileToMemory writes all areas back to back from one given address.
 * File must be set before either call.
 */
using System;
using System.IO;
using SyteLix.File;
using SyteLix.File.IntelHexFile;
using SyteLix.Collections;
using NLog;

namespace SyteLix.Communication.BTwo
{
    public class BTwoTransferFile
    {
        SyteLix.Core.ArrayIndexer arrayIndexer;
        BTwoClient client;
        byte[] buffer;
        BTwoCommandStatus status;

        /// <summary>
        /// Receives progress in percent during Flash; it may be left null.
        /// </summary>
        public Action<int> ProgressTransferFile;

        public BTwoTransferFile(BTwoClient client)
        {
            this.client = client;

            arrayIndexer = new Core.ArrayIndexer();
            // The buffer length is the chunk limit handed to the indexer, so no single write
            // exceeds 4096 bytes.
            buffer = new byte[4096];
            // Passed to every WriteFlashCommand; 124 is the default.
            BlockSize = 124;
        }

        public BTwoCommandStatus Status
        {
            get
            {
                return status;
            }
        }

        public BinMemoryFile File
        {
            get;
            set;
        }

        public int BlockSize
        {
            get;
            set;
        }

        public bool Flash()
        {
            status = BTwoCommandStatus.NONE;

            uint startAddress;
            bool successFlag;

            Logger logger = LogManager.GetLogger("SyteLix.Communication.BTwo");

            var enu = File.GetEnumerator();
            // Percent per byte across the whole file; for example, an 8192-byte file gives about
            // 0.0122, so each full 4096-byte chunk adds 50.
            double stepsPerRead = 100.0 / File.Size();
            double progressValue = 0.0;

            if (ProgressTransferFile != null)
                ProgressTransferFile((int)progressValue);
            

            while (enu.MoveNext())
            {
                MemoryDataArea readElement = enu.Current;
            
                // The indexer walks the area in chunks no larger than the buffer; its Size is the
                // length of the current chunk and drops to 0 once the area is exhausted.
                arrayIndexer.Init(0, (int)readElement.Size, buffer.Length);

                readElement.Seek(0, SeekOrigin.Begin);

                startAddress = readElement.StartAddress;

                logger.Trace("Sektion: {0}", readElement.AreaNumber);
                logger.Trace("Sektionstartadresse: 0x{0:X}", readElement.StartAddress);
                logger.Trace("Length: {0}", readElement.Size);

                while (arrayIndexer.Size != 0)
                {
                    var bytesRead = readElement.Read(buffer, 0, arrayIndexer.Size);

                    logger.Trace("Flashadresse: 0x{0:X}", startAddress);

                    successFlag = WriteMemory(buffer, 0, bytesRead, startAddress);

                    if (!successFlag)
                        return false;

                    // Advances by the bytes actually read, so the next chunk lands directly after
                    // this one.
                    startAddress += (uint)bytesRead;

                    arrayIndexer.Next();

                    progressValue += (bytesRead * stepsPerRead);
                    if (ProgressTransferFile != null)
                        ProgressTransferFile((int)progressValue);
                }
            }

            // The final 100 covers the fractions lost when the intermediate values were truncated
            // to int.
            if (ProgressTransferFile != null)
                ProgressTransferFile(100);

            return true;
        }

        /// <summary>
        /// Ignores each area's StartAddress: all areas are written one after another from
        /// startAddress.
        /// </summary>
        public bool WriteFileToMemory(uint startAddress)
        {
            status = BTwoCommandStatus.NONE;

            uint flashAddress = startAddress;
            
            var enu = File.GetEnumerator();

            while (enu.MoveNext())
            {
                MemoryDataArea readElement = enu.Current;

                arrayIndexer.Init(0, (int)readElement.Size, buffer.Length);

                readElement.Seek(0, System.IO.SeekOrigin.Begin);

                while (arrayIndexer.Size != 0)
                {
                    readElement.Read(buffer, 0, arrayIndexer.Size);

                    if (WriteMemory(buffer, 0, arrayIndexer.Size, flashAddress) == false)
                        return false;

                    flashAddress += (uint)arrayIndexer.Size;

                    arrayIndexer.Next();
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true only when both commands succeed; on success the status field keeps the NONE
        /// value set by the caller.
        /// </summary>
        private bool WriteMemory(byte[] data, int offset, int count, uint startAddress)
        {
            FUSetAddressCommand cmd = new FUSetAddressCommand();
            cmd.Address = startAddress;
            client.ProcessCommand(cmd);

            if (cmd.Status != BTwoCommandStatus.SUCCESS && cmd.Status != BTwoCommandStatus.POSITIVE_ACKNOWLEDGE)
            {
                status = cmd.Status;
                return false;
            }

            WriteFlashCommand writeCmd = new WriteFlashCommand();
            writeCmd.BlockSize = BlockSize;
            writeCmd.SetSendData(data, offset, count);
            client.ProcessCommand(writeCmd);

            if (writeCmd.Status != BTwoCommandStatus.SUCCESS && writeCmd.Status != BTwoCommandStatus.POSITIVE_ACKNOWLEDGE)
            {
                status = writeCmd.Status;
                return false;
            }

            return true;
        }
    }
}

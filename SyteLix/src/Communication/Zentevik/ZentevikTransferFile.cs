/*
 * Moves memory images between the PC and a device through Zentevik commands, each sent by
 * ZentevikProtocolClient and judged by its ReturnCode. Writes go through a free RAM block on the
 * device: data is written to RAM in bufferSize chunks, and Flash prepares the sector and copies
 * the RAM to flash. ReadMemory fills a new section of File from device memory. Flash, ReadMemory
 * and WriteFileToRAM call CheckFreeRAMBlock first, because it sets bufferSize from
 * FreeRAMBlockSize. A failing command's ReturnCode goes into Status, and the method returns false.
 */
using System;
using System.IO;
using SyteLix.Core;
using SyteLix.Exceptions;
using SyteLix.File;
using SyteLix.Math;
using NLog;
using SyteLix.Collections;
using System.Collections.Generic;

namespace SyteLix.Communication.Zentevik
{
    public class ZentevikTransferFile
    {
        /// <summary>
        /// Used only by the public ReadMemory, over the requested count with bufferSize as the
        /// chunk length.
        /// </summary>
        private ArrayIndexer arrayIndexer;
        private ZentevikProtocolClient client;
        private byte[] buffer;
        /// <summary>
        /// The buffer is fixed at 4096 bytes; bufferSize is how much of it each transfer uses, and
        /// CheckFreeRAMBlock sets it again.
        /// </summary>
        private int bufferSize;
        private CRCChecksum crc;
        /// <summary>
        /// Percent per byte, 100 divided by File.Size(); set in Flash.
        /// </summary>
        private double progressFactor;
        private double progress;
        /// <summary>
        /// Written only when a command fails, so after a success it still holds an earlier failure
        /// or the default value.
        /// </summary>
        private ISPReturnCode status;
        private Logger logger;

        /// <summary>
        /// Called with the current percentage before each chunk in Flash and with 100 at the end;
        /// it may be null.
        /// </summary>
        public Action<int> ProgressTransferFile;

        public ZentevikTransferFile(ZentevikProtocolClient client)
        {
            this.client = client;
            arrayIndexer = new ArrayIndexer();
            buffer = new byte[4096];
            bufferSize = buffer.Length;
            crc = new CRCChecksum();
            // A 32-bit table CRC with reflected input and output and a final XOR of 0. It only
            // compares the two arrays in ReadWriteBinData, where both use the same settings.
            crc.CRCMethod = CRCChecksum.Method.TABLE_FAST;
            crc.Order = 32;
            crc.Polynom = 0x04C11DB7;
            crc.InitValue = 0xFFFFFFFF;
            crc.Direct = true;
            crc.RefIn = true;
            crc.RefOut = true;
            crc.XORValue = 0x00;

            // In simulate mode, Flash skips prepare, erase and the RAM-to-flash copy but still
            // unlocks and writes each chunk to RAM.
            SimulateModus = false;
            logger = LogManager.GetLogger("SyteLix.Communication.Zentevik");
        }

        public ISPReturnCode Status
        {
            get { return status; }
        }

        public Boolean SimulateModus { get; set; }

        public SyteLix.File.IntelHexFile.BinMemoryFile File { get; set; }

        public uint FreeRAMBlockAddress { get; set; }

        public uint FreeRAMBlockSize { get; set; }

        /// <summary>
        /// Fills the whole free RAM block with i mod 256 (byte 300 holds 44) in one write, reads it
        /// back from the same address, and compares the CRCs of the two arrays.
        /// </summary>
        public bool ReadWriteBinData()
        {
            byte[] finalData = new byte[FreeRAMBlockSize];
            byte[] readData = new byte[FreeRAMBlockSize];

            // Testmuster erzeugen
            for (int i = 0; i < FreeRAMBlockSize; i++)
            {
                finalData[i] = (byte)(i);
            }

            WriteMemory(finalData, 0, (int)FreeRAMBlockSize, FreeRAMBlockAddress);
            ReadMemory(readData, 0, (int)FreeRAMBlockSize, FreeRAMBlockAddress);

            uint finalCrc = crc.ComputeChecksum(finalData, 0, (int)FreeRAMBlockSize);
            uint readCrc = crc.ComputeChecksum(readData, 0, (int)FreeRAMBlockSize);

            return finalCrc == readCrc;
        }

        /// <summary>
        /// A missing file becomes ZentevikRestartProgramNotFoundException; other open errors
        /// propagate. The whole file is read into memory and written at address in one WriteMemory
        /// call, without CheckFreeRAMBlock.
        /// </summary>
        public bool WriteRestartProgram(FileInfo fileInfo, uint address)
        {
            FileStream fileStream = null;
            try
            {
                fileStream = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read);
            }
            catch (FileNotFoundException)
            {
                throw new ZentevikRestartProgramNotFoundException(fileInfo);
            }
            
            // Read to end
            BinaryReader reader = new BinaryReader(fileStream);
            byte[] data = reader.ReadBytes((Int32) fileStream.Length);
            // Closing the BinaryReader also closes the FileStream under it.
            reader.Close();

            // Memory Write
            return WriteMemory(data, 0, data.Length, address);
        }

        public bool Flash()
        {
            uint flashAddress;

            Logger logger = LogManager.GetLogger("SyteLix.Communication.Zentevik"); 

            MemoryArea[] partitionTemplateList;
            MemoryDataArea[] fileList;
            int bytesRead;

            bool result;

            partitionTemplateList = File.PartitionTemplateList; // Das Partitions-Template-File besitzt noch die Sektorinformationen
            if (partitionTemplateList == null)
            {
                logger.Trace("Keine PartitionList gefunden.");
                return false;
            }

            // Sets bufferSize from FreeRAMBlockSize; a block size of 0 stops Flash with false.
            if (!CheckFreeRAMBlock())
            {
                logger.Trace("Kein RAM gefunden");
                return false;
            }


            // Unlock  -> schaltet alles Flash-Schreiben/Löschen frei
            result = Unlock();
            if (!result)
            {
                logger.Trace("Unlock gescheitert.");
                return false;
            }

            // Das zu schreibende Sektormuster muss das Template-File wiederspiegeln. Dies steht bereit.
            if (!SimulateModus)
            {
                // Every template sector is prepared and erased before any data is written; the
                // first failure returns false.
                foreach (MemoryArea sectionTemplate in partitionTemplateList)   //Im Template ist über AreaNumber der Sektor angelegt.
                {
                    // Prepare sectors
                    result = PrepareSector(sectionTemplate.AreaNumber, sectionTemplate.AreaNumber);
                    if (!result)
                    {
                        logger.Trace("PrepareSector gecheitert. AreaNumber: {0}", sectionTemplate.AreaNumber);
                        return false;
                    }

                    // Erase Sectors
                    result = EraseSector(sectionTemplate.AreaNumber, sectionTemplate.AreaNumber);
                    if (!result)
                    {
                        logger.Trace("EraseSector gecheitert. AreaNumber: {0}", sectionTemplate.AreaNumber);
                        return false;
                    }
                }
            }

            // Example: a File.Size() of 8192 gives 100/8192 per byte, so progress reaches 50 after
            // one 4096-byte chunk.
            progressFactor = 100.0 / File.Size();
            progress = 0.0;

            // Addresse, an welche der Block geschrieben wird
            flashAddress = 0;
            foreach (MemoryArea sectionTemplate in partitionTemplateList)   //für jede Sektornummer
            {
                fileList = File.GetSectionByNumber(sectionTemplate.AreaNumber);  // nimm die Dateipartitionen auf diesem Sektor zum kopieren lt. Template
                foreach (MemoryDataArea section in fileList)
                {
                    section.Seek(0, SeekOrigin.Begin);
                    // Each section is flashed from its own StartAddress, and the address then
                    // moves on by the bytes read.
                    flashAddress = section.StartAddress;

                    logger.Trace("Section: {0}", section.AreaNumber);
                    this.logger.Trace("Section: {0}", section.AreaNumber);
                    this.logger.Trace("Startaddress: {0}", section.StartAddress);
                    this.logger.Trace("Length: {0}", section.Size);

                    do
                    {
                        if (ProgressTransferFile != null)
                        {
                            ProgressTransferFile.Invoke((int)progress);
                        }

                        // read data
                        bytesRead = section.Read(buffer, 0, bufferSize);
                        if (bytesRead <= 0) break;
                        // A short last chunk is padded with 0xFF, and the full bufferSize is
                        // written and copied, so the padding reaches flash past the section's end.
                        // Example: a 5000-byte section with bufferSize 4096 goes as 4096 bytes at
                        // StartAddress, then 904 data bytes and 3192 bytes of 0xFF at StartAddress
                        // + 4096.
                        if (bytesRead < bufferSize)
                        {
                            for (int i = bytesRead; i < bufferSize; i++)
                            {
                                buffer[i] = 0xFF;
                            }
                        }

                        // Write buffer to RAM
                        result = WriteMemory(buffer, 0, bufferSize, FreeRAMBlockAddress);
                        if (!result)
                        {
                            logger.Trace("WriteMemory gescheitert. AreaNumber: {0}", section.AreaNumber);
                            return false;
                        }

                        if (!SimulateModus)
                        {
                            // Prepare sector
                            result = PrepareSector(section.AreaNumber, section.AreaNumber);
                            if (!result)
                            {
                                logger.Trace("PrepareSector gescheitert. AreaNumber: {0}", section.AreaNumber);
                                return false;
                            }

                            logger.Trace("Flashadresse: 0x{0:X}", flashAddress);

                            // Copy ram to flash
                            result = CopyRAMToFlash(FreeRAMBlockAddress, flashAddress, bufferSize);
                            if (!result)
                            {
                                logger.Trace("CopyRAMToFlash gescheitert. AreaNumber: {0}", section.AreaNumber);
                                return false;
                            }
                        }
                        // The loop ends after the first read shorter than bufferSize; a section
                        // whose size is a multiple of bufferSize ends on the next read, which
                        // returns 0 bytes.
                        progress = progress + (progressFactor * bytesRead);
                        flashAddress = flashAddress + (uint)bytesRead;
                    } while (bytesRead >= bufferSize);
                }
            }

            if (ProgressTransferFile != null)
            {
                ProgressTransferFile.Invoke(100);
            }

            return true;
        }

        /// <summary>
        /// Reads count bytes from startAddress into a new section numbered 1, added to File, one
        /// chunk of up to bufferSize at a time.
        /// </summary>
        public bool ReadMemory(uint startAddress, int count)
        {
            uint sectionStartAddress;
            int remainder;
            int sectionNumber;
            MemoryDataArea section;

            sectionStartAddress = startAddress;

            // Das Read benutzt den FreeRAMBlock.
            if (!CheckFreeRAMBlock())
            {
                // kein FreeRamBlock vorhanden
                return false;
            }

            // Setup Section
            remainder = 0;
            sectionNumber = 1; //Dies ist die ausgelesene Partition im PC. Von 1 aus weiter gezählt.
            section = new MemoryDataArea(sectionNumber);
            section.StartAddress = sectionStartAddress;
            // The section joins File before any read, so it stays there even if a later read
            // fails.
            File.AddSection(section);

            // Read memory
            arrayIndexer.Init(0, count, bufferSize);
            while (true)
            {
                if (arrayIndexer.Size == 0) break;

                // Read to buffer
                System.Math.DivRem(arrayIndexer.Size, 4, out remainder);
                // When a chunk's size is not a multiple of 4, the device is asked for
                // Utility.GreaterFactor(Size, 4) bytes instead; only Size bytes go into the
                // section.
                if (remainder != 0)
                {
                    int length = Utility.GreaterFactor(arrayIndexer.Size, 4);
                    bool result = ReadMemory(buffer, 0, length, sectionStartAddress);
                    if (!result) 
                        return false;
                }
                else
                {
                    bool result  = ReadMemory(buffer, 0, arrayIndexer.Size, sectionStartAddress);
                    if (!result) return false;
                }

                // Write to Section
                section.Write(buffer, 0, arrayIndexer.Size);

                sectionStartAddress = sectionStartAddress + (uint)arrayIndexer.Size;

                arrayIndexer.Next();
            }

            return true;
        }

        /// <summary>
        /// Writes every section of File, one after another, into device RAM from
        /// FreeRAMBlockAddress, padding each chunk with 0xFF to bufferSize.
        /// </summary>
        public bool WriteFileToRAM()
        {
            uint ramAddress;
                
            ramAddress = FreeRAMBlockAddress;

            if (!CheckFreeRAMBlock())
            {
                // kein FreeRamBlock vorhanden
                return false;
            }

            IEnumerator<MemoryDataArea> enumerator = File.GetEnumerator();
            while (enumerator.MoveNext())
            {
                MemoryDataArea section = enumerator.Current;
                section.Seek(0, SeekOrigin.Begin);

                while (true)
                {
                    int bytesRead = section.Read(buffer, 0, bufferSize);
                    if (bytesRead <= 0) break;
                    if (bytesRead < bufferSize)
                    {
                        for (int i = bytesRead; i < bufferSize; i++)
                        {
                            buffer[i] = 0xFF;
                        }
                    }
                    bool result = WriteMemory(buffer, 0, bufferSize, ramAddress);
                    if (!result)
                        return false;

                    // The address moves on by bytes read, not by bufferSize, so the next section
                    // starts right after this one's data and its write covers the padding.
                    // Example: a 100-byte section writes 4096 bytes at the base, and the next
                    // section starts at base + 100.
                    ramAddress = ramAddress + (uint)bytesRead;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false for a block size of 0. Otherwise bufferSize is the full 4096-byte buffer,
        /// or, for a block under 4096 bytes, Utility.LowerFactor(FreeRAMBlockSize, 512).
        /// </summary>
        private bool CheckFreeRAMBlock()
        {
            int upperSize = Utility.LowerFactor((int)FreeRAMBlockSize, 512);
            if (FreeRAMBlockSize == 0)
            {
                return false;
            }

            // bufferinitialisierung
            bufferSize = buffer.Length;
            if (FreeRAMBlockSize < 4096)
            {
                bufferSize = upperSize;
            }

            return true;
        }

        /// <summary>
        /// Each read takes two commands: ReadMemoryCommand with address and length, then
        /// ReceiveDataCommand, which is given the range of data to fill. The second is not sent if
        /// the first fails.
        /// </summary>
        private bool ReadMemory(byte[] data, int offset, int count, uint startAddress)
        {
            // Memory Read
            ReadMemoryCommand readCmd = new ReadMemoryCommand();
            readCmd.Address = startAddress;
            readCmd.Length = count;
            client.ProcessCommand(readCmd);
            if (readCmd.ReturnCode != ISPReturnCode.CMD_SUCCESS)
            {
                status = readCmd.ReturnCode;
                return false;
            }

            // Receive Data
            ReceiveDataCommand receiveData = new ReceiveDataCommand();
            receiveData.Address = startAddress;
            receiveData.SetDataBlock(data, offset, count);
            client.ProcessCommand(receiveData);
            if (receiveData.ReturnCode != ISPReturnCode.CMD_SUCCESS)
            {
                status = receiveData.ReturnCode;
                return false;
            }

            return true;
        }

        /// <summary>
        /// WriteRAMCommand sends address and size first, then SendDataCommand carries the bytes
        /// from data; the second is not sent if the first fails.
        /// </summary>
        private bool WriteMemory(byte[] data, int offset, int count, uint startAddress)
        {
            WriteRAMCommand writeCmd = new WriteRAMCommand();
            writeCmd.Address = startAddress;
            writeCmd.Size = count;
            client.ProcessCommand(writeCmd);
            if (writeCmd.ReturnCode != ISPReturnCode.CMD_SUCCESS)
            {
                status = writeCmd.ReturnCode;
                return false;
            }

            // write sector
            SendDataCommand sendData = new SendDataCommand();
            sendData.Address = startAddress;
            sendData.SetDataBlock(data, offset, count);
            client.ProcessCommand(sendData);
            if (sendData.ReturnCode != ISPReturnCode.CMD_SUCCESS)
            {
                status = sendData.ReturnCode;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Flash always passes the same number as start and end sector.
        /// </summary>
        private bool PrepareSector(int startSector, int endSector)
        {
            PrepareSectorCommand command;

            command = new PrepareSectorCommand();
            command.StartSector = startSector;
            command.EndSector = endSector;
            client.ProcessCommand(command);
            if (command.ReturnCode != ISPReturnCode.CMD_SUCCESS)
            {
                status = command.ReturnCode;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Flash calls this once per template sector, after PrepareSector for that sector.
        /// </summary>
        private bool EraseSector(int startSector, int endSector)
        {
            EraseSectorCommand command;

            command = new EraseSectorCommand();
            command.StartSector = startSector;
            command.EndSector = endSector;
            client.ProcessCommand(command);
            if (command.ReturnCode != ISPReturnCode.CMD_SUCCESS)
            {
                status = command.ReturnCode;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Flash runs this once, before any prepare, erase or copy.
        /// </summary>
        private bool Unlock()
        {
            UnlockCommand command;

            // Unlock
            command = new UnlockCommand();
            client.ProcessCommand(command);
            if (command.ReturnCode != ISPReturnCode.CMD_SUCCESS)
            {
                status = command.ReturnCode;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Flash passes bufferSize as the length, so each copy covers the whole RAM chunk, padding
        /// included.
        /// </summary>
        private bool CopyRAMToFlash(uint ramAddress, uint flashAddress, int count)
        {
            CopyRAMToFlashCommand command;

            // copy ram to flash
            command = new CopyRAMToFlashCommand();
            command.FlashAddress = flashAddress;
            command.RAMAddress = ramAddress;
            command.Length = count;
            client.ProcessCommand(command);
            if (command.ReturnCode != ISPReturnCode.CMD_SUCCESS)
            {
                status = command.ReturnCode;
                return false;
            }

            return true;
        }
    }
}

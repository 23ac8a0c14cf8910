using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;

using SyteLix.Core;
using SyteLix.Math;
using SyteLix.Collections;
using NLog;

namespace SyteLix.Communication.MCNet.BL32
{
    /// <summary>
    /// Drives a bootloader over one IMCNetClient: transfers data through a free RAM block, then
    /// erases and programs flash. Every operation overwrites commandStatus and clientStatus, so
    /// read CommandStatus and ClientStatus right after the call you care about.
    /// </summary>
    public class BLTransferFile
    {
        ArrayIndexer arrayIndexer ;
        IMCNetClient client;
        TransferDataCommand transferCommand;
        byte[] buffer;
        int bufferSize;
        SyteLix.Math.CRCChecksum crc;
        double progressFactor;
        double progress;
        MCNetCommandStatus commandStatus;
        MCNetClientStatus clientStatus;

        private Logger logger = LogManager.GetLogger("SyteLix.Communication.MCNet");

        public Action<int> ProgressTransferFile;


        public BLTransferFile(IMCNetClient client)
        {
            this.client = client;
            arrayIndexer = new ArrayIndexer();
            // The 64 KiB buffer is the largest chunk Flash and WriteFileToRAM stage at once;
            // CheckFreeRAMBlock may reduce bufferSize below this, but it never grows past the
            // array length.
            buffer = new byte[65536];
            bufferSize = buffer.Length;
            crc = new CRCChecksum();
            // The host CRC settings must give the same result as the bootloader's checksum,
            // because Flash compares them directly. Order 32 with polynomial 0x04C11DB7, reflected
            // in and out, no final XOR.
            crc.CRCMethod = CRCChecksum.Method.TABLE_FAST;
            crc.Order = 32;
            crc.Polynom = 0x04C11DB7;
            crc.InitValue = 0xFFFFFFFF;
            crc.Direct = true;
            crc.RefIn = true;
            crc.RefOut = true;
            crc.XORValue = 0;

            SimulateModus = false;
            Compress = false;
            transferCommand = new TransferDataCommand();
        }


        /// <summary>
        /// Liefert den Status des letzen Kommandos zurück
        /// </summary>
        public MCNetCommandStatus CommandStatus
        {
            get { return commandStatus; }
        }

        /// <summary>
        /// Liefert den Client-Status des letzen Kommandos zurück
        /// </summary>
        public MCNetClientStatus ClientStatus
        {
            get { return clientStatus; }
        }

        /// <summary>
        /// Stellt den Simulationsmodus der Flash Routine ein. Bei gesetztem Simulationsmodus werden
        /// keine Daten in den Flash Speicher geschrieben. 
        /// </summary>
        /// <remarks>
        /// Default-Wert ist False.</remarks>
        public bool SimulateModus { get; set; }


        /// <summary>
        /// Liefert oder stellt die Binärdatendatei ein.
        /// </summary>
        /// <remarks>
        /// Sind die Werkzeuge: <see cref="P:SyteLix.Communication.MCNet.BL32.BLTransferFile.FreeRAMBlockAddress"/> und 
        /// <see cref="P:SyteLix.Communication.MCNet.BL32.BLTransferFile.FreeRAMBlockSize"/>
        ///  korrekt eingestellt, so wird auf die Anforderungen der Bootlader-Software 
        /// optimierten Datenbereiche automatisch in mehrere Binär-Datenabschnitte <see cref="T:SyteLix.Collections.MemoryDataArea"/>
        /// unterteilt.</remarks>
        public SyteLix.File.IntelHexFile.BinMemoryFile File
        {
            get;
            set;
        }


        /// <summary>
        /// Stellt die freie Startadresse des Arbeitsspeichers ein. Die Startadresse muss
        /// dabei eine Vielfache von 512 Bytes sein. 
        /// </summary>
        public uint FreeRAMBlockAddress { get; set; }        
        
        /// <summary>
        /// Stellt die freie Größe des Arbeitsspeichers ein. Die Größe muss eine Vielfache von 
        /// 512 Bytes sein. 
        /// </summary>
        /// <remarks>
        /// 
        /// Achtung! Der Speicherbereich ab <see cref="P:SyteLix.Communication.MCNet.BL32.BLTransferFile.FreeRAMBlockAddress"/> und der 
        /// Größe <see cref="P:SyteLix.Communication.MCNet.BL32.BLTransferFile.FreeRAMBlockSize"/> muss mit den im Mikrocontroller 
        /// freien Speicherblock überein stimmen. Ansonsten kommt es zu Inkonsistenzen, ungelöschten 
        /// Daten, im MikrocontrollerRAM. Dies kann das gesamte MCNET zum Absturz bringen. Daher 
        /// ist die Einstellung vor dem Download sehr genau zu prüfen. 
        /// </remarks>
        public uint FreeRAMBlockSize { get; set; }

        public bool Compress { get; set; }

        /// <summary>
        /// Liest den Arbeitsspeicher eben 512 Byte aus, schreibt die gelesenen Bytes
        /// wieder in den Memory zurück und berechnet für beiden Datenbereiche eine CRC
        /// Checksumme. 
        /// </summary>
        /// <returns>True, wenn das Lesen, das Schreiben und der Checksummentest  gegückt ist, 
        /// ansonste false.</returns>
        public bool ReadWriteBinData()
        {
            // Writes a counting pattern (0, 1, ..., 255, 0, ...) over the whole free RAM block,
            // reads it back, and needs the host CRC, the device CRC of the block and the CRC of
            // the read-back bytes to agree. Whatever was in that RAM is overwritten.
            byte[] data = new byte[FreeRAMBlockSize];
            byte[] readBuffer = new byte[FreeRAMBlockSize];
            for (int i = 0; i < FreeRAMBlockSize; i++)
            {
                data[i] = (byte) i;
            }

            //
            // Tests:
            // 
            WriteMemory(data, 0, (int)FreeRAMBlockSize, FreeRAMBlockAddress);
            ReadMemory(readBuffer, 0, (int)FreeRAMBlockSize, FreeRAMBlockAddress);


            uint crc1 = crc.ComputeChecksum(data, 0, (int) FreeRAMBlockSize);
            uint crc2 = ComputeChecksum(FreeRAMBlockAddress, FreeRAMBlockSize);
            uint crc3 = crc.ComputeChecksum(readBuffer, 0, (int)FreeRAMBlockSize);

            return ((crc1 == crc2) && (crc1 == crc3));
        }


        /// <summary>
        /// Liest die angeforderte Anzahl von Bytes <paramref name="count"/> aus dem Microcontroller
        /// ab Adresse <paramref name="startAddress"/>.
        /// </summary>
        /// <param name="startAddress">Startadresse, ab der der Datenbereich gelesen werden soll.</param>
        /// <param name="count">Anzahl der Bytes.</param>
        /// <returns>True, wenn möglich, ansonsten false.</returns>
        public bool ReadMemory(uint startAddress, int count)
        {
            uint commandAddress = startAddress;
            int commandBlockNr = 1;

            // Chunks are at most buffer.Length (65536) bytes, so a count of 150000 is read as
            // 65536, 65536 and 18928.
            arrayIndexer.Init(0, count, buffer.Length);

            MemoryDataArea data = new MemoryDataArea (commandBlockNr);
            data.StartAddress = startAddress;
            // The read result is added to File as a new section numbered 1, so File must already
            // be set.
            File.AddSection(data);

            progressFactor = 100.0 / count;
            progress = 0;
            do
            {
                if (ProgressTransferFile != null)
                    ProgressTransferFile((int)progress);

                // arrayIndexer.Size drops to 0 once count is used up, which is the only way out of
                // the loop. A count of 0 adds an empty section and returns at once.
                if (arrayIndexer.Size == 0)
                {
                    break;
                }

                // Up to three tries per chunk. After a lost connection it waits one second and
                // reconnects. A chunk only goes into the section when the command is OK and the
                // host CRC matches the checksum the device reports.
                int repetition;
                for (repetition = 0; repetition < 3; repetition++)
                {
                    uint readChecksum;
                    uint crc;

                    readChecksum = ReadMemory(buffer, 0, arrayIndexer.Size, commandAddress);
                    if ((clientStatus == MCNetClientStatus.NO_RECEIVE) ||
                        (clientStatus == MCNetClientStatus.DISCONNECT))
                    {
                        Thread.Sleep(1000);
                        client.Connect();
                        continue;
                    }
                    crc = this.crc.ComputeChecksum(buffer, 0, arrayIndexer.Size);
                    if ((commandStatus == MCNetCommandStatus.OK) && (crc == readChecksum))
                    {
                        //Write to file
                        data.Write(buffer, 0, arrayIndexer.Size);
                        break;
                    }
                }

                // A chunk that failed all three tries ends the read with false.
                if (repetition == 3)
                {
                    return false;
                }
                progress += progressFactor * arrayIndexer.Size;
                commandAddress += (uint)arrayIndexer.Size;
                arrayIndexer.Next();

            } while (true);

            return true;
        }


        /// <summary>
		/// Programmiert Daten eines Binärdateiarrays in den Flash bzw. Arbeitsspeicher. Voraussetzung dafür ist, 
		/// das der Binärdateiarray bereits vorbereitet wurde und einen eigenständigen Datenblock darstellt. 
        /// Der Binärdateiarray gilt als eigenständig, wenn keine Lücke innerhalb des Adressbereichs liegt, ansonsten
        /// kann es zu Komplikationen während des Programmierens führen, auch wenn die Lücke nur ein Byte groß ist. 
        /// Die Daten werden in Blöcke aufgeteilt, in den RAM-Arbeitsspeicher geschrieben 
		/// und verifiziert und anschließend in den Flash-Speicher des Microcontrollers geschrieben. Der Vorgang wird solange 
		/// wiederholt bis der gesamte Datenarray abgearbeitet wurde. Für den nächsten Datenraray ist der Vorgang zu wiederholen.
        /// </summary>
        /// <returns>
        /// Liefert das Ergebnis des Vorganges zurück. 
        /// </returns>
        public FlashResult Flash()
        {
            // Runs a state machine per flash partition: 0 get the data sections, 1 compare device
            // CRCs, 2 unprotect and erase, 3 next section, 4 read a chunk, 5 stage it in RAM, 6
            // program, 7 compare RAM with flash, 8 blank check. A partition ends when finishResult
            // leaves Failed. A step that fails stays in its state, and state 8 is only reached
            // after a failed program step; more than three such retries without a chunk written
            // in between fail the whole flash.
            int state = 0;
            int previousState;
            int retries;
            
            FlashResult overallResult = FlashResult.Failed;
            FlashResult finishResult = FlashResult.Failed;

            // Ermitteln der freien Speicherstelle und -groesse
            if (!CheckFreeRAMBlock())
            {
                logger.Trace("Kein RAM Block gefunden.");
                return FlashResult.Failed;
            }

            // Progress is in percent of the file's total bytes. A 200000-byte file gives 0.0005
            // per byte.
            progressFactor = 100.0 / this.File.Size();
            progress = 0;

            
            int length = 0;
            uint transferChecksum = 0;
            uint target = 0;
            uint checksum = 0;
            MemoryDataArea[] dataArray = null;
            int dataIndex = 0;
            MemoryArea[] memoryArray = this.File.PartitionTemplateList;
            if (memoryArray == null)
            {
                logger.Trace("Keine PartitionList gefunden.");
                return FlashResult.Failed;
            }
            // Jeden Block abarbeiten
            for (int i = 0; i < memoryArray.Length; i++)
            {
                state = 0;
                previousState = -1;
                retries = 0;
                finishResult = FlashResult.Failed;
                logger.Trace(string.Format("Sektion: {0}", memoryArray[i].AreaNumber));
                logger.Trace(string.Format("Sektionstartadresse: 0x{0:X}", memoryArray[i].StartAddress));
                logger.Trace(string.Format("Sektiongroesse: {0}", memoryArray[i].Size));
                do
                {
                    if (ProgressTransferFile != null)
                        ProgressTransferFile((int) progress);

                    logger.Trace(string.Format("State: {0}", state));

                    if (state == previousState || previousState == 8)
                    {
                        retries++;
                    }
                    else if (state == 4 && previousState >= 6)
                    {
                        retries = 0;
                    }
                    if (retries > 3)
                    {
                        logger.Trace("Zu viele Wiederholungen.");
                        return FlashResult.Failed;
                    }
                    previousState = state;

                    switch (state)
                    {
                        case 0:
                            //Get Sectors with sectornumber
                            target = 0;
                            dataArray = this.File.GetSectionByNumber(memoryArray[i].AreaNumber);
                            state = 1;
                            break;
                        case 1:
                            // Ueberprüfen, ob Löschvorgang notwendig ist.
                            bool found = false;
                            // The partition is erased only when at least one of its sections
                            // differs by CRC from the device. If all match, the partition counts
                            // as Verified and is neither erased nor programmed.
                            for (int j = 0; j < dataArray.Length; j++)
                            {
                                checksum = ComputeChecksum(dataArray[j].StartAddress, dataArray[j].Size);
                                logger.Trace(string.Format("Datenblock Checksumme: 0x{0:X}", dataArray[j].Checksum));
                                logger.Trace(string.Format("Datenblock Startaddress: 0x{0:X}", dataArray[j].StartAddress));
                                logger.Trace(string.Format("Datenblock Groesse: {0}", dataArray[j].Size));
                                logger.Trace(string.Format("Checksumme, derselbe Bereich auf dem Microcontroller: 0x{0:X}", checksum));
                                if (checksum != dataArray[j].Checksum)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                for (int j = 0; j < dataArray.Length; j++)
                                    progress += (progressFactor * (double)dataArray[j].Size);

                                finishResult = FlashResult.Verified;
                                break;
                            }
                            else
                                state = 2;
                            break;
                        case 2:
                            // Schreibschutz aufheben und Sektor löschen
                            if (!SimulateModus)
                            {
                                // Protection is lifted (0) over the whole partition before
                                // erasing. On failure, state stays 2 and the step is retried after
                                // a reconnect or a one-second wait.
                                if (WriteProtect(memoryArray[i].StartAddress, memoryArray[i].Size, 0) == false)
                                {
                                    if (clientStatus == MCNetClientStatus.NO_RECEIVE)
                                    {
                                        logger.Trace("Starte neue Verbindung.");
                                        client.Connect();
                                    }
                                    else
                                    {
                                        Thread.Sleep(1000);
                                        state = 2;
                                    }
                                }
                                else
                                {
                                    if (EraseSector(memoryArray[i].StartAddress, memoryArray[i].Size) == false)
                                    {
                                        if (clientStatus == MCNetClientStatus.NO_RECEIVE)
                                        {
                                            logger.Trace("Starte neue Verbindung.");
                                            client.Connect();
                                        }
                                        else
                                        {
                                            // dataIndex is set to -1 because state 3 increments it
                                            // before use, so the first section is index 0.
                                            dataIndex = -1;
                                            state = 2;
                                        }
                                    }
                                    else
                                    {
                                        dataIndex = -1;
                                        state = 3;
                                    }
                                }
                            }
                            else
                            {
                                dataIndex = -1;
                                state = 3;
                            }
                            break;
                        case 3:
                            // Ueberprüfen, ob es noch MemoryDatenbereiche fuer diese Partition existieren.
                            // Falls ja, diesen verwenden. 
                            dataIndex++;
                            if (dataIndex >= dataArray.Length)
                            {
                                //alle Bereiche uebernommen, in den Flash schreiben
                                finishResult = FlashResult.Programmed;
                                break; // Verlasse State-Machine
                            }
                            else
                            {
                                // Sections are read from their start again, because a section may
                                // have been read before when state 8 sends the machine back to
                                // state 0.
                                dataArray[dataIndex].Seek(0, System.IO.SeekOrigin.Begin);

                                // Bestimme Startaddresse, Zieladresse der zu lesenden Daten
                                target = dataArray[dataIndex].StartAddress;
                                state = 4;
                            }
                            break;
                        case 4:
                            // Lese die Daten ein.
                            length = dataArray[dataIndex].Read(buffer, 0, bufferSize);
                            if (length == 0)
                            {
                                // Der aktuelle Datenbereich wurde abgearbeitet.
                                // Die restlichen Datenbereiche verarbeiten.
                                state = 3;
                            }
                            else
                            {
                                state = 5;
                            }
                            break;
                        case 5:
                            // Checksumme der Daten berechnen.
                            checksum = crc.ComputeChecksum(buffer, 0, length);
                            logger.Trace(string.Format("Checksumme der zu schreibenden Daten: 0x{0:X}", checksum));
                            logger.Trace(string.Format("Anzahl der Bytes: {0}", length));

                            //Daten in den Arbeitsspeicher schreiben
                            transferChecksum = WriteMemory(buffer, 0, length, FreeRAMBlockAddress);
                            logger.Trace(string.Format("Checksumme von TransferExit: 0x{0:X}", transferChecksum));

                            if (clientStatus == MCNetClientStatus.NO_RECEIVE)
                            {
                                logger.Trace("Starte neue Verbindung.");
                                client.Connect();
                            }
                            else if (commandStatus != MCNetCommandStatus.OK)
                            {
                                logger.Trace(String.Format("WriteMemory gescheitert: {0}", this.commandStatus));
                                Thread.Sleep(5000);
                                client.Connect();
                            }
                            else if (commandStatus == MCNetCommandStatus.OK)
                            { 
                                // Checksummenvergleich: MCNet-Checksumme und Datenarray Checksumme 
                                if (checksum == transferChecksum)
                                {
                                    state = 6;
                                }
                                else
                                {
                                    logger.Trace(String.Format("Wiederhole den Download"));
                                }
                            }
                            break;
                        case 6:
                            // Daten in den Flash schreiben.
                            if (!SimulateModus)
                            {
                                // Copies length bytes from the RAM staging block to flash at
                                // target. When it succeeds, target and progress advance by the
                                // chunk and the next chunk is read.
                                Program(FreeRAMBlockAddress, target, (uint)length);
                                if (clientStatus == MCNetClientStatus.NO_RECEIVE)
                                {
                                    logger.Trace("Starte neue Verbindung.");
                                    client.Connect();
                                }
                                else if (commandStatus != MCNetCommandStatus.OK)
                                {
                                    logger.Trace(String.Format("Program gescheitert: {0}.", commandStatus));
                                    Thread.Sleep(5000);
                                    client.Connect();
                                    // A failed program step is not repeated blindly. State 7 first
                                    // checks whether flash already holds the RAM data.
                                    state = 7;
                                }
                                else if (commandStatus == MCNetCommandStatus.OK)
                                {
                                    progress += (progressFactor * (double)length);
                                    target += (uint) length;
                                    state = 4;
                                }
                            }
                            else
                            {
                                progress += (progressFactor * (double)length);
                                target += (uint)length;
                                state = 4;
                            }
                            break;
                        case 7:
                            // Vergleich des Arbeitsspeicher mit dem Flashsektor.
                            bool isFlashEqual = Compare(FreeRAMBlockAddress, target, (uint)length);
                            if (clientStatus == MCNetClientStatus.NO_RECEIVE)
                            {
                                logger.Trace("Starte neue Verbindung.");
                                client.Connect();
                            } 
                            else if (commandStatus != MCNetCommandStatus.OK)  
                            {
                                logger.Trace(String.Format("Compare gescheitert: {0}.", commandStatus));
                                Thread.Sleep(5000);
                                client.Connect();
                            }
                            else if (commandStatus == MCNetCommandStatus.OK)  
                            {
                                logger.Trace(String.Format("Flashblock und RAM Block sind gleich: {0}.", isFlashEqual));
                                if (isFlashEqual)
                                {
                                    state = 4;
                                    progress += (progressFactor * (double)length);
                                    target += (uint) length;
                                }
                                else
                                {
                                    state = 8;
                                }
                            }
                            break;
                        case 8:
                            // Überprüfen, ob der Flash-Sektor mit FF gefuellt ist.
                            bool isFlashEmpty = IsFlashSectorEmpty(target, (uint) length);
                            if (clientStatus == MCNetClientStatus.NO_RECEIVE)
                            {
                                logger.Trace("Starte neue Verbindung.");
                                client.Connect();
                            } 
                            else if (commandStatus != MCNetCommandStatus.OK)
                            {
                                logger.Trace(String.Format("FlashSectorEmpty gescheitert."));
                                Thread.Sleep(5000);
                                client.Connect();                        
                            }
                            else if (commandStatus == MCNetCommandStatus.OK)
                            {
                                logger.Trace(String.Format("FlashSectorEmpty: {0}.", isFlashEmpty));
                                if (isFlashEmpty)
                                {
                                    state = 6;
                                }
                                else
                                {
                                    state = 0;
                                }
                            }
                            break;

                    }
                } while (finishResult == FlashResult.Failed);

                // Programmed wins over Verified. The result is Verified only if no partition
                // needed programming, and Failed if the file had no partitions.
                switch (finishResult)
                {
                    case FlashResult.Programmed:
                        overallResult = FlashResult.Programmed;
                        break;
                    case FlashResult.Verified:
                        if (overallResult != FlashResult.Programmed)
                        {
                            overallResult = FlashResult.Verified;
                        }
                        break;
                }
            }

            if (ProgressTransferFile != null)
                ProgressTransferFile(100);

            //Return overall Result
            return overallResult;
		}

        /// <summary>
        /// Schreibt die gesamte, zuvor geoeffnete Binärdatendatei <see cref="P:SyteLix.Communication.MCNet.BL32.BLTransferFile.File"/> 
        /// ohne weitere Bearbeitung in den Arbeitsspeicher.
        /// </summary>
        /// <returns>True, wenn das Schreiben der Datei gegückt ist, ansonste false.</returns>
        public bool WriteFileToRAM()
        {
            // The sections go one after another into RAM from FreeRAMBlockAddress on. The CRC
            // result is not used.
            bool retVal = false;
            if (!CheckFreeRAMBlock())
                return false;

            uint address = FreeRAMBlockAddress;
            IEnumerator<MemoryDataArea> en = this.File.GetEnumerator();
            progressFactor = 100.0 / this.File.Size();
            progress = 0;
            while (en.MoveNext())
            {
                MemoryDataArea data = en.Current;
                data.Seek(0, System.IO.SeekOrigin.Begin);
                do
                {
                    if (ProgressTransferFile != null)
                        ProgressTransferFile((int)progress);

                    int length = data.Read(buffer, 0, bufferSize);
                    if (length == 0)
                    {
                        retVal = true;
                        break;
                    }

                    crc.ComputeChecksum(buffer, 0, length);

                    WriteMemory(buffer, 0, length, address);

                    // Stops at the first failed chunk with false, and no further section is
                    // written.
                    if ((commandStatus != MCNetCommandStatus.OK) ||
                        (clientStatus != MCNetClientStatus.OK))
                    {
                        retVal = false;
                        break;
                    }

                    address += (uint)length;


                } while (true);

                if (!retVal)
                    break;
            }

            if (ProgressTransferFile != null)
                ProgressTransferFile(100);

            return retVal;
        }

        /// <summary>
        /// Berechnet von jedem Binärdateiabschnitt die Checksumme im Mikrocontroller und vergleicht
        /// diese mit der Berechneten Checksumme der gewonnenen Binärdatendatei. 
        /// </summary>
        /// <returns>True, wenn der Checksummenvergleich keine Datendifferenzen ergab, ansonste
        /// false.</returns>
        public bool[] CheckMemorySections()
        {
            IEnumerator<MemoryDataArea> en = this.File.GetEnumerator();

            CRCCommand command = new CRCCommand();
            // Entries follow the order File enumerates its sections. Null means the connection or
            // a device command failed, and is not the same as a mismatch.
            bool [] comparison = new bool [this.File.CountOfSections];
            int index = 0;

            while (en.MoveNext())
            {
                MemoryDataArea data = en.Current;
                command.Address = data.StartAddress;
                command.Length = data.Size;

                if (!ProcessCommand(command))
                    return null;

                if (command.Status != MCNetCommandStatus.OK)
                {
                    commandStatus = command.Status;
                    logger.Trace(string.Format("ErrorCode: {0}", command.Status));
                    return null;
                }

                comparison[index] = command.Checksum == data.Checksum;
                index++;
            }

            return comparison;
        }



        /// <summary>
        /// False only when no free RAM size is set. Sizes below the buffer's length limit bufferSize
        /// to the 512-multiple that LowerFactor returns.
        /// </summary>
        private bool CheckFreeRAMBlock()
        {
            int factor = Utility.LowerFactor ((int)FreeRAMBlockSize, 512);
            
            if (FreeRAMBlockSize == 0)
                return false;

            bufferSize = buffer.Length;
            if (FreeRAMBlockSize < buffer.Length)
                bufferSize = factor;
      
            return true;
        }

        /// <summary>
        /// Programmiert Daten aus dem Arbeitsspeicher des Microcontrollers mit einem Flashbefehl
        /// in den Flashspeicher.
        /// </summary>
        /// <param name="sourceAddress">Adresse im Arbeitsspeicher</param>
        /// <param name="targetAddress">Adresse im Flash</param>
        /// <param name="length">Anzahl der Bytes</param>
        /// <returns>True, wenn das Programmieren mit Erfolg beendet wurde, ansonste false.</returns>
        private bool Program(uint sourceAddress, uint targetAddress, uint length)
        {
            commandStatus = MCNetCommandStatus.NONE;
            clientStatus = MCNetClientStatus.NONE;

            ProgramCommand command = new ProgramCommand();
            command.TargetAddress = targetAddress;
            command.SourceAddress = sourceAddress;
            command.Length = length;

            if (!ProcessCommand(command))
                return false;

            if (command.Status != MCNetCommandStatus.OK)
            {
                commandStatus = command.Status;
                return false;
            }

            commandStatus = MCNetCommandStatus.OK;
            clientStatus = MCNetClientStatus.OK;
            return true;
        }


        /// <summary>
        /// Vergleicht den Datenbereich des Arbeitsspeichers mit den Datenbereich des Flashs durch
        /// Checksummenberechnung im Microcontroller.
        /// </summary>
        /// <param name="sourceAddress">Adresse im Arbeitsspeicher</param>
        /// <param name="targetAddress">Adresse im Flashspeicher</param>
        /// <param name="length">Anzahl der zu vergleichenden Bytes</param>
        /// <returns>
        /// True, wenn Inhalt des Arbeitsspeichers des <paramref name="length"/> mit 
        /// Flashspeicher übereinstimmen, ansonste false.</returns>
        private bool Compare(uint sourceAddress, uint targetAddress, uint length)
        {
            
            commandStatus = MCNetCommandStatus.NONE;
            clientStatus = MCNetClientStatus.NONE;

            uint checksum1;
            uint checksum2;


            checksum1 = ComputeChecksum(sourceAddress, length);
            logger.Trace("Compare:");
            logger.Trace(string.Format("Checksumme vom RAM Block: 0x{0:X}", checksum1));

            // The flash CRC is computed only if the RAM CRC command succeeded. A failed step
            // returns false with commandStatus already set.
            if (this.commandStatus != MCNetCommandStatus.OK)   
                return false;

            checksum2 = ComputeChecksum(targetAddress, length);
            logger.Trace(string.Format("Checksumme vom FLASH Block: 0x{0:X}", checksum2));
            return (checksum1 == checksum2);
        }

        /// <summary>
        /// Liest die angeforderte Anzahl von Bytes ab der angegebene Adresse von der Mikrocontroller
        /// in die angegebenen byte-Array.
        /// </summary>
        /// <param name="data">Die zu empfangene Daten</param>
        /// <param name="offset">Startadresse im Datenarray</param>
        /// <param name="count">Anzahl der Bytes</param>
        /// <param name="startAddress">Startadresse im Mikrocontroller</param>
        /// <returns>Liefert die Checksumme des Transfers, ansonsten Null.</returns>
        /// <remarks>
        /// Die Methode liest ab der Startadresse <paramref name="startAddress"/> die Anzahl <paramref name="count"/>
        /// von Bytes ein und speichert ab Stelle <paramref name="offset"/> in das Array <paramref name="data"/> hinein.
        /// </remarks>
        private uint ReadMemory(byte[] data, int offset, int count, uint startAddress)
        {
            commandStatus = MCNetCommandStatus.NONE;
            clientStatus = MCNetClientStatus.NONE;

            // Each reply lands in a local scratch buffer. Only the bytes after the upload header
            // are copied into data, never past offset + count, so an overlong last reply is
            // clipped.
            byte[] buffer = new byte[MCNetSettings.MAX_BUFFER_SIZE];
            uint blockNumber = 0;
            int copyIndex = offset;
            int copyEndIndex = offset + count;

            
            int packetLengthWithoutHeader = RequestUpload(startAddress, count);

            if (packetLengthWithoutHeader < 0)
                return 0;


            int rest = count;
            transferCommand.Type = TransferDataCommand.TransferDataType.RECEIVE;
            transferCommand.Compress = Compress;

           
            do
            {
                transferCommand.BlockNumber = blockNumber;
                transferCommand.SetData (buffer, 0, MCNetSettings.MAX_BUFFER_SIZE);
                if (!ProcessCommand(transferCommand))
                    return 0;

                if (transferCommand.Status != MCNetCommandStatus.OK)
                {
                    commandStatus = transferCommand.Status;
                    return 0;
                }

                // rest counts down by the payload bytes actually received. The loop ends once the
                // device has sent count bytes or more.
                rest -= (transferCommand.AnswerLength - MCNetSettings.TRANSFER_DATA_UPLOAD_ANSWER_COMMAND_HEADER_LENGTH);
                
                for (int i = 0; i < transferCommand.AnswerLength - MCNetSettings.TRANSFER_DATA_UPLOAD_ANSWER_COMMAND_HEADER_LENGTH; i++)
                {
                    if (copyIndex < copyEndIndex)
                    {
                        data[copyIndex] = buffer[i];
                        copyIndex++;
                    }
                }

                if (rest <= 0)
                    break;

                blockNumber++;

            } while (true);


            //
            // LAN-Kommunikation zum Transfer beenden.
            // 

            TransferExitCommand excommand = new TransferExitCommand();
            if (!ProcessCommand(excommand))
                return 0;

            if (excommand.Status != MCNetCommandStatus.OK)
            {
                commandStatus = excommand.Status;
                return 0;
            }

            commandStatus = MCNetCommandStatus.OK;
            clientStatus = MCNetClientStatus.OK;

            // The exit reply's checksum covers the whole transfer. 0 is also the failure value, so
            // look at commandStatus to tell the two apart.
            return excommand.Checksum;
        }



        /// <summary>
        /// Schreibt die angebenen Daten aus dem Byte-Array <paramref name="data"/> in den Mikrocontroller. 
        /// Die zu beschreibenen Speicherreich ab der Adresse <paramref name="startAddress"/> muss zuvor
        /// im Mikrocontroller vorhanden sein. Die Anzahl der zu schreibenen Bytes stehen im Parameter
        /// <paramref name="count"/>, die startAddresse der Daten im Parameter <paramref name="offset"/>.
        /// </summary>
        /// <param name="data">Byte-Array mit den zu schreibendenBytes</param>
        /// <param name="offset">Die Startadresse mit den zu schreibendenBytes</param>
        /// <param name="count">Anzahl der zu schreibendenBytes</param>
        /// <param name="startAddress">Der Startadresse im Microcontroller.</param>
        /// <returns>Liefert die ermittelte Checksumme, ansonsten Null.</returns>
        private uint WriteMemory(byte[] data, int offset, int count, uint startAddress)
        {
            commandStatus = MCNetCommandStatus.NONE;
            clientStatus = MCNetClientStatus.NONE;
         
            uint blockNumber = 0;
            int packetLengthWithoutHeader = RequestDownload(startAddress, count);

            if (packetLengthWithoutHeader < 0)
                return 0;

            // Packets are sized to the block length the device granted minus the header, so their
            // size follows the bootloader and not this buffer.
            arrayIndexer.Init(offset, count, packetLengthWithoutHeader);


            transferCommand.Type = TransferDataCommand.TransferDataType.SEND;
            transferCommand.Compress = Compress;

            do
            {
                if (arrayIndexer.Size == 0)
                {
                    break;
                }

                transferCommand.BlockNumber = blockNumber;
                transferCommand.SetData(data, arrayIndexer.Index, arrayIndexer.Size);
                if (!ProcessCommand(transferCommand))
                    return 0;

                if (transferCommand.Status != MCNetCommandStatus.OK)
                {
                    commandStatus = transferCommand.Status;
                    return 0;
                }

                blockNumber++;

                arrayIndexer.Next();
            } while (true);


            TransferExitCommand excommand = new TransferExitCommand();
            if (!ProcessCommand(excommand))
                return 0;

            if (excommand.Status != MCNetCommandStatus.OK)
            {
                commandStatus = excommand.Status;
                return 0;
            }

            commandStatus = MCNetCommandStatus.OK;
            clientStatus = MCNetClientStatus.OK;

            return excommand.Checksum;
        }


        /// <summary>
        /// Löscht den Sektor im Flash, der in den Bereich der Startadresse <paramref name="address"/>
        /// und die Länge <paramref name="length"/> fällt.
        /// </summary>
        /// <param name="address">Die Startadresse</param>
        /// <param name="length">Länge im Byte</param>
        /// <returns>
        /// True, wenn der Sektor gelöscht werden konnte, ansonste false.
        /// </returns>
        private bool EraseSector(uint address, uint length)
        {
            commandStatus = MCNetCommandStatus.NONE;
            clientStatus = MCNetClientStatus.NONE;


            EraseCommand command = new EraseCommand();
            command.Address = address;
            command.Length = length;

            if (!ProcessCommand(command))
                return false;

            if (command.Status != MCNetCommandStatus.OK)
            {
                commandStatus = command.Status;
                return false;
            }

            commandStatus = MCNetCommandStatus.OK;
            clientStatus = MCNetClientStatus.OK;
            return true;
        }

        /// <summary>
        /// Stellt den Schreibschutz für die Blöcke im Microcontroller ein, falls im 
        /// Mikrocontroller vorhanden. Dafür stehen die Parameter <paramref name="startAddress"/>, 
        /// die Startadresse und <paramref name="length"/> die Länge des zu schützenden Speicherbereichs.
        /// <paramref name="writeProtect"/> gibt an, ob dieses Blöcke Schreibgeschützt oder nicht
        /// sein sollen. Der Wert Null steht für "nicht geschützt", der Wert 1 für "geschützt".
        /// </summary>
        /// <param name="startAddress">Startadresse</param>
        /// <param name="length">Länge des Speicherbereich im Byte</param>
        /// <param name="writeProtect">Schreibschutz</param>
        /// <returns>
        /// True, wenn der Schreibschutz erfolgreich gesetzt werden konnte, ansonste False.
        /// </returns>
        private bool WriteProtect(uint startAddress, uint length, int writeProtect)
        {
            commandStatus = MCNetCommandStatus.NONE;
            clientStatus = MCNetClientStatus.NONE;

            WriteProtectCommand command = new WriteProtectCommand();
            command.Address = startAddress;
            command.Length = length;
            command.WriteProtect = writeProtect;

            if (!ProcessCommand(command))
                return false;

            if (command.Status != MCNetCommandStatus.OK)
            {
                commandStatus = command.Status;
                return false;
            }

            commandStatus = MCNetCommandStatus.OK;
            clientStatus = MCNetClientStatus.OK;
            return true;
        }


        /// <summary>
        /// Bestimmt die Checksumme der Daten im Arbeitsspeicher bzw. Flash-Speicher im
        /// Microcontroller. Der Speicherbereich ab Startadresse <paramref name="startAddress"/> wird 
        /// für die Länge <paramref name="length"/> berechnet 
        /// </summary>
        /// <param name="startAddress">Die Startadresse</param>
        /// <param name="length">Länge des Speicherbereich</param>
        /// <returns>Liefert die Checksumme, ansonsten null.</returns>
        private uint ComputeChecksum(uint startAddress, uint length)
        {
            commandStatus = MCNetCommandStatus.NONE;
            clientStatus = MCNetClientStatus.NONE;

            CRCCommand command = new CRCCommand();
            command.Address = startAddress;
            command.Length = length;
            if (!ProcessCommand(command))
                return 0;

            if (command.Status != MCNetCommandStatus.OK)
            {
                commandStatus = command.Status;
                return 0;
            }

            commandStatus = MCNetCommandStatus.OK;
            clientStatus = MCNetClientStatus.OK;
            return command.Checksum;
        }


        /// <summary>
        /// Prüft anhand der angegebene Startadresse <paramref name="startAddress"/> und länge <paramref name="length"/> 
        /// der zu prüfenden Speicherbereich muss in einem Flash-Sektor liegen (ansonsten wird ein Parameterfehler 
        /// gemeldet), ob der Sektor wirklich gelöscht ist bzw. wirklich nichts drinnen steht.
        /// </summary>
        /// <param name="startAddress">Startadresse</param>
        private bool IsFlashSectorEmpty(uint startAddress, uint length)
        {
            commandStatus = MCNetCommandStatus.NONE;
            clientStatus = MCNetClientStatus.NONE;

            BlankCheckCommand command = new BlankCheckCommand();
            command.Address = startAddress;
            command.Length = length;
            if (!ProcessCommand(command))
                return false;

            if (command.Status != MCNetCommandStatus.OK)
            {
                commandStatus = command.Status;
                return false;
            }

            commandStatus = MCNetCommandStatus.OK;
            clientStatus = MCNetClientStatus.OK;
            return command.IsFlashSectorEmpty;
        }


        /// <summary>
        /// Diese Methode teilt dem Microcontroller mit, dass die im Rahmenwerk vorhandene Binärdatendatei 
        /// von der Startadresse <paramref name="startAddress"/> und mit der Länge <paramref name="count"/> 
        /// in den Arbeitsspeicher geschrieben wird. Im Microcontroller wird im Bootlader eine Vorbereitung geschaffen, 
        /// nach einer bestimmten Minimallänge von dem geschickten Datenpakete eine Checksumme zu bilden. 
        /// </summary>
        /// <param name="startAddress">Startadresse im Microcontroller</param>
        /// <param name="count">Anzahl der Bytes, die ab Startadresse abgefragt werden sollen.</param>
        /// <returns>Eine Zahl &lt; 0 bedeutet die Anforderung wurde abgelehnt, 
        /// ansonsten liefert die Methode die Datenpaketlänge (ohne Header) dieser Abfrage. 
        /// Dies ist für die Berechnung der Datenblöckgrößen wichtig.
        /// </returns>
        private int RequestDownload (uint startAddress, int count)
        {
            commandStatus = MCNetCommandStatus.NONE;
            clientStatus = MCNetClientStatus.NONE;

            RequestDownloadCommand command = new RequestDownloadCommand();
            command.Address = startAddress;
            command.Length = (uint)count;

            // A second try is made only when the device rejects compression. Compress is then
            // switched off for good, which also affects later transfers.
            for (int i = 0; i < 2; i++)
            {
                command.Compress = Compress;

                if (!ProcessCommand(command))
                    return -1;

                if (command.Status == MCNetCommandStatus.COMPRESS_NOT_SUPPORT)
                {
                    Compress = false;
                    continue;
                }
                else if (command.Status != MCNetCommandStatus.OK)
                {
                    clientStatus = client.Status;
                    return -1;
                }
                break;
            }

            // The usable payload per packet is the block size the device reports minus the
            // download header length.
            int answerPackageLengthWithoutHeader = command.BlockSize - MCNetSettings.TRANSFER_DATA_DOWNLOAD_ANSWER_COMMAND_HEADER_LENGTH;
            commandStatus = MCNetCommandStatus.OK;
            clientStatus = MCNetClientStatus.OK;
            return answerPackageLengthWithoutHeader;
        }


        /// <summary>
        /// Diese Methode teilt dem Microcontroller mit, dass sie von einer vom Microcontroller 
        /// vorgegeben Startadresse <paramref name="startAddress"/> Daten lesen will. 
        /// </summary>
        /// <param name="startAddress">Startadresse im Microcontroller</param>
        /// <param name="count">Anzahl der Bytes, die ab Startadresse abgefragt werden sollen.</param>
        /// <returns>Eine Zahl &lt; 0 bedeutet die Anforderung wurde abgelehnt, 
        /// ansonsten liefert die Methode die Datenpaketlänge (ohne Header) dieser Abfrage. 
        /// Dies ist für die Berechnung der Datenblöckgrößen wichtig.
        /// </returns>
        private int RequestUpload (uint startAddress, int count)
        {
            commandStatus = MCNetCommandStatus.NONE;
            clientStatus = MCNetClientStatus.NONE;

            RequestUploadCommand command = new RequestUploadCommand();
            command.Address = startAddress;
            command.Length = (uint)count;

            for (int i = 0; i < 2; i++)
            {
                command.Compress = Compress;
                if (!ProcessCommand(command))
                    return -1;

                if (command.Status == MCNetCommandStatus.COMPRESS_NOT_SUPPORT)
                {
                    Compress = false;
                    continue;
                }
                else if (command.Status != MCNetCommandStatus.OK)
                {
                    clientStatus = client.Status;
                    return -1;
                }
                break;
            }

            int answerPackageLengthWithoutHeader = command.BlockSize - MCNetSettings.TRANSFER_DATA_UPLOAD_ANSWER_COMMAND_HEADER_LENGTH;
            commandStatus = MCNetCommandStatus.OK;
            clientStatus = MCNetClientStatus.OK;
            return answerPackageLengthWithoutHeader;
        }

        /// <summary>
        /// Verarbeitet das angegebene Commando.
        /// </summary>
        /// <param name="command">Kommandoklasse.</param>
        /// <returns>True wenn bearbeitet worden, ansonste False.</returns>
        private bool ProcessCommand (IInstructionSet command)
        {
            // Up to three tries, with a one-second wait and reconnect after each failed one. On
            // success the command's own status is copied into commandStatus, so true only means a
            // reply came back.
            client.SetCommand(command);

            for (int i = 0; i < 3; i++)
            {
                client.ProcessCommand();

                if (client.Status == MCNetClientStatus.OK)
                {
                    clientStatus = client.Status;
                    commandStatus = command.Status;
                    return true;
                }

                Thread.Sleep(1000);
                client.Connect();
            }

            clientStatus = client.Status;
            return false;
        }

    }
}

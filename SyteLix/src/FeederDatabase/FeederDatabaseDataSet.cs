/*
 * Base for the per-type data-set handlers, holding the device protocol they share. Subclasses keep
 * old and new DynamicStruct layouts built from two definition files, plus one BLOCK_SIZE scratch
 * buffer, and implement conversion, text dumps and transfers through the abstract members. The
 * transfers in the subclasses run between StartCommunication and EndCommunication, with GetData
 * and SetData moving single blocks in between. Each protocol step retries with a 500 ms pause and
 * throws when its attempts run out.
 */
using SyteLix.Collections;
using SyteLix.Communication.FeederDatabaseProtocol;
using SyteLix.Exceptions;

using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;


namespace SyteLix.FeederDatabase
{
    public abstract class FeederDatabaseDataSet
    {
        /// <summary>
        /// Size in bytes of every block exchanged with the device and of every record payload in
        /// the converted files.
        /// </summary>
        public const int BLOCK_SIZE = 128;
        protected List<DynamicStruct> oldDataList = null;
        protected List<DynamicStruct> newDataList = null;
        protected FeederDatabaseDefFile oldDefFile = null;
        protected FeederDatabaseDefFile newDefFile = null;
        /// <summary>
        /// Scratch buffer shared by all methods of one instance. Calls on the same instance must
        /// not overlap, and whatever one call leaves here is what the next call starts from.
        /// </summary>
        protected byte[] blockData = null;
        /// <summary>
        /// Written into the MaschinenNummer field of each block during Convert. It stays 0 unless
        /// SetMachineNumber is called first.
        /// </summary>
        protected int machineNumber = 0;
        protected Logger logger = null;
        
        public FeederDatabaseDataSet()
        {
            blockData = new byte[BLOCK_SIZE];
            logger = LogManager.GetLogger("SyteLix.FeederDatabase");
        }
        public abstract void ReadOldDefFile(String fileName);
        public abstract void ReadNewDefFile(String fileName);
        public void SetMachineNumber(int number)
        {
            machineNumber = number;
        }
        public abstract void Convert(FeederDataBaseFile dataFile, BinaryWriter writer);
        public abstract void WriteTextFile(FeederDataBaseFile dataFile, StreamWriter writer);
        public abstract void ReceiveFromFeederDatabase(FeederDatabaseClient client, 
            BinaryWriter writer);
        public abstract void SendToFeederDatabase(FeederDatabaseClient client, 
            String fileName);

        /// <summary>
        /// Maps each definition entry to one element at its own offset: FieldType 0 up to 4 bytes
        /// is INT32, up to 8 bytes INT64, and anything else STRING. Array counts are not expanded
        /// here, unlike in BlockData.CreateBlockStruct.
        /// </summary>
        protected void CreateStruct(DynamicStruct dynamicStruct, FeederDatabaseDefFileEntry [] entries)
        {
            dynamicStruct.SetBlockSize(BLOCK_SIZE);
            for (int i = 0; i < entries.Length; i++)
            {
                DynamicStructEntry entry = new DynamicStructEntry();
                if (entries[i].FieldType == 0 && entries[i].ValueLength <= 4)
                {
                    entry.Type = DynamicStructEntryType.INT32;
                }
                else if (entries[i].FieldType == 0 && entries[i].ValueLength <= 8)
                {
                    entry.Type = DynamicStructEntryType.INT64;
                }
                else
                {
                    entry.Type = DynamicStructEntryType.STRING;
                }
                entry.Begin = entries[i].ValueBegin;
                entry.Length = entries[i].ValueLength;
                entry.Name = entries[i].ValueName;
                dynamicStruct.AddElement(entry);
            }
        }
        protected void StartCommunication(FeederDatabaseClient client)
        {
            ConnectionStartCommand command =
                    new ConnectionStartCommand();
            // retries runs from 3 down to 0, so the command is tried up to four times. If the
            // client succeeds but the command fails on the last try, an ArgumentException carries
            // its status and error code. If the client never succeeds,
            // ConnectionToDeviceFailedException follows the final 500 ms pause.
            int retries = 3;
            while (retries >= 0)
            {
                client.ProcessCommand(command);
                if (client.Status == FeederClientStatus.SUCCESS)
                {
                    if (command.Status == FeederDatabaseCommandStatus.SUCCESS)
                    {
                        return;
                    }
                    if (retries == 0)
                    {
                        this.logger.Trace(string.Format("Fehler beim StartCommunication command: Status {0}, ErrorCode: 0x{1:X}", command.Status, command.ErrorCode));
                        throw new ArgumentException(string.Format("Fehler beim StartCommunication command: Status {0}, ErrorCode: 0x{1:X}", command.Status, command.ErrorCode));
                    }
                }
                --retries;
                Thread.Sleep(500);
            }
            this.logger.Trace(string.Format("Konnte keine Verbindung zur Datenbank des Tränkeautomaten aufbauen. Clientstatus: {0}", client.Status));
            throw new ConnectionToDeviceFailedException();
        }
        protected void EndCommunication(FeederDatabaseClient client)
        {
            ConnectionEndCommand command = new ConnectionEndCommand();
            // Uses the same four-try loop as StartCommunication, but both failure paths end in an
            // ArgumentException.
            int retries = 3;
            while (retries >= 0)
            {
                client.ProcessCommand(command);
                if (client.Status == FeederClientStatus.SUCCESS)
                {
                    if (command.Status == FeederDatabaseCommandStatus.SUCCESS)
                    {
                        return;
                    }
                    if (retries == 0)
                    {
                        this.logger.Trace(string.Format("Fehler beim EndCommunication command: Status {0}, ErrorCode: 0x{1:X}", command.Status, command.ErrorCode));
                        throw new ArgumentException(string.Format("Fehler beim EndCommunication command: Status {0}, ErrorCode: 0x{1:X}", command.Status, command.ErrorCode));
                    }
                }
                --retries;
                Thread.Sleep(500);
            }
            this.logger.Trace(string.Format("Konnte die Verbindung zur Datenbank des Tränkeautomaten nicht abbauen. Clientstatus: {0}", client.Status));
            throw new ArgumentException(string.Format("Konnte die Verbindung zur Datenbank des Tränkeautomaten nicht abbauen. Clientstatus: {0}", client.Status));
        }
        protected void GetData(FeederDatabaseClient client, int blockNumber, 
                DataSetType type, byte[] data)
        {
            // Block 0 of these three types is never read. The method returns and leaves data
            // untouched, so the caller's buffer keeps its previous contents.
            if ((type == DataSetType.KRAFT_FUTTER ||
                type == DataSetType.NOTIZEN ||
                type == DataSetType.TRAENKE_DATEN) && blockNumber == 0)
            {
                return;
            }
            ReceiveDataCommand dataCommand = new ReceiveDataCommand();
            dataCommand.Number = blockNumber;
            dataCommand.Type = type;
            this.logger.Trace<int, DataSetType>("GetData: BlockNumber: {0}, DatasetType: {1}", blockNumber, type);
            int retries = 3;
            while (retries >= 0)
            {
                client.ProcessCommand(dataCommand);
                if (client.Status == FeederClientStatus.SUCCESS)
                {
                    // The reply is copied before its status is checked, so after a failed final
                    // try, data holds that failed reply when the exception is thrown.
                    dataCommand.GetData(data, 0, BLOCK_SIZE);
                    if (dataCommand.Status ==
                            FeederDatabaseCommandStatus.SUCCESS)
                    {
                        return;
                    }
                    if (retries == 0)
                    {
                        this.logger.Trace(string.Format("Fehler beim Lesen von Daten: Status {0}, ErrorCode: 0x{1:X}, Type: {2}, Nummer: {3}", dataCommand.Status, dataCommand.ErrorCode, type, blockNumber));
                        throw new ArgumentException(String.Format(
                            "Fehler beim Lesen von Daten: Status {0}, ErrorCode: 0x{1:X}, Type: {2}, Nummer: {3}",
                            dataCommand.Status, dataCommand.ErrorCode, type, blockNumber));
                    }
                }
                --retries;
                Thread.Sleep(500);
            }
            this.logger.Trace(string.Format("Fehler beim Einlesen, Clientstatus: {0}, Type: {1}, Nummer: {2}", client.Status, type, blockNumber));
            throw new ArgumentException(String.Format(
                            "Fehler beim Einlesen, Clientstatus: {0}, Type: {1}, Nummer: {2}",
                            client.Status, type, blockNumber));
        }
        protected void SetData(
                FeederDatabaseClient client,
                int blockNumber,
                DataSetType type,
                byte[] data)
        {
            // Writing takes two commands: a prepare step, tried up to four times, must succeed
            // before the block is sent. Block 0 of the same three types is skipped, as in GetData.
            if ((type == DataSetType.KRAFT_FUTTER ||
                        type == DataSetType.NOTIZEN ||
                        type == DataSetType.TRAENKE_DATEN) && 
                    blockNumber == 0)
            {
                return;
            }
            logger.Trace<int, DataSetType>("SetData: BlockNumber: {0}, DatasetType: {1}", blockNumber, type);
            PrepareSendDataCommand prepareDataCommand =
                new PrepareSendDataCommand();
            prepareDataCommand.Number = blockNumber;
            prepareDataCommand.Type = type;
            int retries = 3;
            bool isSucceeded = false;
            while (retries >= 0)
            {
                client.ProcessCommand(prepareDataCommand);
                if (client.Status == FeederClientStatus.SUCCESS &&
                    prepareDataCommand.Status ==
                            FeederDatabaseCommandStatus.SUCCESS)
                {
                    isSucceeded = true;
                    break;
                }
                --retries;
                Thread.Sleep(500);
            }
            if (!isSucceeded)
            {
                logger.Trace(string.Format("Fehler bei der Vorbereitung für das Schreiben von Daten: Status {0}, ErrorCode: 0x{1:X}, Type: {2}, Nummer: {3}",
                            prepareDataCommand.Status,
                            prepareDataCommand.ErrorCode,
                            type, blockNumber));
                throw new ArgumentException(String.Format(
                            "Fehler bei der Vorbereitung für das Schreiben von Daten: Status {0}, ErrorCode: 0x{1:X}, Type: {2}, Nummer: {3}",
                            prepareDataCommand.Status,
                            prepareDataCommand.ErrorCode,
                            type, blockNumber));
            }
            SendDataCommand sendDataCommand =
                new SendDataCommand();
            sendDataCommand.Number = blockNumber;
            sendDataCommand.Type = type;
            // Only the first BLOCK_SIZE bytes of data are sent, so any longer tail of the buffer
            // is ignored.
            sendDataCommand.SetData(data, 0, BLOCK_SIZE);
            retries = 3;
            isSucceeded = false;
            // This loop runs while retries is above 0, so the send is tried at most three times,
            // one fewer than the prepare step.
            while (retries > 0)
            {
                client.ProcessCommand(sendDataCommand);
                if (client.Status == FeederClientStatus.SUCCESS &&
                    sendDataCommand.Status ==
                            FeederDatabaseCommandStatus.SUCCESS)
                {
                    return;
                }
                --retries;
                Thread.Sleep(500);
            }
            logger.Trace(string.Format("Fehler beim Schreiben von Daten: Status {0}, ErrorCode: 0x{1:X}, Typ: {2}, Nummer: {3}",
                                sendDataCommand.Status,
                                sendDataCommand.ErrorCode,
                                type,
                                blockNumber));
            throw new ArgumentException(String.Format(
                    "Fehler beim Schreiben von Daten: Status {0}, ErrorCode: 0x{1:X}, Typ: {2}, Nummer: {3}",
                    sendDataCommand.Status,
                    sendDataCommand.ErrorCode,
                    type,
                    blockNumber));
        }
    }


}

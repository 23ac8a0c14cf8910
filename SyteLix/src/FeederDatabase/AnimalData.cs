/*
 * Moves per-animal TRAENKE_DATEN blocks between a feeder data file, a converted binary file, a
 * text dump and the feeder database. The caller supplies parallel animal-number and status arrays
 * through the two setters. Each loop then visits only positions whose status has a nonzero low
 * nibble. Both definition readers build one DynamicStruct per data-set id. Convert copies field
 * values from the first old struct into the first new one. The device methods stream the same 'T'
 * record format that Convert writes.
 */
using SyteLix.Collections;
using SyteLix.Communication.FeederDatabaseProtocol;
using System;
using System.Collections.Generic;
using System.IO;

namespace SyteLix.FeederDatabase
{
    public class AnimalData : FeederDatabaseDataSet
    {
        /// <summary>
        /// Animal numbers, indexed in step with animalStatusList. Both arrays must be set before
        /// ReadNewDefFile or any transfer method runs. The status array must be at least as long as
        /// this one, since every loop indexes both with the same counter.
        /// </summary>
        private int[] animalNumberList = null;
        private int[] animalStatusList = null;

        public void SetAnimalNumberList(int [] animalNumberList)
        {
            this.animalNumberList = animalNumberList;
        }
        public void SetAnimalStatusList(int [] animalStatusList)
        {
            this.animalStatusList = animalStatusList;
        }
        /// <summary>
        /// Builds one empty struct per TRAENKE_DATEN id of the old definition, and clears the
        /// shared buffer that ReadNewDefFile seeds its blocks from. Old blocks are only added
        /// later, when Convert or WriteTextFile reads the data file.
        /// </summary>
        public override void ReadOldDefFile(String fileName)
        {
            oldDataList = new List<DynamicStruct>();
            oldDefFile = new FeederDatabaseDefFile();
            oldDefFile.ReadDataSetDescription(fileName);

            for(int i = 0; i < blockData.Length; i++)
            {
                blockData[i] = 0;
            }
            int[] dataSetIDList =
                oldDefFile.GetDataSetIDList(DataSetType.TRAENKE_DATEN);
            foreach (int id in dataSetIDList) {
                DynamicStruct dynamicStruct = new DynamicStruct();
                dynamicStruct.SetBlockSize(BLOCK_SIZE);
                oldDataList.Add(dynamicStruct);
                CreateStruct(dynamicStruct,
                    oldDefFile.GetDataSetFeldNameList(DataSetType.TRAENKE_DATEN, id));
            }
        }
        public override void ReadNewDefFile(String fileName)
        {
            newDataList = new List<DynamicStruct>();
            newDefFile = new FeederDatabaseDefFile();
            newDefFile.ReadDataSetDescription(fileName);
            int[] dataSetIDList =
                newDefFile.GetDataSetIDList(DataSetType.TRAENKE_DATEN);
            foreach (int id in dataSetIDList) {
                DynamicStruct dynamicStruct = new DynamicStruct();
                dynamicStruct.SetBlockSize(BLOCK_SIZE);
                newDataList.Add(dynamicStruct);
                CreateStruct(dynamicStruct, 
                    newDefFile.GetDataSetFeldNameList(DataSetType.TRAENKE_DATEN, id));

                // Seeds the new struct with one block per selected animal, keyed by animal number,
                // so it holds exactly the animals Convert will copy. Example: numbers {5, 7} with
                // statuses {0x21, 0x20} give a single block, for animal 5, because 0x20 & 0x0F is
                // 0.
                for(int j = 0; j < animalNumberList.Length; j++)
                {
                    if ((animalStatusList[j] & 0x0F) != 0)
                    {
                        dynamicStruct.AddBlock(animalNumberList[j], blockData, 0);
                    }
                }
            }
        }
        public override void Convert(FeederDataBaseFile dataFile, BinaryWriter writer)
        {
            // Every old struct is filled with the same per-animal blocks from the data file. A
            // missing animal block aborts with an ArgumentException before anything is written.
            for (int i = 0; i < oldDataList.Count; i++)
            {
                for (int k = 0; k < animalNumberList.Length; k++)
                {
                    int tierNumber = animalNumberList[k];
                    if ((animalStatusList[k] & 0x0F) != 0)
                    {
                        if (!dataFile.GetData(tierNumber, DataSetType.TRAENKE_DATEN, blockData))
                        {
                            throw new ArgumentException(String.Format("Fehler beim Einlesen der Tränkedaten, bei Tier: {0}", tierNumber));
                        }
                        oldDataList[i].AddBlock(tierNumber, blockData, 0);
                    }
                }
            }
            // With no old or no new data set there is nothing to map, and the writer receives no
            // records.
            if(oldDataList.Count == 0 || newDataList.Count == 0)
            {
                return;
            }
            // Only the first old and the first new struct take part. Each field of each selected
            // animal is read from the old layout and handed, as its (name, value) pair, to the new
            // struct under the same animal number.
            DynamicStruct oldDataStruct = oldDataList[0];
            DynamicStruct newDataStruct = newDataList[0];
            String[] keyList = oldDataStruct.GetElementNameList();
            Tuple<String, Object> valueItem;
            for (int j=0;j<animalNumberList.Length;j++)
            {
                if ((animalStatusList[j] & 0x0F) != 0)
                {
                    foreach (String key in keyList)
                    {
                        valueItem = oldDataStruct.GetValue(animalNumberList[j], key);
                        newDataStruct.SetValue(animalNumberList[j], valueItem);
                    }
                }
            }
            // Each new block gets the machine number and is written as 'T', the id as two bytes
            // high first, then BLOCK_SIZE bytes. Example: id 300 (0x012C) gives 0x01, 0x2C. Ids
            // above 0xFFFF lose their upper bits.
            newDataStruct = newDataList[0];
            int[] blockIDList = newDataStruct.GetBlockIDList();
            for (int i = 0; i < blockIDList.Length; i++)
            {
                newDataStruct.SetValue(blockIDList[i], "MaschinenNummer", machineNumber);
                newDataStruct.GetBlock(blockIDList[i], blockData, 0);
                writer.Write('T');
                writer.Write((byte)((blockIDList[i] & 0xFF00) >> 8));
                writer.Write((byte)(blockIDList[i] & 0xFF));
                writer.Write(blockData, 0, BLOCK_SIZE);
            }
        }
        public override void WriteTextFile(FeederDataBaseFile dataFile, StreamWriter writer)
        {
            for (int i = 0; i < oldDataList.Count; i++)
            {
                for (int k = 0; k < animalNumberList.Length; k++)
                {
                    int tierNumber = animalNumberList[k];
                    if ((animalStatusList[k] & 0x0F) != 0)
                    {
                        if (!dataFile.GetData(tierNumber, DataSetType.TRAENKE_DATEN, blockData))
                        {
                            throw new ArgumentException(String.Format("Fehler beim Einlesen der Tränkedaten, bei Tier: {0}", tierNumber));
                        }
                        oldDataList[i].AddBlock(tierNumber, blockData, 0);
                    }
                }
            }
            // For each selected animal, writes a header line, then one 'name: value' line per
            // field with the label left-aligned in a 100-character column. Two blank lines follow
            // each animal, and two more follow at the end.
            if (oldDataList.Count > 0)
            {
                Tuple<String, Object> valueItem;
                for (int j = 0; j < animalNumberList.Length; j++)
                {
                    if ((animalStatusList[j] & 0x0F) != 0)
                    {
                        writer.WriteLine("{0,-100}: {1}",
                            "TraenkeDaten", animalNumberList[j]);
                        String[] keyList = oldDataList[0].GetElementNameList();
                        foreach (String key in keyList)
                        {
                            valueItem = oldDataList[0].GetValue(animalNumberList[j], key);
                            writer.WriteLine("{0,-100}: {1}", valueItem.Item1, valueItem.Item2);
                        }
                        writer.WriteLine();
                        writer.WriteLine();
                    }
                }
                writer.WriteLine();
                writer.WriteLine();
            }
        }

        /// <summary>
        /// Reads each selected animal's block inside one start/end session and writes it as a 'T'
        /// record, the layout SendToFeederDatabase reads back. For animal number 0 the base GetData
        /// returns without reading, so that record carries whatever blockData held before.
        /// </summary>
        public override void ReceiveFromFeederDatabase(FeederDatabaseClient client, BinaryWriter writer)
        {
            StartCommunication(client);
            for (int i = 0; i < animalNumberList.Length; i++)
            {
                if ((animalStatusList[i] & 0x0F) != 0)
                {
                    GetData(client, animalNumberList[i],
                        DataSetType.TRAENKE_DATEN, blockData);
                    writer.Write('T');
                    writer.Write((byte)((animalNumberList[i] & 0xFF00) >> 8));
                    writer.Write((byte)(animalNumberList[i] & 0xFF));
                    writer.Write(blockData, 0, BLOCK_SIZE);
                }
            }
            EndCommunication(client);
        }

        public override void SendToFeederDatabase(FeederDatabaseClient client, String fileName)
        {
            FileStream fs =
                new FileStream(fileName, FileMode.Open, FileAccess.Read);

            if (fs == null)
            {
                return;
            }
            BinaryReader reader =
                new BinaryReader(fs);
            // Each record is one marker byte, two number bytes and a BLOCK_SIZE block, so 131
            // bytes are read per pass. A shorter read ends the loop, and records whose marker is
            // not 'T' are skipped.
            byte[] databuf = new byte[BLOCK_SIZE + 3];
            byte[] blockbuf = new byte[BLOCK_SIZE];
            StartCommunication(client);
            while (true)
            {
                int count = reader.Read(databuf, 0, BLOCK_SIZE + 3);
                if (count < (BLOCK_SIZE + 3))
                {
                    break;
                }
                if (databuf[0] == (byte)'T')
                {
                    // Rebuilds the big-endian number; for example, bytes 0x01, 0x2C give 300.
                    // SetData skips block 0 for this type.
                    int blockNumber = databuf[1];
                    blockNumber <<= 8;
                    blockNumber |= databuf[2];            
                    
                    Array.Copy(databuf, 3, blockbuf, 0, BLOCK_SIZE);
                    SetData(client, blockNumber, DataSetType.TRAENKE_DATEN, blockbuf);
                }
            }
            reader.Close();
            EndCommunication(client);
        }
    }
}

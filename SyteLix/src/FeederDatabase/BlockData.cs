/*
 * Handles the BLOCK_DATEN data sets, each kept as its own DynamicStruct keyed by its data-set id,
 * with array fields expanded into numbered scalar elements. The two definition readers build the
 * old and new layouts. For each data set they also record the name of its second definition entry
 * with its list position. Convert, WriteTextFile and ReceiveFromFeederDatabase refill the old
 * structs from the data file or the device. GetAnimalNumberList then reads one named array out of
 * them, and SendToFeederDatabase pushes only the ids the new definition marks for sending.
 */
using SyteLix.Collections;
using SyteLix.Communication.FeederDatabaseProtocol;
using System;
using System.Collections.Generic;
using System.IO;

namespace SyteLix.FeederDatabase
{
    public class BlockData : FeederDatabaseDataSet
    {
        /// <summary>
        /// Pairs the name of each data set's second definition entry with that data set's index in
        /// oldDataList, so GetAnimalNumberList can find the data set holding a given array. Every
        /// data set therefore needs at least two entries.
        /// </summary>
        List<Tuple<String, int>> oldKeyList = null;
        List<Tuple<String, int>> newKeyList = null;

        public BlockData() : base()
        {
            oldKeyList = new List<Tuple<string, int>>();
            newKeyList = new List<Tuple<string, int>>();
        }
        public override void ReadOldDefFile(String fileName)
        {
            int index = 0;
            oldDataList = new List<DynamicStruct>();
            oldDefFile = new FeederDatabaseDefFile();
            oldDefFile.ReadDataSetDescription(fileName);
            logger.Trace("Old Def File: {0}", fileName);
            int [] dataSetIDList =
                oldDefFile.GetDataSetIDList(DataSetType.BLOCK_DATEN);

            // Structs are added in the order the definition lists the ids. Convert, WriteTextFile
            // and ReceiveFromFeederDatabase depend on that order, because they index oldDataList
            // by position in the same id list.
            foreach (int id in dataSetIDList) {
                DynamicStruct dynamicStruct = new DynamicStruct();
                dynamicStruct.SetBlockSize(BLOCK_SIZE);
                oldDataList.Add(dynamicStruct);
                FeederDatabaseDefFileEntry[] entryList = 
                    oldDefFile.GetDataSetFeldNameList(DataSetType.BLOCK_DATEN, id);
                CreateBlockStruct(dynamicStruct, entryList);
                oldKeyList.Add(new Tuple<String, int>(entryList[1].ValueName, index++));
            }
        }
        public override void ReadNewDefFile(String fileName)
        {
            int index = 0;
            newDataList = new List<DynamicStruct>();
            logger.Trace("New Def File: {0}", fileName);
            newDefFile = new FeederDatabaseDefFile();
            newDefFile.ReadDataSetDescription(fileName);
            // New structs are seeded from this zeroed buffer, so fields that the old data does not
            // supply stay zero in the output.
            for (int i = 0; i < blockData.Length; i++)
            {
                blockData[i] = 0;
            }
            int[] dataSetIDList =
                newDefFile.GetDataSetIDList(DataSetType.BLOCK_DATEN);
            foreach (int id in dataSetIDList) {
                DynamicStruct dynamicStruct = new DynamicStruct();
                dynamicStruct.SetBlockSize(BLOCK_SIZE);
                // Each new struct holds exactly one block, keyed by its own data-set id. Convert
                // pairs old and new structs through this first id.
                dynamicStruct.AddBlock(id, blockData, 0);
                newDataList.Add(dynamicStruct);
                FeederDatabaseDefFileEntry[] entryList = 
                    newDefFile.GetDataSetFeldNameList(DataSetType.BLOCK_DATEN, id);
                CreateBlockStruct(dynamicStruct, entryList);
                newKeyList.Add(new Tuple<String, int>(entryList[1].ValueName, index++));
            }
        }
        public override void Convert(FeederDataBaseFile dataFile, BinaryWriter writer)
        {
            int[] dataSetIDList =
                oldDefFile.GetDataSetIDList(DataSetType.BLOCK_DATEN);

            for (int i = 0; i < dataSetIDList.Length; i++)
            {
                // Clearing first keeps each old struct at a single block, the one just read, so
                // repeated calls do not stack blocks. A missing block aborts with an
                // ArgumentException before any output.
                oldDataList[i].Clear();
                if(dataFile.GetData(dataSetIDList[i],
                    DataSetType.BLOCK_DATEN,
                    blockData) == false)
                {
                    throw new ArgumentException(String.Format("Fehler beim Einlesen der Blockdaten, " +
                        "bei Index: {0}", dataSetIDList[i]));
                }

                oldDataList[i].AddBlock(dataSetIDList[i], blockData, 0);
            }
            // Pairs each old struct with the new struct whose first block id is the same. Old data
            // sets with no counterpart in the new definition are dropped, and unmatched new ones
            // keep their zeroed seed block.
            foreach (DynamicStruct oldDataStruct in oldDataList)
            {
                DynamicStruct newDataStruct = null;
                int[] oldIDList = oldDataStruct.GetBlockIDList();
                int[] newIDList = null;
                if(oldIDList.Length == 0)
                {
                    continue;
                }
                foreach (DynamicStruct dataStruct in newDataList)
                {
                    newIDList = dataStruct.GetBlockIDList();
                    if (newIDList.Length == 0)
                    {
                        continue;
                    }
                    if(oldIDList[0] == newIDList[0])
                    {
                        newDataStruct = dataStruct;
                        break;
                    }
                }
                if(newDataStruct == null)
                {
                    continue;
                }
                // Every old element is handed as its (name, value) pair to the matched new block.
                String[] keyList = oldDataStruct.GetElementNameList();
                foreach (String key in keyList)
                {
                    Tuple<String, Object> valueItem = oldDataStruct.GetValue(oldIDList[0], key);
                    newDataStruct.SetValue(newIDList[0], valueItem);
                }
            }
            // Output follows the new definition's id order, which matches newDataList because
            // ReadNewDefFile built both from the same list. Each block gets the machine number and
            // is written as 'B', the id as two bytes high first, then BLOCK_SIZE bytes. Example:
            // id 258 gives 0x01, 0x02.
            dataSetIDList = 
                newDefFile.GetDataSetIDList(DataSetType.BLOCK_DATEN);
            for (int i = 0; i < dataSetIDList.Length; i++)
            {
                newDataList[i].SetValue(dataSetIDList[i], "MaschinenNummer", machineNumber);
                newDataList[i].GetBlock(dataSetIDList[i], blockData, 0);
                writer.Write('B');
                writer.Write((byte)((dataSetIDList[i] & 0xFF00) >> 8));
                writer.Write((byte)(dataSetIDList[i] & 0xFF));
                writer.Write(blockData, 0, BLOCK_SIZE);
            }
        }
        public override void ReceiveFromFeederDatabase(FeederDatabaseClient client, 
            BinaryWriter writer)
        {
            // Reads every old data set from the device in one session and stores it in
            // oldDataList, so GetAnimalNumberList then sees the device's values. Each block is
            // also written as a 'B' record in Convert's layout.
            StartCommunication(client);
            int[] dataSetIDList =
                oldDefFile.GetDataSetIDList(DataSetType.BLOCK_DATEN);
            for (int i = 0; i < dataSetIDList.Length; i++)
            {
                GetData(client, dataSetIDList[i], DataSetType.BLOCK_DATEN, blockData);
                oldDataList[i].Clear();
                oldDataList[i].AddBlock(dataSetIDList[i], blockData, 0);
                writer.Write('B');
                writer.Write((byte)((dataSetIDList[i] & 0xFF00) >> 8));
                writer.Write((byte)(dataSetIDList[i] & 0xFF));
                writer.Write(blockData, 0, BLOCK_SIZE);
            }
            EndCommunication(client);
        }
        public override void SendToFeederDatabase(FeederDatabaseClient client, String fileName)
        {
            FeederDataBaseFile dataFile = new FeederDataBaseFile();
            dataFile.Read(fileName);

            // Only ids from the new definition's send list are looked up in the data file and
            // written to the device. A missing id throws after the earlier ids have already been
            // sent.
            byte[] data = new byte[BLOCK_SIZE + 3];
            StartCommunication(client);
            int[] sendIDList = newDefFile.GetSendBlockDatenList();
            foreach (int blockID in sendIDList)
            {
                if (!dataFile.GetData(blockID, DataSetType.BLOCK_DATEN, data))
                {
                    throw new ArgumentException(String.Format("Fehler beim Einlesen der Blockdaten, " +
                        "bei Index: {0}", blockID));
                }
                SetData(client, blockID, DataSetType.BLOCK_DATEN, data);
            }
            EndCommunication(client);
        }
        public override void WriteTextFile(FeederDataBaseFile dataFile, StreamWriter writer)
        {
            bool result = false;
            int[] dataSetIDList =
                oldDefFile.GetDataSetIDList(DataSetType.BLOCK_DATEN);

            for (int i = 0; i < dataSetIDList.Length; i++)
            {
                oldDataList[i].Clear();
                result = dataFile.GetData(dataSetIDList[i],
                    DataSetType.BLOCK_DATEN,
                    blockData);
                if (result == false)
                {
                    throw new ArgumentException(String.Format("Fehler beim Einlesen der Blockdaten, " +
                        "bei Index: {0}", dataSetIDList[i]));
                }

                oldDataList[i].AddBlock(dataSetIDList[i], blockData, 0);
            }

            // Dumps each old struct under a 'Blockdaten' header carrying its first block id, then
            // one 'name: value' line per element, with labels padded to 100 characters. Structs
            // without blocks are skipped.
            foreach (DynamicStruct oldDataStruct in oldDataList)
            {
                String[] elementNameList = oldDataStruct.GetElementNameList();
                int[] dataSetIdList = oldDataStruct.GetBlockIDList();
                
                if (dataSetIdList.Length == 0)
                {
                    continue;
                }
                writer.WriteLine("{0,-100}: {1}", "Blockdaten", dataSetIdList[0]);
                foreach (String elementName in elementNameList)
                {
                    Tuple<String, Object> valueItem = oldDataStruct.GetValue(dataSetIdList[0], elementName);
                    writer.WriteLine("{0,-100}: {1}", valueItem.Item1, valueItem.Item2);
                }
                writer.WriteLine();
                writer.WriteLine();
            }
            writer.WriteLine();
            writer.WriteLine();
        }

        public int [] GetAnimalNumberList()
        {
            return GetAnimalNumberList("TierNummer");
        }

        /// <summary>
        /// Uses the same lookup as GetAnimalNumberList, on the 'Status und Gruppe' array instead of
        /// TierNummer.
        /// </summary>
        public int[] GetAnimalStatusList()
        {
            return GetAnimalNumberList("Status und Gruppe");
        }


        private int [] GetAnimalNumberList(String valueName)
        {
            DynamicStruct blockStruct;
            // The result length comes from the old definition's block array length. Slots with no
            // matching element, or whose value is not an integer, stay 0.
            int length = oldDefFile.GetBlockArrayLength();
            int[] tierNummerList = new int [length];
            // Only data sets whose second entry carries valueName are searched, and within them
            // only elements whose name contains it.
            foreach (Tuple<String, int> item in oldKeyList)
            {
                if(item.Item1 != valueName)
                {
                    continue;
                }
                blockStruct = oldDataList[item.Item2];
                int[] blockIDList = blockStruct.GetBlockIDList();
                if(blockIDList.Length <= 0)
                {
                    continue;
                }
                String[] keyList = blockStruct.GetElementNameList();
                foreach (String key in keyList)
                {
                    if (key.Contains(valueName))
                    {
                        // Names built by CreateBlockStruct end in the ten-digit array index, which
                        // becomes the result slot. Example: TierNummer0000000001 and
                        // TierNummer0000000002 fill slots 1 and 2. A slot at or beyond the result
                        // length throws IndexOutOfRangeException.
                        String nummer =
                            key.Substring(key.Length - 10, 10);
                        int position = System.Convert.ToInt32(nummer);
                        Tuple<String, Object> blockdataValue =
                                blockStruct.GetValue(blockIDList[0], key);
                        // Only INT32 and INT64 values are copied. An INT64 value outside the int
                        // range makes Convert.ToInt32 throw OverflowException.
                        if (blockdataValue.Item2.GetType().FullName == "System.Int32"
                            || blockdataValue.Item2.GetType().FullName == "System.Int64")
                        {
                            tierNummerList[position] = System.Convert.ToInt32(blockdataValue.Item2);
                        }
                    }
                }
            }
            return tierNummerList;
        }

        private void CreateBlockStruct(DynamicStruct dynamicStruct, FeederDatabaseDefFileEntry[] entryList)
        {
            dynamicStruct.SetBlockSize(BLOCK_SIZE);
            // The type choice matches CreateStruct: FieldType 0 with a length up to 4 is INT32, up
            // to 8 is INT64, and anything else, including every nonzero FieldType, is STRING.
            for (int j = 0; j < entryList.Length; ++j)
            {
                if(entryList[j].ArrayCount == 0)
                {
                    DynamicStructEntry element = new DynamicStructEntry();
                    if (entryList[j].FieldType == 0 && entryList[j].ValueLength <= 4)
                    {
                        element.Type = DynamicStructEntryType.INT32;
                    }
                    else if (entryList[j].FieldType == 0 && entryList[j].ValueLength <= 8)
                    {
                        element.Type = DynamicStructEntryType.INT64;
                    }
                    else
                    {
                        element.Type = DynamicStructEntryType.STRING;
                    }
                    element.Begin = entryList[j].ValueBegin;
                    element.Length = entryList[j].ValueLength;
                    element.Name = entryList[j].ValueName;
                    dynamicStruct.AddElement(element);
                }
                else
                {
                    // An array entry becomes ArrayCount consecutive elements. Example: ValueBegin
                    // 10, ValueLength 2, ArrayCount 3 and ArrayStart 1 give begins 10, 12 and 14
                    // and name suffixes 0000000001 to 0000000003. The d10 format lets
                    // GetAnimalNumberList cut off the last ten characters.
                    int nextBegin = entryList[j].ValueBegin;
                    int arrayStart = entryList[j].ArrayStart;
                    
                    for (int i = 0; i < entryList[j].ArrayCount; ++i)
                    {
                        DynamicStructEntry element = new DynamicStructEntry();
                        if (entryList[j].FieldType == 0 && entryList[j].ValueLength <= 4)
                        {
                            element.Type = DynamicStructEntryType.INT32;
                        }
                        else if (entryList[j].FieldType == 0 && entryList[j].ValueLength <= 8)
                        {
                            element.Type = DynamicStructEntryType.INT64;
                        }
                        else
                        {
                            element.Type = DynamicStructEntryType.STRING;
                        }
                        element.Begin = nextBegin;
                        element.Length = entryList[j].ValueLength;
                        element.Name = String.Format("{0}{1:d10}", entryList[j].ValueName, arrayStart);
                        nextBegin += entryList[j].ValueLength;
                        ++arrayStart;
                        dynamicStruct.AddElement(element);
                    }
                }
            }
        }
    }
}

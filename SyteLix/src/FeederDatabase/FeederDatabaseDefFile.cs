/*
 * Reads a tab-separated definition file and keeps a list of field descriptions, each with a data
 * set type, ID, value name, field type flag, zero-based start, length and, for block data, an
 * array start and count. ReadDataSetDescription must run first, because every query only reads
 * what it collected. Lines before a "[PC-SA]" line describe fields. From there ReadPCBlock goes on
 * with the same reader and packs pairs of numbers into two lists until "[SA-PC]" or end of file.
 * The query methods filter or group the field list by type, ID or value name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SyteLix.Communication.FeederDatabaseProtocol;

namespace SyteLix.FeederDatabase
{
    public class FeederDatabaseDefFile
    {
        /// <summary>
        /// Every field entry from the first section, in file order; all field queries read from
        /// this list.
        /// </summary>
        private List<FeederDatabaseDefFileEntry> dataSetDescription;
        /// <summary>
        /// Packed numbers from "b" lines of the PC section, with the first value shifted up eight
        /// bits and the second in the low byte.
        /// </summary>
        private List<int> sendBlockDataList;
        /// <summary>
        /// Packed numbers from "g" lines of the PC section, packed the same way as the block list.
        /// </summary>
        private List<int> sendMachineDataList;

        /// <summary>
        /// The lists start empty, so queries made before any read return empty arrays, and
        /// GetBlockArrayLength returns 0.
        /// </summary>
        public FeederDatabaseDefFile()
        {
            dataSetDescription = new List<FeederDatabaseDefFileEntry>();
            sendBlockDataList = new List<int>();
            sendMachineDataList = new List<int>();
        }

        /// <summary>
        /// Read for HighFeeder_Client def file
        /// </summary>
        /// <param name="fileName">The filename for reading</param>
        public void ReadDataSetDescription(string fileName)
        {
            // FileMode.Open throws if the file does not exist.
            FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            StreamReader reader = new StreamReader(stream);
            char[] delimiters = new char[] { '\t' };
            while (true)
            {
                string line = reader.ReadLine();
                if (line == null)
                    break;

                // Once "[PC-SA]" is seen, ReadPCBlock reads the rest and reading ends. A "[SA-PC]"
                // line here ends reading without a PC section.
                if (line.Contains("[PC-SA]"))
                {
                    ReadPCBlock(reader);
                    break;
                }
                else if (line.Contains("[SA-PC]"))
                    break;
                
                // Columns are name with number, value name, field type flag, one-based start,
                // length, and optionally array start and array count.
                string[] args = line.Split(delimiters);
                
                // Lines with fewer than five columns, such as blank lines, are skipped.
                if (args.Length >= 5)
                {
                    // A leading "#" marks a comment line.
                    if (args[0][0] != '#')
                    {
                        // The checks use Contains and run in this order, so the first match
                        // decides the data set type.
                        if (args[0].Contains("Blockdaten"))
                        {
                            FeederDatabaseDefFileEntry entry = new FeederDatabaseDefFileEntry();
                            entry.Type = DataSetType.BLOCK_DATEN;
                            // "Blockdaten" is 10 characters, so the number follows it:
                            // "Blockdaten3" gives ID 3.
                            string numberString = args[0].Substring(10);
                            entry.ID = Convert.ToInt32(numberString);
                            entry.ValueName = args[1];
                            // "N" gives field type 0, and any other flag gives 1.
                            if (args[2] == "N")
                                entry.FieldType = 0;
                            else
                                entry.FieldType = 1;
                            // The file counts from 1 and the entry stores zero-based positions, so
                            // a start of 5 becomes 4.
                            entry.ValueBegin = Convert.ToInt32(args[3]) - 1;
                            entry.ValueLength = Convert.ToInt32(args[4]);
                            // The array columns are used only with at least seven columns and a
                            // non-empty array start, which is made zero-based like the value
                            // start. Otherwise both array values are 0.
                            if (args.Length > 6 && !String.IsNullOrEmpty(args[5]))
                            {
                                entry.ArrayStart = Convert.ToInt32(args[5]) - 1;
                                entry.ArrayCount = Convert.ToInt32(args[6]);
                            }
                            else
                            {
                                entry.ArrayStart = 0;
                                entry.ArrayCount = 0;
                            }
                            dataSetDescription.Add(entry);
                        }
                        else if (args[0].Contains("Kraftfutter"))
                        {
                            FeederDatabaseDefFileEntry entry = new FeederDatabaseDefFileEntry();
                            entry.Type = DataSetType.KRAFT_FUTTER;
                            // Kraftfutter, Notizen and TraenkeDaten carry no number in their name,
                            // so all their fields get ID 1.
                            entry.ID = 1;
                            entry.ValueName = args[1];
                            if (args[2] == "N")
                                entry.FieldType = 0;
                            else
                                entry.FieldType = 1;
                            entry.ValueBegin = Convert.ToInt32(args[3]) - 1;
                            entry.ValueLength = Convert.ToInt32(args[4]);
                            // The array start and count keep the struct default of 0 for this
                            // type.
                            dataSetDescription.Add(entry);
                        }
                        else if (args[0].Contains("GeraeteDaten"))
                        {
                            FeederDatabaseDefFileEntry entry = new FeederDatabaseDefFileEntry();
                            entry.Type = DataSetType.GERAETE_DATEN;
                            // "GeraeteDaten" is 12 characters, so "GeraeteDaten2" gives ID 2.
                            string numberString = args[0].Substring(12);
                            entry.ID = Convert.ToInt32(numberString);
                            entry.ValueName = args[1];
                            if (args[2] == "N")
                                entry.FieldType = 0;
                            else
                                entry.FieldType = 1;
                            entry.ValueBegin = Convert.ToInt32(args[3]) - 1;
                            entry.ValueLength = Convert.ToInt32(args[4]);
                            dataSetDescription.Add(entry);
                        }
                        else if (args[0].Contains("Notizen"))
                        {
                            FeederDatabaseDefFileEntry entry = new FeederDatabaseDefFileEntry();
                            entry.Type = DataSetType.NOTIZEN;
                            entry.ID = 1;
                            entry.ValueName = args[1];
                            if (args[2] == "N")
                                entry.FieldType = 0;
                            else
                                entry.FieldType = 1;
                            entry.ValueBegin = Convert.ToInt32(args[3]) - 1;
                            entry.ValueLength = Convert.ToInt32(args[4]);
                            dataSetDescription.Add(entry);
                        }
                        else if (args[0].Contains("TraenkeDaten"))
                        {
                            FeederDatabaseDefFileEntry entry = new FeederDatabaseDefFileEntry();
                            entry.Type = DataSetType.TRAENKE_DATEN;
                            entry.ID = 1;
                            entry.ValueName = args[1];
                            if (args[2] == "N")
                                entry.FieldType = 0;
                            else
                                entry.FieldType = 1;
                            entry.ValueBegin = Convert.ToInt32(args[3]) - 1;
                            entry.ValueLength = Convert.ToInt32(args[4]);
                            dataSetDescription.Add(entry);
                        }
                    }
                }
            }
            // Closing the reader also closes the file stream.
            reader.Close();
        }

        /// <summary>
        /// Gets the id list of def file.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public int[] GetDataSetIDList(DataSetType type)
        {
            // Grouping by ID lists each ID once, in order of first appearance. For example, fields
            // with IDs 2, 1, 2 give [2, 1].
            var idList = from i in dataSetDescription where i.Type == type group i by i.ID into g select new { ID = g.Key };
            List<int> idArray = new List<int>();
            foreach (var i in idList)
                idArray.Add(i.ID);
            return idArray.ToArray();
        }

        /// <summary>
        /// Gets the send block daten list.
        /// </summary>
        /// <returns></returns>
        public int[] GetSendBlockDatenList()
        {
            // ToArray returns a new array, so callers cannot change the stored list through it.
            return sendBlockDataList.ToArray();
        }

        /// <summary>
        /// Gets the send machine data list.
        /// </summary>
        /// <returns></returns>
        public int[] GetSendMachineDataList()
        {
            return sendMachineDataList.ToArray();
        }

        /// <summary>
        /// Gets the data set fedl diplay name list.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public FeederDatabaseDefFileEntry[] GetDataSetFeldNameList(DataSetType type, int id)
        {
            // All fields of one data set, in file order; a type and ID pair that was never read
            // gives an empty array.
            IEnumerable<FeederDatabaseDefFileEntry> entry = from i in dataSetDescription where i.Type == type && i.ID == id select i;
            return entry.ToArray();
        }

        /// <summary>
        /// Gets the block fedl diplay name list.
        /// </summary>
        /// <returns></returns>
        public string[] GetBlockFeldNameList()
        {
            // Each block field name once, in order of first appearance, leaving out
            // "MaschinenNummer".
            var valueNames = from i in dataSetDescription where i.ValueName != "MaschinenNummer" && i.Type == DataSetType.BLOCK_DATEN group i by i.ValueName into g select new { Name = g.Key };
            List<string> valueNamesArray = new List<string>();
            foreach (var i in valueNames)
                valueNamesArray.Add(i.Name);
            return valueNamesArray.ToArray();
        }

        /// <summary>
        /// Gets the block array length.
        /// </summary>
        /// <returns></returns>
        public int GetBlockArrayLength()
        {
            // Takes the block IDs of the first block field name and, for each ID, adds up
            // ArrayCount over all fields of that block. For example, if the name is in blocks 1
            // and 2, block 1 has counts 4 and 0, and block 2 has 3, the result is 7.
            int arrayLength = 0;
            string[] valueNames = GetBlockFeldNameList();
            // With no block field names other than "MaschinenNummer", there is nothing to sum.
            if (valueNames.Length == 0)
                return 0;
            int[] ids = GetBlockIDList(valueNames[0]);

            foreach (int id in ids)
            {
                FeederDatabaseDefFileEntry[] entries = GetDataSetFeldNameList(DataSetType.BLOCK_DATEN, id);
                for (int j = 0; j < entries.Length; j++)
                    arrayLength += entries[j].ArrayCount;
            }
            return arrayLength;
        }

        /// <summary>
        /// Gets the block ID list.
        /// </summary>
        /// <param name="valueName">The value name.</param>
        /// <returns></returns>
        private int[] GetBlockIDList(string valueName)
        {
            // Gives one ID per matching entry, in file order, without removing duplicates.
            var idList = from i in dataSetDescription where i.Type == DataSetType.BLOCK_DATEN && i.ValueName == valueName select i.ID;
            return idList.ToArray();
        }

        /// <summary>
        /// Read defintion for a machine -> feeder application (pc -> feeder)
        /// </summary>
        /// <param name="reader">The reader.</param>
        private void ReadPCBlock(StreamReader reader)
        {
            // Goes on with the reader at the line after "[PC-SA]" and stops at "[SA-PC]" or end of
            // file.
            char[] delimiters = new char[] { '\t' };
            while (true)
            {
                string line = reader.ReadLine();
                if (line == null)
                    break;

                if (line.Contains("[SA-PC]"))
                    break;

                string[] args = line.Split(delimiters);

                // A line needs a type letter and two numbers; shorter lines are skipped.
                if (args.Length >= 3)
                {
                    if (args[0][0] != '#')
                    {
                        // Only the first character chooses the list: "b" for block data, "g" for
                        // machine data, and other letters are ignored.
                        if (args[0][0] == 'b')
                        {
                            int num = Convert.ToInt32(args[1]);
                            // Packs two numbers into one, e.g. 3 and 5 give 0x0305 (773). A second
                            // value above 255 sets bits that overlap the first.
                            num <<= 8;
                            num |= Convert.ToInt32(args[2]);
                            sendBlockDataList.Add(num);
                        }
                        else if (args[0][0] == 'g')
                        {
                            // Same packing as for block lines, e.g. 1 and 16 give 0x0110 (272).
                            int num = Convert.ToInt32(args[1]);
                            num <<= 8;
                            num |= Convert.ToInt32(args[2]);
                            sendMachineDataList.Add(num);
                        }
                    }
                }
            }
        }
    }   
}

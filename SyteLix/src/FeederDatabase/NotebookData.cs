/*
 * Transfers the notes data set for a chosen set of animals, with the same steps as the concentrate
 * feed data but with tag 'N'. ReadOldDefFile and ReadNewDefFile build field layouts from two
 * definition files, and the new layout gets a zeroed block per selected animal, so the animal
 * lists must be set first. Convert loads the old notes from a FeederDataBaseFile, copies them
 * field by field into the new layout, sets the machine number and writes binary records;
 * WriteTextFile prints the old notes as text. ReceiveFromFeederDatabase and SendToFeederDatabase
 * move 'N' records between the client and a file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using SyteLix.Collections;
using SyteLix.Communication.FeederDatabaseProtocol;

namespace SyteLix.FeederDatabase
{
	/// <summary>
	/// Notiz-Datensatz
	/// </summary>
	public class NotebookData : FeederDatabaseDataSet
	{
		/// <summary>
		/// Liste mit den Nummern der zu exportierenden Tiere
		/// </summary>
		private int[] animalNumberList;

		/// <summary>
		/// Liste mit Status-Flags der zu exportierenden Tiere
		/// </summary>
		private int[] animalStatusList;
		
		/// <summary>
		/// Index i of this list pairs with index i of the status list; both arrays must be set
		/// before ReadNewDefFile, Convert, WriteTextFile or ReceiveFromFeederDatabase.
		/// </summary>
		public void SetAnimalNumberList(int[] animalNumberList) 
		{
			this.animalNumberList = animalNumberList;
		}

		public void SetAnimalStatusList(int[] animalStatusList)
		{
			this.animalStatusList = animalStatusList;
		}
		
		public override void ReadOldDefFile(string fileName)
		{
		    // Builds one empty layout per notes ID in the old definition; the blocks are loaded
		    // later from the data file.
		    oldDataList = new List<DynamicStruct>();
			
		    oldDefFile = new FeederDatabaseDefFile();
		    oldDefFile.ReadDataSetDescription(fileName);
		      
		    int[] iDList;     
		    iDList = oldDefFile.GetDataSetIDList(DataSetType.NOTIZEN);
		    
		    foreach (int iD in iDList)
		    {
		        DynamicStruct dynamicStruct = new DynamicStruct();
		        
		        // Setze Blocklaenge
		        dynamicStruct.SetBlockSize(BLOCK_SIZE);

		        // Fuege Struktur zur Liste hinzu
		        oldDataList.Add(dynamicStruct);

		        // Erstelle Eintraege
		        CreateStruct(dynamicStruct,oldDefFile.GetDataSetFeldNameList(DataSetType.NOTIZEN,iD));
            }		    
		}

		public override void ReadNewDefFile(string fileName)
		{
		    newDataList = new List<DynamicStruct>();
			
		    newDefFile = new FeederDatabaseDefFile();
		    newDefFile.ReadDataSetDescription(fileName);
		    
		    // Cleared so that each selected animal's new block starts as all zero bytes.
		    for(int i=0;i<blockData.Length;i++)
		    {
		        blockData[i]=0;
		    }
		    
		    int[] iDList;     
		    iDList = newDefFile.GetDataSetIDList(DataSetType.NOTIZEN);
		    
		    foreach (int iD in iDList)
		    {
		        DynamicStruct dynamicStruct = new DynamicStruct();
		        
		        // Setze Blocklaenge
		        dynamicStruct.SetBlockSize(BLOCK_SIZE);

		        // Fuege Struktur zur Liste hinzu
		        newDataList.Add(dynamicStruct);

		        // Erstelle Eintraege
		        CreateStruct(dynamicStruct,newDefFile.GetDataSetFeldNameList(DataSetType.NOTIZEN,iD));
		        
                // An animal is selected when any of the four lowest bits of its status is set:
                // shifting left by 28 drops every higher bit, so 0x08 becomes 0x80000000 and
                // counts, while 0x20 becomes 0 and does not.
                for(int i=0;i<animalNumberList.Length;i++)
                {
                    // check if only anitmal shoild be updated
                    if((animalStatusList[i]<<28)!=0)
                    {
                        dynamicStruct.AddBlock(animalNumberList[i], blockData, 0);
                    } // update animal?	
                } // ende for(.. i<anmielaNumberList.Length()                  
            } // ende foreach (int iD in iDList)		    
		} // ende public override void ReadNewDefFile(.....)		
		
		public override void Convert(FeederDataBaseFile feederDataBaseFile, BinaryWriter writer)
		{
		    // Schreibe alle Daten im "alten" Dateiformat in Block-Struktur
            for (int structCounter = 0; structCounter < oldDataList.Count; structCounter++)
            {
                // pruefe ob Tier ueberhaupt mit in Iteration enthalten ist
                for (int k = 0; k < animalNumberList.Length; k++)
                {
                    int animal = animalNumberList[k];
                    if((animalStatusList[k]<<28)!=0)
                    {
                        if (!feederDataBaseFile.GetData(animal, DataSetType.NOTIZEN, blockData))
                        {
                            throw new ArgumentException(String.Format("Fehler beim Einlesen der Notizen, bei Tier: {0}", animal));
                        }
                        oldDataList[structCounter].AddBlock(animal,blockData, 0);
                    }
                } // check animals
            } // check all data structurs
		    
		    // Returns without writing when either definition produced no notes structure.
		    if((oldDataList.Count==0)||(newDataList.Count==0))
		    {
		        return;
		    }
		    
		    // kopiere Notizen im "alten" Format auf "neue"
		    DynamicStruct oldNotebookData = oldDataList[0];
		    DynamicStruct newNotebookData = newDataList[0];
		    for(int i=0;i<animalNumberList.Length;i++)
		    {
		        // check if only anitmal shoild be updated
		        if((animalStatusList[i]<<28)!=0)
		        {
		            // Only the first old structure and the first new structure take part in the
		            // copy and the output.
		            foreach (string name in oldNotebookData.GetElementNameList())
		            {
		                // Lese Block aus
		                var valueItem = oldNotebookData.GetValue(animalNumberList[i],name);
		                newNotebookData.SetValue(animalNumberList[i],valueItem);
		            }
		        } // update animal?	
            }		                 
		    
		    // Liste aller Tiere wird durchlaufen und bei jedem Tier-Block
		    // die Machinennummer ersetzt
		    newNotebookData = newDataList[0];
		    // Iterates the new structure's own block IDs, which ReadNewDefFile created from the
		    // selected animals.
		    int[] animalList = newNotebookData.GetBlockIDList();
		    for (int animalCount = 0; animalCount < animalList.Length; animalCount++) 
		    {
		        // MaschinenNummer is set to this instance's machineNumber before each block is
		        // serialized into the shared buffer.
		        newNotebookData.SetValue(animalList[animalCount],"MaschinenNummer",machineNumber);
		        newNotebookData.GetBlock(animalList[animalCount], blockData, 0);

		        // Record: 'N', animal number high byte, low byte, then BLOCK_SIZE bytes; for
		        // example, animal 258 yields 'N', 0x01, 0x02.
		        writer.Write('N');
		        writer.Write((byte)((animalList[animalCount] & 0xFF00) >> 8));
		        writer.Write((byte)((animalList[animalCount] & 0x00FF)));
		        writer.Write(blockData, 0, BLOCK_SIZE);
		    }	
		}
		
		public override void WriteTextFile(FeederDataBaseFile dataFile, StreamWriter writer)
		{
		    // Schreibe alle Daten im "alten" Dateiformat in Block-Struktur
            for (int structCounter = 0; structCounter < oldDataList.Count; structCounter++)
            {
                // Fills the old structures the same way Convert does; only the old definition is
                // needed here.
                for (int k = 0; k < animalNumberList.Length; k++)
                {
                    int animal = animalNumberList[k];
                    if((animalStatusList[k]<<28)!=0)
                    {
                        if (!dataFile.GetData(animal, DataSetType.NOTIZEN, blockData))
                        {
                            throw new ArgumentException(String.Format("Fehler beim Einlesen der Notizen, bei Tier: {0}", animal));
                        }
                        oldDataList[structCounter].AddBlock(animal,blockData, 0);
                    } // koennen Daten schreiben?        
                }
            }
            
            // Without an old structure nothing is written.
            if( oldDataList.Count<=0)
            {
                return;
            }
            
            // Schreibe alle Tiere mit Notizen
            DynamicStruct oldNotebookData = oldDataList[0];
            string[] elementNameList = oldNotebookData.GetElementNameList();
            for(int animalCount=0;animalCount<animalNumberList.Length;animalCount++)
            {
                if((animalStatusList[animalCount]<<28)!=0)
                {
                    // The heading 'Notizen' and the animal number are left-aligned in a
                    // 100-character column, followed by one line per field and two blank lines.
                    writer.WriteLine("{0,-100}: {1}","Notizen",animalNumberList[animalCount]);
                    foreach (string name in elementNameList) 
                    {
                        // Lese Block aus
                        var valueItem = oldNotebookData.GetValue(animalNumberList[animalCount],name);
                        writer.WriteLine("{0,-100}: {1}", valueItem.Item1, valueItem.Item2);
                    } 
                    writer.WriteLine();
                    writer.WriteLine();
                }
            }
            // Two more blank lines close the whole notes section.
            writer.WriteLine();
            writer.WriteLine();			    
		}

		public override void ReceiveFromFeederDatabase(SyteLix.Communication.FeederDatabaseProtocol.FeederDatabaseClient client,BinaryWriter writer)
		{
		    // Needs only the animal lists: each selected animal's block is taken from the client
		    // and written unchanged as an 'N' record.
		    StartCommunication(client);
		    
            // Lese von eingabe aus und schreibe in Datei
            for(int i=0;i<animalNumberList.Length;i++)
            {
                if((animalStatusList[i]<<28)!=0) // update Tier?
                {                
                    GetData(client,animalNumberList[i],DataSetType.NOTIZEN, blockData);
                    writer.Write('N');
                    writer.Write((byte)((animalNumberList[i] & 0xFF00) >> 8));
                    writer.Write((byte)(animalNumberList[i] & 0x00FF));
                    writer.Write(blockData, 0, BLOCK_SIZE);
                }
            }
		    EndCommunication(client);
		}		
		public override void SendToFeederDatabase(SyteLix.Communication.FeederDatabaseProtocol.FeederDatabaseClient client, String fileName)
		{
		    byte[] blockTypeLength = new byte[BLOCK_SIZE + 3];
		    byte[] data = new byte[BLOCK_SIZE];
		    
                // The file is read as consecutive records of BLOCK_SIZE + 3 bytes, in the layout
                // Convert and ReceiveFromFeederDatabase write.
                FileStream myfs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                BinaryReader reader = new BinaryReader(myfs);
                
                // Sende Daten aus Datei zur Futtermanagement
                StartCommunication(client);
                while (true)
                {
                    // A read shorter than a full record ends the transfer, so a trailing fragment
                    // is ignored.
                    int count = reader.Read(blockTypeLength,0,BLOCK_SIZE + 3);
                    if(count < BLOCK_SIZE + 3)
                    {
                        break;
                    }
                    
                    // Konvertiere aus Programmblock in Datenblock 
                    if(blockTypeLength[0] == 'N')
                    {
                        // Records with other tags are skipped; the ID is rebuilt with the high
                        // byte first, so 0x01 and 0x02 give 258.
                        int id = blockTypeLength[1];
                        id = id << 8;
                        id = id | blockTypeLength[2];					
                        Array.Copy(blockTypeLength, 3, data, 0, BLOCK_SIZE);					
                        SetData(client,id,DataSetType.NOTIZEN,data);
                    }
                } // Ende while(true)

                // Schließe Datein
                reader.Close();	
                EndCommunication(client);
		}
	} // ende class
} // ende namespace

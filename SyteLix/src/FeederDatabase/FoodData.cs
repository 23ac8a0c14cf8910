/*
 * Moves concentrate feed data for a chosen set of animals between a feeder database connection,
 * binary record files and a text dump. Two definition files describe the field layout:
 * ReadOldDefFile builds empty structures for the old layout, and ReadNewDefFile builds structures
 * for the new layout and gives each selected animal a zeroed block, so both animal lists must be
 * set beforehand. Convert loads each selected animal's old block from a FeederDataBaseFile, copies
 * the values field by field into the new layout and writes 'C' records; WriteTextFile prints the
 * old values instead. ReceiveFromFeederDatabase and SendToFeederDatabase carry the same record
 * format to and from the client.
 */
using System;
using System.IO;
using System.Collections.Generic;
using SyteLix.Collections;
using SyteLix.Communication.FeederDatabaseProtocol;

namespace SyteLix.FeederDatabase
{
	/// <summary>
	/// Datensatz für die Kraftfutter-Daten
	/// </summary>
	public class FoodData : FeederDatabaseDataSet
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
		/// The two lists are read side by side by index, so the status list needs at least as many
		/// entries as this one; both must be set before ReadNewDefFile or any transfer method.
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
		    // One structure per concentrate feed ID in the old definition, with only its field
		    // layout; the blocks are added later by Convert or WriteTextFile.
		    oldDataList = new List<DynamicStruct>();
			
		    oldDefFile = new FeederDatabaseDefFile();
		    oldDefFile.ReadDataSetDescription(fileName);
		      
		    int[] iDList;     
		    iDList = oldDefFile.GetDataSetIDList(DataSetType.KRAFT_FUTTER);
		    
		    foreach (int iD in iDList)
		    {
		        DynamicStruct dynamicStruct = new DynamicStruct();
		        
		        // Setze Blocklaenge
		        dynamicStruct.SetBlockSize(BLOCK_SIZE);

		        // Fuege Struktur zur Liste hinzu
		        oldDataList.Add(dynamicStruct);

		        // Erstelle Eintraege
		        CreateStruct(dynamicStruct,oldDefFile.GetDataSetFeldNameList(DataSetType.KRAFT_FUTTER,iD));
            }		    
		}

		
		public override void ReadNewDefFile(string fileName)
		{
		    newDataList = new List<DynamicStruct>();
			
		    newDefFile = new FeederDatabaseDefFile();
		    newDefFile.ReadDataSetDescription(fileName);
		    
		    // Zeroes the shared buffer so the blocks added below start with every byte 0.
		    for(int i=0;i<blockData.Length;i++)
		    {
		        blockData[i]=0;
		    }
		    
		    int[] iDList;     
		    iDList = newDefFile.GetDataSetIDList(DataSetType.KRAFT_FUTTER);
		    
		    foreach (int iD in iDList)
		    {
		        DynamicStruct dynamicStruct = new DynamicStruct();
		        
		        // Setze Blocklaenge
		        dynamicStruct.SetBlockSize(BLOCK_SIZE);

		        // Fuege Struktur zur Liste hinzu
		        newDataList.Add(dynamicStruct);

		        // Erstelle Eintraege
		        CreateStruct(dynamicStruct,newDefFile.GetDataSetFeldNameList(DataSetType.KRAFT_FUTTER,iD));
                
                // Shifting the status left by 28 keeps only its lowest four bits: 0x03 becomes
                // 0x30000000 and the animal is included, while 0x10 is shifted out to 0 and the
                // animal is skipped. Each selected animal gets a block here so Convert can set
                // values for it later.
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
		
		public override void Convert(FeederDataBaseFile dataFile, BinaryWriter writer)
		{
		    // Schreibe alle Daten im "alten" Dateiformat in Block-Struktur
            for (int structCounter = 0; structCounter < oldDataList.Count; structCounter++)
            {
                // Each old structure receives the block of every selected animal from the data
                // file; one animal missing there stops the conversion with an ArgumentException
                // before anything is written.
                for (int k = 0; k < animalNumberList.Length; k++)
                {
                    int animal = animalNumberList[k];
                    if((animalStatusList[k]<<28)!=0)
                    {
                        if (!dataFile.GetData(animal, DataSetType.KRAFT_FUTTER, blockData))
                        {
                            throw new ArgumentException(String.Format("Fehler beim Einlesen der Kraftfutterdaten, bei Tier: {0}", animal));
                        }
                        oldDataList[structCounter].AddBlock(animal,blockData, 0);
                    } // koennen Daten schreiben?
                }
            }

		    // Nothing is written when either definition produced no structure; below, only the
		    // first structure of each list is used.
		    if((oldDataList.Count==0)||(newDataList.Count==0))
		    {
		        return;
		    }
		    
		    // kopiere Kraftfutterdaten im "alten" Format auf "neue"
		    DynamicStruct oldFoodData = oldDataList[0];
		    DynamicStruct newFoodData = newDataList[0];
		    for(int i=0;i<animalNumberList.Length;i++)
		    {
		        // check if only anitmal shoild be updated
		        if((animalStatusList[i]<<28)!=0)
		        {
		            // Each field of the old layout is read by name, and the returned pair is
		            // passed to SetValue on the new block of the same animal.
		            foreach (string name in oldFoodData.GetElementNameList())
		            {
		                // Lese Block aus
		                var valueItem = oldFoodData.GetValue(animalNumberList[i],name);
		                newFoodData.SetValue(animalNumberList[i],valueItem);
		            }
		        } // update animal?	
            }		                 
		    
		    // Lese Kraftfuttertabelle im "neuen" Format aus
		    newFoodData = newDataList[0];
		    // ReadNewDefFile added one block per selected animal to this structure, so these IDs
		    // are the animal numbers.
		    int[] animalList = newFoodData.GetBlockIDList();
		    
		    // Liste aller Tiere wird durchlaufen und bei jedem Tier-Block
		    // die Machinennummer ersetzt
		    for (int animalCount = 0; animalCount < animalList.Length; animalCount++) 
		    {
		        // Every written block carries this instance's machineNumber, replacing whatever
		        // that field held.
		        newFoodData.SetValue(animalList[animalCount],"MaschinenNummer",machineNumber);
		        newFoodData.GetBlock(animalList[animalCount], blockData, 0);
		        
		        // Record layout that SendToFeederDatabase reads back: tag 'C', block number high
		        // byte then low byte, then BLOCK_SIZE bytes; for example, animal 300 starts with
		        // 'C', 0x01, 0x2C.
		        writer.Write('C');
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
                // Same loading step as in Convert; only the old definition is used, so
                // ReadNewDefFile is not needed before this method.
                for (int k = 0; k < animalNumberList.Length; k++)
                {
                    int animal = animalNumberList[k];
                    if((animalStatusList[k]<<28)!=0)
                    {                
                        if (!dataFile.GetData(animal, DataSetType.KRAFT_FUTTER, blockData))
                        {
                            throw new ArgumentException(String.Format("Fehler beim Einlesen der Kraftfutterdaten, bei Tier: {0}", animal));
                        }
                        oldDataList[structCounter].AddBlock(animal,blockData, 0);
                    } // koennen Daten schreiben?
                }
            }       
               
            // With no old structure nothing is printed, not even the trailing blank lines.
            if(oldDataList.Count<=0)
            {
                return;
            }
            
            // Schreibe alle Tiere mit Kraftfutter
            DynamicStruct oldFoodData = oldDataList[0];
            string[] elementNameList = oldFoodData.GetElementNameList();
            
            for(int animalCount=0;animalCount<animalNumberList.Length;animalCount++)
            {
                if((animalStatusList[animalCount]<<28)!=0)
                {
                    // Each animal section starts with a label left-aligned in a 100-character
                    // column, followed by one name and value line per field and two blank lines.
                    writer.WriteLine("{0,-100}: {1}","Kraftfutter",animalNumberList[animalCount]);
                    foreach (string name in elementNameList) 
                    {
                        // Lese Block aus
                        var valueItem = oldFoodData.GetValue(animalNumberList[animalCount],name);
                        writer.WriteLine("{0,-100}: {1}", valueItem.Item1, valueItem.Item2);
                    } 
                    writer.WriteLine();
                    writer.WriteLine();
                }
            }
            
            writer.WriteLine();
            writer.WriteLine();			    
		}

		public override void ReceiveFromFeederDatabase(SyteLix.Communication.FeederDatabaseProtocol.FeederDatabaseClient client,BinaryWriter writer)
		{
		    // Needs no definition file: blocks come straight from the client and are written
		    // unchanged as 'C' records, one per selected animal, between StartCommunication and
		    // EndCommunication.
		    StartCommunication(client);
		    
            // Lese von eingabe aus und schreibe in Datei
            for(int i=0;i<animalNumberList.Length;i++)
            {
                if((animalStatusList[i]<<28)!=0) // update Tier?
                {                
                    GetData(client,animalNumberList[i],DataSetType.KRAFT_FUTTER, blockData);
                    writer.Write('C');
                    writer.Write((byte)((animalNumberList[i] & 0xFF00) >> 8));
                    writer.Write((byte)(animalNumberList[i] & 0x00FF));
                    writer.Write(blockData, 0, BLOCK_SIZE);
                }
            }
		    EndCommunication(client);
		}		
		
		public override void SendToFeederDatabase(SyteLix.Communication.FeederDatabaseProtocol.FeederDatabaseClient client, string fileName)
		{
			FileStream myfs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
			if(myfs == null)
			{
				return;
			}
			BinaryReader reader = new BinaryReader(myfs);
			
			byte[] blockTypeLength = new byte[BLOCK_SIZE + 3];
			byte[] data = new byte[BLOCK_SIZE]; 
			
			// Sende Daten aus Datei zur Futtermanagement
			StartCommunication(client);
			while (true)
			{
				// Reads one record at a time; a short read ends the loop, so a trailing partial
				// record is not sent.
				int count = reader.Read(blockTypeLength,0,BLOCK_SIZE + 3);
				if(count < BLOCK_SIZE + 3)
				{
					break;
				}
				
				// Konvertiere aus Programmblock in Datenblock 
				if(blockTypeLength[0] == 'C')
				{
					// Records with other tags are skipped; the ID is rebuilt from the two header
					// bytes, so 0x01 and 0x2C give 300.
					int id = blockTypeLength[1];
					id = id << 8;
					id = id | blockTypeLength[2];					
					Array.Copy(blockTypeLength, 3, data, 0, BLOCK_SIZE);					
					SetData(client,id,DataSetType.KRAFT_FUTTER,data);
				}
			} // Ende while(true)

			reader.Close();	
			EndCommunication(client);
		}
	} // ende class FoodData
}

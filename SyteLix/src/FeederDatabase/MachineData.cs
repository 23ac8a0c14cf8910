/*
 * Handles the device data set, whose blocks are keyed by the data set IDs in the definition files
 * rather than by animal numbers. Convert needs ReadOldDefFile and one of the ReadNewDefFile
 * overloads first. It loads each old block from a FeederDataBaseFile, copies the values into the
 * new block with the same first block ID, sets the machine number and writes 'G' records.
 * WriteTextFile prints the old blocks, ReceiveFromFeederDatabase saves client blocks for the old
 * definition's IDs, and SendToFeederDatabase sends the IDs that the new definition lists for
 * sending.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using SyteLix.Collections;
using SyteLix.Communication.FeederDatabaseProtocol;

namespace SyteLix.FeederDatabase
{
    /// <summary>
    /// Datensatz für die Gerätedaten
    /// </summary>
    public class MachineData : FeederDatabaseDataSet
    {
        
		public string ReadInfo(FeederDatabaseClient client)
		{
			// Lese INFOblock
		    StartCommunication(client);
		    
            // Block 6 is the block that FeederDataBaseFile.ReadDefFileName picks from a file; here
            // it is fetched from the client.
            GetData(client,6,DataSetType.GERAETE_DATEN, blockData);
            
		    EndCommunication(client);
            StringBuilder retString = new StringBuilder();
            // Each byte becomes the char with the same code, from 0 to 255, so the string has one
            // character per buffer byte, zero bytes included.
            foreach (byte myByte in blockData) 
            {
                retString.Append((char)myByte);
            }
            return retString.ToString();		    
		}		

		public override void ReadOldDefFile(string fileName)
		{
		    // One structure per device ID in the old definition, in the order GetDataSetIDList
		    // returns; Convert and WriteTextFile index oldDataList in that same order.
		    oldDataList = new List<DynamicStruct>();
			
		    oldDefFile = new FeederDatabaseDefFile();
		    oldDefFile.ReadDataSetDescription(fileName);
		    
		    FeederDatabaseDefFileEntry[] entries;
		    int[] iDList;		    
		    DynamicStruct deviceData;
		    
		    iDList = oldDefFile.GetDataSetIDList(DataSetType.GERAETE_DATEN);
		    foreach (int iD in iDList)
		    {
		        deviceData = new DynamicStruct();

		        // Setze Blocklaenge fuer Geraetedaten
		        deviceData.SetBlockSize(BLOCK_SIZE);

		        // Fuege Struktur zur Liste hinzu
		        oldDataList.Add(deviceData);

		        // Erstelle Eintraege
		        entries = oldDefFile.GetDataSetFeldNameList(DataSetType.GERAETE_DATEN,iD);
		        CreateStruct(deviceData,entries);
            }		    
		}

		public override void ReadNewDefFile(string fileName)
		{
		    newDataList = new List<DynamicStruct>();
			
		    newDefFile = new FeederDatabaseDefFile();
		    newDefFile.ReadDataSetDescription(fileName);
		    
		    FeederDatabaseDefFileEntry[] entries;
		    int[] iDList;		    
		    DynamicStruct deviceData;
		    
		    iDList = newDefFile.GetDataSetIDList(DataSetType.GERAETE_DATEN);
		    foreach (int iD in iDList)
		    {
		        deviceData = new DynamicStruct();

		        // Setze Blocklaenge fuer Geraetedaten
		        deviceData.SetBlockSize(BLOCK_SIZE);
		        

		        
		        // Fuege Struktur zur Liste hinzu
		        newDataList.Add(deviceData);

		        // Erstelle Eintraege
		        entries = newDefFile.GetDataSetFeldNameList(DataSetType.GERAETE_DATEN,iD);
		        CreateStruct(deviceData,entries);
		        
		        // Each structure gets one block under its own ID, taken from the shared buffer, so
		        // later SetValue calls in Convert have a block to write into.
		        deviceData.AddBlock(iD, blockData, 0);
            }		    
		}				
		
		/// <summary>
		/// Builds the new layout and fills each block from the data file instead of the shared
		/// buffer; it throws ArgumentException at the first ID that has no record there.
		/// </summary>
		public void ReadNewDefFile(string fileName, FeederDataBaseFile dataFile)
		{
		    newDataList = new List<DynamicStruct>();
			
		    newDefFile = new FeederDatabaseDefFile();
		    newDefFile.ReadDataSetDescription(fileName);
		    
		    // Zeroing matters when blockData is longer than the 128 bytes GetData copies: the rest
		    // of each block then stays 0.
		    for(int counter=0;counter<blockData.Length;counter++)
		    {
		        blockData[counter]=0;
		    }
		    
		    FeederDatabaseDefFileEntry[] entries;
		    int[] iDList;		    
		    DynamicStruct deviceData;
		    
		    iDList = newDefFile.GetDataSetIDList(DataSetType.GERAETE_DATEN);
		    for(int count=0;count<iDList.Length;count++)
		    {
		        deviceData = new DynamicStruct();
		        deviceData.SetBlockSize(BLOCK_SIZE);
		        newDataList.Add(deviceData);
		        entries = newDefFile.GetDataSetFeldNameList(DataSetType.GERAETE_DATEN,iDList[count]);
		        CreateStruct(deviceData,entries);
		        
		        
		        var found=dataFile.GetData(iDList[count], DataSetType.GERAETE_DATEN, blockData);
		        if(found==false)
		        {
		            throw new ArgumentException( string.Format("Fehler beim Einlesen der Gerätedaten, bei Index: {0}", iDList[count]));
		        }
		        // newDataList[count] is the structure just added, because the list was recreated
		        // empty above.
		        newDataList[count].AddBlock(iDList[count], blockData, 0);
            }		    
		}				
		
		public override void Convert(FeederDataBaseFile oldDataFile, BinaryWriter writer)
		{
			// Lese Daten aus alter Datenstruktur ein und fuege sie zum
			// Block zusammen
			bool ok = false;
		    // oldDataList[i] pairs with devices[i] because ReadOldDefFile built the list from this
		    // same ID list in the same order.
		    int[] devices = oldDefFile.GetDataSetIDList(DataSetType.GERAETE_DATEN);		    
		    
		    for(int i=0;i<devices.Length;i++)
		    {
				ok = oldDataFile.GetData(devices[i], DataSetType.GERAETE_DATEN, blockData);
				if(!ok)
				{
		            throw new ArgumentException(  string.Format("Fehler beim Einlesen der Gerätedaten, bei Index: {0}", devices[i]));
				}
				else
				{
				    oldDataList[i].AddBlock(devices[i], blockData, 0);
				}
		    }
		    
		    // Uebertrage Daten im alten Format in das neue Format
		    DynamicStruct oldStruct=null;
		    DynamicStruct newStruct=null;		    
		    foreach (DynamicStruct devData in oldDataList) // haeufig nur eine Struktur in Liste vorhanden
		    {
		        oldStruct=devData;
		        newStruct=null;
		        
		        int[] OldIDList=oldStruct.GetBlockIDList();
		        int[] NewIDList=null;
		        
		        // Structures without blocks are skipped; otherwise only the first block ID is used
		        // to find a matching new structure.
		        if(OldIDList.Length>0)
		        { 
		            // Block 6 is never copied, so the output keeps the block 6 content that the
		            // new structure got from ReadNewDefFile.
		            if(OldIDList[0]!=6)
		            {
    		            // Takes the first new structure whose first block ID equals the old one.
    		            // With old ID 3 and new IDs 3, 6 and 7, only the structure for 3 receives
    		            // old values, and 6 and 7 keep their new contents.
    		            foreach (DynamicStruct NewDevData in newDataList)
    		            {
    		                NewIDList=NewDevData.GetBlockIDList();
    		                if(NewIDList.Length>0)
    		                {
    		                    if(OldIDList[0]==NewIDList[0])
    		                    {
    		                        newStruct=NewDevData;
    		                        break;
    		                    }
						    } // search for first device data in new file which has the same id                            		                
    		            }
    		            
		                // Neuer Datensatz für Geräetedaten gefunden?
		                if(newStruct!=null)
		                {
                            // Values are copied field by field by name; NewIDList here belongs to
                            // the matched structure, because the search stopped on it.
                            string[] OldNameList=oldStruct.GetElementNameList();
    		                foreach (string name in OldNameList) 
    		                {
    		                    var valueItem = oldStruct.GetValue(OldIDList[0],name);
    		                    newStruct.SetValue(NewIDList[0],valueItem);
						    } // copy all old stuff to new definition		                    
                        } // copy data?
		            } //  ignore block 6		    		         		            
		        } // data struct contains data?
		    }
       
            // Output follows the new definition's ID order, which matches newDataList because both
            // come from the same list with one block per structure.
            devices = newDefFile.GetDataSetIDList(DataSetType.GERAETE_DATEN);
            for (int deviceCount = 0; deviceCount < devices.Length; deviceCount++) 
            {
                newDataList[deviceCount].SetValue(devices[deviceCount],"MaschinenNummer",machineNumber);            
                newDataList[deviceCount].GetBlock(devices[deviceCount], blockData, 0);
                
                // Same record layout as the other data sets, with tag 'G' and the device ID as
                // high byte then low byte.
                writer.Write('G');
                writer.Write((byte)((devices[deviceCount] & 0xFF00) >> 8));
                writer.Write((byte)(devices[deviceCount] & 0x00FF));
                writer.Write(blockData, 0, BLOCK_SIZE);
            }		    
		} // Ende public override void Convert
		
		public override void WriteTextFile(FeederDataBaseFile dataFile, StreamWriter writer)
		{
		    // Lese gesamte Geraetedaten aus
		    bool ok = false;
		    int[] devices = oldDefFile.GetDataSetIDList(DataSetType.GERAETE_DATEN);		    
		    
		    // Needs ReadOldDefFile first; a missing record throws before any text is written.
		    for(int i=0;i<devices.Length;i++)
		    {
				ok = dataFile.GetData(devices[i], DataSetType.GERAETE_DATEN, blockData);
				if(!ok)
				{
		            throw new ArgumentException(  string.Format("Fehler beim Einlesen der Gerätedaten, bei Index: {0}", devices[i]));
				}
				else // erzeuge Block um später auf die Elemente zugreifen zu können
				{
				    oldDataList[i].AddBlock(devices[i], blockData, 0);
				}
		    }
		    
            foreach (DynamicStruct devData in oldDataList)
            {
                string[] nameList=devData.GetElementNameList();
                int[] iDList = devData.GetBlockIDList();
                // Only the first block of each structure is printed, under a 'GeraeteDaten'
                // heading with its ID, each line left-aligned in a 100-character column.
                if (iDList.Length > 0)
                {
                    writer.WriteLine("{0,-100}: {1}", "GeraeteDaten", iDList[0]);
                    foreach (string name in nameList)
                    {
                        var valueItem = devData.GetValue(iDList[0], name);
                        writer.WriteLine("{0,-100}: {1}", valueItem.Item1, valueItem.Item2);
                    }
                    writer.WriteLine();
                    writer.WriteLine();
                }
            }
            
            writer.WriteLine();
            writer.WriteLine();
		} // Ende public override void WriteTextFile(FileStream

		public override void ReceiveFromFeederDatabase(SyteLix.Communication.FeederDatabaseProtocol.FeederDatabaseClient client,BinaryWriter writer)
		{
		    StartCommunication(client);
		    
		    // Lese auch notbare Daten ein
		    int[] devices=oldDefFile.GetDataSetIDList(DataSetType.GERAETE_DATEN);        
            // Fetches from the client the IDs listed in the old definition, so ReadOldDefFile must
            // have run; each block is saved unchanged as a 'G' record.
            for(int i=0;i<devices.Length;i++)
            {
			    GetData(client,devices[i],DataSetType.GERAETE_DATEN, blockData);
			    
			    writer.Write('G');
			    writer.Write((byte)((devices[i] & 0xFF00) >> 8));
			    writer.Write((byte)(devices[i] & 0x00FF));
			    writer.Write(blockData, 0, BLOCK_SIZE);
            }
		    EndCommunication(client);
		}
		public override void SendToFeederDatabase(SyteLix.Communication.FeederDatabaseProtocol.FeederDatabaseClient client, string fileName)
		{
		    StartCommunication(client);
		    
            // Öffne Datei und extrahiere Blöcke
            FeederDataBaseFile dataFile = new  FeederDataBaseFile();
            // Unlike the animal data sets, the file is loaded whole and searched by ID instead of
            // being read record by record.
            dataFile.Read(fileName);
            
            byte[] block = new byte[BLOCK_SIZE + 3];
            int[] deviceIDList = null;
            
            // Daten für Geräteverwaltung sollen gesendet werden
            deviceIDList = newDefFile.GetSendMachineDataList();
            
            // bereite alle Geräteverwaltungsdaten auf und schreibe sie zu Geradeverwaltung
            foreach (int id in deviceIDList)
            {
                // Only the IDs returned by GetSendMachineDataList of the new definition are sent,
                // so ReadNewDefFile must have run; an ID without a record in the file throws
                // ArgumentException.
                if (!dataFile.GetData(id, DataSetType.GERAETE_DATEN, block))
                {
                    throw new ArgumentException(string.Format("Fehler beim Einlesen der Gerätedaten, bei Index: {0}", id));
                }
                SetData(client,id,DataSetType.GERAETE_DATEN, block);
            }
            
		    EndCommunication(client);
		}
	}
}

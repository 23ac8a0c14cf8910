/*
 * Loads a whole feeder database export file into memory and finds fixed-size records in it. Each
 * record is 131 bytes: a one-byte data set tag, the block number as a high byte and a low byte,
 * then 128 payload bytes. Lookups step through the buffer one record at a time and copy out the
 * payload of the first match. Read must run before GetData or ReadDefFileName, because both scan
 * the buffer it fills.
 */
using System;
using System.IO;
using SyteLix.Communication.FeederDatabaseProtocol;

namespace SyteLix.FeederDatabase
{
	/// <summary>
	/// Hält Feederdatabase importierte Daten im Speicher
	/// </summary>
	
	public class FeederDataBaseFile
	{
		/// <summary>
		/// Record stride: 3 header bytes plus 128 payload bytes.
		/// </summary>
		private const int DATA_BLOCK_LENGTH = 131;
		
		/// <summary>
		/// Whole file content from Read; it stays null until Read has run.
		/// </summary>
		private byte[] dataBuffer;
		
		public bool Read(string fileName)
		{
		    FileStream myfs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
		    BinaryReader myfReader= new BinaryReader(myfs);
		    FileInfo fileInfo = new FileInfo(fileName);
		    
		    // Reads every byte in one call, sized from the file length; closing the reader also
		    // closes the file stream.
		    dataBuffer = myfReader.ReadBytes((int)fileInfo.Length);
		    myfReader.Close();
		    
		    return true;
		}
        public bool GetData(int blockNumber, DataSetType type, byte[] data)
        {
            // id stays 0 for any type not handled below.
            byte id = 0;
		    // Only the low 16 bits of blockNumber are matched; for example, 300 gives hByte 0x01
		    // and lByte 0x2C.
		    byte hByte = (byte)((blockNumber & 0xFF00) >> 8);
		    byte lByte = (byte)(blockNumber & 0x00FF);
		    
		    // Waehle Datensatz
		    if(type == DataSetType.BLOCK_DATEN)
		    {
		        id=0x42;
		    }
		    else if (type == DataSetType.GERAETE_DATEN)
		    {
		        id=0x47;
		    }
		    else if(type == DataSetType.KRAFT_FUTTER)
		    {
		        id=0x43;
		    }
		    else if(type == DataSetType.NOTIZEN)
		    {
		        id=0x4E;
		    }
		    else if(type == DataSetType.TRAENKE_DATEN)
		    {
		        id=0x54;
		    }
            
            int pos;
            // Only the three header bytes of each record are compared, at offsets 0, 131, 262 and
            // so on; on a match the payload goes to the start of data, which must hold at least
            // 128 bytes.
            for(pos=0;pos<dataBuffer.Length;pos+=DATA_BLOCK_LENGTH)
            {
                if((dataBuffer[pos]==id)&&(dataBuffer[pos+1]==hByte)&&(dataBuffer[pos+2]==lByte))
                {
                    Array.Copy(dataBuffer, pos+3, data, 0, 128);
                    return true;
                }
            }            
            
		    // False when no record has this tag and block number; data is then left unchanged.
		    return false;
        }
        public byte[] ReadDefFileName()
        {
            // Same search as GetData for the device data tag and block 6, but the payload goes
            // into a new 128-byte array, and null comes back when that record is absent.
            byte[] data = new byte[128];
		    int pos;
		    for(pos=0;pos<dataBuffer.Length;pos+=DATA_BLOCK_LENGTH)
            {
                // Bloecke sortiert, deshalb ist vor 6 auf dem Geraeteverwaltungsblock
                // nur noch Minimalinitialisierungsteil
                if((dataBuffer[pos]==0x47)&&(dataBuffer[pos+1]==0x00)&&(dataBuffer[pos+2]==0x06))
                {
                    Array.Copy(dataBuffer, pos+3, data, 0, 128);
                    return data;
                }
            }
            return null;
        }
        
	}
}

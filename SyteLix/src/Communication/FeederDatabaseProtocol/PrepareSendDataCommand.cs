/*
 * Builds the five-byte request that announces which kind of data set and which number will be
 * sent, and checks the echoed answer.
 */
namespace SyteLix.Communication.FeederDatabaseProtocol {

  using System;

  internal class PrepareSendDataCommand : FeederDatabaseCommandBase {
   
    /// <summary>
    /// Selects the command byte that Create writes and Parse expects back.
    /// </summary>
    public DataSetType Type {
      set;
      get;
    }
    
    public int Number {
      set;
      get;
    }
    
    /// <summary>
    /// Picks the command byte from Type, then writes Number as two bytes high first and adds the
    /// CRC of the first three bytes. Number 258 gives 01 02, and values above 65535 lose their
    /// upper bits. A Type matching none of the five cases keeps the command byte from an earlier
    /// Create, or 0 on a new object.
    /// </summary>
    public override int Create(byte[] data) {
    
      if (Type == DataSetType.TRAENKE_DATEN) {
        command = 0x74; 
      }
      else if (Type == DataSetType.BLOCK_DATEN) {
        command = 0x62;
      }
      else if (Type == DataSetType.GERAETE_DATEN) {
        command = 0x67;
      }
      else if (Type == DataSetType.NOTIZEN) {
        command = 0x6E;
      }
      else if (Type == DataSetType.KRAFT_FUTTER) {
        command = 0x63;
      }
      
      // Create command.
      data[0] = command;
      data[1] = (byte)((Number & 0xFF00) >> 8);
      data[2] = (byte)(Number & 0x00FF);     
      
      uint checksum = crc.ComputeChecksum(data, 0, 3);
      data[3] = (byte)((checksum & 0xFF00) >> 8);
      data[4] = (byte)(checksum & 0x00FF);
      
      countOfReadBytes = 5;
      
      return 5;      
    }
    
    /// <summary>
    /// The first reply byte must equal the command byte chosen by Create. A 0x46 reply instead sets
    /// ErrorCode from bytes 1 and 2, and a correct ID still needs bytes 3 and 4 to match the CRC of
    /// bytes 0 to 2.
    /// </summary>
    public override void Parse(byte[] data, int count) {
      if (data[0] == 0x46) {
        errorCode = data[1];
        errorCode <<= 8;
        errorCode |= data[2];
        result = FeederDatabaseCommandStatus.ERROR_MESSAGE;
        return;
      }
      else if (data[0] != command) {
        result = FeederDatabaseCommandStatus.WRONG_MESSAGE_ID;
        return; 
      } 
     
      uint checksum = crc.ComputeChecksum(data, 0, 3);
      int checksumFromCommand = data[3];
      checksumFromCommand <<= 8;
      checksumFromCommand |= data[4];

      if (checksumFromCommand != checksum) {
        result = FeederDatabaseCommandStatus.WRONG_CHECKSUM;
        return;
      }
      
      result = FeederDatabaseCommandStatus.SUCCESS;              
    }   
  }
}

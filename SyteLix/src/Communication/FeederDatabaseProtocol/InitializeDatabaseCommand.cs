/*
 * Builds the five-byte initialize-database request for one machine and checks the answer in the
 * same way as the other feeder database commands.
 */
namespace SyteLix.Communication.FeederDatabaseProtocol {

  public class InitializeDatabaseCommand : FeederDatabaseCommandBase {
    
    public int MachineNumber {
      set;
      get;
    }
    
    /// <summary>
    /// Writes the request 0x52 0x63, the low byte of MachineNumber, then the CRC of those three
    /// bytes high first; MachineNumber 300 is sent as 44.
    /// </summary>
    public override int Create(byte[] data) {
    
      command = 0x52;
      
      // Create command.
      data[0] = command;
      data[1] = 0x63;
      data[2] = (byte)MachineNumber;     
      
      uint checksum = crc.ComputeChecksum(data, 0, 3);
      data[3] = (byte)((checksum & 0xFF00) >> 8);
      data[4] = (byte)(checksum & 0x00FF);
      
      countOfReadBytes = 5;
      
      return 5;
    }
    
    /// <summary>
    /// Create must run first so that command holds 0x52. Error replies start with 0x46 and carry a
    /// 16-bit code; any other accepted reply must have bytes 3 and 4 match the CRC of bytes 0 to 2.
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

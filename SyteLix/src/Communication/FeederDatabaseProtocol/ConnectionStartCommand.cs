/*
 * Builds the five-byte connection-start request of the feeder database protocol and checks the
 * five-byte answer.
 */
namespace SyteLix.Communication.FeederDatabaseProtocol {

  public class ConnectionStartCommand : FeederDatabaseCommandBase {
    
    public ConnectionStartCommand() : base() {        
    }
    
    /// <summary>
    /// Writes the request 0x52 0x00 0x05 followed by the CRC of those three bytes, high byte first;
    /// CountOfReadBytes becomes 5, the expected reply size.
    /// </summary>
    public override int Create(byte[] data) {
    
      command = 0x52;
      
      // Create command.
      data[0] = command;
      data[1] = 0x00;
      data[2] = 0x05;
      
      uint checksum = crc.ComputeChecksum(data, 0, 3);
      data[3] = (byte)((checksum & 0xFF00) >> 8);
      data[4] = (byte)(checksum & 0x00FF);
      
      countOfReadBytes = 5;
      
      return 5;
    }
    
    /// <summary>
    /// Create must run first, since the reply's first byte must equal the command it stored. A 0x46
    /// reply carries an error code in bytes 1 and 2, high byte first, so 00 07 gives 7. Any other
    /// accepted reply must hold the CRC of bytes 0 to 2 in bytes 3 and 4.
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

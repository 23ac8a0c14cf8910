/*
 * Builds the two-byte BTwo request that selects a serial baud rate and interprets the one-byte
 * reply, recording it in Status.
 */
namespace SyteLix.Communication.BTwo {
  
  public class BaudrateCommand : ISerialCommand {
    
    private const byte ACK = 0x02;
    private const byte NACK = 0x03;
    private const byte UNKNOWN_COMMAND = 0x04;
    private const byte AUTO_ACK = 0x07;
    
    public BaudrateCommand() {
    }
    
    public BTwoCommandStatus Status {
      set;
      get;
    }
    
    public int Baudrate {
      set;
      get;
    }
    
    /// <summary>
    /// Writes command 0x07 and a rate code; any rate not listed, such as 19200 or 0, falls to code
    /// 0x01. Always returns 2.
    /// </summary>
    public int Create(byte[] data) {
      // BaudrateCommand.
      data[0] = 0x07;
    
      switch (Baudrate) {
        case 9600:
          data[1] = 0x00;
          break;
        case 38400:
          data[1] = 0x02;
          break;
        case 57600:
          data[1] = 0x03;
          break;
        case 115200:
          data[1] = 0x04;
          break;           
        case 128000:
          data[1] = 0x05;
          break;
        case 153600:
          data[1] = 0x06;
          break;
        case 230400:
          data[1] = 0x07;
          break;  
        default:
          data[1] = 0x01;
          break;
      }      
      return 2;
    }
    
    /// <summary>
    /// Returns true for ACK, NACK or the echoed command byte 0x07. UNKNOWN_COMMAND sets Status but
    /// returns false, and any other byte returns false and leaves Status as it was.
    /// </summary>
    public bool Parse(byte[] data) {
      switch (data[0]) {
        case ACK:
          Status = BTwoCommandStatus.POSITIVE_ACKNOWLEDGE;
          return true;
        case NACK:
          Status = BTwoCommandStatus.NEGATIVE_ACKNOWLEDGE;
          return true;
        case AUTO_ACK:
          Status = BTwoCommandStatus.SUCCESS;
          return true;
        case UNKNOWN_COMMAND:
          Status = BTwoCommandStatus.UNKNOWN_COMMAND;
          break;
      }          
      return false;
    }
  }
}

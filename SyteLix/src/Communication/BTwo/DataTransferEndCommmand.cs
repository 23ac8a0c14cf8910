/*
 * Builds the one-byte data-transfer-end request, a single 0x00, and maps the one-byte reply to
 * Status.
 */
namespace SyteLix.Communication.BTwo {
  
  public class DataTransferEndCommmand : ISerialCommand {
    
    private const byte ACK = 0x02;
    private const byte NACK = 0x03;
    private const byte UNKNOWN_COMMAND = 0x04;
    private const byte AUTO_ACK = 0x08;
    
    public DataTransferEndCommmand() {
    }
    
    public BTwoCommandStatus Status {
      set;
      get;
    }
    
    public int Create(byte[] data) {
      // DataTransferEnd.
      data[0] = 0x00;
      return 1;
    }
    
    /// <summary>
    /// Returns true for ACK, NACK or 0x08. UNKNOWN_COMMAND sets Status yet returns false, and other
    /// bytes return false without touching Status.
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

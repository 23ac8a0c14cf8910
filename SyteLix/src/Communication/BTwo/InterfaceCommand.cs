/*
 * Sends the single-byte 0x05 request and maps the reply byte to Status.
 */
namespace SyteLix.Communication.BTwo {

  public class InterfaceCommand : ISerialCommand {

    private const byte ACK = 0x02;
    private const byte NACK = 0x03;
    private const byte UNKNOWN_COMMAND = 0x04;
    private const byte AUTO_ACK = 0x05;

    public BTwoCommandStatus Status {
      set;
      get;
    }
    
    public int Create(byte[] data) {
      data[0] = 0x05;
      return 1;
    } 
    
    /// <summary>
    /// Returns true for ACK, NACK or the echo 0x05. UNKNOWN_COMMAND sets Status and returns false,
    /// and any other byte returns false and leaves Status as it was.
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

/*
 * Builds the two-byte flash-update request naming a bootloader and maps the one-byte reply to
 * Status.
 */
namespace SyteLix.Communication.BTwo {

  public class FlashUpdateCommand : ISerialCommand {

    private const byte ACK = 0x02;
    private const byte NACK = 0x03;
    private const byte UNKNOWN_COMMAND = 0x04;
    private const byte AUTO_ACK = 0x10;

    public enum BootloaderType : int {
      ZENTEVIK = 0x04,
      SYTELIX = 0x00
    }
    
    public BTwoCommandStatus Status {
      set;
      get;
    }
    
    /// <summary>
    /// SYTELIX has value 0, so a command whose Bootloader is never set sends 0x00.
    /// </summary>
    public BootloaderType Bootloader {
      set;
      get;
    }
    
    public int Create(byte[] data) {
      // FlashUpdateCommand.
      data[0] = 0x10;
      // The enum values are the wire values, so ZENTEVIK sends 0x04 and SYTELIX sends 0x00.
      data[1] = (byte)Bootloader;
    
      return 2;
    }
    
    /// <summary>
    /// Returns true for ACK, NACK or the echoed 0x10. UNKNOWN_COMMAND sets Status but returns
    /// false, and other bytes return false with Status unchanged.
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

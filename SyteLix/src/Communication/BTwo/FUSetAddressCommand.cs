/*
 * Builds a six-byte BTwo request carrying a 32-bit address and maps the one-byte reply to Status.
 */
namespace SyteLix.Communication.BTwo {

  public class FUSetAddressCommand : ISerialCommand {

    private const byte ACK = 0x02;
    private const byte NACK = 0x03;
    private const byte UNKNOWN_COMMAND = 0x04;

    public BTwoCommandStatus Status {
      set;
      get;
    }
    
    public uint Address {
      set;
      get;
    }
    
    /// <summary>
    /// Writes bytes 0x10 0xA0 and then Address high byte first, so 0x12345678 gives 10 A0 12 34 56
    /// 78.
    /// </summary>
    public int Create(byte[] data) {
      data[0] = 0x10;
      data[1] = 0xA0;
      data[2] = (byte)((Address & 0xFF00_0000) >> 24);
      data[3] = (byte)((Address & 0x00FF_0000) >> 16);
      data[4] = (byte)((Address & 0x0000_FF00) >> 8);
      data[5] = (byte)(Address & 0x0000_00FF);
      return 6;
    } 
    
    /// <summary>
    /// Only ACK and NACK return true; there is no echo case, so UNKNOWN_COMMAND and any other byte
    /// return false.
    /// </summary>
    public bool Parse(byte[] data) {
      switch (data[0]) {
        case ACK:
          Status = BTwoCommandStatus.POSITIVE_ACKNOWLEDGE;
          return true;
        case NACK:
          Status = BTwoCommandStatus.NEGATIVE_ACKNOWLEDGE;
          return true;
        case UNKNOWN_COMMAND:
          Status = BTwoCommandStatus.UNKNOWN_COMMAND;
          break;
      }
      return false;
    }
  }
}

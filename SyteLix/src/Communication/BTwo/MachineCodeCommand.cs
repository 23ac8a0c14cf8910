/*
 * Requests the machine code with the single byte 0x08 and, when the reply echoes 0x08, reads the
 * code from that reply.
 */
namespace SyteLix.Communication.BTwo {

  using System;
  
  public class MachineCodeCommand : ISerialCommand {

    private const byte ACK = 0x02;
    private const byte NACK = 0x03;
    private const byte UNKNOWN_COMMAND = 0x04;
    private const byte AUTO_ACK = 0x08;

    public string MachineCode {
      private set;
      get;
    }
    
    public BTwoCommandStatus Status {
      set;
      get;
    }
    
    public int Create(byte[] data) {
      data[0] = 0x08;
      return 1;
    } 
    
    /// <summary>
    /// On the echo reply, bytes 1 to 40 become the 40 characters of MachineCode, one char per byte
    /// value, so data must hold at least 41 bytes. Other replies leave MachineCode from the last
    /// successful read.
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
          MachineCode = string.Empty;
          for (int i = 0; i < 40; i++) {
            MachineCode += Convert.ToChar(data[i + 1]);
          }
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

/*
 * Builds a one-byte software version request and decodes the first byte of the reply into Status,
 * collecting a five-character version only on a success reply.
 */
namespace SyteLix.Communication.BTwo {
  
  using System;
  
  using SyteLix.Core;

  /// <summary>
  /// Requests the software version; a successful reply carries five ASCII characters after the
  /// status byte.
  /// </summary>
  public class SoftwareVersionCommand : ISerialCommand {

    private const byte ACK = 0x02;
    private const byte NACK = 0x03;
    private const byte UNKNOWN_COMMAND = 0x04;
    /// <summary>
    /// A success reply starts with the same byte that Create sends.
    /// </summary>
    private const byte AUTO_ACK = 0x06;

    public string SoftwareVersion {
      private set;
      get;
    }
    
    public BTwoCommandStatus Status {
      set;
      get;
    }
    
    public int Create(byte[] data) {
      // SoftwareVersionCommand.
      data[0] = 0x06;    
      return 1;
    }
    
    public bool Parse(byte[] data) {
      switch (data[0]) {
        case ACK:
          Status = BTwoCommandStatus.POSITIVE_ACKNOWLEDGE;
          return true;
        case NACK:
          Status = BTwoCommandStatus.NEGATIVE_ACKNOWLEDGE;
          return true;  
        case AUTO_ACK:
          // Each reply replaces the version read before.
          SoftwareVersion = String.Empty;
          // Reads data[1] to data[5], so the reply buffer must hold at least six bytes.
          for (int i = 1; i < 6; i++) {
            SoftwareVersion += Convert.ToChar(data[i]);  
          }
          Status = BTwoCommandStatus.SUCCESS;
          return true;
        // This case and any unlisted status byte return false; an unlisted byte also leaves Status
        // unchanged.
        case UNKNOWN_COMMAND:
          Status = BTwoCommandStatus.UNKNOWN_COMMAND;
          break;
      }     
      return false;      
    } 
  }
  
}

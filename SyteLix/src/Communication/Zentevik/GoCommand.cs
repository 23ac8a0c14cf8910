/*
 * Sends the Zentevik go command, which starts execution at an address in ARM or Thumb mode, and
 * reads back one return code.
 */
namespace SyteLix.Communication.Zentevik {

  using System;

  public class GoCommand : IZentevikCommand {
    
    private ISPReturnCode ispReturnCode;

    public GoCommand() {      
    }

    public ISPReturnCode ReturnCode {
      get { return ispReturnCode;  }
    }
    
    public Mode Modus {
      set;
      get;
    }
    
    public UInt32 StartAddress {
      set;
      get;
    }
    
    /// <summary>
    /// Writes "G address A" for ARM_MODE and "G address T" otherwise, for example "G 512 T", then
    /// reads one line; a non-numeric reply becomes -1 before the cast to ISPReturnCode.
    /// </summary>
    public void ProcessCommand(ZentevikProtocolClient client) {
      string param = string.Empty;
      
      int state = STATE_SEND_GO_COMMAND;
      
      ispReturnCode = ISPReturnCode.UNKNOWN_ERROR;
      
      // The loop runs exactly two passes: the first sends, the second leaves.
      while(true) {
        if (state == STATE_SEND_GO_COMMAND) {
          if (Modus == Mode.ARM_MODE) {
            client.WriteLine(string.Format("G {0} A", StartAddress));
          }
          else {
            client.WriteLine(string.Format("G {0} T", StartAddress));
          }
          state = STATE_WAIT_GO_COMMAND;
        }   
        else if (state == STATE_WAIT_GO_COMMAND) {
          break;
        }             
      }
      
      int ret = 0;
      param = client.ReadLine();
      try {
        ret = Convert.ToInt32(param);
      }
      catch (FormatException) {
        ret = -1;
      }
      ispReturnCode = (ISPReturnCode)ret;
      return;      
    }
    
    /// <summary>
    /// THUMB_MODE is 0 and so is the mode used when Modus is never set.
    /// </summary>
    public enum Mode {
      THUMB_MODE,
      ARM_MODE
    }
    
    private const int STATE_SEND_GO_COMMAND = 0;
    private const int STATE_WAIT_GO_COMMAND = 1;
  }
  
}

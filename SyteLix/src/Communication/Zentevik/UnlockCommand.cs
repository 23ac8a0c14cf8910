/*
 * Sends the Zentevik unlock command with its fixed code and reads back one return code, stored in
 * ReturnCode.
 */
namespace SyteLix.Communication.Zentevik {

  public class UnlockCommand : IZentevikCommand {

    /// <summary>
    /// Sent in decimal as "U 23130"; UnlockCode exposes the same value read-only.
    /// </summary>
    private const int UNLOCK_CODE = 23130;    
    
    private ISPReturnCode ispReturnCode;
    
    public UnlockCommand() {      
    }

    public ISPReturnCode ReturnCode {
      get { return ispReturnCode; }
    }

    public int UnlockCode {
      get { return UNLOCK_CODE;  }
    }

    /// <summary>
    /// Writes the command once, leaves the loop on the next pass, then reads a single reply line.
    /// ReturnCode is reset to UNKNOWN_ERROR first so a failed run never shows an older code.
    /// </summary>
    public void ProcessCommand(ZentevikProtocolClient client) {
      string param = string.Empty;
      

      int state = STATE_WRITE_UNLOCK_COMMAND;
      
      ispReturnCode = ISPReturnCode.UNKNOWN_ERROR;

      while (true) {
        if (state == STATE_WRITE_UNLOCK_COMMAND) {
          client.WriteLine(string.Format("U {0}", UNLOCK_CODE));
          state = STATE_WAIT_FOR_UNLOCK_RESPONSE;
        }
        else if (state == STATE_WAIT_FOR_UNLOCK_RESPONSE) {
          break;
        }
      }

      int ret = 0;
      param = client.ReadLine();
      // A non-numeric reply, such as an echoed command line, is mapped to -1, UNKNOWN_ERROR.
      try {
        ret = System.Convert.ToInt32(param);
      }
      catch (System.FormatException) {
        ret = -1;
      }
      ispReturnCode = (ISPReturnCode)ret;      
    }
    
    private const int STATE_WRITE_UNLOCK_COMMAND = 0;
    private const int STATE_WAIT_FOR_UNLOCK_RESPONSE = 1;
  }
  
}

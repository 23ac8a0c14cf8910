/*
 * Sends the Zentevik baud-rate command and reads one return code line.
 */
namespace SyteLix.Communication.Zentevik {
   
  public class SetBaudrateCommand : IZentevikCommand {
    
    /// <summary>
    /// Both values start at 0, which is sent as is unless set.
    /// </summary>
    public SetBaudrateCommand() {
      Baudrate = 0;
      StopBit = 0;
    }
    
    public ISPReturnCode ReturnCode {
      private set;
      get;
    }
    
    public int Baudrate {
      set;
      get;
    }
    
    public int StopBit {
      set;
      get;
    }
    
    /// <summary>
    /// Sends "B baud, stopbit", for example "B 9600, 1" with the comma, then reads one reply; any
    /// exception from the conversion, not only a format error, turns into -1.
    /// </summary>
    public void ProcessCommand(ZentevikProtocolClient client) {
      string para = string.Empty;      
      int state = STATE_SEND_BAUDRATE_COMMAND;
      ReturnCode = ISPReturnCode.UNKNOWN_ERROR;
      
      while (true) {
        if (state == STATE_SEND_BAUDRATE_COMMAND) {
          client.WriteLine(string.Format("B {0}, {1}", Baudrate, StopBit));
          state = STATE_WAIT_FOR_RETURN_CODE;
        }
        else if (state == STATE_WAIT_FOR_RETURN_CODE) {
          break;
        }
      }    
      int ret = 0;
      para = client.ReadLine();
      try {
        ret = System.Convert.ToInt32(para);
      }
      catch {
        ret = -1;
      }
      ReturnCode = (ISPReturnCode)ret;
      return;      
    }
    
    private const int STATE_SEND_BAUDRATE_COMMAND = 0;
    private const int STATE_WAIT_FOR_RETURN_CODE = 1;
  }
  
}

/*
 * Runs the memory compare command of the Zentevik line protocol as a small state machine. It
 * writes one command line, then reads reply lines until it has a final return code and, after a
 * compare error, the mismatch offset. Results are left in ReturnCode and OffsetOfMismatch.
 */
namespace SyteLix.Communication.Zentevik {

  using System;
  
  public class CompareCommand : IZentevikCommand {

    private int offsetOfMismatch;
    private ISPReturnCode ispReturnCode;

    public CompareCommand() {
    }

    public ISPReturnCode ReturnCode {
      get { return this.ispReturnCode; }
    }

    public UInt32 SourceAddress {
      set;
      get;
    }

    public UInt32 TargetAddress {
      set;
      get;
    }

    public Int32 Count {
      set;
      get;
    }

    /// <summary>
    /// Set only when the reply is COMPARE_ERROR, otherwise it keeps the value from an earlier run;
    /// -1 means the offset line was not numeric.
    /// </summary>
    public Int32 OffsetOfMismatch {
      get { return this.offsetOfMismatch; }
    }

    /// <summary>
    /// Blocks until a final reply arrives; for example, SourceAddress 1024, TargetAddress 2048 and
    /// Count 256 send "M 1024 2048 256". Each BUSY reply makes it read another line after a 10 ms
    /// pause, with no limit on how many.
    /// </summary>
    public void ProcessCommand(ZentevikProtocolClient client) {
      string param = string.Empty;

      int state = STATE_SEND_COMPARE_COMMAND;

      // Reset on each run so ReturnCode never shows the code from an earlier run.
      ispReturnCode = ISPReturnCode.UNKNOWN_ERROR;

      while (true) {
        if (state == STATE_SEND_COMPARE_COMMAND) {
          param = string.Format("M {0} {1} {2}", SourceAddress, TargetAddress, Count);
          client.WriteLine(param);
          state = STATE_WAIT_FOR_RETURN_CODE;
        }
        else if (state == STATE_WAIT_FOR_RETURN_CODE) {
          int returnCode = 0;
          param = client.ReadLine();
          // A non-numeric reply, such as an echoed command line, is mapped to -1, UNKNOWN_ERROR.
          try {
            returnCode = System.Convert.ToInt32(param);
          }
          catch (FormatException) {
            returnCode = -1;
          }
          ispReturnCode = (ISPReturnCode)returnCode;

          // COMPARE_ERROR is followed by a second line holding the offset; any code other than it
          // or BUSY ends the command.
          if (ispReturnCode == ISPReturnCode.COMPARE_ERROR) {
            state = STATE_READ_OFFSET;
          }
          else if (ispReturnCode == ISPReturnCode.BUSY) {
            // Wait for next cycle.
          }
          else {
            break;
          }          
        }
        else if (state == STATE_READ_OFFSET) {
          int offset = 0;
          param = client.ReadLine();
          try {
            offset = System.Convert.ToInt32(param);            
          }
          catch {
            offset = -1;
          }
          offsetOfMismatch = offset;
          break;
        }
        // Pauses between states and between BUSY polls.
        System.Threading.Thread.Sleep(10);
      }
    }
    
    private const int STATE_SEND_COMPARE_COMMAND = 0;
    private const int STATE_WAIT_FOR_RETURN_CODE = 1;
    private const int STATE_READ_OFFSET = 2;
  }
  
}

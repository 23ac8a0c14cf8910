/*
 * Adapts the PCANLight driver to the gateway interface. The constructor opens the card with the
 * settings PCI_1CH, BAUD_100K and INIT_TYPE_ST, and the read and write methods copy messages
 * between the driver's message type and CANMessage. Reads pass through Filter, so callers only see
 * messages it accepts. Close releases the card.
 */
namespace SyteLix.Communication {
  using PCANLight;
  
  public class PeakCanCard : IGateway {
    
    /// <summary>
    /// Driver message objects reused across calls instead of allocating one per message.
    /// </summary>
    private TCLightMsg sendCanMessage;
    private TCLightMsg receiveCanMessage;
    
    private HardwareType hardwareType;
    
    /// <summary>
    /// Scratch message used only to test Filter before the caller's message is touched.
    /// </summary>
    private CANMessage tmpMessage;
    
    public PeakCanCard() {
      hardwareType = HardwareType.PCI_1CH;
      CANLight.Init(hardwareType, Baudrates.BAUD_100K, FramesType.INIT_TYPE_ST);
      sendCanMessage = new TCLightMsg();
      receiveCanMessage = new TCLightMsg();
      Filter = new CANMessageFilter();
      tmpMessage = new CANMessage();
    }

    public CANMessageFilter Filter {   
      set;
      get;
    }
    
    /// <summary>
    /// Resets the driver client for this hardware, which callers use to drop queued input.
    /// </summary>
    public void DiscardInBuffer () {
      CANLight.ResetClient(hardwareType);
    }
    
    public void Close() {     
      CANLight.Close(hardwareType);
    }
    
    /// <summary>
    /// Returns true only when the driver read succeeded and Filter accepted the message; in every
    /// other case the caller's message is left unchanged. All 8 data bytes are copied whatever the
    /// length.
    /// </summary>
    public bool ReadCANMessage(CANMessage message) {     
      PCANLight.CANResult result;
      result = CANLight.Read(hardwareType, ref receiveCanMessage);
      if (result == CANResult.ERR_OK) {
        tmpMessage.ID = receiveCanMessage.ID;
        tmpMessage.Length = receiveCanMessage.Len;
        for (int i = 0; i < 8; i++) {
          tmpMessage.Data[i] = receiveCanMessage.Data[i];
        }
        if (Filter.PassMessage(tmpMessage)) {
          message.ID = receiveCanMessage.ID;
          message.Length = receiveCanMessage.Len;
          for (int i = 0; i < 8; i++) {
            message.Data[i] = receiveCanMessage.Data[i];
          }
          return true;
        }
      }
      return false;
    }
    
    /// <summary>
    /// Copies the ID, all 8 data bytes and the length truncated to a byte, then reports whether the
    /// driver accepted the write.
    /// </summary>
    public bool WriteCANMessage(CANMessage message) {
      sendCanMessage.ID = message.ID;
      sendCanMessage.Data[0] = message.Data[0];
      sendCanMessage.Data[1] = message.Data[1];
      sendCanMessage.Data[2] = message.Data[2];
      sendCanMessage.Data[3] = message.Data[3];
      sendCanMessage.Data[4] = message.Data[4];
      sendCanMessage.Data[5] = message.Data[5];
      sendCanMessage.Data[6] = message.Data[6];
      sendCanMessage.Data[7] = message.Data[7];
      sendCanMessage.Len = (byte)message.Length;
      PCANLight.CANResult result = CANLight.Write(hardwareType, sendCanMessage);
      return (result == CANResult.ERR_OK);
    }    
  }
}

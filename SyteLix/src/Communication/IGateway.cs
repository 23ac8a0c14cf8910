/*
 * Contract for a gateway that reads and writes CAN messages, holds a message filter, and can be
 * closed.
 */
using System.IO.Ports;

namespace SyteLix.Communication
{
    public interface IGateway
    {
        CANMessageFilter Filter { get; set; } 

	    bool ReadCANMessage(CANMessage message);

	    bool WriteCANMessage(CANMessage message);

	    void Close();
	
	    void DiscardInBuffer();
    }
}

/*
 * Abstracts a serial port with the members of System.IO.Ports.SerialPort, such as line settings,
 * timeouts, buffer counts, reads and writes. It adds a friendly name, a display name and a Reset
 * method.
 */
using System.Text;
using System.IO.Ports;

namespace SyteLix.Communication
{
    public interface ISerialPort
    {
        int BaudRate { get; set; }

	    int BytesToRead { get; }

	    int BytesToWrite { get; }

	    int DataBits { get; set; }

	    Handshake Handshake { get; set; }

	    Encoding Encoding { get; set; }

	    string NewLine { get; set; }

	    bool IsOpen { get; }

	    Parity Parity { get; set; }

	    string PortName { get; set; }

	    int ReadTimeout { get; set; }

	    int WriteTimeout { get; set; }

	    StopBits StopBits { get; set; }

        string FriendlyName { get; set; }

        string DisplayName { get; }

        void Open();

	    void Close();

	    void DiscardInBuffer();

	    void DiscardOutBuffer();

	    int Read(byte[] buffer, int offset, int count);

	    string ReadLine();

	    void Write(string text);

	    void Write(byte[] buffer, int offset, int count);

	    void Write(char[] buffer, int offset, int count);

	    void WriteLine(string text);

        /// <summary>
        /// Unlike the other operations, Reset reports its outcome as an FTDI driver status value.
        /// </summary>
        FTDIDriver.FT_STATUS Reset();
    }
}

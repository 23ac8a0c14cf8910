/*
 * Wraps an ISerialPort for line-based commands: ProcessCommand hands this client to the command,
 * which exchanges text through WriteLine and ReadLine, both passed straight to the port.
 */
using System;
using System.IO.Ports;

namespace SyteLix.Communication.Zentevik
{
    public class ZentevikProtocolClient
    {
        private ISerialPort stream;
        public ZentevikProtocolClient(ISerialPort stream)
        {
            this.stream = stream;
        }

        public void ProcessCommand(IZentevikCommand command)
        {
            command.ProcessCommand(this);
        }

        public void WriteLine(string text)
        {
            stream.WriteLine(text);
        }

        public String ReadLine()
        {
            return stream.ReadLine();
        }
    }
}

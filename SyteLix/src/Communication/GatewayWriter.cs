/*
 * Writes request frames to the gateway socket using the same three-byte header that GatewayReader
 * expects: a type byte, 00 and a length.
 */
using System.Net.Sockets;

namespace SyteLix.Communication
{
	/// <summary>
	/// Class that implements the protocol to write CAN messages to the gateway.
	/// </summary>
	public class GatewayWriter
	{
        private Socket socket;

        private byte[] buffer = null;

        public GatewayWriter (Socket socket)
		{
			this.socket = socket;
			this.buffer = new byte[20];
		}

        /// <summary>
        /// A CAN frame is 01 00 0D and 13 bytes: the ID big-endian, eight data bytes and the
        /// length. All eight data bytes go out whatever Length says.
        /// </summary>
        public void WriteCANMessage(CANMessage message)
        {
			buffer[0] = 0x01;
			buffer[1] = 0x00;
			buffer[2] = 0x0D;

			// id
			buffer[3] = (byte) ((message.ID & 0xFF000000) >> 24);
			buffer[4] = (byte) ((message.ID & 0x00FF0000) >> 16);
			buffer[5] = (byte) ((message.ID & 0x0000FF00) >> 8);
			buffer[6] = (byte) (message.ID & 0x000000FF);

			buffer[7] = message.Data[0];
			buffer[8] = message.Data[1];
			buffer[9] = message.Data[2];
			buffer[10] = message.Data[3];
			buffer[11] = message.Data[4];
			buffer[12] = message.Data[5];
			buffer[13] = message.Data[6];
			buffer[14] = message.Data[7];
			buffer[15] = (byte) message.Length;

			socket.Send(buffer, 16, SocketFlags.None);
        }
		/// <summary>
		/// A type 04 frame of length 1 carrying 05; the MAC request below differs only in carrying
		/// 03.
		/// </summary>
		public void WriteGatewayVersionMessage ()
		{
			buffer[0] = 0x04;
			buffer[1] = 0x00;
			buffer[2] = 0x01;
			buffer[3] = 0x05;
			socket.Send (buffer, 4, SocketFlags.None);
		}

		public void WriteGatewayMACMessage ()
		{
			buffer[0] = 0x04;
			buffer[1] = 0x00;
			buffer[2] = 0x01;
			buffer[3] = 0x03;
			socket.Send(buffer, 4, SocketFlags.None);
		}

    }
}

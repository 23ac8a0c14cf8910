/*
 * Builds the five-byte 'R' request that ends a feeder database connection and checks the five-byte
 * reply, which either echoes 'R' with a checksum or is an 'F' error carrying a 16-bit code.
 */
namespace SyteLix.Communication.FeederDatabaseProtocol
{
	/// <summary>
	/// Class defining the connection end command for the feeder database protocol.
	/// </summary>
	public class ConnectionEndCommand : FeederDatabaseCommandBase
	{
		public ConnectionEndCommand ()
		{
		}

		public override int Create(byte[] data)
		{
			command = (byte)'R';
			
			data [0] = command;
			data [1] = 0;
			data [2] = 0;
			
			uint checksum = crc.ComputeChecksum (data, 0, 3);

			data [3] = (byte)((checksum & 0xFF00) >> 8);
			data [4] = (byte)(checksum & 0x00FF);		
			
			// Tells the client to wait for a five-byte reply, the same layout as the request.
			this.countOfReadBytes = 5;
			return 5;
		}

		public override void Parse(byte[] data, int count)
		{
			if (data [0] == (byte)'F')
			{
				errorCode = data [1];
				errorCode <<= 8;
				errorCode |= data [2];
				
				result = FeederDatabaseCommandStatus.ERROR_MESSAGE;
				return;
			}
			
			if (data [0] != command)
			{
				result = FeederDatabaseCommandStatus.WRONG_MESSAGE_ID;
				return;
			}
			
			// Only the first three reply bytes are covered by the checksum; bytes 3 and 4 hold it
			// high byte first.
			uint checksum = crc.ComputeChecksum (data, 0, 3);
			
			int checksumData = data [3];
			checksumData <<= 8;
			checksumData |= data [4];
			
			if (checksumData != checksum)
			{
				result = FeederDatabaseCommandStatus.WRONG_CHECKSUM;
				return;
			}
			
			result = FeederDatabaseCommandStatus.SUCCESS;
		}
	}
}

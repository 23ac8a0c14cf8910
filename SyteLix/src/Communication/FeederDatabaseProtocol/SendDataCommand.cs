using System;
namespace SyteLix.Communication.FeederDatabaseProtocol
{
	/// <summary>
	/// Class defining the write commands for the feeder database protocol.
	/// </summary>
	public class SendDataCommand : FeederDatabaseCommandBase
	{
		
		private byte[] register;

		public DataSetType Type
		{
			get;
			set;
		}
		public int Number
		{
			get;
			set;
		}

		public SendDataCommand ()
		{
			register = new byte[130];
		}

		/// <summary>
		/// Sets the 128 byte message that shall be sent to the feeder.
		/// </summary>
		/// <param name="data">A byte array that contains the data.</param>
		/// <param name="offset">The offset of the data in the byte array.</param>
		/// <param name="count">The number of bytes to read from the byte array.</param>
		public void SetData (byte[] data, int offset, int count)
		{
			Array.Copy (data, offset, register, 0, count);
		}
		/// <summary>
		/// Creates the dataframe to be sent.
		/// </summary>
		/// <param name="data">An empty byte array where the data shall be stored.</param>
		/// <returns></returns>
		public override int Create (byte[] data)
		{
			// The frame is 128 data bytes followed by a big-endian CRC over them, 130 bytes in
			// all.
			Array.Copy (register, 0, data, 0, 128);
			// calulate crc
			uint checksum = crc.ComputeChecksum(data, 0, 128);

			data [128] = (byte)((checksum & 0xFF00) >> 8);
			data [129] = (byte)(checksum & 0x00FF);
			
			countOfReadBytes = 5;

			// The lowercase letter is only what the reply is expected to begin with. It is not
			// written into the sent frame.
			if (Type == DataSetType.TRAENKE_DATEN)
			{
				command = (byte)'t';
			}
			else if (Type == DataSetType.BLOCK_DATEN)
			{
				command = (byte)'b';
			}
			else if (Type == DataSetType.GERAETE_DATEN)
			{
				command = (byte)'g';
			}
			else if (Type == DataSetType.NOTIZEN)
			{
				command = (byte)'n';
			}
			else if (Type == DataSetType.KRAFT_FUTTER)
			{
				command = (byte)'c';
			}
			
			return 130;
		}

		/// <summary>
		/// Method to parse the answer from the feeder.
		/// </summary>
		/// <param name="data">The received bytes from the feeder</param>
		/// <param name="count">Number of bytes read</param>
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
			
			uint checksum = crc.ComputeChecksum(data, 0, 3);
			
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

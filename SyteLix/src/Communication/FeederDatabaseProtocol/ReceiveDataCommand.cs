using System;

namespace SyteLix.Communication.FeederDatabaseProtocol
{
	/// <summary>
	/// Class defining the read commands for the feeder database protocol.
	/// </summary>
	public class ReceiveDataCommand: FeederDatabaseCommandBase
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

		public ReceiveDataCommand ()
		{
			register = new byte[130];
		}

		/// <summary>
		/// The request is a command letter, a big-endian 16-bit record number and a CRC over those
		/// 3 bytes, 5 bytes in all.
		/// </summary>
		public override int Create (byte[] data)
		{
			if (Type == DataSetType.TRAENKE_DATEN)
			{
				command = (byte)'T';
			}
			else if (Type == DataSetType.BLOCK_DATEN)
			{
				command = (byte)'B';
			}
			else if (Type == DataSetType.GERAETE_DATEN)
			{
				command = (byte)'G';
			}
			else if (Type == DataSetType.NOTIZEN)
			{
				command = (byte)'N';
			}
			else if (Type == DataSetType.KRAFT_FUTTER)
			{
				command = (byte)'C';
			}
			
			data [0] = command;
			data [1] = (byte)((Number & 0xFF00) >> 8);
			data [2] = (byte)(Number & 0x00FF);
			
			uint checksum = crc.ComputeChecksum (data, 0, 3);
			
			data [3] = (byte)((checksum & 0xFF00) >> 8);
			data [4] = (byte)(checksum & 0x00FF);
			
			
			// The reply has a 5-byte header, 128 data bytes and a 2-byte CRC, 135 bytes in all.
			this.countOfReadBytes = 135;
			return 5;
		}

		public override void Parse(byte[] data, int count)
		{
			// 'F' marks an error reply whose bytes 1..2 hold a big-endian error code.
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
			
			uint checksum = crc.ComputeChecksum (data, 0, 3);
			
			int checksumData = data [3];
			checksumData <<= 8;
			checksumData |= data [4];
			
			if (checksumData != checksum)
			{
				result = FeederDatabaseCommandStatus.WRONG_CHECKSUM;
				return;
			}
			
			// The CRC covers the data bytes between the header and the trailing CRC, which is 128
			// bytes for a 135-byte reply.
			checksum = crc.ComputeChecksum (data, 5, (count - 7));
			
			checksumData = data [133];
			checksumData <<= 8;
			checksumData |= data [134];
			if (checksumData != checksum)
			{
				result = FeederDatabaseCommandStatus.WRONG_CHECKSUM;
				return;
			}
			
			Array.Copy (data, 5, register, 0, 128);
			
			result = FeederDatabaseCommandStatus.SUCCESS;
		}

		/// <summary>
		/// Get the received data package.
		/// </summary>
		/// <param name="data">A byte array to write the data into.</param>
		/// <param name="offset">The offset from where to start writing into the byte array.</param>
		/// <param name="count">How many bytes to write to the byte array.</param>
		public void GetData (byte[] data, int offset, int count)
		{
			if (count >= 128)
			{
				Array.Copy (register, 0, data, offset, 128);
			}
			else
			{
				Array.Copy (register, 0, data, offset, count);
			}
		}

	}
}

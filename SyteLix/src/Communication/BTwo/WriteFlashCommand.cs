using System;
using SyteLix.Core;

namespace SyteLix.Communication.BTwo
{
	/// <summary>
	/// Class that implements the WriteFlash command of the BTwo protocol.
	/// </summary>
	public class WriteFlashCommand
	{
		private byte[] sendBuffer;
		private byte[] receiveBuffer;
		private byte[] buffer;

		private byte[] data;
		private int dataOffset;
		private int dataCount;

		private ArrayIndexer indexer = new ArrayIndexer ();
		private BTwoCommandStatus returnCode;
		private BTwoConverter converter;

		/// <summary>
		/// Block size of the flash blocks to be written, defaults to 16.
		/// </summary>
		public int BlockSize
		{
			set;
			get;
		}

		public WriteFlashCommand ()
		{
			
			BlockSize = 16;
			sendBuffer = new byte[200];
			receiveBuffer = new byte[200];
			buffer = new byte [200];
			converter = new BTwoConverter ();
		}

		public BTwoCommandStatus Status
		{
			get { return returnCode; }
		}

		/// <summary>
		/// Method that contains the data to be written into the flash memory.
		/// </summary>
		/// <param name="data">A byte array containing the data.</param>
		/// <param name="offset">Start offset of the data in the byte array.</param>
		/// <param name="count">Bytes to be read from the byte array.</param>
		public void SetSendData (byte[] data, int offset, int count)
		{
			this.data = data;
			dataCount = count;
			dataOffset = offset;
		}

		/// <summary>
		/// Executes the WriteFlash command. Sends block by block until all bytes are written.
		/// </summary>
		/// <param name="reader">The BTwo protocol.</param>
		public void ProcessCommand (BTwoProtocol reader)
		{
			reader.Type = MessageType.SERIAL_ACKNOWLEDGE;
			returnCode = BTwoCommandStatus.NONE;
			int count = 0;
			int state = 0;
			int remainingCount = 10;
			
			// Splits the data into blocks of BlockSize bytes. Each block goes out as a length byte
			// followed by the data.
			indexer.Init (dataOffset, dataCount, BlockSize);
			
			while (true)
			{
				if (state == 0)
				{
					if (indexer.Size == 0)
					{
						return;
					}
					Array.Copy (data, indexer.Index, buffer, 1, indexer.Size);
					buffer [0] = (byte)indexer.Size;
					int messageSize = indexer.Size;
					// Moving on before the frame is sent lets the code tell whether this block is
					// the last one.
					indexer.Next ();
					if (indexer.Size == 0)
					{
						// mark the last block
						buffer[0] = (byte)(0x80 | buffer[0]);
					}
					converter.SetData (buffer, 0, messageSize + 1);
					count = converter.ToSerialDataFrame (sendBuffer);
					state = 1;
				}
				else if (state == 1)
				{
					reader.WriteFrame (sendBuffer, 0, count);
					state = 2;
				}
				else if (state == 2)
				{
					int result = reader.Read (receiveBuffer);
					if (result > 0)
					{
						// 0x06 is ACK and moves on to the next block. 0x15 is NAK and resends the
						// same frame, up to 10 times in total.
						if (receiveBuffer [0] == 0x06)
						{
							returnCode = BTwoCommandStatus.SUCCESS;
							state = 0;
						}
						else if (receiveBuffer [0] == 0x15)
						{
							Console.WriteLine ("Empfange Neg Ack.");
							remainingCount--;
							if (remainingCount == 0)
							{
								returnCode = BTwoCommandStatus.REPEAT_ERROR;
								return;
							}
							state = 1;
							System.Threading.Thread.Sleep (2000);
						}
					}
					else
					{
						// A timeout ends the loop with NO_ANSWER, even if some blocks were already
						// acknowledged.
						break;
					}
				}	
			}
			returnCode = BTwoCommandStatus.NO_ANSWER;			
		}

	}
}

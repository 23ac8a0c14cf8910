using System;
using System.Threading;
using System.IO;

using SyteLix.Communication;
using SyteLix.Communication.CCD;


namespace SyteLix.Communication.FeederDatabaseProtocol
{
	/// <summary>
	/// Class to implement the protocol for the feeder database protocol.
	/// </summary>
	public class FeederDatabaseClient
	{
		/// <summary>
		/// Only one of stream and transfer is set, depending on the constructor. readFromStream
		/// chooses between them.
		/// </summary>
		private ISerialPort stream;
		private FeederClientStatus status;
		
		private byte[] sendBuffer;
		private byte[] receiveBuffer;
		private byte[] readBuffer;
		private int sendBufferLength;
		private int receiveBufferLength;
		private int countOfReadBytes;
		private CCDProtocol transfer;
		private bool readFromStream;
        private byte startByte;
		
        /// <summary>
        /// The constructor of the FeederDatabaseClient using an ISerialPort.
        /// </summary>
        /// <param name="stream">The ISerialPort to be used.</param>
		public FeederDatabaseClient (ISerialPort stream)
		{
			this.stream = stream;

			this.Timeout = 2000;
			readBuffer = new byte[10];
			sendBuffer = new byte [1024];
			receiveBuffer = new byte[1024];
			readFromStream = true;
		}

        /// <summary>
        /// The constructor of the FeederDatabaseClient using an CCDProtocol instance.
        /// </summary>
        /// <param name="transfer">The CCDProtocol instance to be used.</param>
		public FeederDatabaseClient (CCDProtocol transfer)
		{
			
			this.Timeout = 2000;
			sendBuffer = new byte [1024];
			receiveBuffer = new byte[1024];
			readFromStream = false;

            this.transfer = transfer;
		}

        /// <summary>
        /// Timeout in milliseconds.
        /// </summary>
        public int Timeout
        {
            set;
            get;
        }

		/// <summary>
		/// Returns the current status of the FeederDatabaseClient.
		/// </summary>
		public FeederClientStatus Status
		{
			get { return status; }
		}

		/// <summary>
		/// Method to process a FeederDatabaseCommand.
		/// </summary>
		/// <param name="command">FeederDatabaseCommand to be processes.</param>
		public void ProcessCommand(FeederDatabaseCommandBase command)
		{
			sendBufferLength = command.Create (sendBuffer);
			this.countOfReadBytes = command.CountOfReadBytes;
			// Incoming bytes are skipped until this command byte or an error reply appears, which
			// keeps stray bytes out of the reply.
			this.startByte = command.Command;
			
			ProcessCommand ();
			if (status == FeederClientStatus.SUCCESS)
			{
				command.Parse(receiveBuffer, this.receiveBufferLength);
			}
		}

		private void ProcessCommand ()
		{
			int receiveBufferIndex = 0;
			int readBytes = 0;
			int readBytesLeft = this.countOfReadBytes;
			int state = 0;
			status = FeederClientStatus.UNKNOWN;
			if (!readFromStream)
			{
				transfer.Timeout = this.Timeout;
			}
			if (readFromStream)
			{
				stream.Write (sendBuffer, 0, sendBufferLength);
			}
			else
			{
				transfer.WriteData (sendBuffer, 0, sendBufferLength);
			}
			// The timeout covers the whole exchange and is not restarted when data arrives.
			int startTime = Environment.TickCount;
			while (true)
			{
				
				if (Environment.TickCount - startTime > this.Timeout)
				{
					status = FeederClientStatus.TIMEOUT;
					return;
				}
				if (readFromStream)
				{
					if (stream.BytesToRead > 0)
					{
						if (state == 0)
						{
							for (int i=0; i<stream.BytesToRead; i++)
							{
								stream.Read (readBuffer, 0, 1);
								// An error reply starts with 'F' and has the 5 bytes of a short answer.
								if (readBuffer [0] == this.startByte || readBuffer [0] == (byte)'F')
								{
									if (readBuffer [0] == (byte)'F')
									{
										readBytesLeft = 5;
									}
									receiveBuffer [0] = readBuffer [0];
									receiveBufferIndex++;
									readBytesLeft--;
									state = 1;
									break;
								}
							}
						}
						else if (state == 1)
						{
							// The cast to byte would cut a count above 255, but the largest
							// expected read is 134.
							readBytes = (byte)stream.Read (this.receiveBuffer, receiveBufferIndex, readBytesLeft);
							receiveBufferIndex += readBytes;
							readBytesLeft -= readBytes;
							if (readBytesLeft <= 0)
							{
								receiveBufferLength = receiveBufferIndex;
								status = FeederClientStatus.SUCCESS;
								return;
							}
						}
					}
					
					
				}
				else
				{
					// Here the CCD transfer does the reading and no resync on the start byte takes
					// place.
					readBytes = transfer.ReadData (this.receiveBuffer, receiveBufferIndex, readBytesLeft);
					receiveBufferIndex += readBytes;
					readBytesLeft -= readBytes;
					// An error reply starts with 'F' and has the 5 bytes of a short answer, as in
					// the serial read.
					if (readBytesLeft <= 0 || (receiveBufferIndex >= 5 && this.receiveBuffer [0] == (byte)'F'))
					{
						break;
					}
				}
			}
			receiveBufferLength = receiveBufferIndex;
			status = FeederClientStatus.SUCCESS;
		}

	}
}

using System;
using System.IO;



using SyteLix.Communication;
using SyteLix.Communication.Zentevik;


namespace SyteLix.Communication.BTwo
{
	/// <summary>
	/// Class that implements the client side of the BTwo protocol.
	/// </summary>
	public class BTwoClient
	{
		private BTwoProtocol reader;
		private BTwoClientStatus status;
		private BTwoConverter converter;
		private byte[] sendData;
		private int sendDataCount;
		private byte[] sendDataMessage;
		private int sendDataMessageCount;
		private byte[] receiveDataMessage;
		private int receiveDataMessageCount;
		private byte[] receiveData;
		private int receiveDataCount;
		
		/// <summary>
		/// Constructor of BTwoClient
		/// </summary>
		/// <param name="stream">The ISerialPort to be used for the communication.</param>
		public BTwoClient (ISerialPort stream)
		{
			reader = new BTwoProtocol (stream);
			sendData = new byte[1024];
			sendDataMessage = new byte[1024];
			receiveData = new byte[1024];
			receiveDataMessage = new byte[1024];
			converter = new BTwoConverter ();
		}

		/// <summary>
		/// Returns the current status of the BTwoClient.
		/// </summary>
		public BTwoClientStatus Status
		{
			get { return status; }
		}

		/// <summary>
		/// Timeout for communication in milliseconds.
		/// </summary>
		public int Timeout
		{
			get {return reader.Timeout;}
			set {reader.Timeout = value;}
		}
		/// <summary>
		/// Processes the passed command.
		/// </summary>
		/// <param name="command">The command to be processed.</param>
		public void ProcessCommand(ISerialCommand command)
		{
			// A command that creates 0 bytes sends nothing, and the client only listens for a
			// reply.
			sendDataCount = command.Create(sendData);
			if (sendDataCount > 0)
			{
				converter.SetData (sendData, 0, sendDataCount);
				sendDataMessageCount = converter.ToSerialFrame (sendDataMessage);
			}
			else
			{
				sendDataMessageCount = 0;
			}
			ProcessCommand ();
			
			if (status == BTwoClientStatus.SUCCESS)
			{
				converter.SetData (receiveDataMessage, 0, receiveDataMessageCount);
				receiveDataCount = converter.ToData (receiveData);
				// If the reply frame cannot be converted to data, the command gets the converter's
				// status instead of being parsed.
				if (receiveDataCount > 0)
				{
					command.Parse (receiveData);
				}
				else
				{
					command.Status = converter.Status;
				}
			}
		}
		
		/// <summary>
		/// Flash, sync and flash-end commands drive the protocol directly and do not use the frame
		/// conversion above.
		/// </summary>
		public void ProcessCommand (WriteFlashCommand command)
		{
			command.ProcessCommand (reader);
		}
		public void ProcessCommand (SynchronizeCommand command)
		{
			command.ProcessCommand (reader);
		}
		public void ProcessCommand (FlashEndCommand command)
		{
			command.ProcessCommand (reader);
		}

		#region private methods

		private void ProcessCommand()
		{
			// A full framed message is expected, not a single acknowledge byte.
			reader.Type = MessageType.SERIAL_MESSAGE;
			status = BTwoClientStatus.NONE;
			if (sendDataMessageCount > 0)
			{
				reader.WriteFrame (sendDataMessage, 0, sendDataMessageCount);
			}
			receiveDataMessageCount = reader.Read (receiveDataMessage);
			
			if (receiveDataMessageCount > 0)
			{
				status = BTwoClientStatus.SUCCESS;
			}
			else
			{
				status = BTwoClientStatus.TIMEOUT;
			}
		}

		#endregion

	}
}

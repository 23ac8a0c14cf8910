using System;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Text.RegularExpressions;

using SyteLix.Communication;

namespace SyteLix.Communication.BTwo
{
	/// <summary>
	/// Class containing the reading and writing methods for the BTwo protocol via a serial port.
	/// </summary>
	public class BTwoProtocol
	{
		
		/// <summary>
		/// Matches a frame start 0B02 that is not preceded by an escape 0B. In 0B0B02 the 02 is
		/// escaped data, not a new start.
		/// </summary>
		private readonly Regex messageStartRegex = new Regex("(?<!0B)0B02$");
		private ISerialPort stream;
		private byte[] register;
		private byte[] readBuffer;
		private int registerIndex;
		private Regex lengthRegex;
		
		/// <summary>
		/// Constructor of BTwoProtocol
		/// </summary>
		/// <param name="stream">The ISerialPort to be used for communication.</param>
		public BTwoProtocol (ISerialPort stream)
		{
			Type = MessageType.SERIAL_MESSAGE;
			this.stream = stream;
			readBuffer = new byte[10];
			Timeout = 7500;
			// Frames are 0B 02 00 <length> 00 <data> 0B 03 in hex text. A length byte of 0B
			// arrives doubled as 0B0B.
			lengthRegex = new Regex("0B0200(0B0B|[0-9A-Z][0-9A-Z])00(.*?)0B03$");
		}
		/// <summary>
		/// Defines the timeout for communication in milliseconds.
		/// </summary>
		public int Timeout
		{
			get;
			set;
		}


		public MessageType Type
		{
			get;
			set;
		}


		/// <summary>
		/// Reads bytes from the serial port until the last character is received.
		/// </summary>
		/// <param name="dataFrame">Byte array where received bytes are stored.</param>
		/// <returns>Number bytes received.</returns>
		public int Read (byte[] dataFrame)
		{
			StringBuilder readNextString = new StringBuilder();
			Stopwatch watch = Stopwatch.StartNew();

			register = dataFrame;
			

			while (watch.ElapsedMilliseconds < Timeout)
			{
				if (stream.BytesToRead == 0)
				{
					Thread.Sleep (10);
				}
				else 
				{
					// BytesToRead is read again on every pass, so bytes that arrive during the
					// loop are also consumed.
					for (int i=0; i<stream.BytesToRead; i++)
					{
						stream.Read(readBuffer, 0, 1);
						switch (Type)
						{
						case MessageType.SERIAL_ACKNOWLEDGE:
							// In acknowledge mode the first byte received is the whole answer.
							register[0] = readBuffer[0];
							return 1;
						case MessageType.SERIAL_MESSAGE:				
							readNextString.AppendFormat("{0:X2}", readBuffer[0]);
							// A new start found in the middle of a frame drops the partial frame
							// and begins again from this start.
							if (messageStartRegex.IsMatch(readNextString.ToString()) && readNextString.Length>4)
							{
								readNextString.Clear();
								readNextString.Append("0B02");
							}
							// 0B03 can also occur inside the data, so each match is only a
							// candidate until the parse succeeds.
							if (readNextString.ToString().EndsWith("0B03") && ParseSeriellFrame(readNextString.ToString()))
							{
								return registerIndex;
							}
							break;
						}
						watch.Restart();
					}

					Thread.Sleep(10);
				}

			}
			return 0;
		}


		/// <summary>
		/// Method that writes data frames for the given serial port.
		/// </summary>
		/// <param name="dataFrame">The dataframe to be sent.</param>
		/// <param name="offset">The offset of the first byte to be sent.</param>
		/// <param name="count">The number of bytes to be sent.</param>
		public void WriteFrame (byte[] dataFrame, int offset, int count)
		{
			stream.Write (dataFrame, offset, count);
		}
		
		/// <summary>
		/// Works on hex text, two characters per byte, and collapses every escaped 0B0B pair into a
		/// single 0B.
		/// </summary>
		public static string Remove0BDuplications (string commandFrame)
		{
			StringBuilder result = new StringBuilder ();
			int i;
			for (i=0; i<=commandFrame.Length-4; i=i+2)
			{
				if (commandFrame.Substring(i, 4) == "0B0B")
				{
					result.Append ("0B");
					i += 2;
				}
				else
				{
					result.Append (commandFrame.Substring (i, 2));
				}
			}
			// The loop stops before the final byte, which is appended here unchanged, unless an
			// escaped 0B0B pair at the end has already taken it.
			if (i == commandFrame.Length-2)
				result.Append (commandFrame.Substring (commandFrame.Length-2, 2));
			return result.ToString ();
		}

		#region private methods



		/// <summary>
		/// Parses a received serial frame.
		/// </summary>
		/// <param name="commandFrame">Received serial frame.</param>
		/// <returns>True if frame is valid.</returns>
		private bool ParseSeriellFrame (string commandFrame)
		{
			if (!lengthRegex.IsMatch(commandFrame))
			{
				return false;
			}
			Match m = lengthRegex.Match (commandFrame);
			
			
			uint dataLength = Convert.ToUInt32 (m.Groups[1].Value.Replace("0B0B", "0B"), 16);
			string data = m.Groups[2].Value;
			
			// Takes exactly dataLength bytes, counting each 0B0B as one escaped byte. What remains
			// is the checksum and trailer.
			Regex cutData = new Regex (String.Format ("^(((0B0B)|([0-9A-Z][0-9A-Z])){{{0}}})(.*?)$", dataLength));
			if (!cutData.IsMatch (data))
			{
				return false;
			}
			
			Match m2 = cutData.Match (data);
			
			String correctData = Remove0BDuplications (m2.Groups[1].Value);
			string tail = m2.Groups [5].Value;
			if (tail.Length > 4)
			{
				tail = tail.Replace ("0B0B", "0B");
			}
			
			
			// The frame is rebuilt without escapes, and each hex pair becomes one register byte.
			String toByteAlign = String.Format ("0B0200{0:X2}00", dataLength) + correctData + tail + "0B03";
			for (int x=0; x<toByteAlign.Length; x=x+2)
			{
				register[x/2] = Convert.ToByte(Convert.ToUInt32(toByteAlign.Substring(x, 2), 16));
			}
			// The frame has 9 bytes besides the data: a 5-byte header, a 2-byte tail and 0B03. For
			// example, 4 data bytes make a 13-byte frame.
			registerIndex = 9 + (int)dataLength;
			
			return true;
			
		}
		#endregion

	}
}

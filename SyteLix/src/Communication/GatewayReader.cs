/*
 * Reads framed replies from the gateway socket one byte at a time. Each read method runs a small
 * state machine that hunts for a start byte. It then checks a 00 byte, a length and, for some
 * replies, a message id, and falls back to the hunt on any mismatch. The payload is collected into
 * a shared register and converted by a matching CopyRegister helper. The timeout restarts after
 * every received byte, and on timeout each method returns its default: false, null, 0 or -1. The
 * header layout is the one GatewayWriter sends.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace SyteLix.Communication
{
    public class GatewayReader
    {
        private Socket socket;

        /// <summary>
        /// Holds the payload of the frame being read; every read method writes into it, so reads on
        /// one instance must not overlap.
        /// </summary>
        private byte[] canMessageRegister;

        private int canMessageRegisterIndex;

        private int canMessageRegisterLength;

        /// <summary>
        /// Scratch message used only to run the filter on a received ID before the caller's message
        /// is touched.
        /// </summary>
        private CANMessage tmpMessage;

        private CANMessageFilter filter;

        /// <summary>
        /// Idle timeout in milliseconds; the read loops restart the clock after each received byte.
        /// </summary>
        private int timeout;

        public GatewayReader (Socket socket)
		{
			this.socket = socket;
			this.canMessageRegister = new byte[300];
			this.canMessageRegisterIndex = 0;
			this.canMessageRegisterLength = 0;
			this.tmpMessage = new CANMessage ();
            this.filter = new CANMessageFilter();
			timeout = 1000;
		}

        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        public CANMessageFilter Filter
        {
            get { return filter; }
            set { filter = value; }
        }

        /// <summary>
        /// Waits for a frame of 01 00 0D followed by 13 bytes: a 4-byte big-endian ID, 8 data bytes
        /// and a length byte. Returns false on timeout or when the filter rejects the ID, and in
        /// both cases message is left unchanged.
        /// </summary>
        public bool ReadCANMessage(CANMessage message)
        {
            bool returnValue = false;

			int state = 0;
			canMessageRegisterIndex = 0;
			byte[] buffer = new byte [1]; 
			int input = 0;
			int startTime = Environment.TickCount;
			while ((Environment.TickCount - startTime) < timeout) {
				// Bytes are taken one at a time so the state machine can resync on any byte; with
				// nothing waiting it sleeps 10 ms instead of blocking in Receive.
				if (socket.Available > 0) {
					socket.Receive (buffer, 1, SocketFlags.None);
					input = buffer [0]; 
					if (state == 0) {
						// sync to start of new message
						if (input == 0x01) {
							canMessageRegisterIndex = 0;
							state = 1;
						}
					} else if (state == 1) {
						// check second byte
						if (input == 0x00) {
							state = 2;
						} else {
							// The mismatching byte is not re-checked as a start byte; the hunt
							// resumes with the next byte.
							state = 0;	// resync
						}
					} else if (state == 2) {
						// check length
						if (input == 0x0D) {
							canMessageRegisterLength = input;
							state = 3;
						} else {
							state = 0;	// resync
						}
					} else if (state == 3) {
						// read in message		
						canMessageRegister [canMessageRegisterIndex] = (byte)input;
						canMessageRegisterIndex++;
						// The length byte 0x0D means 13 payload bytes, register[0] to
						// register[12].
						if (canMessageRegisterIndex >= canMessageRegisterLength) {
							// end of message found
							returnValue = CopyRegisterToCANMessage (message);
							break;
						}
					}
					// Restarting the clock on each byte makes timeout a limit on the gap between
					// bytes, not on the whole read; a steady stream of unrelated bytes keeps the
					// loop running.
					startTime = Environment.TickCount;
				} else {
					System.Threading.Thread.Sleep (10);
				}
			}
			return returnValue;
        }

		/// <summary>
		/// Waits for a frame of 04 00 and a length of 7 or 8, followed by message id 06. Returns
		/// null on timeout.
		/// </summary>
		public string ReadGatewayVersion ()
		{
			int state = 0;
			canMessageRegisterIndex = 0;
			string returnValue = null;
			byte[] buffer = new byte [1]; 
			int input = 0;
			int startTime = Environment.TickCount;
			while ((Environment.TickCount - startTime) < timeout) {
				if (socket.Available > 0) {
					socket.Receive (buffer, 1, SocketFlags.None);
					input = buffer [0]; 
					if (state == 0) {
						// sync to start of new message
						if (input == 0x04) {
							canMessageRegisterIndex = 0;
							state = 1;
						}
					} else if (state == 1) {
						// check second byte
						if (input == 0x00) {
							state = 2;
						} else {
							state = 0;	// resync
						}
					} else if (state == 2) {
						// check length
						if ((input == 0x07) || (input == 0x08)) {
							canMessageRegisterLength = input;
							state = 3;
						} else {
							state = 0;	// resync
						}
					} else if (state == 3) {
						// check messageid
						if (input == 0x06) {
							state = 4;
							// The id byte is part of the announced length, so one fewer payload
							// byte remains; length 8 leaves 7 bytes.
							canMessageRegisterLength -= 1;
						} else {
							state = 0;	// resync
						}
					} else if (state == 4) {
						// read in message
						canMessageRegister [canMessageRegisterIndex] = (byte)input;
						canMessageRegisterIndex++;
						if (canMessageRegisterIndex >= canMessageRegisterLength) {
							// end of message found
							returnValue = CopyRegisterToGatewayVersion ();
							break;
						}
					}
					startTime = Environment.TickCount;
				} else {
					System.Threading.Thread.Sleep (10);
				}
			}
			return returnValue;
		}

		/// <summary>
		/// Same framing as the version read but with message id 04; returns 0 on timeout.
		/// </summary>
		public long ReadMACAddress ()
		{
			int state = 0;
			canMessageRegisterIndex = 0;
			long returnValue = 0;
			byte[] buffer = new byte [1]; 
			int input = 0;
			int startTime = Environment.TickCount;
			while ((Environment.TickCount - startTime) < timeout) {
				if (socket.Available > 0) {
					socket.Receive (buffer, 1, SocketFlags.None);
					input = buffer [0]; 
					if (state == 0) {
						// sync to start of new message
						if (input == 0x04) {
							canMessageRegisterIndex = 0;
							state = 1;
						}
					} else if (state == 1) {
						// check second byte
						if (input == 0x00) {
							state = 2;
						} else {
							state = 0;	// resync
						}
					} else if (state == 2) {
						// check length
						if ((input == 0x07) || (input == 0x08)) {
							canMessageRegisterLength = input;
							state = 3;
						} else {
							state = 0;	// resync
						}
					} else if (state == 3) {
						// check messageid
						if (input == 0x04) {
							state = 4;
							canMessageRegisterLength -= 1;
						} else {
							state = 0;	// resync
						}
					} else if (state == 4) {
						// read in message
						canMessageRegister [canMessageRegisterIndex] = (byte)input;
						canMessageRegisterIndex++;
						if (canMessageRegisterIndex >= canMessageRegisterLength) {
							// end of message found
							returnValue = CopyRegisterToMACAddress ();
							break;
						}
					}
					startTime = Environment.TickCount;
				} else {
					System.Threading.Thread.Sleep (10);
				}
			}
			return returnValue;
		}
		/// <summary>
		/// Waits for 02 00 02 and two payload bytes; -1 means timeout, a value two bytes combined
		/// as 0 to 65535 can never produce.
		/// </summary>
		public int ReadCANStatus ()
		{
			int state = 0;
			canMessageRegisterIndex = 0;
			int returnValue = -1;
			byte[] buffer = new byte [1]; 
			int input = 0;
			int startTime = Environment.TickCount;
			while ((Environment.TickCount - startTime) < timeout) {
				if (socket.Available > 0) {
					socket.Receive (buffer, 1, SocketFlags.None);
					input = buffer [0]; 
					if (state == 0) {
						// sync to start of new message
						if (input == 0x02) {
							canMessageRegisterIndex = 0;
							state = 1;
						}
					} else if (state == 1) {
						// check second byte
						if (input == 0x00) {
							state = 2;
						} else {
							state = 0;	// resync
						}
					} else if (state == 2) {
						// check length
						if (input == 0x02) {
							canMessageRegisterLength = input;
							state = 3;
						} else {
							state = 0;	// resync
						}
					} else if (state == 3) {
						// read in message
						canMessageRegister [canMessageRegisterIndex] = (byte)input;
						canMessageRegisterIndex++;
						if (canMessageRegisterIndex >= canMessageRegisterLength) {
							// end of message found
							returnValue = CopyRegisterToCANStatusFrame ();
							break;
						}
					}
					startTime = Environment.TickCount;
				} else {
					System.Threading.Thread.Sleep (10);
				}
			}
			return returnValue;
		}

        /// <summary>
        /// Assembles the ID big-endian from register bytes 0 to 3, e.g. 00 00 01 23 gives 0x123,
        /// and runs the filter on it through tmpMessage first.
        /// </summary>
        private bool CopyRegisterToCANMessage(CANMessage message)
        {
            uint id = canMessageRegister[0];
			id <<= 8;
			id |= canMessageRegister[1];
			id <<= 8;
			id |= canMessageRegister[2];
			id <<= 8;
			id |= canMessageRegister[3];
			tmpMessage.ID = id;
            if (filter.PassMessage(tmpMessage))
            {
                message.ID = id;
                message.Data[0] = canMessageRegister[4];
                message.Data[1] = canMessageRegister[5];
                message.Data[2] = canMessageRegister[6];
                message.Data[3] = canMessageRegister[7];
                message.Data[4] = canMessageRegister[8];
                message.Data[5] = canMessageRegister[9];
                message.Data[6] = canMessageRegister[10];
                message.Data[7] = canMessageRegister[11];
                message.Length = canMessageRegister[12];
                return true;
            }
            else
            {
                return false;
            }
		}

		/// <summary>
		/// Each payload byte becomes one char; with length 8 the 7 bytes after the id become a
		/// 7-char string.
		/// </summary>
		private string CopyRegisterToGatewayVersion ()
		{
			string returnValue = string.Empty;

			for (int i=0; i<canMessageRegisterLength; i++) {
				returnValue += Convert.ToChar (canMessageRegister [i]);
			}
			return (canMessageRegisterLength == 0) ? null : returnValue;
		}

		/// <summary>
		/// Six bytes big-endian; with length 7 the payload is exactly six bytes, and with length 8
		/// the seventh byte is ignored.
		/// </summary>
		private long CopyRegisterToMACAddress ()
		{
			long macAddress = canMessageRegister [0];
			macAddress <<= 8;
			macAddress |= canMessageRegister [1];
			macAddress <<= 8;
			macAddress |= canMessageRegister [2];
			macAddress <<= 8;
			macAddress |= canMessageRegister [3];
			macAddress <<= 8;
			macAddress |= canMessageRegister [4];
			macAddress <<= 8;
			macAddress |= canMessageRegister [5];
			
			return macAddress;
		}
		private int CopyRegisterToCANStatusFrame ()
		{
			// Bytes 0 and 1 big-endian, e.g. 01 02 gives 258.
			int status = canMessageRegister [0];
			status <<= 8;
			status |= canMessageRegister [1];
			
			return status;
		}
    }
}

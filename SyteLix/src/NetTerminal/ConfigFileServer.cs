/*
 * Holds one server's numeric ID, IP address text and port number.
 */
namespace SyteLix.NetTerminal
{
	public class ConfigFileServer
	{
		public ConfigFileServer()
		{
		}

		public ConfigFileServer(int id, string ipAddress, int portNumber)
		{
			this.ID			 = id;
			this.IPAddress   = ipAddress;
			this.PortNumber  = portNumber;
		}

		/// <summary>
		/// Displays link to their server by storing this value as ServerDataID.
		/// </summary>
		public int ID
		{
			get; set;
		}

		public string IPAddress
		{
			get; set;
		}

		public int PortNumber
		{
			get; set;
		}
	}
}

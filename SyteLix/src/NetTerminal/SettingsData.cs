/*
 * Pairs one display's name, address and visibility with its server's IP address and port in a
 * single flat record.
 */
namespace SyteLix.NetTerminal
{
	public class SettingsData
	{
		public SettingsData()
		{
		}

		/// <summary>
		/// Parameters take displayAddress before displayName, unlike the property order.
		/// </summary>
		public SettingsData(string ipAddress, int portNumber, int displayAddress, string displayName, int visible)
		{
			this.IPAddress		 = ipAddress;
			this.PortNumber		 = portNumber;
			this.DisplayName	 = displayName;
			this.DisplayAddress  = displayAddress;
			this.Visible		 = visible;
		}

		public string IPAddress
		{
			get; set;
		}

		public int PortNumber
		{
			get; set;
		}

		public int DisplayAddress
		{
			get; set;
		}

		public string DisplayName
		{
			get; set;
		}

		public int Visible
		{
			get; set;
		}
	}
}

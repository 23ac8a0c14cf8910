/*
 * Holds one display's name, numeric address, visibility flag and the ID of the server it belongs
 * to.
 */
using System;

namespace SyteLix.NetTerminal
{
	public class ConfigFileDisplay
	{
		public ConfigFileDisplay()
		{
		}

		/// <summary>
		/// Only this constructor assigns a fresh Guid; the parameterless one leaves it unset.
		/// </summary>
		public ConfigFileDisplay(string name, int address, int visible, int serverDataID)
		{
			this.Name			= name;
			this.Address		= address;
			this.Visible		= visible;
			this.ServerDataID	= serverDataID;
			this.Guid			= System.Guid.NewGuid();
		}

		public string Name
		{
			get; set;
		}

		public int Address
		{
			get; set;
		}

		public int Visible
		{
			get; set;
		}

		public int ServerDataID
		{
			get; set;
		}

		public System.Guid Guid
		{
			get; set;
		}
	}
}

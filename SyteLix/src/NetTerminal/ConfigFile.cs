using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Drawing;

namespace SyteLix.NetTerminal
{
	/// <summary>
	/// Holds servers, the displays behind each server (linked by ServerDataID to a server ID) and
	/// the main window frame; all are read from or written to one XML file.
	/// </summary>
	public class ConfigFile
	{
		public ConfigFile()
		{
			displayData = new List<ConfigFileDisplay>();
			serverData  = new List<ConfigFileServer>();
			// The frame stays at its default when the file has no Windows element or leaves out
			// some of its values.
			doc	= new XmlDocument();

			// init window frame (default)
			windowFrame =new Rectangle(10, 10, 640, 320);
		}

		/// <summary>
		/// Always returns true; a file that cannot be read or parsed throws from doc.Load instead.
		/// </summary>
		public bool Load(string fileName)
		{
			// do not resolve external entities
			doc.XmlResolver = null;

			// load config
			doc.Load(fileName);

			// init data
			Init();

			// done
			return true;
		}

		/// <summary>
		/// Writes the window frame, then each server with its port number and displays.
		/// </summary>
		public void Save(string fileName)
		{
			// preare xml format
			XmlWriterSettings xmlSetting = new XmlWriterSettings();
			xmlSetting.Indent			 = true;
			xmlSetting.IndentChars		 = "  ";
			xmlSetting.OmitXmlDeclaration= false;
			// Code page 1250 is written into the XML declaration, so a reader decodes the names
			// with the same code page.
			xmlSetting.Encoding		     = System.Text.Encoding.GetEncoding(1250);

			// open XML writer
		  XmlWriter xw = XmlWriter.Create(fileName, xmlSetting);
			try
			{
				// start group
				xw.WriteStartElement("ConfigData");
					// add window frame config
					xw.WriteStartElement("Windows");
						xw.WriteStartElement("PosX");
						xw.WriteString(Convert.ToString(windowFrame.X));
						xw.WriteEndElement();
						xw.WriteStartElement("PosY");
						xw.WriteString(Convert.ToString(windowFrame.Y));
						xw.WriteEndElement();
						xw.WriteStartElement("Width");
						xw.WriteString(Convert.ToString(windowFrame.Width));
						xw.WriteEndElement();
						xw.WriteStartElement("Height");
						xw.WriteString(Convert.ToString(windowFrame.Height));
						xw.WriteEndElement();
					xw.WriteEndElement();
					// add each server
					foreach(ConfigFileServer i in serverData)
					{
						// add server info
						xw.WriteStartElement("Server");
						 xw.WriteStartElement("IPAddress");
						 xw.WriteString(Convert.ToString(i.IPAddress));
						 xw.WriteEndElement();
						 xw.WriteStartElement("PortNumber");
						 xw.WriteString(Convert.ToString(i.PortNumber));
						 xw.WriteEndElement();
						// get all display of server
						ConfigFileDisplay[] displays = GetDisplayProperty(i.ID);
						// add each display info to serve
						foreach(ConfigFileDisplay k in displays)
						{
							// add display info
							xw.WriteStartElement("Display");
							 xw.WriteStartElement("Name");
							 xw.WriteString(Convert.ToString(k.Name));
							 xw.WriteEndElement();
							 xw.WriteStartElement("Address");
							 // Display addresses are written as hex, e.g. 26 becomes "1a";
							 // ReadDisplayElement parses them back with base 16.
							 xw.WriteString(Convert.ToString(k.Address, 16));
							 xw.WriteEndElement();
							 xw.WriteStartElement("Visible");
							 xw.WriteString(Convert.ToString(k.Visible));
							 xw.WriteEndElement();
							xw.WriteEndElement();
						}
						// done with server
						xw.WriteEndElement();
					}
				// done group
				xw.WriteEndElement();

				// write data into file
				xw.Flush();
			}
			finally
			{
				// clean up
				xw.Close();
			}
		}

		public ConfigFileDisplay[] GetDisplayProperty()
		{
			return displayData.ToArray();
		}

		/// <summary>
		/// Returns only the displays whose ServerDataID matches, keeping their order in the list;
		/// an unknown ID gives an empty array.
		/// </summary>
		public ConfigFileDisplay[] GetDisplayProperty(int serverID)
		{
			// prepare return argument, count amount of display objects from requested server
			int amount					= displayData.Count(i => (i.ServerDataID == serverID));
			// Sized by the same test as the loop below, so index never runs past the end.
			ConfigFileDisplay[] result	= new ConfigFileDisplay[amount];

			// copy display from requested server into result array-
			int index		= 0;
			foreach(ConfigFileDisplay i in displayData)
			{
				if(i.ServerDataID == serverID)
				{
					result[index] = i;
					index++;
				}
			}

			// return result
			return result;
		}

		/// <summary>
		/// Index counts over all displays of all servers; indexes at or beyond the count are
		/// ignored.
		/// </summary>
		public void IsVisible(int index, bool isVisible)
		{
			if(index >= displayData.Count)
			{
				return;
			}
			// set visible property
			displayData[index].Visible = isVisible ? 1 : 0;
		}

		/// <summary>
		/// The array is sized by the total display count and filled server by server, so it holds
		/// no empty slots only when every display's ServerDataID matches a listed server.
		/// </summary>
		public SettingsData[] GetSettingsData()
		{
			SettingsData[] result = new SettingsData[displayData.Count];

			// iterate through each server
			int index = 0;
			foreach(ConfigFileServer i in GetServer())
			{
				// get each display of server
				foreach(ConfigFileDisplay k in GetDisplayProperty(i.ID))
				{
					result[index] = new SettingsData();
					result[index].IPAddress		= i.IPAddress;
					result[index].PortNumber	= i.PortNumber;
					result[index].DisplayName	= k.Name;
					result[index].DisplayAddress = k.Address;
					result[index].Visible		= k.Visible;
					index++;
				}
			}

			return result;
		}

		/// <summary>
		/// Rebuilds servers and displays from a flat list: servers are merged by equal IPAddress,
		/// and a display is dropped when its server already has one with the same address. For
		/// example IPs A, B, A give servers A (ID 0) and B (ID 1).
		/// </summary>
		public void SetSettingsData(SettingsData[] settings)
		{
			// SettingsData -> ConfigFileDisplay
			// SettingsData -> ConfigFileDisplay
			// SettingsData -> ConfigFileDisplay
			// SettingsData -> ConfigFileDisplay
			// ... Server -> Server -> Server

			// clean up
			int serverID						= 0;
			// Set for every entry, either to the matched server's ID or to a new one, before the
			// display check uses it.
			int serverDataID					= 0;
			bool itemAlreadyExist				= false;
			this.serverID						= 0;
			this.displayData.Clear();
			// Loading after this appends to the cleared lists, and IDs restart at 0.
			this.serverData.Clear();

			// if we have nothing to do, return here
			if(settings.Length <= 0)
			{
				// An empty list leaves no servers and no displays.
				return;
			}

			// add first server without check if one already exist (for save)
			serverData.Add(new ConfigFileServer(
					serverID,
					settings[0].IPAddress,
					settings[0].PortNumber));


			// add all SettingsData
			foreach(SettingsData i in settings)
			{
				//
				// check if ConfigFileServer already exist or not
				//

				// reset
				itemAlreadyExist = false;

				// iterate through sverData and compare id
				foreach(ConfigFileServer k in this.serverData)
				{
					// check if both strings equal (same server is already in list)
					if(k.IPAddress == i.IPAddress)
					{
						itemAlreadyExist = true;
						// Records the ID of the server whose address matches, so the display joins
						// the server already listed.
						serverDataID = k.ID;
					}
				}

				// the server object does not exist yet, so we need a new one
				if(!itemAlreadyExist)
				{
					// increment the id to allow multiple SetverData
					 this.serverID = ++serverID;
					 // IDs go up by one for each new address in order of first appearance.
					 serverDataID = serverID;
					// create a new instance
					 this.serverData.Add(new ConfigFileServer(
							this.serverID,
							i.IPAddress,
							i.PortNumber));
				}

				//
				// check if same display already exist
				//

				// reset
				itemAlreadyExist = false;

				// iterate through all ConfigFileDisplay and compare ID and Address
				foreach(ConfigFileDisplay k in this.displayData)
				{
					// Duplicates are found only within one server; the same address on two servers
					// is kept twice.
					if((k.ServerDataID == serverDataID) && (k.Address == i.DisplayAddress))
					{
						itemAlreadyExist = true;
					}
				}

				//
				// create ConfigFileDisplay if it does not already exist
				//
				if(!itemAlreadyExist)
				{
					this.displayData.Add(new ConfigFileDisplay(
						i.DisplayName,
						i.DisplayAddress,
						i.Visible,
						serverDataID));
				}
			}
		}

		// get window frame for GUI apps
		public Rectangle WindowFrame
		{
			get
			{
				return this.windowFrame;
			}
		}

		public void SetWindowFrame(Rectangle area)
		{
			// set new location of window
			this.windowFrame = area;
		}

		// get all server data
		public ConfigFileServer[] GetServer()
		{
			return this.serverData.ToArray();
		}

		//
		// interal methode
		//
		private bool Init()
		{
			// look for first element (config)
			currentNode = doc.FirstChild;
			// An empty document has no first child and leaves the lists unchanged.
			if(currentNode == null)
			{
				// cant find element
				return false;
			}
			// if we are not on proper element, look again
			while(currentNode.Name != "ConfigData")
			{
				// If no top-level node is named ConfigData this ends on null and the next name
				// check throws.
				currentNode = currentNode.NextSibling;
			}

			// now we have the right NODE (in XmlNode format)
			ReadConfigDataElement(currentNode);

			// done
			return true;
		}

		/// <summary>
		/// Window and server elements may come in any order; other child names are skipped.
		/// </summary>
		private bool ReadConfigDataElement(XmlNode node)
		{
			XmlNode current = node;

			// allocate a new server object
			ConfigFileServer sData = new ConfigFileServer();

			// set ID of server data
			sData.ID = serverID;

			// gather information for this group
			current = current.FirstChild;
			while(current != null)
			{
				if(current.Name == "Server")
				{
					ReadServerElement(current);
				}
				else if(current.Name == "Windows")
				{
					ReadWindowElement(current);
				}

				// look into next node
				current = current.NextSibling;
			}

			// done
			return true;
		}

		/// <summary>
		/// Values are decimal integers; text that does not parse throws a FormatException.
		/// </summary>
		private bool ReadWindowElement(XmlNode node)
		{
			XmlNode current = node;

			// look into node
			current = current.FirstChild;
			while(current != null)
			{
				if(current.Name == "PosX")
				{
					// decode display data
					windowFrame.X = Convert.ToInt32(current.InnerText);
				}
				else if(current.Name == "PosY")
				{
					// decode display data
					windowFrame.Y = Convert.ToInt32(current.InnerText);
				}
				else if(current.Name == "Width")
				{
					// decode display data
					windowFrame.Width = Convert.ToInt32(current.InnerText);
				}
				else if(current.Name == "Height")
				{
					// decode display data
					windowFrame.Height = Convert.ToInt32(current.InnerText);
				}
				// look into next node
				current = current.NextSibling;
			}

			// done
			return true;
		}

		/// <summary>
		/// Displays read here take the current serverID, which goes up only after this server is
		/// stored, so they share its ID.
		/// </summary>
		private bool ReadServerElement(XmlNode node)
		{
			XmlNode current = node;

			// allocate a new server object
			ConfigFileServer sData = new ConfigFileServer();

			// set ID of server data
			sData.ID = serverID;

			// gather information for this group
			current = current.FirstChild;
			while(current != null)
			{
				if(current.Name == "IPAddress")
				{
					// decode ip address
					sData.IPAddress = current.InnerText;
				}
				else if(current.Name == "PortNumber")
				{
					// decode port number
					sData.PortNumber = Convert.ToInt32(current.InnerText);
				}
				else if(current.Name == "Display")
				{
					// decode display info
					ReadDisplayElement(current);
				}
				// look into next node
				current = current.NextSibling;
			}

			// save server data
			this.serverData.Add(sData);
			// increment ID if more serverData is on its way
			serverID++;

			// done
			return true;
		}

		/// <summary>
		/// Missing child elements leave the field at its default: null name, address 0, visible 0.
		/// </summary>
		private void ReadDisplayElement(XmlNode node)
		{
			XmlNode current		  = node;

			// prepare a server data to fill into
			ConfigFileDisplay dpd = new ConfigFileDisplay();

			// Must match the ID ReadServerElement gives the enclosing server, since both use
			// serverID before it is incremented.
			dpd.ServerDataID = serverID;

			// gather information for this group
			current = current.FirstChild;
			while(current != null)
			{
				if(current.Name == "Name")
				{
					// decode display data
					dpd.Name = current.InnerText;
				}
				else if(current.Name == "Address")
				{
					// decode display data (stored as hex)
					dpd.Address = Convert.ToInt32(current.InnerText, 16);
				}
				else if(current.Name == "Visible")
				{
					// decode display data
					dpd.Visible = Convert.ToInt32(current.InnerText);
				}
				// look into next node
				current = current.NextSibling;
			}

			// save data and return
			displayData.Add(dpd);
		}


		//
		// private data
		//
		private List<ConfigFileDisplay> displayData;
		private List<ConfigFileServer>  serverData;
		private XmlDocument				doc;
		private XmlNode					currentNode;
		/// <summary>
		/// Next server ID; Load counts up from its current value and SetSettingsData leaves it at
		/// the highest ID given.
		/// </summary>
		private int						serverID;
		// keep inram window frame for GUI apps
		private Rectangle				windowFrame;
	}
}

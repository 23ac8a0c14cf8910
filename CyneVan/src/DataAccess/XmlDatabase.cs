using System;
using System.Linq;
using System.Xml.Linq;
using CyneVan.DataModel;
using System.IO;
using System.Windows;
using CyneVan.Logic;
using CyneVan.Keyboards;
using System.Collections.ObjectModel;
using System.Xml.Schema;
using System.Xml;
using CyneVan.Resources.ViewModel;
using CyneVan.Resources.Views.ModalWindows;
using System.Net;
using System.Globalization;

namespace CyneVan.DataAccess
{
    /// <summary>
    /// Holds the single device tree in memory and mirrors it to the settings file; the static
    /// constructor loads or creates the file on first access.
    /// </summary>
    public static class XmlDatabase
    {
        private const string FtNameSpace = "http://namespace.vendor.example/feedingplant";
        private const string W3Org = "http://www.w3.org/2001/XMLSchema-instance";
        private const string SchemaLocation = "http://namespace.vendor.example/feedingplant http://namespace.vendor.example/feedingplant/1.0/feedingplant.xsd";

        private static readonly Collection<Location> locations;
        private static readonly XNamespace XFtNameSpace;
        private static readonly XNamespace w3NameSpace;

        static XmlDatabase()
        {
            //Initialize private static fields
            locations = new Collection<Location>();
            XFtNameSpace = FtNameSpace;
            w3NameSpace = W3Org;

            // If NetTerminalPlus.settings does not exist
            // create a default location
            // and write it to settings file.
            if (!File.Exists(NetTerminalPlusApp.SETTINGS_NET_TERMINAL_PLUS))
            {
                // First run: one default location numbered 1 is written at once, so later starts
                // take the load path.
                locations.Add(new Location(AddLocationView.TEXT_DEFAULT_TEXTBOX_DESCRIPTION_LOCATIONFormat(1)));
                Save();
            }
            else // if settings file exists
            {
                PopulateModelTree();
            }
        }

        public static Collection<Location> Locations
        {
            get { return locations; }
        }


        public static void Save()
        {
            // Creates Content of NetTerminalPlus.settings
            XElement root = new XElement(XFtNameSpace + "FeedingPlant",
            new XAttribute(XNamespace.Xmlns + "xsi", W3Org),
            new XAttribute(w3NameSpace + "schemaLocation", SchemaLocation),
            new XAttribute("Version", "1.0"));

            // The whole file is rebuilt from the in-memory tree on each save, so anything not in
            // the tree is dropped.
            foreach (var location in locations) // per design only one location is provided
            {   
                XElement loc = new XElement(XFtNameSpace + "Location",
                    new XAttribute("Name", location.Name));
                root.Add(loc);
                foreach (Gateway gateway in location.Children)
                {
                    XElement gate = new XElement(XFtNameSpace + "Gateway",
                        new XAttribute("Name", gateway.Name),
                        new XAttribute("IPAddress", gateway.IPAddress),
                        new XAttribute("PortNumber", gateway.PortNumber)); loc.Add(gate);
                    foreach (Feeder feeder in gateway.Children)
                    {
                        XElement feed = new XElement(XFtNameSpace + "Feeder",
                            new XAttribute("Guid", feeder.Guid),
                            new XAttribute("Name", feeder.Name)); gate.Add(feed);

                        feed.Add(new XElement(XFtNameSpace + "Handheld",
                            // Formatting of the CanAddress Value 
                            new XAttribute("CANAddress", String.Format("{0:x}", feeder.Handheld.CanAddress).ToUpper()),
                            new XAttribute("KeyboardType", feeder.Handheld.KeyboardType)));
                    }
                }
            }

            // Writes the content to file.
            try
            {
                // Only UnauthorizedAccessException is caught; other IO errors propagate to the
                // caller.
                root.Save(NetTerminalPlusApp.SETTINGS_NET_TERMINAL_PLUS);
            }
            catch (UnauthorizedAccessException)
            {
                MessageBox.Show(DeviceTreeViewModel.TEXT_MESSAGEBOX_ERROR_SAVING_DEVICE_TREEFormat(NetTerminalPlusApp.SETTINGS_NET_TERMINAL_PLUS),
                    DeviceTreeViewModel.HEADER_MESSAGEBOX_ERROR_SAVING_DEVICE_TREE,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Populates the model tree from NetTerminalPlus.settings if settings file exists
        /// Attention: This method does not provide any error handling for cases
        /// like malformed xml content or corrupted settings file.
        /// </summary>
        private static void PopulateModelTree()
        {
            // Read configured locations from file
            XElement rootElement = XElement.Load(NetTerminalPlusApp.SETTINGS_NET_TERMINAL_PLUS);

            // Read all locations from file
            var locationNodes = from el in rootElement.Descendants(XFtNameSpace + "Location")
                                select el;

            // Per design only one location is provided.
            foreach (var locationNode in locationNodes)
            {
                // The name attribute must be present or Value throws NullReferenceException.
                Location location = new Location("Location")
                {
                    Name = locationNode.Attribute("Name").Value
                };
                locations.Add(location);

                // Populate gateway of selected location
                var gatewayNodes = from el in locationNode.Descendants(XFtNameSpace + "Gateway")
                                   select el;
                // Descendants matches at any depth, so nesting in the file is not checked.
                foreach (var gatewayNode in gatewayNodes)
                {
                    // The constructor defaults are overwritten right away; an unparsable IPAddress
                    // throws FormatException.
                    Gateway gateway = new Gateway("Gateway", "192.168.1.1", 30000)
                    {
                        Name = gatewayNode.Attribute("Name").Value,
                        IPAddress = IPAddress.Parse(gatewayNode.Attribute("IPAddress").Value),
                    };
                    location.Children.Add(gateway);

                    int newPort;
                    // A non-numeric port keeps the default 30000 instead of failing the load.
                    bool success = int.TryParse(gatewayNode.Attribute("PortNumber").Value, out newPort);
                    if (success)
                    {
                        gateway.PortNumber = newPort;
                    }

                    // Populate Feeder of selected gateway
                    var feederNodes = from el in gatewayNode.Descendants(XFtNameSpace + "Feeder")
                                      select el;
                    foreach (var feederNode in feederNodes)
                    {
                        // The feeder is built with its stored name, from which its handheld's name
                        // is derived.
                        Feeder feeder = new Feeder(feederNode.Attribute("Name").Value, 1, KeyboardType.FIFTEEN_KEYS)
                        {
                            Guid = new Guid(feederNode.Attribute("Guid").Value),
                            Name = feederNode.Attribute("Name").Value,
                        };
                        gateway.Children.Add(feeder);

                        // Populate Handheld of selected feeder
                        var handheldNodes = from el in feederNode.Descendants(XFtNameSpace + "Handheld")
                                            select el;
                        // Single throws unless each feeder has exactly one Handheld element. The
                        // handheld keeps the name the Feeder constructor built from the stored name.
                        feeder.Handheld = new Handheld(feeder.Handheld.Name,
                                          int.Parse(handheldNodes.Single().Attribute("CANAddress").Value, NumberStyles.HexNumber),
                                          (KeyboardType)Enum.Parse(typeof(KeyboardType), handheldNodes.Single().Attribute("KeyboardType").Value));
                    }
                }
            }
        }
    }
}

/*
 * Builds the list of serial ports on the machine and picks one as selected. The constructor first
 * adds every system COM port as a NetSerialPort with a fixed line setup and sorts them. It then
 * uses WMI plug-and-play entity names to give each port a friendly name. Last, it appends FTDI
 * driver devices, if any, and sorts the combined list. SelectedPort starts as the first sorted
 * system port, but each FTDI device added replaces it.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Management;
using System.ComponentModel;

using SyteLix.Communication;

namespace SyteLix.Core
{
    public class SerialPortList : List<ISerialPort>
    {
        /// <summary>
        /// Order matters here: this[0] is read after Initialize has sorted the system ports and
        /// before FTDI devices are added. The final Sort moves items around, but SelectedPort keeps
        /// its reference, so the selection survives.
        /// </summary>
        public SerialPortList()
        {
            Initialize();

            if (Count > 0)
            {
                SelectedPort = this[0];
            }     

            AddFTDIVirtualPorts();
            
            Sort();
        }

        public string Description { get; set; }

        public ISerialPort SelectedPort { get; set; }

        private void Initialize()
        {
            foreach (string name in SerialPort.GetPortNames())
            {
               // Each port is set to 8 data bits, no parity, one stop bit, no handshake and 3000
               // ms read and write timeouts; the baud rate is not set here.
               Add(new NetSerialPort(name)
                { 
                    Parity = System.IO.Ports.Parity.None,
                    DataBits = 8,
                    StopBits = StopBits.One,
                    Handshake = Handshake.None,
                    Encoding = Encoding.UTF8,
                    NewLine = Environment.NewLine,
                    ReadTimeout = 3000,
                    WriteTimeout = 3000
                });
            }

            // This sort fixes which system port the constructor later takes as this[0].
            Sort();    

            // Use WMI to get portname relation to description            
            string query = "select name, status from win32_pnpentity";

            // The query fetches the name and status of every plug-and-play entity, and
            // AddDescription then matches the names against port names.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(new SelectQuery(query));
            ManagementObjectCollection collection = searcher.Get();

            foreach (ManagementObject mo in collection)
            {
                AddDescription(mo);
                mo.Dispose();
            }
        }

        private void AddDescription(ManagementObject mo)
        {
            PropertyDataCollection pdc = mo.Properties;
            string description;
            int index;

            foreach (PropertyData property in pdc)
            {
                // The property name is compared in lower case, and entities with a null name are
                // skipped.
                if (property.Name.ToLower() == "name" && mo[property.Name] != null)
                {
                    description = mo[property.Name].ToString();

                    foreach (ISerialPort port in this)
                    {           
                        // This is a plain substring test, so a name such as "X (COM10)" also
                        // contains "COM1". The description variable is cut down after the first
                        // match, so later ports are tested against the shortened text. For
                        // example, "USB Serial Port (COM3)" becomes "USB Serial Port".
                        if(description.Contains(port.PortName))
                        {
                            // A name without "(" is taken whole.
                            index = description.LastIndexOf("(");
                            if (index >= 0)
                                description = description.Substring(0 , index);                                                 
                            port.FriendlyName = description.Trim();
                        }
                    }
                }
            }
        }

        private void AddFTDIVirtualPorts()
        {
            if (FTDIDriver.IsFTDIDriverAvailable())
            {
                FTDIDriver driver = new FTDIDriver();
                FTDIDriver.DEVICE_LIST_INFO_NODE[] list = driver.GetDeviceInfoList();

                // Devices are added only when the driver reports at least one node.
                if (list.GetLength(0) >= 1)
                {
                    FTDIDriver device;
                    foreach (FTDIDriver.DEVICE_LIST_INFO_NODE node in list)
                    {
                        device = new FTDIDriver();
                        // The friendly name depends on the node description: an exact "US232R" or
                        // text containing "Jaldelor". Any other node is added without a
                        // FriendlyName set here.
                        if (node.Description == "US232R")
                        {
                            device.FriendlyName = "FTDI USB Serial Converter";
                        }
                        else if (node.Description.Contains("Jaldelor"))
                        {
                            device.FriendlyName = "SyteLix USB Serial Converter";
                        }

                        device.SerialNumber = node.SerialNumber;
                        device.DeviceType = (int)node.Type;
                        Add(device);

                        // After the loop, SelectedPort is the last FTDI node in the list.
                        SelectedPort = device;
                    }
                }
            }
        }
    }
}

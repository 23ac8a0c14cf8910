using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Xml.Schema;

using SyteLix;
using SyteLix.Collections;
using SyteLix.Exceptions;

namespace SyteLix.File.MemoryTable
{
    /// <summary>
    /// Repräsentiert die Zentevik.Memory.xml Datei.
    /// </summary>
    public class MemorySectionFile
    {
        #region Private Felder
        /// <summary>
        /// XML-Datei geöffnet.
        /// </summary>
        private XmlDocument xmlDoc;

        /// <summary>
        /// Liste aller Maschinencodenames mit den Indices auf die 
        /// SectorTable.
        /// </summary>
        private List<MemorySectionItem> microcontroller;

        /// <summary>
        /// Liste aller Sectoren in alle Tabellen.
        /// </summary>
        private List<MemoryArea> sectorTable;

        /// <summary>
        /// Liste der Tabellen-IDs für die sectorTable.
        /// </summary>
        private List<int> sectorTableIDList;

        /// <summary>
        /// Wird auf false gesetzt, wenn das Überprüfung der XML-Date 
        /// nach einen schema fehlgeschlagen ist.
        /// </summary>
        private bool isXMLFileValid;
        #endregion


        #region Konstruktoren
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="fileInfo">Infomationsobjekt auf die XML-Datei.
        /// </param>
        public MemorySectionFile(FileInfo fileInfo)
        {
            // The whole file is read in the constructor; afterwards the object only answers
            // lookups from the lists filled by Init.
            this.xmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities named in the file are not fetched.
            this.xmlDoc.XmlResolver = null;

            // sectorTable and sectorTableIDList run in parallel: entry i of one belongs to entry i
            // of the other, so both must always be added to together.
            this.microcontroller = new List<MemorySectionItem>();
            this.sectorTable = new List<MemoryArea>();
            this.sectorTableIDList = new List<int>();

            // Only a missing folder or file is turned into the application's own exceptions; XML
            // syntax errors from Load pass through as they are.
            try
            {
                xmlDoc.Load(fileInfo.FullName);
            }
            catch (DirectoryNotFoundException)
            {
                throw new ApplicationDataFolderNotFoundException(fileInfo.Directory);
            }
            catch (FileNotFoundException)
            {
                throw new ZentevikMemoryXmlNotFoundException(fileInfo);                
            }

            // A document without a root element leaves every list empty, so all lookups then
            // return null or an empty array.
            this.Init();
        }
        #endregion


        #region Public Methoden
        /// <summary>
        /// Liste der Maschinencode-Namen.
        /// </summary>
        public MemorySectionItem[] GetMicrocontrollerTable()
        {
            return microcontroller.ToArray();
        }

        /// <summary>
        /// Liefert eine Kopie des Mikrocontroller-Eintrags zur ID.
        /// </summary>
        /// <param name="microcontrollerIDCode">Maschinen-ID</param>
        /// <returns>Mikrocontroller-Eintrag oder null.</returns>
        public MemorySectionItem GetMicrocontroller(uint microcontrollerIDCode)
        {
            // Returns a copy of the first entry with a matching ID; later duplicates are never
            // found. The int IDCode is compared by its bits, so an IDCode of 80000000 or more
            // matches too.
            for (int i = 0; i < this.microcontroller.Count; i++)
            {
                if ((uint)this.microcontroller[i].IDCode == microcontrollerIDCode)
                {
                    // The copy still shares its FreeRAM object with the stored entry.
                    return (MemorySectionItem)microcontroller[i].Clone();
                }
            }
            
            return null;
        }

        /// <summary>
        /// Liefert die Liste der Sektoren.
        /// </summary>
        /// <param name="microcontrollerIDCode">Maschinen-ID</param>
        /// <returns>Liste aller Sektoren-Speicher-Bereiche.</returns>
        public MemoryArea[] GetMemorySectorTable(uint microcontrollerIDCode)
        {
            int index = -1;

            foreach (MemorySectionItem item in this.microcontroller)
            {
                if ((uint)item.IDCode == microcontrollerIDCode)
                {
                    index = item.SectorTableID;
                    break;
                }
            }

            List<MemoryArea> areaList;

            // A table ID of 0 or below counts as no table, just like an unknown controller, and
            // both give null. A valid ID with no sectors gives an empty array instead.
            if (index > 0)
            {
                areaList = new List<MemoryArea>();
            }
            else
            {
                return null;
            }

            // Sectors from every Table element with this ID are collected in file order, so
            // repeated tables are merged.
            for (int i = 0; i < this.sectorTableIDList.Count; i++)
            {
                if (this.sectorTableIDList[i] == index)
                {
                    areaList.Add(this.sectorTable[i]);
                }
            }

            return areaList.ToArray();
        }
        #endregion

        #region Private Methoden
        /// <summary>
        /// Initialisiert die Datenstrutkur.
        /// </summary>
        /// <returns>Bei Erfolg wird true, sonst false zurück gegeben.</returns>
        private bool Init()
           
        {
            XmlElement rootNode = this.xmlDoc.DocumentElement;
            if (rootNode == null)
            {
                return false;                
            }

            this.ReadMemoryDescriptionElement(rootNode);

            return true;            
        }

        /// <summary>
        /// Liest das Wurzel-Element.
        /// </summary>
        /// <param name="node">XML-Daten des Elements.</param>
        private void ReadMemoryDescriptionElement(XmlNode node)
        {
            // Children are matched by exact, case-sensitive name, and any other node, comments and
            // whitespace included, is skipped. The order of MicrocontrollerTable and SectorTable
            // does not matter, since they fill separate lists.
            XmlNode childNode = node;
            
            childNode = childNode.FirstChild;
            while (childNode != null)
            {
                if (childNode.Name == "MicrocontrollerTable")
                {
                    this.ReadMicrocontrollerTableElement(childNode);
                }
                else if (childNode.Name == "SectorTable")
                {
                    this.ReadSectorTableElement(childNode);
                }

                childNode = childNode.NextSibling;
            }
            
        }

        /// <summary>
        /// Liest das Element MicrocontrollerTable.
        /// </summary>
        /// <param name="node">XML-Daten des Elements.</param>
        private void ReadMicrocontrollerTableElement(XmlNode node)
        {
            XmlNode childNode = node;
            
            childNode = childNode.FirstChild;
            while (childNode != null)
            {
                if (childNode.Name == "Microcontroller")
                {
                    this.ReadMicrocontrollerElement(childNode);
                }

                childNode = childNode.NextSibling;
            }
        }

        /// <summary>
        /// Liest das Element Microcontroller.
        /// </summary>
        /// <param name="node">XML-Daten des Elements.</param>
        private void ReadMicrocontrollerElement(XmlNode node)
        {
            XmlNode childNode = node;

            string name = string.Empty;
            int sectorTableID = -1;
            int sectorCount = -1;
            int idCode = -1;
            MemoryArea freeRAM = null;

            childNode = childNode.FirstChild;
            while (childNode != null)
            {
                if (childNode.Name == "Name")
                {
                    name = childNode.InnerText;
                }
                else if (childNode.Name == "SectorTableID")
                {
                    // A missing or non-numeric SectorTableID is not caught, so its FormatException
                    // stops loading the whole file. SectorCount and IDCode fall back to -1
                    // instead.
                    sectorTableID = Convert.ToInt32(childNode.InnerText);
                }
                else if (childNode.Name == "SectorCount")
                {
                    try
                    {
                        sectorCount = Convert.ToInt32(childNode.InnerText);
                    }
                    catch
                    {
                        sectorCount = -1;
                    }
                }
                else if (childNode.Name == "IDCode")
                {
                    try
                    {
                        // IDCode is hexadecimal. Values from 80000000 upward come back as negative
                        // ints.
                        idCode = Convert.ToInt32(childNode.InnerText,16);
                    }
                    catch
                    {
                        idCode = -1;
                    }
                }
                else if (childNode.Name == "FreeRAMSize")
                {
                    freeRAM = this.ReadFreeRAMSizeElement(childNode);
                }
                childNode = childNode.NextSibling;
            }

            // Child elements that are missing keep their defaults: an empty name, -1 for the
            // numbers and a null FreeRAM.
            this.microcontroller.Add(new MemorySectionItem(name, sectorTableID, sectorCount, idCode, freeRAM));
        }

        /// <summary>
        /// Liest das Element FreeRAMSize.
        /// </summary>
        /// <param name="node">XML-Daten des Elements.</param>
        private MemoryArea ReadFreeRAMSizeElement(XmlNode node)
        {
            XmlNode childNode = node;

            // The free RAM area always has number 0. Both of its values are hexadecimal and stay 0
            // when missing.
            MemoryArea area = new MemoryArea(0);

            childNode = childNode.FirstChild;
            while (childNode != null)
            {
                if (childNode.Name == "StartAddress")
                {
                    area.StartAddress = Convert.ToUInt32(childNode.InnerText, 16);
                }
                else if (childNode.Name == "Size")
                {
                    area.Size = Convert.ToUInt32(childNode.InnerText, 16);
                }
                childNode = childNode.NextSibling;
            }

            return area;
        }

        /// <summary>
        /// Liest das Element SectorTable.
        /// </summary>
        /// <param name="node">XML-Daten des Elements.</param>
        private void ReadSectorTableElement(XmlNode node)
        {
            XmlNode childNode = node;

            childNode = childNode.FirstChild;
            while (childNode != null)
            {
                if (childNode.Name == "Table")
                {
                    this.ReadTableElement(childNode);
                }
                childNode = childNode.NextSibling;
            }
        }

        /// <summary>
        /// Liest das Element Table.
        /// </summary>
        /// <param name="node">XML-Daten des Elements.</param>
        private void ReadTableElement(XmlNode node)
        {
            XmlNode childNode = node;
            // ID must come before the Sector elements. Sectors read before it are filed under
            // table 0, which GetMemorySectorTable never returns.
            int tableID = 0;

            childNode = childNode.FirstChild;
            while (childNode != null)
            {
                if (childNode.Name == "ID")
                {
                    tableID = Convert.ToInt32(childNode.InnerText);
                }
                else if (childNode.Name == "Sector")
                {
                    this.ReadSectorElement(childNode, tableID);
                }
                childNode = childNode.NextSibling;
            }
        }

        /// <summary>
        /// Liest das Element Sector.
        /// </summary>
        /// <param name="node">XML-Daten des Elements.</param>
        /// <param name="sectorTableID">ID der Sektoren-Tabelle.</param>
        private void ReadSectorElement(XmlNode node, int sectorTableID)
        {
            XmlNode childNode = node;

            int number = -1;
            uint startAddress = 0;
            uint size = 0;
            
            childNode = childNode.FirstChild;
            while (childNode != null)            
            {
                if (childNode.Name == "Number")
                {
                    // Number is decimal, while StartAddress and Size are hexadecimal. A missing
                    // Number stays -1, and a missing address or size stays 0.
                    number = Convert.ToInt32(childNode.InnerText);
                }
                else if (childNode.Name == "StartAddress")
                {
                    startAddress = Convert.ToUInt32(childNode.InnerText, 16);
                }
                else if (childNode.Name == "Size")
                {
                    size = Convert.ToUInt32(childNode.InnerText, 16);
                }
                childNode = childNode.NextSibling;
            }

            this.sectorTable.Add(new MemoryArea(number, startAddress, size));
            this.sectorTableIDList.Add(sectorTableID);
        }

        /// <summary>
        /// Wird aufgerufen, wen beim überprüfen der XML-Datei eine Warnung auftritt.
        /// </summary>
        /// <param name="sender">Sender der Event aufgerufen hat.</param>
        /// <param name="e">EventArgs.</param>
        private void ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            // Only warnings are printed and clear isXMLFileValid; other severities reach no
            // statement here.
            if (e.Severity == XmlSeverityType.Warning) 
            { 
                Console.WriteLine(e.Message); 
                this.isXMLFileValid = false;
            }
        }
        #endregion
    }
}

/*
 * Holds a list of file entries (name, alias, type, version, description) and moves it to and from
 * an XML document with a root that contains a FileList element of File elements. Load walks root,
 * FileList and File with three nested readers, appending each parsed entry to the shared list.
 * Save writes the whole list back in the same shape. The schema overload of Load validates while
 * parsing and adds no entries if the handler flagged an error. Entries given to SetFileList are
 * cloned, while FileList hands out the held instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;

namespace SyteLix.File.FileContainer
{
    public class ContentsFile
    {
        public ContentsFile()
        {
            itemList = new List<ContentsFileListItem>();
        }

        #region public property
        /// <summary>
        /// FileContainer uses this name to recognise a container: an archive counts only if it has
        /// an entry with exactly this name.
        /// </summary>
        public static string DefaultFileName
        {
            get { return "Contents.xml"; }
        }

        public static string DefaultSchemaName
        {
            get { return "Contents.xsd"; }
        }
        #endregion

        #region public method
        /// <summary>
        /// The array is new, but its elements are the held items, so changing one of them changes
        /// the list.
        /// </summary>
        public  ContentsFileListItem[] FileList()
        {
            return itemList.ToArray();
        }
       
        public void SetFileList(ContentsFileListItem[] fileList)
        {
            // Replaces the list rather than appending to it, and clones each item so that later
            // edits to the caller's objects don't reach the list.
            itemList.Clear();

            foreach (ContentsFileListItem item in fileList)
            {
                itemList.Add((ContentsFileListItem)item.Clone());
            }
        }

        /// <summary>
        /// Returns false when the schema reported an error or there is no root element. Parsed
        /// entries are appended to those already held.
        /// </summary>
        public bool Load(string fileName, string schemaFile)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.Schema;
            settings.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(ValidationEventHandler);
            settings.Schemas.Add(null, schemaFile);

            // The flag must be reset before document.Load, because the handler only ever sets it
            // to false during that call.
            isXMLFileValid = true;

            XmlDocument document = new XmlDocument();
            using (XmlReader reader = XmlReader.Create(fileName, settings))
            {
                document.Load(reader);
            }

            if (isXMLFileValid == false)
            {
                return false;
            }

            XmlElement element = document.DocumentElement;

            if (element == null)
            {
                return false;
            }

            ReadContentsElement(element);

            return true;
        }
        #endregion

        #region public method
        public bool Load(string fileName)
        {
            XmlDocument document = new XmlDocument();
            // With no resolver, external references such as a DTD are not fetched while parsing.
            // No schema check is done in this overload.
            document.XmlResolver = null;
            document.Load(fileName);

            XmlElement element = document.DocumentElement;

            if (element == null)
            {
                return false;
            }

            ReadContentsElement(element);

            return true;
        }
        #endregion

        #region public method
        public void Save(string fileName)
        {
            XmlWriterSettings setting = new XmlWriterSettings();
            setting.Indent = true;
            setting.IndentChars = "  ";
            setting.OmitXmlDeclaration = false;
            setting.Encoding = System.Text.Encoding.GetEncoding("UTF-8");
            setting.ConformanceLevel = ConformanceLevel.Document;

            XmlWriter writer = XmlWriter.Create(fileName, setting);

            writer.WriteStartElement("Contents");
            writer.WriteStartElement("FileList");

            foreach (ContentsFileListItem item in itemList)
            {
                writer.WriteStartElement("File");

                // Null properties are left out rather than written empty, so ReadFileElement
                // leaves them null again on reload.
                if (item.Name != null)
                {
                    writer.WriteStartElement("Name");
                    writer.WriteValue(item.Name);
                    writer.WriteEndElement();
                }

                if (item.AliasName != null)
                {
                    writer.WriteStartElement("AliasName");
                    writer.WriteValue(item.AliasName);
                    writer.WriteEndElement();
                }

                if (item.Type != null)
                {
                    writer.WriteStartElement("Type");
                    writer.WriteValue(item.Type);
                    writer.WriteEndElement();
                }

                if (item.FileVersion != null)
                {
                    writer.WriteStartElement("Version");

                    // Build is -1 when the version has no build part, so only major and minor are
                    // written, two digits each: 1.2 becomes "01.02" and 1.2.3 becomes "01.02.003".
                    // Revision is never written, and new Version in ReadFileElement parses the
                    // zero-padded text back.
                    if (item.FileVersion.Build <= 0)
                    {
                        writer.WriteValue(string.Format("{0:d2}.{1:d2}", item.FileVersion.Major, item.FileVersion.Minor));
                    }
                    else
                    {
                        writer.WriteValue(string.Format("{0:d2}.{1:d2}.{2:d3}", item.FileVersion.Major, item.FileVersion.Minor, item.FileVersion.Build));
                    }

                    writer.WriteEndElement();
                }

                if (item.Description != null)
                {
                    writer.WriteStartElement("Description");
                    writer.WriteValue(item.Description);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
            // Close flushes the buffered output to the file.
            writer.Close();
        }
        #endregion

        #region private method
        /// <summary>
        /// Only FileList children of the root are read, and any other children are skipped. Several
        /// FileList elements all add to the same list.
        /// </summary>
        private void ReadContentsElement(XmlNode node)
        {
            XmlNode subNode = node;
            subNode = subNode.FirstChild;

            while (subNode != null)
            {
                if (subNode.Name == "FileList")
                {
                    ReadFileListElement(subNode);
                }

                subNode = subNode.NextSibling;
            }
        }
        #endregion

        #region private method
        private void ReadFileListElement(XmlNode node)
        {
            XmlNode subNode = node;
            subNode = subNode.FirstChild;

            while (subNode != null)
            {
                if (subNode.Name == "File")
                {
                    ReadFileElement(subNode);
                }

                subNode = subNode.NextSibling;
            }
        }
        #endregion

        #region private method
        /// <summary>
        /// Builds one entry from the File element's children, matched by exact name. Unknown
        /// children are ignored and missing ones stay null. Version text that the Version
        /// constructor can't parse throws, and then nothing from this File is added.
        /// </summary>
        private void ReadFileElement(XmlNode node)
        {
            XmlNode subNode = node;
            subNode = subNode.FirstChild;

            ContentsFileListItem item = new ContentsFileListItem();

            while (subNode != null)
            {
                if (subNode.Name == "Name")
                {
                    item.Name = subNode.InnerText;
                }
                else if(subNode.Name == "AliasName")
                {
                    item.AliasName = subNode.InnerText;
                }
                else if (subNode.Name == "Type")
                {
                    item.Type = subNode.InnerText;
                }
                else if (subNode.Name == "Version")
                {
                    item.FileVersion = new Version(subNode.InnerText);
                }
                else if (subNode.Name == "Description")
                {
                    item.Description = subNode.InnerText;
                }

                subNode = subNode.NextSibling;
            }

            itemList.Add(item);
        }
        #endregion

        #region private method
        /// <summary>
        /// Only errors count; warnings pass silently. Each error is printed to the console and
        /// marks the load invalid, while parsing continues.
        /// </summary>
        private void ValidationEventHandler(object sender, System.Xml.Schema.ValidationEventArgs e)
        {
            if (e.Severity == System.Xml.Schema.XmlSeverityType.Error)
            {
                System.Console.WriteLine(e.Message);
                isXMLFileValid = false;
            }
        }
        #endregion

        #region private data
        private List<ContentsFileListItem> itemList;
        private bool isXMLFileValid;
        #endregion
    }

    /// <summary>
    /// One File element of the contents list; any of its properties may be null.
    /// </summary>
    public class ContentsFileListItem : ICloneable
    {
        #region public property
        public string Name { get; set; }
        #endregion
 
        #region public property
        public string AliasName { get; set; }
        #endregion

        #region public property
        public Version FileVersion { get; set; }
        #endregion

        #region public property
        public string Description { get; set; }
        #endregion

        #region public property
        public string Type { get; set; }
        #endregion

        #region public method
        /// <summary>
        /// Strings are shared because they are immutable, while the Version is cloned, so the copy
        /// is independent of the original.
        /// </summary>
        public virtual object Clone()
        {
            return new ContentsFileListItem
            {
                Name = Name,
                AliasName = AliasName,
                Type = Type,
                FileVersion = FileVersion == null ? null : (Version)FileVersion.Clone(),
                Description = Description
            };
        }
        #endregion
    }
}

using System;
using System.IO;
using System.Xml;

namespace TalteFen
{
    /// <summary>
    /// The list of extracted city indexes, MapLoader/cityindex.xml in a map folder:
    /// &lt;CityIndexes&gt;&lt;CityIndex ID="" Name="" Version="" /&gt;...&lt;/CityIndexes&gt;
    /// </summary>
    public class CityIndexList
    {
        /// <summary>
        /// Records the city index of the zip (name, id and version from its *_info.xml), creating
        /// the folder and the file when missing; an entry with the same id is replaced.
        /// </summary>
        public static void AddCityIndex(string zipFilePath, string xmlFilePath)
        {
            NmItem item = NmItem.ForFile(zipFilePath);
            if (item == null) {
                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            if (File.Exists(xmlFilePath)) {
                doc.Load(xmlFilePath);
            } else {
                Directory.CreateDirectory(Path.GetDirectoryName(xmlFilePath));
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", "yes"));
                doc.AppendChild(doc.CreateElement("CityIndexes"));
            }

            XmlElement root = doc.DocumentElement;
            foreach (XmlElement old in root.GetElementsByTagName("CityIndex")) {
                if (old.GetAttribute("ID").Equals(item.AttrItemId)) {
                    root.RemoveChild(old);
                    break;
                }
            }

            XmlElement entry = doc.CreateElement("CityIndex");
            entry.SetAttribute("ID", item.AttrItemId);
            entry.SetAttribute("Name", item.AttrName);
            entry.SetAttribute("Version", item.AttrVer);
            root.AppendChild(entry);
            doc.Save(xmlFilePath);
        }
    }
}

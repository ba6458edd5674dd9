/*
 * Keeps a dated log of map, city index, voice and message entries, along with a current map
 * version and major number, saved as an XML file in a given folder. NmMapInfoElement holds one
 * entry and converts its type to and from the strings written in the file. Each static helper
 * loads the file from a folder, or starts empty when it cannot be read, then updates the header
 * values, adds or refreshes one entry, and writes the whole file back. Load appends the parsed
 * entries to the in-memory list, and Save rewrites the file with the entries sorted by date. Both
 * return false instead of throwing when anything fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace TalteFen
{
    /// <summary>
    /// One log entry. Only the date can change after construction, so re-adding a known item
    /// refreshes its timestamp instead of creating a duplicate.
    /// </summary>
    public class NmMapInfoElement
    {
        private NmMapInfoElementType elemType;
        private String name;
        private String id;
        private String version;
        private DateTime dateTime;

        /// <summary>
        /// Null name, version or id becomes an empty string. Save can then write them without null
        /// checks, and the Id lookups in NmMapInfo always compare against non-null values.
        /// </summary>
        public NmMapInfoElement(NmMapInfoElementType type, DateTime dt, String name, String version, String id)
        {
            this.elemType = type;
            this.dateTime = dt;
            this.name = (name == null) ? "" : name;
            this.version = (version == null) ? "" : version;
            this.id = (id == null) ? "" : id;
        }

        /// <summary>
        /// Builds an entry from the type string read out of the file. An unknown string throws
        /// ArgumentException from StringToType, and Load's catch turns that into a failed load.
        /// </summary>
        public NmMapInfoElement(String type, DateTime dt, String name, String version, String id) :
            this(StringToType(type), dt, name, version, id)
        {
        }

        /// <summary>
        /// Gives the exact spelling written to the Type attribute. It must stay in step with
        /// StringToType, or saved files will no longer load.
        /// </summary>
        public static string TypeToString(NmMapInfoElementType type)
        {
            switch (type)
            {
                case NmMapInfoElementType.CityIndex:
                    return "CityIndex";
                case NmMapInfoElementType.Map:
                    return "Map";
                case NmMapInfoElementType.Message:
                    return "Message";
                case NmMapInfoElementType.Voice:
                    return "Voice";
                default:
                    throw new ArgumentException("Illegal MapInfoElementType: " + type.ToString());
            }
        }

        /// <summary>
        /// Matching is case-sensitive, so "map" is rejected. A null string also falls to the
        /// default case and throws.
        /// </summary>
        public static NmMapInfoElementType StringToType(String typeStr)
        {
            switch (typeStr)
            {
                case "CityIndex":
                    return NmMapInfoElementType.CityIndex;
                case "Map":
                    return NmMapInfoElementType.Map;
                case "Message":
                    return NmMapInfoElementType.Message;
                case "Voice":
                    return NmMapInfoElementType.Voice;
                default:
                    throw new ArgumentException("Illegal MapInfoElementType string: " + typeStr);
            }
        }

        public DateTime Date
        {
            get { return dateTime; }
            set { dateTime = value; }
        }

        public NmMapInfoElementType Type
        {
            get { return elemType; }
        }

        public string TypeStr
        {
            get { return TypeToString(elemType); }
        }

        public String Name
        {
            get { return name; }
        }

        public String Version
        {
            get { return version; }
        }

        public string Id
        {
            get { return id; }
        }
    }

    /// <summary>
    /// Log stored as FenvaDor.xml in a given folder. A mapMajor of -1 means no value has been
    /// set yet.
    /// </summary>
    public class NmMapInfo
    {
        private static readonly string mapInfoFilename = "FenvaDor.xml";

        /// <summary>
        /// Header value. It is -1 until the file, the two-argument constructor or a helper call
        /// with a non-negative major sets it.
        /// </summary>
        private int mapMajor;
        private String mapVersion;
        /// <summary>
        /// Save sorts this list in place by date. Readers get sorted copies from TypeFilter.
        /// </summary>
        private List<NmMapInfoElement> elements;

        /// <summary>
        /// Full path of the last file loaded or saved. It is null before any attempt and after a
        /// failed one.
        /// </summary>
        private string filename;

        public NmMapInfo()
        {
            this.filename = null;
            this.mapMajor = -1;
            this.mapVersion = "";
            this.elements = new List<NmMapInfoElement>();
        }

        public NmMapInfo(int mapMajor, String mapVersion) : this()
        {
            this.mapMajor = mapMajor;
            this.mapVersion = (mapVersion == null) ? "" : mapVersion;
        }

        public static string MapInfoFilename()
        {
            return mapInfoFilename;
        }

        /// <summary>
        /// Returns null rather than a partly filled object when the file is missing or malformed.
        /// </summary>
        public static NmMapInfo LoadFile(String directory)
        {
            NmMapInfo mapInfo = new NmMapInfo();
            if (!mapInfo.Load(directory))
            {
                return null;
            }
            return mapInfo;
        }

        /// <summary>
        /// Every exception is swallowed, such as one for a missing folder, so the caller gets no
        /// sign that the delete failed.
        /// </summary>
        public static void DeleteFile(String directory)
        {
            try
            {
                string filename = Path.Combine(directory, mapInfoFilename);
                File.Delete(filename);
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Read, modify, write. If the file is absent or unreadable, it is replaced by a log
        /// holding only this message, with MapMajor -1 and an empty map version. The result of Save
        /// is not checked.
        /// </summary>
        public static void AddMessage(string directory, string message)
        {
            NmMapInfo mapInfo = LoadFile(directory);
            if (mapInfo == null) {
                mapInfo = new NmMapInfo();
            }
            mapInfo.AddMessage(message);
            mapInfo.Save(directory);
        }

        /// <summary>
        /// A negative mapMajor or a null mapVersion leaves the stored header value as it was. For
        /// example, a file with MapMajor 3 keeps 3 when called with -1, while a fresh log gets -1.
        /// An entry with the same Id and version is refreshed instead of added again.
        /// </summary>
        public static void AddMap(String directory, int mapMajor, String mapName, String mapVersion, String mapId)
        {
            NmMapInfo mapInfo = LoadFile(directory);
            if (mapInfo == null)
            {
                mapInfo = new NmMapInfo(mapMajor, mapVersion);
            }
            if (mapMajor >= 0)
            {
                mapInfo.MapMajor = mapMajor;
            }
            if (mapVersion != null)
            {
                mapInfo.MapVersion = mapVersion;
            }
            mapInfo.AddMap(mapName, mapVersion, mapId);
            mapInfo.Save(directory);
        }

        /// <summary>
        /// Same flow as AddMap, except that the instance AddCityIndex looks for an existing entry
        /// by Id alone.
        /// </summary>
        public static void AddCityIndex(String directory, int mapMajor, String cityIndexName, String mapVersion,
                                        String cityIndexId)
        {
            NmMapInfo mapInfo = LoadFile(directory);
            if (mapInfo == null)
            {
                mapInfo = new NmMapInfo(mapMajor, mapVersion);
            }
            if (mapMajor >= 0)
            {
                mapInfo.MapMajor = mapMajor;
            }
            if (mapVersion != null)
            {
                mapInfo.MapVersion = mapVersion;
            }
            mapInfo.AddCityIndex(cityIndexName, mapVersion, cityIndexId);
            mapInfo.Save(directory);
        }

        /// <summary>
        /// Unlike the map and city index helpers, this never changes MapVersion, and a new log
        /// starts with an empty map version.
        /// </summary>
        public static void AddVoice(String directory, int mapMajor, String voiceName, string voiceVersion, String voiceId)
        {
            NmMapInfo mapInfo = LoadFile(directory);
            if (mapInfo == null)
            {
                mapInfo = new NmMapInfo(mapMajor, null);
            }
            if (mapMajor >= 0)
            {
                mapInfo.MapMajor = mapMajor;
            }
            mapInfo.AddVoice(voiceName, voiceVersion, voiceId);
            mapInfo.Save(directory);
        }

        #region XML load

        /// <summary>
        /// Entries are appended to the current list, so an instance that already holds entries
        /// keeps them alongside those from the file.
        /// </summary>
        public bool Load(String dir)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities are not fetched while parsing.
                doc.XmlResolver = null;
                filename = Path.Combine(dir, mapInfoFilename);
                doc.Load(filename);
                XmlNode root = doc.DocumentElement;

                XmlNode child;
                // A missing header element leaves the default in place. A missing Value attribute
                // throws a NullReferenceException, which the catch below turns into false.
                if ((child = root.SelectSingleNode("MapVersion")) != null)
                {
                    mapVersion = child.Attributes["Value"].InnerText;
                }
                if ((child = root.SelectSingleNode("MapMajor")) != null)
                {
                    mapMajor = int.Parse(child.Attributes["Value"].InnerText);
                }
                if ((child = root.SelectSingleNode("Entries")) != null)
                {
                    XmlNodeList entries = child.SelectNodes("Entry");
                    foreach (XmlNode entry in entries)
                    {
                        // Dates are read in Local mode to match how Save writes them, so each
                        // stored time is handled as the machine's local time.
                        DateTime date = XmlConvert.ToDateTime(entry.Attributes["Date"].InnerText,
                                                              XmlDateTimeSerializationMode.Local);
                        string type = entry.Attributes["Type"].InnerText;
                        string name = entry.Attributes["Name"].InnerText;
                        string id = entry.Attributes["ID"].InnerText;
                        string version = entry.Attributes["Version"].InnerText;
                        // Every attribute is required. One missing attribute or unknown type fails
                        // the whole load, not just that entry.
                        elements.Add(new NmMapInfoElement(type, date, name, version, id));
                    }
                }

                return true;
            }
            catch
            {
                // Clears the path so that Filename does not report a file that failed to load.
                filename = null;
                return false;
            }
        }
        #endregion

        #region XML save

        public bool Save(String dir)
        {
            XmlWriter writer = null;
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                // Replace normalizes line breaks in written values and escapes them inside
                // attributes, so message text keeps its line breaks when read back. Indent puts
                // each element on its own line.
                settings.NewLineHandling = NewLineHandling.Replace;
                settings.Indent = true;
                filename = Path.Combine(dir, mapInfoFilename);
                writer = XmlWriter.Create(filename, settings);
                // The argument true writes standalone="yes" in the XML declaration.
                writer.WriteStartDocument(true);
                writer.WriteStartElement("Properties");
                
                writer.WriteStartElement("MapVersion");
                writer.WriteAttributeString("Value", mapVersion);
                writer.WriteEndElement();

                writer.WriteStartElement("MapMajor");
                writer.WriteAttributeString("Value", mapMajor.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("Entries");
                // Sorts the shared list in place, so after a save the in-memory order is also
                // oldest first.
                elements.Sort(delegate(NmMapInfoElement a, NmMapInfoElement b)
                {
                    return a.Date.CompareTo(b.Date);
                });
                foreach (NmMapInfoElement el in elements)
                {
                    writer.WriteStartElement("Entry");
                    writer.WriteAttributeString("Date", XmlConvert.ToString(el.Date, XmlDateTimeSerializationMode.Local));
                    writer.WriteAttributeString("Type", el.TypeStr);
                    writer.WriteAttributeString("Name", el.Name);
                    writer.WriteAttributeString("ID", el.Id);
                    writer.WriteAttributeString("Version", el.Version);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Close();
                return true;
            }
            catch
            {
                // A write that threw left the file open; an error while closing it changes nothing.
                if (writer != null)
                {
                    try { writer.Close(); } catch { }
                }
                filename = null;
                return false;
            }
        }
        #endregion

        public string Filename
        {
            get { return filename; }
        }

        #region Public access functions

        public String MapVersion
        {
            get { return mapVersion; }
            // Null becomes an empty string, so the MapVersion attribute is always written with a
            // value.
            set { mapVersion = (value == null) ? "" : value; }
        }

        public int MapMajor
        {
            get { return mapMajor; }
            set { mapMajor = value; }
        }

        /// <summary>
        /// Returns a new array, so callers cannot change the log through it. Entries are ordered
        /// oldest first, and List.Sort does not keep the order of entries with equal dates.
        /// </summary>
        private NmMapInfoElement[] TypeFilter(NmMapInfoElementType type)
        {
            List<NmMapInfoElement> lst = elements.FindAll(delegate(NmMapInfoElement el)
            {
                return el.Type == type;
            });
            lst.Sort(delegate(NmMapInfoElement a, NmMapInfoElement b)
            {
                return a.Date.CompareTo(b.Date);
            });
            return lst.ToArray();
        }

        public NmMapInfoElement[] GetElements(NmMapInfoElementType type)
        {
            return TypeFilter(type);
        }

        /// <summary>
        /// Adds unconditionally with the caller's date, unlike AddMap, AddCityIndex and AddVoice,
        /// which first look for an existing entry.
        /// </summary>
        public void AddElement(NmMapInfoElementType type, DateTime dateTime, String text, String version, String id)
        {
            elements.Add(new NmMapInfoElement(type, dateTime, text, version, id));
        }

        public void AddMessage(String message)
        {
            // Messages are never merged. Each call adds an entry stamped with the current local
            // time, an empty version and an empty id.
            elements.Add(new NmMapInfoElement(NmMapInfoElementType.Message, DateTime.Now, message, "", ""));
        }

        public NmMapInfoElement[] Messages
        {
            get { return TypeFilter(NmMapInfoElementType.Message); }
        }

        public void AddCityIndex(String cityIndexName, String cityIndexVersion, String cityIndexId)
        {
            // Matches on Id alone, across entries of any type. A null id never matches because
            // stored ids are never null, so such a call always adds a new entry.
            NmMapInfoElement exist = elements.Find(delegate(NmMapInfoElement el)
            {
                return el.Id.Equals(cityIndexId);
            });
            if (exist == null)
            {
                elements.Add(new NmMapInfoElement(NmMapInfoElementType.CityIndex, DateTime.Now, cityIndexName, cityIndexVersion, cityIndexId));
            }
            else
            {
                exist.Date = DateTime.Now;
            }
        }

        public NmMapInfoElement[] CityIndexes
        {
            get { return TypeFilter(NmMapInfoElementType.CityIndex); }
        }

        public void AddMap(string mapName, string mapVersion, string mapId)
        {
            NmMapInfoElement exist = elements.Find(delegate(NmMapInfoElement el)
            {
                // A null version is compared as "" because the constructor stored it that way.
                // Both Id and version must match: for example, Id A with version 2 refreshes A/2
                // but adds a new entry next to A/1.
                return el.Id.Equals(mapId) && el.Version.Equals((mapVersion == null) ? "" : mapVersion);
            });
            if (exist == null)
            {
                elements.Add(new NmMapInfoElement(NmMapInfoElementType.Map, DateTime.Now, mapName, mapVersion, mapId));
            }
            else
            {
                exist.Date = DateTime.Now;
            }
        }

        public NmMapInfoElement[] Maps
        {
            get { return TypeFilter(NmMapInfoElementType.Map); }
        }

        public void AddVoice(String voiceName, String voiceVersion, String voiceId)
        {
            NmMapInfoElement exist = elements.Find(delegate(NmMapInfoElement el)
            {
                // Same Id-and-version match as AddMap. The found entry's Type is not checked, so
                // any entry with that Id and version gets its date refreshed.
                return el.Id.Equals(voiceId) && el.Version.Equals((voiceVersion == null) ? "" : voiceVersion);
            });
            if (exist == null)
            {
                elements.Add(new NmMapInfoElement(NmMapInfoElementType.Voice, DateTime.Now, voiceName, voiceVersion, voiceId));
            }
            else
            {
                exist.Date = DateTime.Now;
            }
        }

        public NmMapInfoElement[] Voices
        {
            get { return TypeFilter(NmMapInfoElementType.Voice); }
        }
        #endregion
    }
}

/*
 * Holds one downloadable catalogue entry as a name-to-string attribute collection plus a map major
 * number, and derives typed values, a local file name and a version string from those attributes.
 * Numeric getters parse the stored strings on each read and fall back to 0 or -1. An item persists
 * as a flat XML "Properties" document beside its data file: InfoFilenameFor maps a data path to
 * that sidecar path, SaveToXmlFile writes it, and LoadFromXmlFile, FromXmlFile and ForFile read it
 * back. Equals and GetHashCode compare items by map major and by the whole set of attribute names
 * and values, in any order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace TalteFen
{
    [Serializable]
    public class NmItem : ICloneable, IEqualityComparer
    {
        /// <summary>
        /// Every attribute-backed property reads and writes this collection by key; Attributes and
        /// LoadFromXmlFile can replace it wholesale.
        /// </summary>
        private NmAttributeCollection	attributes;
        /// <summary>
        /// Selects the version layout in MapVersion and is part of both Filename and equality; in
        /// XML it is stored as its own MapMajor element, not as an attribute.
        /// </summary>
        private int	mapMajor;


        #region construction
        public NmItem()
        {
            this.attributes = new NmAttributeCollection();
            this.mapMajor = 0;
        }

        public NmItem(NmAttributeCollection attribs, int mapMajor)
        {
            // A null collection is replaced by an empty one, so the indexers never dereference
            // null; a non-null one is kept as given rather than copied, so changes made through
            // either reference affect both.
            this.attributes = (attribs == null) ? new NmAttributeCollection() : attribs;
            this.mapMajor = mapMajor;
        }

        public NmItem(NmItem item)
        {
            // Builds a new collection from the source item's collection; Clone goes through this
            // constructor.
            this.attributes = new NmAttributeCollection(item.Attributes);
            this.mapMajor = item.MapMajor;
        }

        public object Clone()
        {
            return new NmItem(this);
        }

        #endregion

        #region Public properties
        /// <summary>
        /// Map major (old format = 2) or (new format = 3)
        /// </summary>
        public int MapMajor { get { return this.mapMajor;} set { this.mapMajor = value; } }

        /// <summary>
        /// Unique Item ID.
        /// </summary>
        public uint ItemId {
            get {
                uint id;
                // A missing or non-numeric ItemID reads as 0, so 0 cannot be told apart from an
                // absent ID.
                if (uint.TryParse(attributes["ItemID"], out id)) {
                    return id;
                } else {
                    return 0;
                }
            }
            set
            {
                attributes["ItemID"] = value.ToString();
            }
        }

        /// <summary>
        /// Map's parent (usually, but not always the same as Item ID/2.
        /// </summary>
        public uint ParentId {
            get {
                uint id;
                if (uint.TryParse(attributes["ParentID"], out id)) {
                    return id;
                } else {
                    return 0;
                }
            }
            set
            {
                attributes["ParentID"] = value.ToString();
            }
        }

        public string AttrName { get { return this.attributes["Name"]; } set { this.attributes["Name"] = value; } }
        public string AttrItemId { get { return this.attributes["ItemID"]; } }
        public string AttrParentId { get { return this.attributes["ParentID"]; } }
        public string AttrFile { get { return this.attributes["File"]; } }
        public string AttrMD5 { get { return this.attributes["MD5"]; } }
        public string AttrVer { get
            {
                // The version may be stored under "Ver" or "ver"; the capitalised key wins
                // whenever it holds a non-empty value.
                if (!String.IsNullOrEmpty(this.attributes["Ver"])) {
                    return this.attributes["Ver"];
                }
                return this.attributes["ver"];
            }
        }
        public string AttrType { get { return this.attributes["Type"]; } }
        public long AttrByteSize { get
            {
                long size;
                // Returns -1 when ByteSize is absent or not a valid long, which keeps an unknown
                // size distinct from a real size of 0.
                if (long.TryParse(attributes["ByteSize"], out size)) {
                    return size;
                } else {
                    return -1;
                }
            }
        }
        public long AttrContentSize { get
            {
                long size;
                // The same -1 fallback applies to ContentSize.
                if (long.TryParse(attributes["ContentSize"], out size)) {
                    return size;
                } else {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Each type test compares AttrType exactly and case-sensitively with one fixed word.
        /// </summary>
        public bool IsMap { get { return AttrType.Equals("Region"); } }
        public bool IsVoice { get { return AttrType.Equals("Voice"); } }
        public bool IsCityIndex { get { return AttrType.Equals("CityIndex"); } }
        public bool IsUpdate { get { return AttrType.Equals("Update"); } }
        public bool IsMapTiles { get { return AttrType.Equals("Maptiles"); } }
        public bool IsCategory { get { return AttrType.Equals("Category"); } }

        /// <summary>
        /// Returns version string in either format 03.00.07.03 = new, 6.0.07h = old!
        /// </summary>
        public string MapVersion {
            get {
                String b1 = this.attributes["Version.MapsData.RECV.Byte1"];
                String b2 = this.attributes["Version.MapsData.RECV.Byte2"];
                String b3 = this.attributes["Version.MapsData.RECV.Byte3"];
                String b4 = this.attributes["Version.MapsData.RECV.Byte4"];

                if (this.mapMajor == 2) {
                    return string.Format("{0:0}.{1:0}.{2:00}h",
                        (b1 == "") ? 0 : int.Parse(b1),
                        (b2 == "") ? 0 : int.Parse(b2),
                        (b3 == "") ? 0 : int.Parse(b3),
                        (b4 == "") ? 0 : int.Parse(b4)
                    );
                } else {
                    return string.Format("{0:00}.{1:00}.{2:00}.{3:00}",
                        (b1 == "") ? 0 : int.Parse(b1),
                        (b2 == "") ? 0 : int.Parse(b2),
                        (b3 == "") ? 0 : int.Parse(b3),
                        (b4 == "") ? 0 : int.Parse(b4)
                    );
                }
            }
        }

        public bool ContainsAttrName(string attrName) {
            return this.attributes.ContainsAttrName(attrName);
        }

        public string this[string attrName]
        {
            get
            {
                return this.attributes[attrName];
            }
            set
            {
                this.attributes[attrName] = value;
            }
        }

        public String[] AttributeNames { get { return this.attributes.AttrNames; } }
        public String[] AttributeValues { get { return this.attributes.AttrValues; } }
        /// <summary>
        /// Setting this replaces the collection reference outright, so the item and the caller then
        /// share one collection.
        /// </summary>
        public NmAttributeCollection Attributes { get { return this.attributes; } set { this.attributes = value; } }
        public int AttrCount { get { return this.attributes.Count; } }

        /// <summary>
        /// Built from Filename, so the info file name is the generated data file name with its
        /// extension replaced by "_info.xml".
        /// </summary>
        public string InfoFilename { get { return NmItem.InfoFilenameFor(this.Filename); } }

        public String Filename {
            get {
                string fn = Path.GetFileNameWithoutExtension(this.AttrFile);
                string ext = Path.GetExtension(this.AttrFile);

                string  filename;
 
                // The pattern depends on the type. Voice uses the Name attribute, Update keeps
                // File's base name, Maptiles and Region add Ver and Name, CityIndex strips the
                // word "Index", and any other type also appends File's base name. Example: Type
                // "Region", major 3, Ver "1.2", Name "West Europe", File "a.zip" gives
                // "Region_3_1.2-West_Europe.zip".
                if (this.IsVoice) {
                    filename = String.Format("{0}_{1}-{2}{3}", this.AttrType, this.MapMajor, this.AttrName, ext);
                } else if (this.IsUpdate) {
                    filename = String.Format("{0}_{1}-{2}{3}", this.AttrType, this.MapMajor, fn, ext);
                } else if (this.IsMapTiles) {
                    filename = String.Format("{0}_{1}_{2}-{3}{4}", this.AttrType, this.MapMajor, this.AttrVer, this.AttrName, ext);
                } else if (this.IsMap) {
                    filename = String.Format("{0}_{1}_{2}-{3}{4}", this.AttrType, this.MapMajor, this.AttrVer, this.AttrName, ext);
                } else if (this.IsCityIndex) {
                    // For example, "Index Berlin" becomes "Berlin"; the second Replace also
                    // removes "Index" when no space follows it.
                    string city = AttrName.Replace("Index ", "").Replace("Index", "").Trim();
                    filename = String.Format("{0}_{1}_{2}-{3}{4}", this.AttrType, this.MapMajor, this.AttrVer, city, ext);
                } else {
                    filename = String.Format("{0}_{1}_{2}-{3}_{4}{5}", this.AttrType, this.MapMajor, this.AttrVer, this.AttrName, fn, ext);
                }
                // Spaces become underscores first; the two passes below then turn every remaining
                // forbidden file-name or path character into '-'.
                filename = filename.Replace(" ", "_");

                // Remove dangerous chars from the resulting filename.
                foreach(char c in Path.GetInvalidFileNameChars()) {
                    filename = filename.Replace(c, '-');
                }

                // Remove dangerous chars from the resulting path (overkill).
                foreach(char c in Path.GetInvalidPathChars()) {
                    filename = filename.Replace(c, '-');
                }

                return filename;
            }
        }
        #endregion

        #region Public methods
        public bool LoadFromXmlFile(string xmlFilename)
        {
            try {
                // Starts from an empty collection so that attributes from an earlier load never
                // carry over into this one.
                attributes = new NmAttributeCollection();

                using (XmlReader reader = XmlReader.Create(xmlFilename)) {

                    // Throws unless the root element is Properties; the catch then reports
                    // failure.
                    reader.ReadStartElement("Properties");	// first element of the XML file

                    do {

                        if (reader.IsStartElement()) {
                            string element = reader.Name;
                            // ReadString takes the element's text content. The MapMajor element
                            // sets the field, and every other child element becomes an attribute
                            // named after the element.
                            string value   = reader.ReadString();

                            if (element.Equals("MapMajor")) {
                                mapMajor = int.Parse(value);
                            } else {
                                attributes[element] = value;
                            }
                        }

                    } while (reader.Read());
                }
            } catch {
                // Any parse or I/O error leaves the item empty with map major 0 rather than half
                // loaded.
                attributes = new NmAttributeCollection();
                mapMajor = 0;
                return false;
            }

            return true;
        }

        public bool SaveToXmlFile(string xmlFilename)
        {
            try {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.NewLineHandling = NewLineHandling.Replace;

                using (XmlWriter writer = XmlWriter.Create(xmlFilename, settings))
                {
                    // Writes MapMajor first and then one element per attribute, which is the same
                    // flat shape LoadFromXmlFile reads back.
                    writer.WriteStartDocument(true);
                    writer.WriteStartElement("Properties");

                    writer.WriteElementString("MapMajor", mapMajor.ToString());

                    foreach(String s in this.AttributeNames)
                    {
                        // Attribute names become element names, so a name that is not a valid XML
                        // name makes the writer throw and the method return false.
                        writer.WriteElementString(s, this.Attributes[s]);
                    }

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
            } catch {
                return false;
            }

            return true;
        }

        public bool SaveForFile(string filePath)
        {
            // Writes the sidecar for an explicit data path, e.g. "maps\a.zip" is saved as
            // "maps\a_info.xml".
            return SaveToXmlFile(InfoFilenameFor(filePath));
        }

        public bool LoadForFile(string filePath)
        {
            return LoadFromXmlFile(InfoFilenameFor(filePath));
        }

        public bool FileExistsAndEquals(string dirname)
        {
            // Looks inside dirname for the sidecar named after this item's Filename and compares
            // its contents with this item; a missing or unreadable file counts as not equal.
            string fn = Path.Combine(dirname, this.InfoFilename);
            NmItem item = NmItem.FromXmlFile(fn);
            if (item == null) {
                return false;
            }

            return Equals(item);
        }
        #endregion

        #region Static functions
        public static NmItem FromXmlFile(string filePath)
        {
            // Returns null on any load failure instead of a partly filled item.
            NmItem item = new NmItem();

            if (!item.LoadFromXmlFile(filePath)) {
                return null;
            }

            return item;
        }

        public static NmItem ForFile(string filePath)
        {
            NmItem item = new NmItem();

            // Works like FromXmlFile, but first maps the data path to its sidecar path.
            if (!item.LoadFromXmlFile(InfoFilenameFor(filePath))) {
                return null;
            }

            return item;
        }

        public static string InfoFilenameFor(string filePath)
        {
            // Path.GetDirectoryName gives an empty string for a bare file name, so "a.zip" maps to
            // just "a_info.xml".
            return Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath) + "_info.xml");
        }
        #endregion

        #region Compare methods and operators
        public override bool Equals(Object y)
        {
            NmItem other = y as NmItem;
            if (other == null) {
                return false;
            }

            if (this.MapMajor != other.MapMajor) {
                return false;
            }

            // Builds the union of both name sets. A name present on only one side then fails one
            // of the two presence checks below, so equal items have identical name sets and
            // identical, case-sensitive values.
            List<String> ourItems = new List<string>(this.Attributes.AttrNames);
            foreach(String theirAttr in other.Attributes.AttrNames)
            {
                if (!ourItems.Contains(theirAttr)) {
                    ourItems.Add(theirAttr);
                }
            }

            foreach(String attr in ourItems)
            {
                // Is item in our collection?
                if (!this.Attributes.ContainsAttrName(attr)) {
                    return false;
                }

                // Item in our but not in their collection?
                if (!other.Attributes.ContainsAttrName(attr)) {
                    return false;
                }

                // Compare values
                if (!this.Attributes[attr].Equals(other.Attributes[attr])) {
                    return false;
                }
            }

            return true;
        }

        // override object.GetHashCode: equal items hold the same names and values, in any order
        public override int GetHashCode()
        {
            // Summing the per-attribute hashes makes the result independent of attribute order,
            // which matches Equals, where order does not matter either.
            int hash = this.MapMajor;
            foreach(String attr in this.Attributes.AttrNames)
            {
                hash += attr.GetHashCode() ^ this.Attributes[attr].GetHashCode();
            }
            return hash;
        }

        public bool Equals(Object x, Object y)
        {
            NmItem a = x as NmItem;
            if (a == null) {
                // A null or non-NmItem first argument is equal only to a null second argument.
                return y == null;
            }

            return a.Equals(y);
        }

        public int GetHashCode(Object obj)
        {
            // Delegates to the item's own hash; a null obj throws here.
            return obj.GetHashCode();
        }
        #endregion
    }

}

using System;
using System.Collections.Generic;

namespace TalteFen
{
    /// <summary>
    /// Ordered name/value pairs of an NmItem. Reading a name that is not held gives "".
    /// </summary>
    [Serializable]
    public class NmAttributeCollection
    {
        private List<string> names;
        private List<string> values;

        public NmAttributeCollection()
        {
            this.names = new List<string>();
            this.values = new List<string>();
        }

        public NmAttributeCollection(NmAttributeCollection attribs)
        {
            this.names = new List<string>(attribs.names);
            this.values = new List<string>(attribs.values);
        }

        /// <summary>
        /// Setting a name that is held replaces its value; a new name is added at the end.
        /// </summary>
        public string this[string attrName]
        {
            get
            {
                int idx = this.names.IndexOf(attrName);
                return (idx < 0) ? "" : this.values[idx];
            }
            set
            {
                int idx = this.names.IndexOf(attrName);
                if (idx < 0) {
                    this.names.Add(attrName);
                    this.values.Add(value);
                } else {
                    this.values[idx] = value;
                }
            }
        }

        public bool ContainsAttrName(string attrName)
        {
            return this.names.Contains(attrName);
        }

        public string[] AttrNames { get { return this.names.ToArray(); } }
        public string[] AttrValues { get { return this.values.ToArray(); } }
        public int Count { get { return this.names.Count; } }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;

namespace TalteFen
{
    /// <summary>
    /// The items of one or more server answers. Every query returns a new collection, empty and
    /// never null, except GetMapTile, which returns null when the version has no map tiles.
    /// </summary>
    [Serializable]
    public class NmItemCollection : IEnumerable
    {
        private List<NmItem> items;

        public NmItemCollection()
        {
            this.items = new List<NmItem>();
        }

        public void Add(NmItem item)
        {
            this.items.Add(item);
        }

        public int Count { get { return this.items.Count; } }

        public NmItem this[int index] { get { return this.items[index]; } }

        public IEnumerator GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        private NmItemCollection FindAll(Predicate<NmItem> match)
        {
            NmItemCollection coll = new NmItemCollection();
            coll.items = this.items.FindAll(match);
            return coll;
        }

        /// <summary>
        /// The root item of each map version.
        /// </summary>
        public NmItemCollection GetCategoryMaps()
        {
            return FindAll(delegate(NmItem item) { return item.IsCategory; });
        }

        /// <summary>
        /// Items whose ParentID is the parent's ItemID, of the parent's map major and version;
        /// recursive adds the children's descendants after each child.
        /// </summary>
        public NmItemCollection GetChildren(NmItem parent, bool recursive)
        {
            NmItemCollection children = FindAll(delegate(NmItem item) {
                return item != parent && item.ParentId == parent.ItemId
                    && item.MapMajor == parent.MapMajor && item.AttrVer.Equals(parent.AttrVer);
            });
            if (!recursive) {
                return children;
            }

            NmItemCollection all = new NmItemCollection();
            foreach (NmItem child in children) {
                all.Add(child);
                all.items.AddRange(GetChildren(child, true).items);
            }
            return all;
        }

        public NmItemCollection GetContinents(int mapMajor, string mapVersion)
        {
            NmItem category = this.items.Find(delegate(NmItem item) {
                return item.IsCategory && item.MapMajor == mapMajor && item.AttrVer.Equals(mapVersion);
            });
            return (category == null) ? new NmItemCollection() : GetChildren(category, false);
        }

        /// <summary>
        /// The city indexes listed in the map's comma-separated "CityIndex" attribute, in that order.
        /// </summary>
        public NmItemCollection GetCityIndexes(NmItem map)
        {
            NmItemCollection cityIndexes = new NmItemCollection();
            NmItemCollection versionIndexes = GetCityIndexes(map.MapMajor, map.AttrVer);
            foreach (string ic in map.Attributes["CityIndex"].Split(new char[] { ',' })) {
                NmItem found = versionIndexes.items.Find(delegate(NmItem item) { return item.AttrItemId.Equals(ic.Trim()); });
                if (found != null) {
                    cityIndexes.Add(found);
                }
            }
            return cityIndexes;
        }

        public NmItemCollection GetCityIndexes(int mapMajor, string mapVersion)
        {
            return FindAll(delegate(NmItem item) {
                return item.IsCityIndex && item.MapMajor == mapMajor && item.AttrVer.Equals(mapVersion);
            });
        }

        public NmItem GetMapTile(int mapMajor, string mapVersion)
        {
            return this.items.Find(delegate(NmItem item) {
                return item.IsMapTiles && item.MapMajor == mapMajor && item.AttrVer.Equals(mapVersion);
            });
        }

        public NmItemCollection GetVoices(int mapMajor)
        {
            return FindAll(delegate(NmItem item) { return item.IsVoice && item.MapMajor == mapMajor; });
        }

        public NmItemCollection GetUpdates(int mapMajor)
        {
            return FindAll(delegate(NmItem item) { return item.IsUpdate && item.MapMajor == mapMajor; });
        }
    }
}

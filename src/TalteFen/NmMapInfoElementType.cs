using System;

namespace TalteFen
{
    /// <summary>
    /// Kind of an entry in the map folder's history (NmMapInfo).
    /// </summary>
    public enum NmMapInfoElementType
    {
        Map,
        CityIndex,
        Voice,
        Message
    }
}

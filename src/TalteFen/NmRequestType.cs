using System;

namespace TalteFen
{
    /// <summary>
    /// What an NmRequest asks the map server for.
    /// </summary>
    public enum NmRequestType
    {
        NotSet,
        GetMapsInfo,
        GetVoicesInfo,
        GetSoftwareInfo,
        GetClientsInfo,
        GetCurrentMapsVersion
    }
}

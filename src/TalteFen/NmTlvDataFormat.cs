using System;

namespace TalteFen
{
    /// <summary>
    /// How the TLV bytes of a server answer are written: HexChars is two hex characters a byte.
    /// </summary>
    public enum NmTlvDataFormat
    {
        HexChars
    }
}

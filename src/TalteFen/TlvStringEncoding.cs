using System;

namespace TalteFen
{
    /// <summary>
    /// Character width of a string stored in a TLV packet: one byte (Char) or two bytes (WChar).
    /// </summary>
    public enum TlvStringEncoding
    {
        Char,
        WChar
    }
}

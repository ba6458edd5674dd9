using System;
using System.IO;

namespace TalteFen
{
    /// <summary>
    /// A map server's answer. The body is TLV packets written as hex characters, two a byte:
    ///   0x40            opens an item; the packets up to the next 0x40 belong to it
    ///   0x44 name       an attribute name of the item (TlvStringEncoding.Char)
    ///   0x45 value      the value of the name before it (TlvStringEncoding.WChar)
    ///   0x00            ends the answer
    /// Other packets are skipped. The answer to 'vt' (GetCurrentMapsVersion) is one item with the
    /// attributes Version.MapsData.RECV.Byte1 to Byte4.
    /// </summary>
    public class NmResponse
    {
        private NmItemCollection items;
        private string responseUri;
        private string server;

        /// <summary>
        /// An empty answer.
        /// </summary>
        public NmResponse()
        {
            this.items = new NmItemCollection();
        }

        public NmResponse(Stream stream, NmTlvDataFormat format, int mapMajor)
            : this()
        {
            byte[] data = NmUtils.GetBytes(stream);
            if (data == null) {
                return;
            }

            NmAttributeCollection attribs = null;
            string name = null;
            foreach (NmTlvPacket packet in NmTlvPacketCollection.Parse(data)) {
                if (packet.Id == 0x00) {
                    break;
                } else if (packet.Id == 0x40) {
                    attribs = new NmAttributeCollection();
                    this.items.Add(new NmItem(attribs, mapMajor));
                } else if (packet.Id == 0x44) {
                    name = packet.GetStr(TlvStringEncoding.Char);
                } else if (packet.Id == 0x45 && attribs != null && name != null) {
                    attribs[name] = packet.GetStr(TlvStringEncoding.WChar);
                    name = null;
                }
            }
        }

        public string ResponseUri { get { return this.responseUri; } set { this.responseUri = value; } }
        public string Server { get { return this.server; } set { this.server = value; } }

        public NmItemCollection GetItems()
        {
            return this.items;
        }
    }
}

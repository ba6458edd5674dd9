using System;
using System.Text;

namespace TalteFen
{
    /// <summary>
    /// One TLV packet. The wire form is a 1-byte id, a 2-byte little-endian length and then the
    /// data.
    /// </summary>
    [Serializable]
    public class NmTlvPacket : ICloneable
    {
        private byte	id;
        private byte[]	bytes;
        
        #region construction
        public NmTlvPacket(byte id, byte[] data)
        {
            this.id = id;
            // Keeps the caller's array, not a copy, so later changes to it show up in the packet.
            this.bytes = data;
        }

        public NmTlvPacket(NmTlvPacket packet)
        {
            this.id = packet.Id;
            // Clones the data array, so the copy and the source never share bytes.
            this.bytes = (byte[])packet.bytes.Clone();
        }

        public NmTlvPacket(byte id, byte[] data, int idx, int count)
        {
            if (idx + count > data.Length) {
                throw new ArgumentException("Data array is to small");
            }

            this.id		= id;
            this.bytes	= new byte[count];
            Array.Copy(data, idx, this.bytes, 0, count);
        }

        public NmTlvPacket(byte id, string s, TlvStringEncoding encoding)
        {
            this.id	= id;

            int i;
            if (encoding == TlvStringEncoding.WChar) {
                // Two little-endian bytes per char plus a 2-byte zero terminator: "ab" gives 61 00
                // 62 00 00 00.
                this.bytes = new byte[(s.Length+1)*2];
                i = 0;
                foreach(char c in s) {
                    this.bytes[i++] = (byte)(c & 0xff);
                    this.bytes[i++] = (byte)((c >> 8) & 0xff);
                }
                this.bytes[i++] = 0;
                this.bytes[i++] = 0;
            } else {
                // One byte per char, keeping only the low byte, plus a 1-byte zero terminator:
                // "ab" gives 61 62 00.
                this.bytes = new byte[s.Length+1];
                i = 0;
                foreach(char c in s) {
                    this.bytes[i++] = (byte)(c & 0xff);
                }
                this.bytes[i++] = 0;
            }
        }
        #endregion

        #region Public properies and methods
        public object Clone() { return new NmTlvPacket(this); }

        /// <summary>
        /// TLV package ID from the StreetMap data stream.
        /// </summary>
        public byte	Id	{ get { return this.id; }}

        /// <summary>
        /// Length of the data stored in the packet.
        /// </summary>
        public int	Len	{ get { return this.bytes.Length; }}

        /// <summary>
        /// Return the data stored in the packet
        /// </summary>
        public byte[]	Data	{ get { return this.bytes; }}


        /// <summary>
        /// Return the next packet in the data stream and advance the index past it.
        /// If no packet exists (i.e. end of data stream) the result (null) is returned.
        /// </summary>
        /// <param name="data">An array of bytes, based on a hex data stream</param>
        /// <param name="idx">Starting byte to look for the next packet</param>
        /// <returns>Next TLVP in the data stream, if null then no more packet found</returns>
        public static	NmTlvPacket Parse(byte[] data, ref int idx)
        {
            // Exactly at the end gives null. One or two leftover bytes throw below instead.
            if (data.Length-idx <= 0) {
                return null;
            }

            // At least 3 bytes are required
            if (idx+3 > data.Length) {
                throw new ArgumentException("Data to small for new packet!");
            }

            // Read the first byte (package Id)
            byte packageId = data[idx];

            // Calculate the data length
            int len = data[idx+1] + (data[idx+2] << 8);

            // Not enough data?
            if (idx+3+len > data.Length) {
                throw new ArgumentException("Data to small for new packet!");
            }

            // Read the data into an array
            byte[] packageData = new byte[len];
            // The length is little-endian, so bytes 05 00 give 5 and the packet takes 3+5 bytes.
            Array.Copy(data, idx+3, packageData, 0, len);

            // Update the passing index
            idx += 3 + len;

            return new NmTlvPacket(packageId, packageData);
        }

        /// <summary>
        /// Convenience routine. Parses a string.
        /// </summary>
        public static	NmTlvPacket Parse(string strData, ref int strIdx)
        {
            if (strData.Length-strIdx <= 0) {
                return null;
            }

            // First convert the data string into an array of bytes
            byte[] bytes = NmUtils.GetBytes(strData, strIdx, strData.Length-strIdx);
            if (bytes.Length <= 0) {
                return null;
            }

            // Call the default parser.
            int idx = 0;
            // idx counts bytes of the converted tail, which is why the string index advances by
            // two per byte.
            NmTlvPacket packet = Parse(bytes, ref idx);

            // Convert the index back to string scale
            strIdx += idx * 2;
            return packet;
        }

        public static	bool TryParse(byte[] data, ref int idx, out NmTlvPacket packet)
        {
            try {
                // Both end of data and a truncated packet yield false. idx is left unchanged on a
                // throw, since Parse only advances it after success.
                packet = Parse(data, ref idx);
            } catch (ArgumentException) {
                packet = null;
            }
            if (packet != null) {
                return true;
            }
            return false;
        }

        public static	bool TryParse(string strData, ref int idx, out NmTlvPacket packet)
        {
            try {
                packet = Parse(strData, ref idx);
            } catch (ArgumentException) {
                packet = null;
            }
            if (packet != null) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Return the string representation.
        /// </summary>
        /// <param name="encoding">Character width of the stored string.</param>
        /// <returns>A string</returns>
        public string GetStr(TlvStringEncoding encoding)
        {
            StringBuilder sb = new StringBuilder(this.bytes.Length);
            int i;
            char c;

            switch (encoding)
            {
            case TlvStringEncoding.Char:
                {
                    for(i=0; i<bytes.Length; ++i) {
                        byte b = this.bytes[i];
                        c = (char)b;

                        if (b == 0) {
                            break;
                        }

                        sb.Append(c);
                    }
                }
                break;

            case TlvStringEncoding.WChar:
                {
                    // Reads little-endian 16-bit units and stops at the first zero unit. An odd
                    // trailing byte is ignored.
                    for(i=0; i+1 < bytes.Length; i+=2) {
                        ushort w = (ushort)((bytes[i+1] << 8) + bytes[i]);
                        c = (char)w;

                        if (w == 0) {
                            break;
                        }

                        sb.Append(c);
                    }
                }
                break;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the first 4 bytes of the data stored as a 32-bit unsigned integer.
        /// Returns 0 if less than 4 bytes stored in the data.
        /// </summary>
        public uint GetUInt32()
        {
            try {
                // Fewer than 4 bytes makes the conversion throw, which is caught and returned as
                // 0.
                return BitConverter.ToUInt32(bytes, 0);
            } catch {
                return 0;
            }
        }


        public override string ToString()
        {
            // The packet as string of hex bytes
            StringBuilder sb = new StringBuilder(6+bytes.Length*2);

            // The header
            sb.AppendFormat("{0:X2}", id);
            // The length goes low byte first, the inverse of Parse: id 0x41 with 300 data bytes
            // starts "412C01".
            sb.AppendFormat("{0:X2}{1:X2}", (bytes.Length & 0xff), ((bytes.Length >> 8) & 0xff));

            // The data
            foreach(byte b in this.bytes) {
                sb.AppendFormat("{0:X2}", b);
            }

            return sb.ToString();
        }

        public string DumpString(string packetType)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("{0}: opCode={1:x2} opLen={2:x4} ", packetType, id, bytes.Length);
            for(int i=0; i<bytes.Length; ++i) {
                sb.AppendFormat(" {0:x2}", bytes[i]);
            }
            sb.AppendLine();

            sb.AppendFormat("ASCII:{0}                ", (new string(' ', packetType.Length)));
            for(int i=0; i<bytes.Length; ++i) {
                char c = (char)bytes[i];
                sb.AppendFormat("  {0}", (Char.IsLetterOrDigit(c) || Char.IsPunctuation(c) ? c : ' '));
            }
            sb.AppendLine();

            return sb.ToString();
        }
        #endregion
    }
}

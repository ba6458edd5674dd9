/*
 * Holds an ordered list of TLV packets and parses a byte buffer or a string into one, reading
 * packets back to back until NmTlvPacket.TryParse reports no more. Each Add overload wraps its
 * arguments in a new NmTlvPacket, and ToString and DumpString join the packets' own renderings in
 * list order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace TalteFen
{
	[Serializable]
	public class NmTlvPacketCollection: IEnumerable, ICloneable
	{
		private List<NmTlvPacket> packets;

		public NmTlvPacketCollection() {
			packets = new List<NmTlvPacket>();
		}

		/// <summary>
		/// Copies the list, so adding to the copy leaves the source unchanged. The packets
		/// themselves are not duplicated here.
		/// </summary>
		public NmTlvPacketCollection(NmTlvPacketCollection packetColl) {
			packets = new List<NmTlvPacket>(packetColl.packets);
		}

		public object Clone() {
			return new NmTlvPacketCollection(this);
		}

		public void Add(NmTlvPacket packet) {
			packets.Add(packet);
		}

		public void Add(byte id, byte[] bytes) {
			packets.Add(new NmTlvPacket(id, bytes));
		}

		/// <summary>
		/// The first byte is the id and the rest is the payload. For example, Add(5, 1, 2) adds id
		/// 5 with payload {1, 2}, and Add(5) adds id 5 with an empty payload.
		/// </summary>
		public void Add(params byte[] args) {
			if (args.Length < 1) {
				throw new ArgumentException("At least one byte (ID-byte) is required");
			}
			byte[] bytes = new Byte[args.Length - 1];
			for (int i = 1; i < args.Length; i++) {
				bytes[i - 1] = args[i];
			}
			packets.Add(new NmTlvPacket(args[0], bytes));
		}

		public void Add(byte id, byte[] bytes, int idx, int count) {
			packets.Add(new NmTlvPacket(id, bytes, idx, count));
		}

		public void Add(byte id, string s, TlvStringEncoding encoding) {
			packets.Add(new NmTlvPacket(id, s, encoding));
		}

		public static NmTlvPacketCollection Parse(byte[] data) {
			NmTlvPacketCollection coll = new NmTlvPacketCollection();
			int idx = 0;
			NmTlvPacket packet;
			// TryParse moves idx past each packet it reads. A true result with a null packet is
			// skipped instead of ending the loop.
			while (NmTlvPacket.TryParse(data, ref idx, out packet)) {
				if (packet != null) {
					coll.Add(packet);
				}
			}
			return coll;
		}

		/// <summary>
		/// Only ArgumentException becomes false; any other exception from parsing still reaches the
		/// caller. Parse never returns null, so a completed parse always yields true.
		/// </summary>
		public static bool TryParse(byte[] data, out NmTlvPacketCollection packets) {
			try {
				packets = Parse(data);
			}
			catch (ArgumentException) {
				packets = null;
			}
			return packets != null;
		}

		public static NmTlvPacketCollection Parse(string strData) {
			byte[] data = NmUtils.GetBytes(strData);
			return Parse(data);
		}

		public static bool TryParse(string strData, out NmTlvPacketCollection packets) {
			try {
				packets = Parse(strData);
			}
			catch (ArgumentException) {
				packets = null;
			}
			return packets != null;
		}

	    /// <summary>
	    /// Counts packets, not bytes.
	    /// </summary>
	    public int Length {
			get { return packets.Count; }
		}

		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			foreach (NmTlvPacket packet in packets) {
				sb.Append(packet.ToString());
			}
			return sb.ToString();
		}

		public string DumpString(string packetType) {
			StringBuilder sb = new StringBuilder();
			foreach (NmTlvPacket packet in packets) {
				sb.Append(packet.DumpString(packetType));
			}
			return sb.ToString();
		}

		public IEnumerator GetEnumerator() {
			return packets.GetEnumerator();
		}
	}
}

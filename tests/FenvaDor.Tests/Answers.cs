using System.IO;
using System.Text;
using TalteFen;

namespace FenvaDor.Tests
{
	/// <summary>
	/// Writes a map server answer the way NmResponse reads it: one 0x40 packet an item, then
	/// name (0x44) and value (0x45) packets, then 0x00.
	/// </summary>
	static class Answers
	{
		public static string Hex(params string[][] items)
		{
			NmTlvPacketCollection packets = new NmTlvPacketCollection();
			foreach (string[] attrs in items)
			{
				packets.Add(0x40);
				for (int i = 0; i + 1 < attrs.Length; i += 2)
				{
					packets.Add(0x44, attrs[i], TlvStringEncoding.Char);
					packets.Add(0x45, attrs[i + 1], TlvStringEncoding.WChar);
				}
			}
			packets.Add(0x00);
			return packets.ToString();
		}

		public static NmItemCollection Items(int mapMajor, params string[][] items)
		{
			Stream stream = new MemoryStream(Encoding.ASCII.GetBytes(Hex(items)));
			return new NmResponse(stream, NmTlvDataFormat.HexChars, mapMajor).GetItems();
		}
	}
}

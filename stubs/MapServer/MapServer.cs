// Stand-in for the map server that FenvaDor asks (NmRequest): answers 'pg' and 'vt' requests
// from catalogue.xml in the layout written at the top of TalteFen's NmResponse, and serves the
// zip files that it builds for the catalogue's items.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;

namespace MapServer
{
	public class Server
	{
		private HttpListener listener;
		private string baseUrl;
		private XmlElement catalogue;
		private Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

		/// <summary>
		/// Listens on 127.0.0.1 at the port, answering from the catalogue file beside this program.
		/// </summary>
		public static Server Start(int port)
		{
			Server server = new Server();
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue.xml"));
			server.catalogue = doc.DocumentElement;
			server.baseUrl = string.Format("http://127.0.0.1:{0}/", port);
			server.listener = new HttpListener();
			server.listener.Prefixes.Add(server.baseUrl);
			server.listener.Start();
			Thread thread = new Thread(server.Serve);
			thread.IsBackground = true;
			thread.Start();
			return server;
		}

		public void Stop()
		{
			listener.Close();
		}

		private void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext ctx;
				try
				{
					ctx = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Answer(ctx);
				}
				catch (Exception exc)
				{
					Console.Error.WriteLine("{0}: {1}", ctx.Request.RawUrl, exc.Message);
					ctx.Response.StatusCode = 500;
				}
				ctx.Response.Close();
			}
		}

		private void Answer(HttpListenerContext ctx)
		{
			string path = ctx.Request.Url.AbsolutePath.Trim('/');
			byte[] body;
			if (path.Equals("pg") || path.Equals("vt"))
			{
				List<Packet> request = Packet.Read(ctx.Request.Url.Query.TrimStart('?'));
				List<XmlElement> items = path.Equals("vt") ? CurrentVersion(request) : Packages(request);
				body = Encoding.ASCII.GetBytes(Packet.Answer(items));
				ctx.Response.ContentType = "application/x-tlv";
			}
			else
			{
				lock (files)
				{
					if (!files.TryGetValue(path, out body))
					{
						ctx.Response.StatusCode = 404;
						return;
					}
				}
				ctx.Response.ContentType = "application/zip";
			}
			ctx.Response.ContentLength64 = body.Length;
			ctx.Response.OutputStream.Write(body, 0, body.Length);
		}

		private XmlElement Major(string attr, string value)
		{
			foreach (XmlElement major in catalogue.SelectNodes("Major"))
			{
				if (major.GetAttribute(attr).Equals(value))
					return major;
			}
			return null;
		}

		/// <summary>
		/// 'vt' carries the major in packet 0x49; the answer is the current version's four bytes.
		/// </summary>
		private List<XmlElement> CurrentVersion(List<Packet> request)
		{
			List<XmlElement> items = new List<XmlElement>();
			Packet majorPacket = request.Find(delegate(Packet p) { return p.Id == 0x49; });
			XmlElement major = (majorPacket == null) ? null : Major("Value", majorPacket.UInt().ToString());
			if (major == null)
				return items;

			string[] parts = major.GetAttribute("Current").Split('.');
			XmlElement item = catalogue.OwnerDocument.CreateElement("Item");
			for (int i = 0; i < 4; i++)
				item.SetAttribute("Version.MapsData.RECV.Byte" + (i + 1), (i < parts.Length) ? int.Parse(parts[i].TrimEnd('h')).ToString() : "0");
			items.Add(item);
			return items;
		}

		/// <summary>
		/// 'pg': the package (0x41) says what is asked; "Ver" the map version, "OS" the software's major.
		/// </summary>
		private List<XmlElement> Packages(List<Packet> request)
		{
			string package = "", ver = null, os = null;
			for (int i = 0; i < request.Count; i++)
			{
				Packet p = request[i];
				if (p.Id == 0x41)
					package = p.Str(false);
				else if (p.Id == 0x44 && i + 1 < request.Count && request[i + 1].Id == 0x45)
				{
					if (p.Str(false).Equals("Ver"))
						ver = request[i + 1].Str(true);
					else if (p.Str(false).Equals("OS"))
						os = request[i + 1].Str(false);
				}
			}

			List<XmlElement> items = new List<XmlElement>();
			switch (package)
			{
				case "maploaderzippkg":
					return Maps(Major("Value", "2"), ver);
				case "map5":
					return Maps(Major("Value", "3"), ver);
				case "maploadervoicepkg":
					return WithFiles(Major("Value", "2"), "Voice");
				case "maploadervoicepkg30":
					return WithFiles(Major("Value", "3"), "Voice");
				case "maploaderpkg":
					return WithFiles(Major("OS", os), "Update");
				case "mclients":
					foreach (XmlElement major in catalogue.SelectNodes("Major"))
						items.AddRange(WithFiles(major, "Client"));
					return items;
			}
			return items;
		}

		/// <summary>
		/// The map tree of a version; with an empty version, the Category of every version.
		/// </summary>
		private List<XmlElement> Maps(XmlElement major, string ver)
		{
			List<XmlElement> items = new List<XmlElement>();
			if (major == null || ver == null)
				return items;
			foreach (string version in major.GetAttribute("Versions").Split(','))
			{
				if (ver.Length > 0 && !ver.Equals(version))
					continue;
				foreach (XmlElement tmpl in catalogue.SelectNodes("Maps/Item"))
				{
					if (ver.Length == 0 && !tmpl.GetAttribute("Type").Equals("Category"))
						continue;
					XmlElement item = (XmlElement)tmpl.CloneNode(false);
					item.SetAttribute("Ver", version);
					items.Add(WithFile(item, major.GetAttribute("Value")));
				}
			}
			return items;
		}

		private List<XmlElement> WithFiles(XmlElement major, string type)
		{
			List<XmlElement> items = new List<XmlElement>();
			if (major == null)
				return items;
			foreach (XmlElement tmpl in major.SelectNodes("Item[@Type='" + type + "']"))
				items.Add(WithFile((XmlElement)tmpl.CloneNode(false), major.GetAttribute("Value")));
			return items;
		}

		/// <summary>
		/// Builds the item's zip, laid out the way FenvaDor extracts it, and adds File, ByteSize and MD5.
		/// </summary>
		private XmlElement WithFile(XmlElement item, string major)
		{
			string type = item.GetAttribute("Type"), id = item.GetAttribute("ItemID");
			string name = item.GetAttribute("Name").Replace(' ', '_');
			string[] entries;
			if (type.Equals("Region"))
			{
				int n = int.Parse(id);
				entries = new string[] { string.Format("{0:x}/{1:x}/map{2}.dat", (n / 16) % 16, n % 16, id) };
			}
			else if (type.Equals("CityIndex"))
				entries = new string[] { "ci" + id + "/index.dat", "ci" + id + "/cityindex" + id + ".ttf" };
			else if (type.Equals("Voice"))
				entries = new string[] { name + "/voice.dat" };
			else if (type.Equals("Maptiles"))
				entries = new string[] { "maptiles/tiles.dat" };
			else if (type.Equals("Update"))
				entries = new string[] { name + "/setup.dat" };
			else
				return item;

			// Data that does not compress, as much of it as the id says, the same on every run.
			Random random = new Random(int.Parse(id));
			MemoryStream ms = new MemoryStream();
			using (ZipOutputStream zip = new ZipOutputStream(ms))
			{
				foreach (string entry in entries)
				{
					zip.PutNextEntry(new ZipEntry(entry) { DateTime = new DateTime(2010, 1, 1) });
					byte[] data = new byte[20000 * int.Parse(id)];
					random.NextBytes(data);
					zip.Write(data, 0, data.Length);
				}
			}
			byte[] zipBytes = ms.ToArray();
			string path = string.Format("files/{0}/{1}/{2}/{3}.zip", major, item.GetAttribute("Ver").Length > 0 ? item.GetAttribute("Ver") : "-", id, name);
			lock (files)
				files[path] = zipBytes;

			item.SetAttribute("File", baseUrl + path);
			item.SetAttribute("ByteSize", zipBytes.Length.ToString());
			item.SetAttribute("MD5", BitConverter.ToString(MD5.Create().ComputeHash(zipBytes)).Replace("-", "").ToLower());
			return item;
		}
	}

	/// <summary>
	/// One TLV packet: id byte, two length bytes (low first), data.
	/// </summary>
	class Packet
	{
		public byte Id;
		public byte[] Data;

		/// <summary>
		/// Reads the packets of a request written as hex characters, two a byte.
		/// </summary>
		public static List<Packet> Read(string hex)
		{
			byte[] bytes = new byte[hex.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
			List<Packet> packets = new List<Packet>();
			for (int idx = 0; idx + 3 <= bytes.Length; )
			{
				Packet p = new Packet();
				p.Id = bytes[idx];
				int len = bytes[idx + 1] | (bytes[idx + 2] << 8);
				p.Data = new byte[Math.Min(len, bytes.Length - idx - 3)];
				Array.Copy(bytes, idx + 3, p.Data, 0, p.Data.Length);
				packets.Add(p);
				idx += 3 + len;
			}
			return packets;
		}

		public uint UInt()
		{
			return (Data.Length < 4) ? 0 : BitConverter.ToUInt32(Data, 0);
		}

		/// <summary>
		/// A zero-terminated string, two bytes a character when wide.
		/// </summary>
		public string Str(bool wide)
		{
			string s = wide ? Encoding.Unicode.GetString(Data) : Encoding.ASCII.GetString(Data);
			int end = s.IndexOf('\0');
			return (end < 0) ? s : s.Substring(0, end);
		}

		/// <summary>
		/// The answer: 0x40 for each item, its attributes as 0x44 name (bytes) and 0x45 value
		/// (two bytes a character), then 0x00.
		/// </summary>
		public static string Answer(List<XmlElement> items)
		{
			StringBuilder sb = new StringBuilder();
			foreach (XmlElement item in items)
			{
				Write(sb, 0x40, new byte[0]);
				foreach (XmlAttribute attr in item.Attributes)
				{
					Write(sb, 0x44, Encoding.ASCII.GetBytes(attr.Name + "\0"));
					Write(sb, 0x45, Encoding.Unicode.GetBytes(attr.Value + "\0"));
				}
			}
			Write(sb, 0x00, new byte[0]);
			return sb.ToString();
		}

		private static void Write(StringBuilder sb, byte id, byte[] data)
		{
			sb.AppendFormat("{0:X2}{1:X2}{2:X2}", id, data.Length & 0xff, data.Length >> 8);
			foreach (byte b in data)
				sb.AppendFormat("{0:X2}", b);
		}
	}
}

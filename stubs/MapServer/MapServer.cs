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
using TalteFen;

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
				NmTlvPacketCollection request = NmTlvPacketCollection.Parse(ctx.Request.Url.Query.TrimStart('?'));
				List<XmlElement> items = path.Equals("vt") ? CurrentVersion(request) : Packages(request);
				body = Encoding.ASCII.GetBytes(AnswerHex(items));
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
		private List<XmlElement> CurrentVersion(NmTlvPacketCollection request)
		{
			List<XmlElement> items = new List<XmlElement>();
			XmlElement major = null;
			foreach (NmTlvPacket p in request)
			{
				if (p.Id == 0x49)
					major = Major("Value", p.GetUInt32().ToString());
			}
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
		private List<XmlElement> Packages(NmTlvPacketCollection request)
		{
			string package = "", name = null, ver = null, os = null;
			foreach (NmTlvPacket p in request)
			{
				if (p.Id == 0x41)
					package = p.GetStr(TlvStringEncoding.Char);
				else if (p.Id == 0x44)
					name = p.GetStr(TlvStringEncoding.Char);
				else if (p.Id == 0x45 && "Ver".Equals(name))
					ver = p.GetStr(TlvStringEncoding.WChar);
				else if (p.Id == 0x45 && "OS".Equals(name))
					os = p.GetStr(TlvStringEncoding.Char);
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

		/// <summary>
		/// The answer: 0x40 for each item, its attributes as 0x44 name and 0x45 value, then 0x00.
		/// </summary>
		private static string AnswerHex(List<XmlElement> items)
		{
			NmTlvPacketCollection packets = new NmTlvPacketCollection();
			foreach (XmlElement item in items)
			{
				packets.Add(0x40);
				foreach (XmlAttribute attr in item.Attributes)
				{
					packets.Add(0x44, attr.Name, TlvStringEncoding.Char);
					packets.Add(0x45, attr.Value, TlvStringEncoding.WChar);
				}
			}
			packets.Add(0x00);
			return packets.ToString();
		}
	}
}

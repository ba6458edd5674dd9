/*
 * Runs the program against a MapServer.Server on a loopback port. StandInServer is shared by all
 * ServerTests through xUnit's class fixture: it starts the server, points the map server option at
 * it, and on Dispose restores the option and stops the server. Each test either queries NmRequest
 * directly or builds the main form with FormWithTree, which ticks majors 2 and 3 and fetches the
 * tree. Those tests then read the tree, the schedule and the lists through Priv. The counts and
 * names asserted are the ones this server answers with.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using TalteFen;
using Xunit;

namespace FenvaDor.Tests
{
	/// <summary>
	/// Starts the map server stand-in on a free loopback port and points the program's map server
	/// option at it, as a user does in Extras / Options.
	/// </summary>
	public class StandInServer : IDisposable
	{
		/// <summary>
		/// server is the running server, and oldOption is the option value to put back.
		/// </summary>
		readonly MapServer.Server server;
		readonly string oldOption;

		public StandInServer()
		{
			// Port 0 lets the system pick a free loopback port; the probe is stopped so the server
			// can bind that port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			server = MapServer.Server.Start(port);
			oldOption = OptionManager.Get(OptionManager.optNokiaMapsServer);
			OptionManager.Set(OptionManager.optNokiaMapsServer, "127.0.0.1:" + port);
		}

		public void Dispose()
		{
			// The option is restored before the server stops.
			OptionManager.Set(OptionManager.optNokiaMapsServer, oldOption);
			server.Stop();
		}
	}

	public class ServerTests : IClassFixture<StandInServer>
	{
		/// <summary>
		/// Returns the first node whose text starts with textStart. It throws a plain Exception
		/// when none does, which the tree test uses to prove a node is absent.
		/// </summary>
		static TreeNode Find(TreeNodeCollection nodes, string textStart)
		{
			foreach (TreeNode tn in nodes)
			{
				if (tn.Text.StartsWith(textStart))
					return tn;
			}
			throw new Exception("no node " + textStart);
		}

		static NokiaMapsForm FormWithTree(string mapDir)
		{
			NokiaMapsForm form = new NokiaMapsForm();
			Priv.Call(form, "CurMapDir", mapDir);
			// Major 2 lists all versions and major 3 only the current one. The form is shown
			// before btnGetDownload_Click fetches the catalogue into tvMaps.
			Priv.Get<CheckBox>(form, "cbNokiaMaps2").Checked = true;
			Priv.Get<RadioButton>(form, "rbNokiaMaps2All").Checked = true;
			Priv.Get<CheckBox>(form, "cbNokiaMaps3").Checked = true;
			Priv.Get<RadioButton>(form, "rbNokiaMaps3Current").Checked = true;
			form.Show();
			Priv.Click(form, "btnGetDownload_Click");
			return form;
		}

		[Fact]
		public void MapInfosComeFromTheServerOfTheOption()
		{
			// AllVersions lists each major's versions in ascending order, and ActualVersion names
			// the current one.
			Assert.Equal(new string[] { "03.00.06.01", "03.00.07.03" }, NmRequest.AllVersions(3, null));
			Assert.Equal(new string[] { "6.0.06h", "6.0.07h" }, NmRequest.AllVersions(2, null));
			Assert.Equal("6.0.07h", NmRequest.ActualVersion(2, null));
			Assert.Equal("03.00.07.03", NmRequest.ActualVersion(3, null));

			NmItemCollection maps = NmRequest.DownloadItems(NmRequestType.GetMapsInfo, 3, "03.00.07.03", null);
			NmItemCollection continents = maps.GetContinents(3, "03.00.07.03");
			Assert.Equal("Europe", continents[0].AttrName);
			NmItem germany = maps.GetChildren(continents[0], false)[0];
			// Germany has two city indexes, and the current version has map tiles.
			Assert.Equal(2, maps.GetCityIndexes(germany).Count);
			Assert.NotNull(maps.GetMapTile(3, "03.00.07.03"));
			Assert.Equal(3, NmRequest.DownloadItems(NmRequestType.GetVoicesInfo, 2, null, null).GetVoices(2).Count);
			Assert.Equal("MapLoader 3.2", NmRequest.DownloadItems(NmRequestType.GetSoftwareInfo, 3, null, null).GetUpdates(3)[0].AttrName);
			Assert.Equal(3, NmRequest.DownloadItems(NmRequestType.GetClientsInfo, 3, null, null).Count);
			// This server gives major 2 no device list.
			Assert.Equal(0, NmRequest.DownloadItems(NmRequestType.GetClientsInfo, 2, null, null).Count);
		}

		[Fact]
		public void TreeListsEachMajorAndTheSelectedItemsDetails()
		{
			using (NokiaMapsForm form = FormWithTree(TempDir.Make()))
			{
				TreeView tv = Priv.Get<TreeView>(form, "tvMaps");
				TreeNode major2 = Find(tv.Nodes, "NOKIA Maps 2");
				Find(major2.Nodes, "Map 2 Version 6.0.06h");
				// Because all versions of major 2 are listed, the older 6.0.06h appears too; the
				// current one is drawn in blue and marked (current).
				Assert.Equal(System.Drawing.Color.Blue, Find(major2.Nodes, "Map 2 Version 6.0.07h (current)").ForeColor);
				// Major 2 has no device list node, so Find throws.
				Assert.Throws<Exception>(() => Find(major2.Nodes, "Nokia Map compatible devices"));

				TreeNode major3 = Find(tv.Nodes, "NOKIA Maps 3");
				Assert.StartsWith("Voices [3 voices, ", Find(major3.Nodes, "Voices").Text);
				Assert.Equal("MapLoader_3.2.zip", Find(major3.Nodes, "Current Map Loader Software").Nodes[0].Text);
				Assert.Equal("Nokia Map compatible devices list [3 devices]", Find(major3.Nodes, "Nokia Map compatible").Text);
				TreeNode version = Find(major3.Nodes, "Map 3 Version 03.00.07.03 (current)");
				// Nodes.Find matches the node's Name key, not its text.
				Assert.Single(major3.Nodes.Find("MapRoot 3 Version 03.00.07.03", false));
				TreeNode maps = Find(version.Nodes, "Maps [7 maps, ");
				TreeNode europe = Find(maps.Nodes, "Europe");
				// Continents and their regions are sorted by name.
				Assert.Equal(new string[] { "Asia", "Europe" }, new string[] { maps.Nodes[0].Text, maps.Nodes[1].Text });
				Assert.Equal(new string[] { "France", "Germany" }, new string[] { europe.Nodes[0].Text, europe.Nodes[1].Text });
				Find(version.Nodes, "City Indexes [5 indexes, ");
				Find(version.Nodes, "Map tiles");

				// Selecting a node fills lvMapDetails from the NmItem in its Tag. Row 2 shows the
				// size, so 2048 bytes would read "2 KB (2048 bytes)".
				tv.SelectedNode = europe;
				ListView details = Priv.Get<ListView>(form, "lvMapDetails");
				Assert.Equal("Type", details.Items[0].Text);
				Assert.Equal("Region", details.Items[0].SubItems[1].Text);
				long size = ((NmItem)europe.Tag).AttrByteSize;
				Assert.Equal(string.Format("{0:0} KB ({1} bytes)", size / 1024.0, size), details.Items[2].SubItems[1].Text);
			}
		}

		[Fact]
		public void ScheduledMapIsDownloadedWithItsCityIndexesAndTiles()
		{
			string mapDir = TempDir.Make();
			using (NokiaMapsForm form = FormWithTree(mapDir))
			{
				TreeView tv = Priv.Get<TreeView>(form, "tvMaps");
				TreeNode version = Find(Find(tv.Nodes, "NOKIA Maps 3").Nodes, "Map 3 Version 03.00.07.03");
				TreeNode germany = Find(Find(Find(version.Nodes, "Maps").Nodes, "Europe").Nodes, "Germany");
				tv.SelectedNode = germany;
				Priv.Click(form, "btnAddDownload_Click");
				// Adding Germany twice still gives 4 rows: the map, its two city indexes and the
				// map tiles.
				Priv.Click(form, "btnAddDownload_Click");
				ListView schedule = Priv.Get<ListView>(form, "lvDownload");
				Assert.Equal(4, schedule.Items.Count);
				Assert.StartsWith("4 file(s), ", Priv.Get<Label>(form, "labDownloadInfo").Text);

				Assert.Equal("Map tiles", schedule.Items[2].Text);
				schedule.Items[2].Selected = true;
				// Deleting the selected tiles row leaves 3.
				Priv.Click(form, "btnDelDownload_Click");
				Assert.Equal(3, schedule.Items.Count);

				// The download empties the schedule, and the files appear in the local lists.
				Priv.Click(form, "btnDoDownload_Click");
				Assert.Empty(schedule.Items);
				Assert.Equal("Download operation successfully terminated!", Priv.Get<Label>(form, "progressTotal").Text);
				Assert.Equal("Region_3_03.00.07.03-Germany.zip", Priv.Get<ListView>(form, "lvMapMaps").Items[0].Text);
				Assert.Equal(2, Priv.Get<ListView>(form, "lvMapCityIndexes").Items.Count);

				// a file whose checksum is not the item's is not kept, and stays scheduled
				TreeNode tiles = Find(version.Nodes, "Map tiles");
				((NmItem)tiles.Tag)["MD5"] = "00000000000000000000000000000000";
				tv.SelectedNode = tiles;
				Priv.Click(form, "btnAddDownload_Click");
				Priv.Click(form, "btnDoDownload_Click");
				Assert.Single(schedule.Items);
				Assert.False(File.Exists(Path.Combine(mapDir, "Maptiles_3_03.00.07.03-Map_tiles.zip")));
			}
			// After the form is disposed, Germany's saved info records the real file length,
			// ItemID 4 and city indexes 11 and 12.
			NmItem local = NmItem.ForFile(Path.Combine(mapDir, "Region_3_03.00.07.03-Germany.zip"));
			Assert.Equal(new FileInfo(Path.Combine(mapDir, "Region_3_03.00.07.03-Germany.zip")).Length, local.AttrByteSize);
			Assert.Equal("4,11,12", local.AttrItemId + "," + local["CityIndex"]);
		}

		[Fact]
		public void AllSubitemsOfAVersionAndAMajorAreScheduledOnce()
		{
			using (NokiaMapsForm form = FormWithTree(TempDir.Make()))
			{
				TreeView tv = Priv.Get<TreeView>(form, "tvMaps");
				TreeNode major3 = Find(tv.Nodes, "NOKIA Maps 3");
				// tvMaps_tsiClick is called with a menu item carrying Tag 3 and the text of the
				// add-all entry.
				ToolStripMenuItem allSubitems = new ToolStripMenuItem("Add all subitems to download list");
				allSubitems.Tag = 3;
				tv.SelectedNode = Find(major3.Nodes, "Map 3 Version 03.00.07.03 (current)");
				Priv.Call(form, "tvMaps_tsiClick", allSubitems, EventArgs.Empty);
				// The selected version schedules 13 files. Selecting the major then brings the
				// total to 17, with the version's files not scheduled a second time.
				Assert.StartsWith("13 file(s), ", Priv.Get<Label>(form, "labDownloadInfo").Text);

				tv.SelectedNode = major3;
				Priv.Call(form, "tvMaps_tsiClick", allSubitems, EventArgs.Empty);
				Assert.StartsWith("17 file(s), ", Priv.Get<Label>(form, "labDownloadInfo").Text);
			}
		}

		[Fact]
		public void VersionIsExportedAsHtml()
		{
			string file = Path.Combine(TempDir.Make(), "version.html");
			using (ExportForm form = new ExportForm())
			{
				// The versions must be loaded before one can be picked; the combo then shows the
				// current version.
				Priv.Click(form, "btnVersions_Click");
				ComboBox versions = Priv.Get<ComboBox>(form, "cboxVersion");
				Assert.Equal("03.00.07.03 (current)", versions.Text);
				Priv.Get<RadioButton>(form, "rbVersion").Checked = true;
				Priv.Get<TextBox>(form, "tbFile").Text = file;
				// With rbVersion checked and a path in tbFile, the export writes the selected
				// version to that file as HTML.
				Priv.Click(form, "btnExport_Click");
			}
			string html = File.ReadAllText(file);
			Assert.Contains("NOKIA Maps Version 3 Maps: Version 03.00.07.03", html);
			Assert.Contains(">Bavaria</a>", html);
			Assert.Contains("<td >German</td>", html);
		}
	}
}

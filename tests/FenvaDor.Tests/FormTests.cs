/*
 * Drives the main map form and its helper forms through reflection instead of real clicks. Priv
 * reaches private fields, methods and click handlers, and TempDir gives each test its own folder.
 * Local and Zip build the files the form reads: a downloaded file with its _info.xml, and a ZIP
 * whose entries hold their own names. Form points a new form at a folder and then refreshes its
 * file lists, in that order. Tests that change OptionManager options save the old value and set it
 * back in finally, because every form in the process reads those options. Test parallelization is
 * off for the assembly, so no other test touches the shared options or forms while one runs.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using TalteFen;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenvaDor.Tests
{
	public class FormTests
	{
		/// <summary>
		/// Sets the folder through the private CurMapDir method before calling
		/// LvMapsUpdateExistingFileList, so the lists are built from mapDir rather than from the
		/// folder the constructor read from the options. The caller disposes the returned form.
		/// </summary>
		static NokiaMapsForm Form(string mapDir)
		{
			NokiaMapsForm form = new NokiaMapsForm();
			Priv.Call(form, "CurMapDir", mapDir);
			Priv.Call(form, "LvMapsUpdateExistingFileList");
			return form;
		}

		/// <summary>
		/// A downloaded file with its *_info.xml, the way Start Download leaves it.
		/// </summary>
		static NmItem Local(string dir, int mapMajor, params string[] attrs)
		{
			// Answers.Items parses attrs as alternating attribute names and values (for example
			// "Type", "Region") into one answer for the given major, and only its first item is
			// used.
			NmItem item = Answers.Items(mapMajor, attrs)[0];
			string path = Path.Combine(dir, item.Filename);
			// Only the file's presence matters, not its content. SaveForFile then writes
			// <name>_info.xml beside it; other.zip in the listing test has no such file and stays
			// out of every list.
			File.WriteAllText(path, "data");
			item.SaveForFile(path);
			return item;
		}

		/// <summary>
		/// Each entry's content is the ASCII bytes of its own path, so entry 0/a/de.dat holds the
		/// 10 bytes "0/a/de.dat". Disposing ZipOutputStream finishes the archive and closes the
		/// file before the path is returned.
		/// </summary>
		static string Zip(string dir, string name, params string[] entries)
		{
			string path = Path.Combine(dir, name);
			using (ZipOutputStream zip = new ZipOutputStream(File.Create(path)))
			{
				foreach (string entry in entries)
				{
					zip.PutNextEntry(new ZipEntry(entry));
					byte[] data = System.Text.Encoding.ASCII.GetBytes(entry);
					zip.Write(data, 0, data.Length);
				}
			}
			return path;
		}

		/// <summary>
		/// Looks up a private ListView by field name, such as lvMapMaps, and returns its item
		/// count.
		/// </summary>
		static int Count(NokiaMapsForm form, string listView)
		{
			return Priv.Get<ListView>(form, listView).Items.Count;
		}

		[Fact]
		public void StartShowsTheVersionAndTheSavedMapFolderElseHome()
		{
			// The map folder option is read before the test changes it and written back in
			// finally, even when an assert fails.
			string saved = OptionManager.Get(OptionManager.optMapDir);
			string dir = TempDir.Make();
			try
			{
				OptionManager.Set(OptionManager.optMapDir, dir);
				using (NokiaMapsForm form = new NokiaMapsForm())
				{
					// The title is built from Program.Version, and a new form shows "0 file(s)"
					// because nothing is scheduled yet.
					Assert.Equal("FenvaDor Version " + Program.Version, form.Text);
					Assert.Equal(dir, Priv.Get<TextBox>(form, "tbMapDir").Text);
					Assert.StartsWith("0 file(s)", Priv.Get<Label>(form, "labDownloadInfo").Text);
				}
				// When the saved folder does not exist, the form shows the user's Personal folder
				// instead.
				OptionManager.Set(OptionManager.optMapDir, Path.Combine(dir, "gone"));
				using (NokiaMapsForm form = new NokiaMapsForm())
					Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Priv.Get<TextBox>(form, "tbMapDir").Text);
			}
			finally
			{
				OptionManager.Set(OptionManager.optMapDir, saved);
			}
		}

		[Fact]
		public void MapHistoryListsTheExtractedFolder()
		{
			// optMapDirUnzipped names the folder whose extraction history MapHistForm shows; it is
			// saved and restored the same way as optMapDir.
			string saved = OptionManager.Get(OptionManager.optMapDirUnzipped);
			string dir = TempDir.Make();
			try
			{
				OptionManager.Set(OptionManager.optMapDirUnzipped, dir);
				using (NokiaMapsForm form = Form(TempDir.Make()))
				{
					// No history has been written yet, so labMap says none was found.
					Assert.StartsWith("No map history found", Priv.Get<Label>(new MapHistForm(form), "labMap").Text);
					NmMapInfo.AddMap(dir, 3, "Germany", "03.00.07.03", "4");
					NmMapInfo.AddVoice(dir, 3, "English male", "3.0", "201");
					// A new MapHistForm is built after AddMap and AddVoice write the history into
					// dir, so the labels reflect the new entries.
					MapHistForm hist = new MapHistForm(form);
					Assert.EndsWith("Nokia Maps 3, Version 03.00.07.03", Priv.Get<Label>(hist, "labMap").Text);
					ListView lv = Priv.Get<ListView>(hist, "lvHist");
					// Columns 1 to 4 hold type, name, version and id; column 0 is not checked.
					// Rows follow the order the entries were added: the map first, then the voice.
					Assert.Equal(new string[] { "Map", "Germany", "03.00.07.03", "4" },
						new string[] { lv.Items[0].SubItems[1].Text, lv.Items[0].SubItems[2].Text, lv.Items[0].SubItems[3].Text, lv.Items[0].SubItems[4].Text });
					Assert.Equal("Voice", lv.Items[1].SubItems[1].Text);
				}
			}
			finally
			{
				OptionManager.Set(OptionManager.optMapDirUnzipped, saved);
			}
		}

		[Fact]
		public void LocalFilesAreListedByTypeAndFilteredByVersion()
		{
			string dir = TempDir.Make();
			// Two regions of different versions, one city index and one versionless voice, plus
			// other.zip, which has no _info.xml.
			Local(dir, 3, "Type", "Region", "Name", "Germany", "Ver", "03.00.07.03", "File", "http://h/de.zip");
			Local(dir, 3, "Type", "Region", "Name", "France", "Ver", "03.00.06.01", "File", "http://h/fr.zip");
			Local(dir, 3, "Type", "CityIndex", "Name", "Index Europe", "Ver", "03.00.07.03", "File", "http://h/ci.zip");
			Local(dir, 3, "Type", "Voice", "Name", "English male", "File", "http://h/en.zip");
			File.WriteAllText(Path.Combine(dir, "other.zip"), "no info");

			using (NokiaMapsForm form = Form(dir))
			{
				// Expected counts: 2 maps (Germany, France), 1 city index, 1 voice and 4 in the
				// combined list; other.zip appears in none of them.
				Assert.Equal(2, Count(form, "lvMapMaps"));
				Assert.Equal(1, Count(form, "lvMapCityIndexes"));
				Assert.Equal(1, Count(form, "lvMapVoices"));
				Assert.Equal(4, Count(form, "lvMapAll"));

				ComboBox filter = Priv.Get<ComboBox>(form, "cboxVersion");
				// The filter offers all versions, then the whole major, then each version found on
				// disk in ascending order. The voice has no Ver, so it adds no entry.
				Assert.Equal(new string[] { "All versions", "Maps 3", "Maps 3 Version 03.00.06.01", "Maps 3 Version 03.00.07.03" },
					Array.ConvertAll(ToArray(filter.Items), delegate(object o) { return o.ToString(); }));
				filter.SelectedIndex = 3;
				Assert.Equal("Region_3_03.00.07.03-Germany.zip", Priv.Get<ListView>(form, "lvMapMaps").Items[0].Text);
				Assert.Equal(1, Count(form, "lvMapMaps"));
				Assert.Equal(3, Count(form, "lvMapAll"));
				// Index 1 selects all of major 3, which brings back all four files.
				filter.SelectedIndex = 1;
				Assert.Equal(4, Count(form, "lvMapAll"));
			}
		}

		/// <summary>
		/// ComboBox.ObjectCollection is not an array, so its items are copied into one for
		/// Array.ConvertAll.
		/// </summary>
		static object[] ToArray(ComboBox.ObjectCollection items)
		{
			object[] arr = new object[items.Count];
			items.CopyTo(arr, 0);
			return arr;
		}

		[Fact]
		public void ExtractedZipsLandInTheCacheFoldersAndTheHistory()
		{
			string dir = TempDir.Make();
			string mapDir = Path.Combine(dir, "map");
			string diskCache = Path.Combine(mapDir, "diskcache");
			// ItemID values are given so that the history written later carries ids 4 and 11.
			NmItem map = Local(dir, 3, "Type", "Region", "ItemID", "4", "Name", "Germany", "Ver", "03.00.07.03", "File", "http://h/de.zip");
			NmItem ci = Local(dir, 3, "Type", "CityIndex", "ItemID", "11", "Name", "Index Germany", "Ver", "03.00.07.03", "File", "http://h/ci.zip");
			Zip(dir, map.Filename, "0/a/de.dat");
			string ciZip = Zip(dir, ci.Filename, "ci11/index.dat", "ci11/font.ttf");
			// The voice ZIP has no item or info file; only the archive is made.
			Zip(dir, "voice.zip", "English_male/voice.dat");

			using (NokiaMapsForm form = Form(dir))
			{
				// Each call passes the ZIP, its target folder, the overwrite mode, the pairs 1/3,
				// 2/3 and 3/3 in call order, a time and a flag. The map goes straight into
				// diskcache, the city index into diskcache/ClientIndex and the voice into
				// diskcache/voices.
				Priv.Call(form, "UnpackZIP", Path.Combine(dir, map.Filename), diskCache, UnzipForm.OverwriteSpec.Never, 1, 3, DateTime.Now, false);
				Priv.Call(form, "UnpackZIP", ciZip, Path.Combine(diskCache, "ClientIndex"), UnzipForm.OverwriteSpec.Never, 2, 3, DateTime.Now, true);
				Priv.Call(form, "UnpackZIP", Path.Combine(dir, "voice.zip"), Path.Combine(diskCache, "voices"), UnzipForm.OverwriteSpec.Never, 3, 3, DateTime.Now, true);
			}
			// Entry folders are kept below each target; for example ci11/font.ttf lands at
			// diskcache/ClientIndex/ci11/font.ttf.
			Assert.True(File.Exists(Path.Combine(diskCache, Path.Combine("0", Path.Combine("a", "de.dat")))));
			Assert.True(File.Exists(Path.Combine(diskCache, Path.Combine("ClientIndex", Path.Combine("ci11", "font.ttf")))));
			Assert.True(File.Exists(Path.Combine(diskCache, Path.Combine("voices", Path.Combine("English_male", "voice.dat")))));

			// The history is written into mapDir, the parent of diskcache, from the two items'
			// attributes.
			NmMapInfo.AddMap(mapDir, map.MapMajor, map.AttrName, map.AttrVer, map.AttrItemId);
			NmMapInfo.AddCityIndex(mapDir, ci.MapMajor, ci.AttrName, ci.AttrVer, ci.AttrItemId);
			string cityIndexXml = Path.Combine(mapDir, Path.Combine("MapLoader", "cityindex.xml"));
			// Adding the same city index ZIP twice must leave a single CityIndex element in
			// MapLoader/cityindex.xml, as checked below.
			CityIndexList.AddCityIndex(ciZip, cityIndexXml);
			CityIndexList.AddCityIndex(ciZip, cityIndexXml);

			NmMapInfo info = NmMapInfo.LoadFile(mapDir);
			Assert.Equal("03.00.07.03", info.MapVersion);
			Assert.Equal("4", info.Maps[0].Id);
			Assert.Equal("11", info.CityIndexes[0].Id);
			XmlDocument doc = new XmlDocument();
			doc.Load(cityIndexXml);
			XmlNodeList entries = doc.DocumentElement.SelectNodes("CityIndex");
			Assert.Equal(1, entries.Count);
			Assert.Equal("Index Germany", ((XmlElement)entries[0]).GetAttribute("Name"));
			// mapDir now holds diskcache, MapLoader and the history, so it counts as a maps
			// folder; its parent dir, holding only the ZIPs and info files, does not.
			Assert.True(NmUtils.IsValidMapsDir(mapDir, true));
			Assert.False(NmUtils.IsValidMapsDir(dir, true));
		}

		[Fact]
		public void OverwriteModesDecideByDateAndSize()
		{
			// Two fixed points in time; only their order matters to the cases.
			DateTime older = new DateTime(2020, 1, 1), newer = new DateTime(2021, 1, 1);
			object[][] cases = new object[][] {
				// mode, existing date, existing size, new date, new size, overwrite?
				new object[] { UnzipForm.OverwriteSpec.Never, older, 1L, newer, 2L, false },
				new object[] { UnzipForm.OverwriteSpec.Always, older, 1L, older, 1L, true },
				new object[] { UnzipForm.OverwriteSpec.Clear, older, 1L, older, 1L, false },
				new object[] { UnzipForm.OverwriteSpec.Clear, older, 1L, newer, 1L, true },
				new object[] { UnzipForm.OverwriteSpec.DateYoungerSmaller, older, 2L, newer, 1L, true },
				new object[] { UnzipForm.OverwriteSpec.DateYoungerSmaller, newer, 1L, older, 2L, false },
				new object[] { UnzipForm.OverwriteSpec.DateYoungerSmaller, older, 2L, older, 1L, false },
				new object[] { UnzipForm.OverwriteSpec.DateOlderSmaller, newer, 1L, older, 1L, true },
				new object[] { UnzipForm.OverwriteSpec.DateOlderSmaller, older, 1L, newer, 1L, false },
				new object[] { UnzipForm.OverwriteSpec.DateYoungerBigger, older, 1L, older, 2L, false },
				new object[] { UnzipForm.OverwriteSpec.DateYoungerBigger, older, 2L, older, 1L, true },
				new object[] { UnzipForm.OverwriteSpec.DateOlderBigger, older, 1L, newer, 1L, false },
				new object[] { UnzipForm.OverwriteSpec.SizeSmallerYounger, older, 2L, older, 1L, false },
				new object[] { UnzipForm.OverwriteSpec.SizeSmallerYounger, older, 1L, newer, 1L, false },
				new object[] { UnzipForm.OverwriteSpec.SizeSmallerYounger, newer, 1L, older, 1L, true },
				new object[] { UnzipForm.OverwriteSpec.SizeBiggerYounger, older, 1L, older, 2L, false },
				new object[] { UnzipForm.OverwriteSpec.SizeSmallerOlder, newer, 1L, older, 1L, false },
				new object[] { UnzipForm.OverwriteSpec.SizeBiggerOlder, older, 2L, newer, 1L, true },
			};
			// For example, DateYoungerSmaller replaces an older 2-byte file with a newer 1-byte
			// one but not when the dates are equal, and Clear keeps an equal file but replaces it
			// when the new one is newer.
			using (NokiaMapsForm form = Form(TempDir.Make()))
			{
				// DoOverwrite takes the existing date and size, the new date and size, and then
				// the mode, so the row is passed as c[1]..c[4] followed by c[0]. A failing row's
				// message shows its mode and both date/size pairs.
				foreach (object[] c in cases)
					Assert.True((bool)c[5] == (bool)Priv.Call(form, "DoOverwrite", c[1], c[2], c[3], c[4], c[0]),
						string.Format("{0} {1}/{2} -> {3}/{4}", c));
			}
		}

		[Fact]
		public void CleanMapDirRemovesTheCacheFoldersAndTheHistory()
		{
			// Each path is a file ClearDestDir should remove: one in each cache folder, the city
			// index list and FenvaDor.xml. font.ttf is written at the root and must survive.
			string dir = TempDir.Make();
			string[] mapFiles = {
				Path.Combine("diskcache", Path.Combine("0", Path.Combine("a", "x.dat"))),
				Path.Combine("diskcache", Path.Combine("ClientIndex", Path.Combine("ci11", "index.dat"))),
				Path.Combine("diskcache", Path.Combine("voices", Path.Combine("English", "voice.dat"))),
				Path.Combine("MapLoader", "cityindex.xml"),
				"FenvaDor.xml" };
			foreach (string f in mapFiles)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, f)));
				File.WriteAllText(Path.Combine(dir, f), "x");
			}
			File.WriteAllText(Path.Combine(dir, "font.ttf"), "x");

			// The form gets its own empty folder; ClearDestDir is given dir explicitly.
			using (NokiaMapsForm form = Form(TempDir.Make()))
			{
				// Show creates the window handle, which BeginInvoke needs before it can queue a
				// call.
				form.Show();
				// The cancel click is queued on the UI thread, so it runs only once ClearDestDir
				// lets queued messages be processed. The first clean is then canceled and leaves
				// diskcache/0/a/x.dat in place.
				form.BeginInvoke(new EventHandler(delegate { Priv.Click(form, "btnCancel_Click"); }));
				Priv.Call(form, "ClearDestDir", dir);
				Assert.Equal("Cleaning map dir canceled!", Priv.Get<Label>(form, "progressTotal").Text);
				Assert.True(File.Exists(Path.Combine(dir, mapFiles[0])));

				// This second call has no cancel queued and runs to the end.
				Priv.Call(form, "ClearDestDir", dir);
				Assert.Equal("Cleaning map dir successfully terminated!", Priv.Get<Label>(form, "progressTotal").Text);
				// The log text is read from the private tbLog field of the form's Log window.
				Assert.Contains("Deleting 4 files...", Priv.Get<TextBox>(Priv.Get<Log>(form, "log"), "tbLog").Text);
			}
			// Every listed path is gone, while font.ttf, which is not among them, is kept.
			foreach (string f in mapFiles)
				Assert.False(File.Exists(Path.Combine(dir, f)), f);
			Assert.True(File.Exists(Path.Combine(dir, "font.ttf")));
		}

		[Fact]
		public void LogShowsTheLinesOfTheLastOperationAndOnlyHides()
		{
			using (NokiaMapsForm form = Form(TempDir.Make()))
			{
				form.Show();
				Log log = Priv.Get<Log>(form, "log");
				TextBox text = Priv.Get<TextBox>(log, "tbLog");
				log.AppendLine("old");
				// The "old" line written before ActionBegin does not survive; only the line logged
				// between ActionBegin and ActionEnd remains.
				Priv.Call(form, "ActionBegin");
				// AppendLine formats its arguments the way string.Format does, giving "Skip: a.zip
				// - b".
				log.AppendLine("Skip: {0} - {1}", "a.zip", "b");
				Priv.Call(form, "ActionEnd");
				Assert.Equal("Skip: a.zip - b" + Environment.NewLine, text.Text);

				Priv.Click(form, "btnShowLog_Click");
				Assert.True(log.Visible);
				// Closing the log window hides it and keeps the object, so the same log can be
				// shown again.
				log.Close();
				Assert.False(log.IsDisposed);
				Assert.False(log.Visible);
			}
		}

		[Fact]
		public void RenderersWriteMapsAndVoicesAsHtml()
		{
			// A major 3 catalogue: Europe is a continent under category 1 with city index 9 and
			// 2048 bytes, Germany is its child and Bavaria is Germany's child, plus two English
			// voices.
			NmItemCollection items = Answers.Items(3,
				new string[] { "Type", "Category", "ItemID", "1", "Ver", "3.1" },
				new string[] { "Type", "Region", "ItemID", "2", "ParentID", "1", "Ver", "3.1", "Name", "Europe", "CityIndex", "9", "File", "http://h/eu.zip", "ByteSize", "2048" },
				new string[] { "Type", "Region", "ItemID", "4", "ParentID", "2", "Ver", "3.1", "Name", "Germany", "File", "http://h/de.zip" },
				new string[] { "Type", "Region", "ItemID", "8", "ParentID", "4", "Ver", "3.1", "Name", "Bavaria", "File", "http://h/by.zip" },
				new string[] { "Type", "CityIndex", "ItemID", "9", "Ver", "3.1", "Name", "Index Europe", "File", "http://h/ci.zip" },
				new string[] { "Type", "Voice", "Name", "English female", "File", "http://h/enf.zip" },
				new string[] { "Type", "Voice", "Name", "English male", "File", "http://h/enm.zip" });

			// The table renderer returns a whole HTML page. Europe's size shows as 2048 / 1024 = 2
			// KB, the voices produce an "English" cell, and a link points to the Voices_3 anchor.
			string table = new RendererHtmlTable().VersionRenderer(items, 3, "3.1", true);
			Assert.StartsWith("<html><body>", table);
			Assert.Contains("<a href=\"http://h/eu.zip\">Europe</a> (2 KB)", table);
			Assert.Contains("<a href=\"http://h/ci.zip\">Index Europe</a>", table);
			Assert.Contains("<a href=\"http://h/by.zip\">Bavaria</a>", table);
			Assert.Contains("<td >English</td>", table);
			Assert.Contains("<a href=\"#Voices_3\">", table);

			// VersionsRenderer writes the continent in bold with its link and size, and the
			// regions as list items, but no voices; VoicesRenderer lists those as "English: ".
			string lists = new RendererHtmlLists().VersionsRenderer(items, true);
			Assert.Contains("<li><b>Continent: <a href=\"http://h/eu.zip\">Europe</a> (2 KB)</b></li>", lists);
			Assert.Contains("<li>Germany", lists);
			Assert.DoesNotContain("English", lists);
			Assert.Contains("<li>English: ", new RendererHtmlLists().VoicesRenderer(items, 3, false));
		}
	}
}

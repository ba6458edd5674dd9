/*
 * Checks the catalogue model without a server or form. Answers.Items turns name/value pairs into
 * an NmItemCollection, whose queries select items by type, major, version and ParentID. Other
 * tests cover file names and the _info.xml saved beside a download, the map history file, version
 * ordering, the TLV packet parser and the attribute indexer. Only the item test and the history
 * test touch the disk, each in its own TempDir folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TalteFen;
using Xunit;

namespace FenvaDor.Tests
{
	public class LibraryTests
	{
		static readonly string[][] Catalogue = new string[][] {
			new string[] { "Type", "Category", "ItemID", "1", "Ver", "03.00.07.03", "Name", "Maps" },
			new string[] { "Type", "Category", "ItemID", "1", "Ver", "03.00.06.01", "Name", "Maps" },
			new string[] { "Type", "Region", "ItemID", "2", "ParentID", "1", "Ver", "03.00.07.03", "Name", "Europe", "CityIndex", "11, 10" },
			new string[] { "Type", "Region", "ItemID", "4", "ParentID", "2", "Ver", "03.00.07.03", "Name", "Germany" },
			new string[] { "Type", "Region", "ItemID", "8", "ParentID", "4", "Ver", "03.00.07.03", "Name", "Bavaria" },
			new string[] { "Type", "Region", "ItemID", "5", "ParentID", "1", "Ver", "03.00.06.01", "Name", "Asia" },
			new string[] { "Type", "CityIndex", "ItemID", "10", "Ver", "03.00.07.03", "Name", "Index Europe" },
			new string[] { "Type", "CityIndex", "ItemID", "11", "Ver", "03.00.07.03", "Name", "Index Germany" },
			new string[] { "Type", "CityIndex", "ItemID", "10", "Ver", "03.00.06.01", "Name", "Index Europe" },
			new string[] { "Type", "Maptiles", "ItemID", "20", "Ver", "03.00.07.03", "Name", "Tiles" },
			new string[] { "Type", "Voice", "ItemID", "30", "Ver", "1.2", "Name", "English male", "voiceid", "7" },
			new string[] { "Type", "Update", "ItemID", "40", "Name", "Map Loader", "File", "http://host/MapLoader.zip" },
		};

		[Fact]
		public void AnswerIsParsedIntoItemsThatTheTreeQueries()
		{
			NmItemCollection items = Answers.Items(3, Catalogue);
			// Every row becomes one item, and each is tagged with the major 3 passed to
			// Answers.Items.
			Assert.Equal(Catalogue.Length, items.Count);
			Assert.Equal(3, items[0].MapMajor);

			Assert.Equal(2, items.GetCategoryMaps().Count);
			NmItemCollection continents = items.GetContinents(3, "03.00.07.03");
			Assert.Single(continents);
			NmItem europe = continents[0];
			Assert.Equal("Europe", europe.AttrName);
			Assert.Equal("Germany", items.GetChildren(europe, false)[0].AttrName);
			// With false only Germany, the direct child, is returned; with true, Bavaria under
			// Germany follows it.
			NmItemCollection all = items.GetChildren(europe, true);
			Assert.Equal(new string[] { "Germany", "Bavaria" }, new string[] { all[0].AttrName, all[1].AttrName });

			NmItemCollection cityIndexes = items.GetCityIndexes(europe);
			Assert.Equal(2, cityIndexes.Count);
			Assert.Equal("Index Germany", cityIndexes[0].AttrName);
			Assert.Equal("03.00.07.03", cityIndexes[1].AttrVer);
			Assert.Equal(2, items.GetCityIndexes(3, "03.00.07.03").Count);

			Assert.Equal("Tiles", items.GetMapTile(3, "03.00.07.03").AttrName);
			Assert.Null(items.GetMapTile(3, "03.00.06.01"));
			Assert.Equal("7", items.GetVoices(3)[0]["voiceid"]);
			Assert.Empty(items.GetVoices(2));
			Assert.Equal("Map Loader", items.GetUpdates(3)[0].AttrName);
			Assert.Empty(items.GetContinents(3, "99"));
		}

		[Fact]
		public void CurrentVersionAnswerGivesTheMapVersionOfEachMajor()
		{
			string[] bytes = { "Version.MapsData.RECV.Byte1", "6", "Version.MapsData.RECV.Byte2", "0",
				"Version.MapsData.RECV.Byte3", "7", "Version.MapsData.RECV.Byte4", "1" };
			Assert.Equal("6.0.07h", Answers.Items(2, bytes)[0].MapVersion);
			Assert.Equal("06.00.07.01", Answers.Items(3, bytes)[0].MapVersion);
		}

		[Fact]
		public void ItemIsSavedBesideItsFileAndFoundAgain()
		{
			string dir = TempDir.Make();
			NmItem map = Answers.Items(3, Catalogue)[3];
			map["File"] = "http://host/de.zip";
			string filePath = Path.Combine(dir, map.Filename);
			// A region's name is built as Type_Major_Ver-Name.zip.
			Assert.Equal("Region_3_03.00.07.03-Germany.zip", map.Filename);

			// Nothing is saved yet, so the check fails. This test writes only the _info.xml, and
			// after SaveForFile the check passes.
			Assert.False(map.FileExistsAndEquals(dir));
			Assert.True(map.SaveForFile(filePath));
			Assert.True(File.Exists(Path.Combine(dir, "Region_3_03.00.07.03-Germany_info.xml")));
			NmItem loaded = NmItem.ForFile(filePath);
			Assert.Equal(3, loaded.MapMajor);
			Assert.Equal(map.AttributeNames, loaded.AttributeNames);
			Assert.True(map.FileExistsAndEquals(dir));
			// The loaded item is equal to the original and hashes the same, so the set holds one;
			// after MD5 changes, the saved info no longer matches.
			Assert.Single(new HashSet<NmItem>(new NmItem[] { map, loaded }));
			map["MD5"] = "changed";
			Assert.False(map.FileExistsAndEquals(dir));
			Assert.Null(NmItem.ForFile(Path.Combine(dir, "missing.zip")));
		}

		[Fact]
		public void FilenameDependsOnTheItemType()
		{
			NmItemCollection items = Answers.Items(3, Catalogue);
			foreach (NmItem item in items)
				item["File"] = "http://host/files/pkg.zip";
			// CityIndex and Maptiles follow the region pattern. Voice drops the version and turns
			// spaces into underscores, Update uses the last segment of the File URL, and Category
			// appends that segment after the name.
			Assert.Equal("CityIndex_3_03.00.07.03-Europe.zip", items[6].Filename);
			Assert.Equal("Maptiles_3_03.00.07.03-Tiles.zip", items[9].Filename);
			Assert.Equal("Voice_3-English_male.zip", items[10].Filename);
			Assert.Equal("Update_3-pkg.zip", items[11].Filename);
			Assert.Equal("Category_3_03.00.07.03-Maps_pkg.zip", items[0].Filename);
		}

		[Fact]
		public void MapHistoryKeepsWhatWasExtracted()
		{
			string dir = TempDir.Make();
			// LoadFile returns null when dir has no history file.
			Assert.Null(NmMapInfo.LoadFile(dir));
			NmMapInfo.AddMap(dir, 3, "Germany", "03.00.07.03", "4");
			NmMapInfo.AddCityIndex(dir, 3, "Index Germany", "03.00.07.03", "11");
			NmMapInfo.AddVoice(dir, 3, "English male", "1.2", "7");
			// Adding Germany a second time still leaves a single map entry.
			NmMapInfo.AddMap(dir, 3, "Germany", "03.00.07.03", "4");

			NmMapInfo info = NmMapInfo.LoadFile(dir);
			Assert.Equal(3, info.MapMajor);
			Assert.Equal("03.00.07.03", info.MapVersion);
			Assert.Single(info.Maps);
			Assert.Equal("Germany", info.Maps[0].Name);
			Assert.Equal("11", info.CityIndexes[0].Id);
			Assert.Equal("1.2", info.GetElements(NmMapInfoElementType.Voice)[0].Version);

			// An Entry whose Type is not a known element type makes the whole load return null.
			File.WriteAllText(Path.Combine(dir, NmMapInfo.MapInfoFilename()), "<Properties><Entries><Entry Type=\"Bad\"/></Entries></Properties>");
			Assert.Null(NmMapInfo.LoadFile(dir));
		}

		[Fact]
		public void VersionsCompareByNumberThenByTheHSuffix()
		{
			// Parts compare as numbers, so 10 beats 9 whatever the suffix. An h suffix ranks above
			// the same number without it, and a version with fewer parts ranks below a longer one
			// with the same start.
			Assert.True(NmUtils.VersionComparer("6.0.07h", "6.0.07") > 0);
			Assert.True(NmUtils.VersionComparer("6.0.07", "6.0.07h") < 0);
			Assert.True(NmUtils.VersionComparer("6.0.10", "6.0.9h") > 0);
			Assert.True(NmUtils.VersionComparer("03.00.07", "03.00.07.01") < 0);
			Assert.Equal(0, NmUtils.VersionComparer("6.0.07h", "6.0.07h"));
		}

		[Fact]
		public void PacketTooShortForItsLengthEndsTheParse()
		{
			// idx is the read position, passed by ref. A packet shorter than its length makes
			// NmTlvPacket.Parse throw, while NmTlvPacketCollection.Parse keeps the one packet read
			// before it and stops.
			int idx = 0;
			Assert.Throws<ArgumentException>(() => NmTlvPacket.Parse(new byte[] { 0x44, 0x05, 0x00, 0x41 }, ref idx));
			NmTlvPacketCollection packets = NmTlvPacketCollection.Parse(new byte[] { 0x40, 0x00, 0x00, 0x44, 0x05, 0x00, 0x41 });
			Assert.Equal(1, packets.Length);
		}

		[Fact]
		public void MissingAttributeReadsEmpty()
		{
			// A new item has no attributes: the indexer returns an empty string, IsMap is false
			// and AttrByteSize reports -1. Setting File twice replaces the value instead of adding
			// a second attribute.
			NmItem item = new NmItem();
			Assert.Equal("", item["File"]);
			Assert.False(item.ContainsAttrName("File"));
			Assert.False(item.IsMap);
			Assert.Equal(-1, item.AttrByteSize);
			item["File"] = "a";
			item["File"] = "b";
			Assert.Equal(1, item.AttrCount);
			Assert.Equal("b", item.AttrFile);
		}
	}
}

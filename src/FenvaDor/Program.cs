/*
 * Starts the Windows Forms application and turns an item collection into HTML catalogs of map and
 * voice downloads. ExportUtils holds the shared helpers: a byte-size formatter, anchor label
 * builders, and a pass that groups voice items by language into male and female dictionaries.
 * RendererHtmlTable and RendererHtmlLists both implement IExportRenderer with the same four entry
 * points. Their combined renderers call the maps and voices renderers with standalone false, so
 * only the outer result gets html and body tags. MapsLabel and VoicesLabel supply both the heading
 * anchor names and the jump-link targets, so the two must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;  // RegEx
using TalteFen;

namespace FenvaDor
{
	using System.Resources;

	internal static class Program
	{
		/// <summary>
		/// The version of this program's assembly.
		/// </summary>
		public static string Version
		{
			// Reads the version from the assembly metadata on each access, so it always matches
			// the built binary.
			get { return typeof(Program).Assembly.GetName().Version.ToString(); }
		}

		/// <summary>
		/// Windows Forms needs a single-threaded apartment on the UI thread for COM-based features
		/// such as dialogs and the clipboard.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			// Both rendering calls must come before any window is created;
			// SetCompatibleTextRenderingDefault throws if a form already exists.
			Application.SetCompatibleTextRenderingDefault(false);
			// Blocks on the message loop until the main form closes, which ends the process.
			Application.Run(new NokiaMapsForm());
		}
	}

    internal class ExportUtils
    {

		/// <summary>
		/// Uses the largest unit that the value strictly exceeds, so exactly 1024 bytes prints
		/// "1024 bytes" and exactly 1 MB prints "1024 KB". For example, 1572864 is over MB, giving
		/// "1.5 MB", or "1.5 MB (1572864 bytes)" when format is true. Zero and negative values fall
		/// through to the plain bytes text.
		/// </summary>
		public static string SizeStr(long bytes, bool format)
		{
			long GB = (1024L * 1024L * 1024L);
			long MB = (1024L * 1024L);
			long KB = (1024L);
			//
			if (bytes > GB)
			{
				if (!format)
					return string.Format("{0:0.00} GB", ((double)bytes / (double)GB));
				else
					return string.Format("{0:0.00} GB ({1} bytes)", ((double)bytes / (double)GB), bytes);
			}
			if (bytes > MB)
			{
				if (!format)
					return string.Format("{0:0.0} MB", ((double)bytes / (double)MB));
				else
					return string.Format("{0:0.0} MB ({1} bytes)", ((double)bytes / (double)MB), bytes);
			}
			// The KB format has no decimals and rounds half away from zero, so 1536 bytes shows as
			// "2 KB".
			if (bytes > KB)
			{
				if (!format)
					return string.Format("{0:0} KB", ((double)bytes / (double)KB));
				else
					return string.Format("{0:0} KB ({1} bytes)", ((double)bytes / (double)KB), bytes);
			}
			return string.Format("{0} bytes", bytes);
		}
		/// <summary>
		/// Derives a language key by stripping the gender word from each voice name. For example,
		/// "English UK female" becomes "English UK". Only the first voice seen for each language
		/// and gender is kept; later duplicates are ignored. A name with neither word still adds
		/// its language to langs but to neither dictionary.
		/// </summary>
		public static void GetVoicesDict(NmItemCollection nmItems, int mapMajor, out List<string> langs, out Dictionary<string, NmItem> maleDict, out Dictionary<string, NmItem> femaleDict)
		{
			maleDict = new Dictionary<string, NmItem>();
			femaleDict = new Dictionary<string, NmItem>();
            langs = new List<string>();

            NmItemCollection nmVoices = nmItems.GetVoices(mapMajor);
            foreach (NmItem nmVoice in nmVoices)
			{
				string name = nmVoice.AttrName;
				// "female" must be removed before "male"; in the other order "female" would leave
				// "fe" behind in the key. The single double-space replacement closes the gap left
				// by a word in the middle of a name.
				string lang = name.Replace("female", "").Replace("male", "").Replace("  ", " ").Trim();
				//
				if (name.Contains("female"))
				{
					if (!femaleDict.ContainsKey(lang))
						femaleDict.Add(lang, nmVoice);
				} else if (name.Contains("male"))
				{
					if (!maleDict.ContainsKey(lang))
						maleDict.Add(lang, nmVoice);
				}
				// process lang names
				if (!langs.Contains(lang))
					langs.Add(lang);
			}
			// Sorts with the default culture comparer, which sets the row order for both
			// renderers.
			langs.Sort();
		}
		/// <summary>
		/// Returns, for example, "Maps_3_0.9" for major 3 and version "0.9". It is used both as an
		/// anchor name and as an href fragment.
		/// </summary>
		public static string MapsLabel(int mapMajor, string mapVersion)
		{
			return string.Format("Maps_{0}_{1}", mapMajor, mapVersion);
		}
		public static string VoicesLabel(int mapMajor)
		{
			return string.Format("Voices_{0}", mapMajor);
		}

	}

	#region RenderHtmlTable
	internal class RendererHtmlTable : IExportRenderer
    {
		//----------------------------------------------------------------

		// ==============================
		// MAPS
		// ==============================
		private static void MapsStartTable(StringBuilder sb, int mapMajor, string mapVersion)
		{
			// The gray background marks the header cells; data rows use a top-alignment style
			// instead.
			string styleAttr = "style=\"background-color: rgb(204, 204, 204);\"";
			sb.AppendLine(string.Format("<a name=\"{0}\"><h2>NOKIA Maps Version {1} Maps: Version {2}</h2></a>", ExportUtils.MapsLabel(mapMajor, mapVersion), mapMajor, mapVersion));
			sb.AppendLine("<table style=\"text-align: left; empty-cells:show;\" border=\"1\" cellpadding=\"2\" cellspacing=\"2\">");

			// Index 0 is the newline, so the visible arguments start at index 1. The caption
			// stamps the current local time into the output.
			sb.AppendFormat("<caption>NOKIA Maps Version {1} Maps: Version {2} (Table created: {3})</caption>{0}", Environment.NewLine, mapMajor, mapVersion, DateTime.Now.ToString());
			sb.AppendLine("<tbody>");

			sb.AppendLine("<tr>");
			sb.AppendFormat("    <td {1}>Continent Map</td>{0}", Environment.NewLine, styleAttr);
			sb.AppendFormat("    <td {1}>City Index</td>{0}", Environment.NewLine, styleAttr);
			sb.AppendFormat("    <td {1}>Country Map</td>{0}", Environment.NewLine, styleAttr);
			sb.AppendFormat("    <td {1}>Regional Map</td>{0}", Environment.NewLine, styleAttr);
			sb.AppendLine("</tr>");
		}

		/// <summary>
		/// Closes the tags that MapsStartTable opened, so each start call needs exactly one end
		/// call.
		/// </summary>
		private static void MapsEndTable(StringBuilder sb)
		{
			sb.AppendLine("</tbody>");
			sb.AppendLine("</table>");
		}

		/// <summary>
		/// Writes one four-cell row and then nulls all four ref arguments, so the caller can tell
		/// the row has been used. A null continent or country gives an empty cell. Because the
		/// continent is cleared after its first row, its map and city indexes appear only on that
		/// row. For countries A and B, row one holds continent, cities, A and A's regions; row two
		/// holds empty, empty, B and B's regions.
		/// </summary>
		private static void MapsAddTable(StringBuilder sb, ref NmItem nmContinent, ref NmItemCollection nmCityIndexes, ref NmItem nmCountry, ref NmItemCollection nmRegions)
		{
			string tdAlign = "style=\"vertical-align: top;\"";

			// process continent map
			string ctdVal = nmContinent == null ? "" : string.Format("<a href=\"{0}\">{1}</a> ({2})", nmContinent.AttrFile, nmContinent.AttrName, ExportUtils.SizeStr(nmContinent.AttrByteSize, false));

			// process city indexes
			string citdVal = "";
			if (nmCityIndexes != null)
			{
				foreach (NmItem nmCidx in nmCityIndexes)
				{
					// Inserts a line break only once a link is already present, so the cell never
					// starts with a break.
					citdVal += (citdVal.Equals(string.Empty) ? "" : "<br>") + string.Format("<a href=\"{0}\">{1}</a> ({2})",
						nmCidx.AttrFile, nmCidx.AttrName, ExportUtils.SizeStr(nmCidx.AttrByteSize, false));
				}
			}
			
			// process country map
			string cotdVal = nmCountry == null ? "" : string.Format("<a href=\"{0}\">{1}</a> ({2})", nmCountry.AttrFile, nmCountry.AttrName, ExportUtils.SizeStr(nmCountry.AttrByteSize, false));
			string rtdVal = "";
			if (nmRegions != null)
			{ foreach (NmItem nmRegion in nmRegions)
				{
					rtdVal += (rtdVal.Equals(string.Empty) ? "" : "<br>") + string.Format("<a href=\"{0}\">{1}</a> ({2})",
						nmRegion.AttrFile, nmRegion.AttrName, ExportUtils.SizeStr(nmRegion.AttrByteSize, false));
				}
			}


			// add table row
			sb.AppendLine("<tr>");
			sb.AppendFormat("    <td {1}>{2}</td>{0}", Environment.NewLine, tdAlign, ctdVal);
			sb.AppendFormat("    <td {1}>{2}</td>{0}", Environment.NewLine, tdAlign, citdVal);
			sb.AppendFormat("    <td {1}>{2}</td>{0}", Environment.NewLine, tdAlign, cotdVal);
			sb.AppendFormat("    <td {1}>{2}</td>{0}", Environment.NewLine, tdAlign, rtdVal);
			sb.AppendLine("</tr>");

			// clear new row values
			nmContinent = null;
			nmCityIndexes = null;
			nmCountry = null;
			nmRegions = null;
		}

		// main start
		public string MapsRenderer(NmItemCollection nmItems, int mapMajor, string mapVersion, bool standalone)
		{
			StringBuilder sb = new StringBuilder();

			// continent
			NmItem nmContinent = null;
			// These four locals carry the row state between MapsAddTable calls, which clears them
			// after each write.
			NmItemCollection nmCityIndexes = null;

			// countries + regions
			NmItem nmCountry = null;
			NmItemCollection nmRegions = null;

			MapsStartTable(sb, mapMajor, mapVersion);
			
			// process continents
			foreach (NmItem nmContinent0 in nmItems.GetContinents(mapMajor, mapVersion))
			{
				// save continent
				nmContinent = nmContinent0;
				nmCityIndexes = nmItems.GetCityIndexes(nmContinent0);

				// process country
				foreach (NmItem nmCountry0 in nmItems.GetChildren(nmContinent0, false))
				{
					nmCountry = nmCountry0;
					nmRegions = nmItems.GetChildren(nmCountry0, false);
					// Countries of a continent are its children, and a country's regions are its
					// children in turn.
					MapsAddTable(sb, ref nmContinent, ref nmCityIndexes, ref nmCountry, ref nmRegions);
				}
				
				// output remaining continent
				if (nmContinent != null)
				{
					MapsAddTable(sb, ref nmContinent, ref nmCityIndexes, ref nmCountry, ref nmRegions);
                }
			}
			MapsEndTable(sb);

			// Returns a fragment for embedding, or a complete minimal page when standalone.
			if (!standalone)
				return sb.ToString();
			else
				return "<html><body>" + sb.ToString() + "</body></html>";
		}
		// ==============================
		// VOICES
		// ==============================
		private static void VoicesStartTable(StringBuilder sb, int mapMajor)
		{
			string styleAttr = "style=\"background-color: rgb(204, 204, 204);\"";
			// The anchor name here is the target of the voices jump link built in VersionRenderer.
			sb.AppendLine(string.Format("<a name=\"{0}\"><h2>NOKIA Maps Version {1} Voices</h2></a>", ExportUtils.VoicesLabel( mapMajor), mapMajor));
			sb.AppendLine("<table style=\"text-align: left; empty-cells:show;\" border=\"1\" cellpadding=\"2\" cellspacing=\"2\">");

			sb.AppendFormat("<caption>NOKIA Maps Version {1} Voices (Table created: {2})</caption>{0}", Environment.NewLine, mapMajor, DateTime.Now.ToString());
			sb.AppendLine("<tbody>");

			sb.AppendLine("<tr>");
			sb.AppendFormat("    <td {1}>Language</td>{0}", Environment.NewLine, styleAttr);
			sb.AppendFormat("    <td {1}>Male Voice</td>{0}", Environment.NewLine, styleAttr);
			sb.AppendFormat("    <td {1}>Female Voice</td>{0}", Environment.NewLine, styleAttr);
			sb.AppendLine("</tr>");
		}

		private static void VoicesEndTable(StringBuilder sb)
		{
			sb.AppendLine("</tbody>");
			sb.AppendLine("</table>");
		}

		// main start
		public string VoicesRenderer(NmItemCollection nmItems, int mapMajor, bool standalone) {

			StringBuilder sb = new StringBuilder();

			// ---------------
			string tdAlign = "";
			// ---------------

			List<string> langs;
			Dictionary<string, NmItem> maleDict;
			Dictionary<string, NmItem> femaleDict;

			// Each sorted language gives one row; a gender with no voice for that language leaves
			// an empty cell.
			ExportUtils.GetVoicesDict(nmItems, mapMajor, out langs, out maleDict, out femaleDict);

			VoicesStartTable(sb, mapMajor);

			// iterate for each language
			foreach (string lang in langs)
			{
				// get male url
				string mtd = "";
				if (maleDict.ContainsKey(lang))
				{
					// fetch an xml object
					NmItem nmVoice = maleDict[lang];
					// url (size)
					mtd =  string.Format("<a href=\"{0}\">{1}</a> ({2})", nmVoice.AttrFile, nmVoice.AttrName, ExportUtils.SizeStr(nmVoice.AttrByteSize, false) );
				}
				
				// get female url
				string ftd = "";
				if (femaleDict.ContainsKey(lang))
				{	// fetch an xml object
					NmItem nmVoice = femaleDict[lang];
					// url (size)
					ftd = string.Format("<a href=\"{0}\">{1}</a> ({2})", nmVoice.AttrFile, nmVoice.AttrName, ExportUtils.SizeStr(nmVoice.AttrByteSize, false) );
				}
				
				// add table row
				sb.AppendLine("<tr>");
				
				// tdAlign is empty, so voice cells render as "<td >" with no style.
				sb.AppendFormat("    <td {1}>{2}</td>{0}", Environment.NewLine, tdAlign, lang);
				sb.AppendFormat("    <td {1}>{2}</td>{0}", Environment.NewLine, tdAlign, mtd);
				sb.AppendFormat("    <td {1}>{2}</td>{0}", Environment.NewLine, tdAlign, ftd);
				
				sb.AppendLine("</tr>");

			}

			VoicesEndTable(sb);

			if (!standalone)
				return sb.ToString();
			else
				return "<html><body>" + sb.ToString() + "</body></html>";
		}
		// ==============================
		// Version (MAP + VOICES)
		// ==============================
		public string VersionRenderer(NmItemCollection nmItems, int mapMajor, string mapVersion, bool standalone)
		{
			// Both parts are rendered as fragments so the single outer wrapper applies only once.
			string sbMaps = MapsRenderer(nmItems, mapMajor, mapVersion, false);
			string sbVoices = VoicesRenderer(nmItems, mapMajor, false);

			string sUrlMaps = string.Format("<a href=\"#{0}\">Goto Nokia Maps {1} Version {2}</a>", ExportUtils.MapsLabel( mapMajor, mapVersion), mapMajor, mapVersion);
			string sUrlVoices = string.Format("<a href=\"#{0}\">Goto Nokia Voices {1}</a>", ExportUtils.VoicesLabel( mapMajor ), mapMajor);

			// The voices link sits before the maps table and the maps link before the voices
			// table, so each section is preceded by a link to the other.
			string s = "<br>" + sUrlVoices + "<br>" + sbMaps + "<br><br>" + sUrlMaps + "<br>" + sbVoices ;

			if (!standalone)
				return s;
			else
				return "<html><body>" + s + "</body></html>";
		}
		// ==============================
		// Versions (MAPS)
		// ==============================
		public string VersionsRenderer(NmItemCollection nmItems, bool standalone)
		{
			// Adds one maps table per item from GetCategoryMaps, using that item's major number
			// and version. Voices are not included, and the tables are joined with no separator.
			StringBuilder sbMapsAll = new StringBuilder();

			// get versions
			NmItemCollection versions = nmItems.GetCategoryMaps();

			foreach (NmItem nmVersion in versions)
			{
				int mapMajor = nmVersion.MapMajor;
				string mapVersion = nmVersion.AttrVer;

				// get versions data
				string s = MapsRenderer(nmItems, mapMajor, mapVersion, false);
				sbMapsAll.Append(s);
			}

			string sAll = sbMapsAll.ToString();

			if (!standalone)
				return sAll;
			else
				return "<html><body>" + sAll + "</body></html>";
		}

	}
	#endregion RenderHtmlTable

	#region RenderHtmlLists
	internal class RendererHtmlLists : IExportRenderer
	{
		#region Local Functions
		/// <summary>
		/// Escapes only ampersands; for example, "A &amp; B" becomes "A &amp;amp; B".
		/// </summary>
		private string HTMLStr(string s)
		{
			return s.Replace("&","&amp;");
		}
		private string URL(string href, string linkTitle, string linkDesc)
		{
			// The title and description pass through HTMLStr; the href is inserted as given.
			return string.Format("<a href=\"{0}\">{1}</a> ({2})", href, HTMLStr(linkTitle), HTMLStr(linkDesc));
		}
		#endregion
		// ==============================
		// MAPS
		// ==============================
		public string MapsRenderer(NmItemCollection nmItems, int mapMajor, string mapVersion, bool standalone)
		{
			StringBuilder sb = new StringBuilder();
			string bullet = "";

			sb.AppendLine("<font size=\"2\" face=\"Arial, Helvetica, sans-serif\">");
			// Unlike the table renderer, the creation time goes into the heading, because there is
			// no caption.
			sb.AppendLine(string.Format("<a name=\"{0}\"><h2>NOKIA Maps Version {1} Maps: Version {2}  (Created: {3})</h2></a>", ExportUtils.MapsLabel(mapMajor, mapVersion), mapMajor, mapVersion, DateTime.Now.ToString()));
			sb.AppendLine("<ul>");

			// process continents
			foreach (NmItem nmContinent in nmItems.GetContinents(mapMajor, mapVersion))
			{
				// The "Regional Maps" sublist is opened lazily for the first country that has
				// regions, and closed after the loop only if it was opened.
				bool regionsFound = false;

				sb.AppendLine("<li><b>Continent: " + URL(nmContinent.AttrFile, nmContinent.AttrName, ExportUtils.SizeStr(nmContinent.AttrByteSize, false)) + "</b></li>");
				sb.AppendLine("<ul>");
				// process city indexes
				NmItemCollection nmCityIndexes = nmItems.GetCityIndexes(nmContinent);
				// The city index item is written only when the continent has any; the country item
				// below is written even when it is empty.
				if (nmCityIndexes.Count > 0)
				{
					sb.AppendLine("<li>City Indexes: ");
					bullet = "";
					foreach (NmItem nmCidx in nmCityIndexes)
					{
						sb.AppendLine(bullet + URL(nmCidx.AttrFile, nmCidx.AttrName, ExportUtils.SizeStr(nmCidx.AttrByteSize, false)));
						// After the first link, each further link is prefixed with " | ", giving a
						// single inline run of links.
						bullet = " | ";
					}
					sb.AppendLine("</li>");
				}
				
				// process countries
				NmItemCollection nmCountries = nmItems.GetChildren(nmContinent, false);
				sb.AppendLine("<li>Country Maps: ");
				sb.AppendLine("<br>");
				sb.AppendLine("<font size=\"1\">");
				bullet = "";
				foreach (NmItem nmCountry in nmCountries)
				{
					sb.AppendLine(bullet + URL(nmCountry.AttrFile, nmCountry.AttrName, ExportUtils.SizeStr(nmCountry.AttrByteSize, false)));
					bullet = " | ";
				}
				sb.AppendLine("</font>");
				sb.AppendLine("</li>");
				// process regions
				foreach (NmItem nmCountry in nmItems.GetChildren(nmContinent, false))
				{
                    NmItemCollection nmRegions = nmItems.GetChildren(nmCountry, false);
					if (nmRegions.Count > 0)
					{
						if (!regionsFound)
						{
							sb.AppendLine("<li>Regional Maps:");
							sb.AppendLine("<ul>");
							regionsFound = true;
						}
						sb.AppendLine(string.Format("<li>{0}", nmCountry.AttrName));
						sb.AppendLine("<br>");
						sb.AppendLine("<font size=\"1\">");
						bullet = "";
						foreach (NmItem nmRegion in nmRegions)
						{
							sb.AppendLine(bullet + URL(nmRegion.AttrFile, nmRegion.AttrName, ExportUtils.SizeStr(nmRegion.AttrByteSize, false)));
							bullet = " | ";
						}
						sb.AppendLine("</font>");
						sb.AppendLine("</li>");
					}
				}
				// close regional maps tag
				if (regionsFound)
				{
					sb.AppendLine("</ul>");
					sb.AppendLine("</li>");
				}
				// Closes the nested list opened for this continent right after its bold item.
				sb.AppendLine("</ul>");
			}
			
			sb.AppendLine("</ul>");
			sb.AppendLine("</font>");
			
			if (!standalone)
				return sb.ToString();
			else
				return "<html><body>" + sb.ToString() + "</body></html>";
		}

		// ==============================
		// VOICES
		// ==============================
		public string VoicesRenderer(NmItemCollection nmItems, int mapMajor, bool standalone)
		{
			StringBuilder sb = new StringBuilder();

			List<string> langs;
			Dictionary<string, NmItem> maleDict;
			Dictionary<string, NmItem> femaleDict;

			ExportUtils.GetVoicesDict(nmItems, mapMajor, out langs, out maleDict, out femaleDict);

			sb.AppendLine("<font size=\"2\" face=\"Arial, Helvetica, sans-serif\">");
			sb.AppendLine(string.Format("<a name=\"{0}\"><h2>NOKIA Maps Version {1} Voices (Created: {2})</h2></a>", ExportUtils.VoicesLabel( mapMajor), mapMajor, DateTime.Now.ToString()));
			sb.AppendLine("<ul>");
			
			// Writes one item per sorted language, with the male link followed by the female link.
			// A missing gender is simply omitted, with no placeholder.
			foreach (string lang in langs)
			{
				// item start
				sb.AppendLine(string.Format("<li>{0}: ", lang));
				if (maleDict.ContainsKey(lang))
				{
					// fetch an xml object
					NmItem nmVoice = maleDict[lang];
					// url (size)
					sb.AppendLine(URL(nmVoice.AttrFile, nmVoice.AttrName,  ExportUtils.SizeStr(nmVoice.AttrByteSize, false)));
				}
				if (femaleDict.ContainsKey(lang))
				{
					// fetch an xml object
					NmItem nmVoice = femaleDict[lang];
					// url (size)
					sb.AppendLine(URL(nmVoice.AttrFile, nmVoice.AttrName,  ExportUtils.SizeStr(nmVoice.AttrByteSize, false)));
				}
				// item end
				sb.AppendLine("</li>");
			}
			sb.AppendLine("</ul>");
			sb.AppendLine("</font>");
			
			if (!standalone)
				return sb.ToString();
			else
				return "<html><body>" + sb.ToString() + "</body></html>";
		}
		
		// ==============================
		// Version (MAP + VOICES)
		// ==============================
		public string VersionRenderer(NmItemCollection nmItems, int mapMajor, string mapVersion, bool standalone)
		{
			string sbMaps = MapsRenderer(nmItems, mapMajor, mapVersion, false);
			string sbVoices = VoicesRenderer(nmItems, mapMajor, false);

			// Maps come before voices here, and unlike the table version no jump links are added.
			string sVersion = sbMaps + "<br><br>" + sbVoices;

			if (!standalone)
				return sVersion;
			else
				return "<html><body>" + sVersion + "</body></html>";

		}
		// ==============================
		// Versions (MAPS)
		// ==============================
		public string VersionsRenderer(NmItemCollection nmItems, bool standalone)
		{
			StringBuilder sbAll = new StringBuilder();
			NmItemCollection versions = nmItems.GetCategoryMaps();
			// As in the table renderer, this adds one maps section per category-maps item and no
			// voices.
			foreach (NmItem nmVersion in versions)
			{
				int mapMajor = nmVersion.MapMajor;
				string mapVersion = nmVersion.AttrVer;
				string s = MapsRenderer(nmItems, mapMajor, mapVersion, false);
				sbAll.Append(s);
			}

			string sAll = sbAll.ToString();

			if (!standalone)
				return sAll;
			else
				return "<html><body>" + sAll + "</body></html>";

		}
	}
	#endregion
}

using System;
using TalteFen;

namespace FenvaDor
{
	/// <summary>
	/// Writes the catalogue items as HTML; standalone wraps the result in html and body tags.
	/// </summary>
	internal interface IExportRenderer
	{
		string MapsRenderer(NmItemCollection nmItems, int mapMajor, string mapVersion, bool standalone);
		string VoicesRenderer(NmItemCollection nmItems, int mapMajor, bool standalone);
		string VersionRenderer(NmItemCollection nmItems, int mapMajor, string mapVersion, bool standalone);
		string VersionsRenderer(NmItemCollection nmItems, bool standalone);
	}
}

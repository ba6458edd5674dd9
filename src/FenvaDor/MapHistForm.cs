/*
 * Reads the map history of the extraction folder (option MapDirUnzipped) once, in the constructor,
 * and lists its elements in a details view grouped by type: maps, city indexes, voices, messages.
 * When NmMapInfo.LoadFile returns null, only the header says no history was found and the list
 * stays empty.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TalteFen;

namespace FenvaDor
{
	/// <summary>
	/// Lists the history (FenvaDor.xml) of the folder the maps were extracted into.
	/// </summary>
	public class MapHistForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label labMap;
		private System.Windows.Forms.ListView lvHist;
		private System.Windows.Forms.ColumnHeader colDate;
		private System.Windows.Forms.ColumnHeader colType;
		private System.Windows.Forms.ColumnHeader colName;
		private System.Windows.Forms.ColumnHeader colVersion;
		private System.Windows.Forms.ColumnHeader colId;

		public MapHistForm(NokiaMapsForm owner)
		{
			InitializeComponent();
			this.Owner = owner;

			string mapDir = OptionManager.Get(OptionManager.optMapDirUnzipped);
			NmMapInfo mapInfo = NmMapInfo.LoadFile(mapDir);
			if (mapInfo == null)
			{
				labMap.Text = string.Format("No map history found in {0}", mapDir);
				return;
			}
			labMap.Text = string.Format("{0}: Nokia Maps {1}, Version {2}", mapDir, mapInfo.MapMajor, mapInfo.MapVersion);

			// Only these four types are listed; elements of any other type are not shown.
			NmMapInfoElementType[] types = new NmMapInfoElementType[] {
				NmMapInfoElementType.Map, NmMapInfoElementType.CityIndex, NmMapInfoElementType.Voice, NmMapInfoElementType.Message };
			foreach (NmMapInfoElementType type in types)
			{
				foreach (NmMapInfoElement el in mapInfo.GetElements(type))
					lvHist.Items.Add(new ListViewItem(new string[] { el.Date.ToString(), el.TypeStr, el.Name, el.Version, el.Id }));
			}
			for (int i = 0; i < lvHist.Columns.Count; i++)
				lvHist.Columns[i].Width = -2;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.labMap = new System.Windows.Forms.Label();
			this.lvHist = new System.Windows.Forms.ListView();
			this.colDate = new System.Windows.Forms.ColumnHeader();
			this.colType = new System.Windows.Forms.ColumnHeader();
			this.colName = new System.Windows.Forms.ColumnHeader();
			this.colVersion = new System.Windows.Forms.ColumnHeader();
			this.colId = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// labMap
			// 
			this.labMap.Dock = System.Windows.Forms.DockStyle.Top;
			this.labMap.Name = "labMap";
			this.labMap.Padding = new System.Windows.Forms.Padding(3);
			this.labMap.Size = new System.Drawing.Size(600, 24);
			this.labMap.TabIndex = 0;
			// 
			// lvHist
			// 
			this.lvHist.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colDate,
            this.colType,
            this.colName,
            this.colVersion,
            this.colId});
			this.lvHist.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvHist.FullRowSelect = true;
			this.lvHist.Name = "lvHist";
			this.lvHist.TabIndex = 1;
			this.lvHist.View = System.Windows.Forms.View.Details;
			this.colDate.Text = "Date";
			this.colType.Text = "Type";
			this.colName.Text = "Name";
			this.colVersion.Text = "Version";
			this.colId.Text = "ID";
			// 
			// MapHistForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(600, 350);
			this.Controls.Add(this.lvHist);
			this.Controls.Add(this.labMap);
			this.Name = "MapHistForm";
			this.ShowInTaskbar = false;
			this.Text = "Map history";
			this.ResumeLayout(false);
		}
		#endregion
	}
}

/*
 * Dialog that fetches catalogue items for Nokia Maps major 2 or 3 from the server and writes them
 * to an HTML file. "Get versions" fills both the version combo and the versions field, whose
 * indexes match. Export maps the selected index back into versions, downloads maps and/or voices
 * through NmRequest with the proxy from OptionManager, and hands the collection to the chosen
 * IExportRenderer. Errors from the server or the file write appear in a message box, and finally
 * restores the cursor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using TalteFen;

namespace FenvaDor
{
	/// <summary>
	/// Fetches maps and voices of a map major from the server and writes them as an HTML file.
	/// </summary>
	public class ExportForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label labMajor;
		private System.Windows.Forms.ComboBox cboxMajor;
		private System.Windows.Forms.Button btnVersions;
		private System.Windows.Forms.Label labVersion;
		private System.Windows.Forms.ComboBox cboxVersion;
		private System.Windows.Forms.GroupBox gbWhat;
		private System.Windows.Forms.RadioButton rbMaps;
		private System.Windows.Forms.RadioButton rbVoices;
		private System.Windows.Forms.RadioButton rbVersion;
		private System.Windows.Forms.RadioButton rbAll;
		private System.Windows.Forms.GroupBox gbRenderer;
		private System.Windows.Forms.RadioButton rbTable;
		private System.Windows.Forms.RadioButton rbLists;
		private System.Windows.Forms.Label labFile;
		private System.Windows.Forms.TextBox tbFile;
		private System.Windows.Forms.Button btnFile;
		private System.Windows.Forms.Label labStatus;
		private System.Windows.Forms.Button btnExport;
		private System.Windows.Forms.Button btnClose;
		/// <summary>
		/// Raw version strings in the same order as cboxVersion's items; the combo may show "
		/// (current)" appended, so the raw value must be read from here. Empty until versions are
		/// fetched.
		/// </summary>
		private string[] versions = new string[0];

		public ExportForm()
		{
			InitializeComponent();
			// Index 1 selects "3" as the default major.
			cboxMajor.SelectedIndex = 1;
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
			this.labMajor = new System.Windows.Forms.Label();
			this.cboxMajor = new System.Windows.Forms.ComboBox();
			this.btnVersions = new System.Windows.Forms.Button();
			this.labVersion = new System.Windows.Forms.Label();
			this.cboxVersion = new System.Windows.Forms.ComboBox();
			this.gbWhat = new System.Windows.Forms.GroupBox();
			this.rbMaps = new System.Windows.Forms.RadioButton();
			this.rbVoices = new System.Windows.Forms.RadioButton();
			this.rbVersion = new System.Windows.Forms.RadioButton();
			this.rbAll = new System.Windows.Forms.RadioButton();
			this.gbRenderer = new System.Windows.Forms.GroupBox();
			this.rbTable = new System.Windows.Forms.RadioButton();
			this.rbLists = new System.Windows.Forms.RadioButton();
			this.labFile = new System.Windows.Forms.Label();
			this.tbFile = new System.Windows.Forms.TextBox();
			this.btnFile = new System.Windows.Forms.Button();
			this.labStatus = new System.Windows.Forms.Label();
			this.btnExport = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.gbWhat.SuspendLayout();
			this.gbRenderer.SuspendLayout();
			this.SuspendLayout();
			// 
			// labMajor
			// 
			this.labMajor.AutoSize = true;
			this.labMajor.Location = new System.Drawing.Point(12, 15);
			this.labMajor.Name = "labMajor";
			this.labMajor.Text = "Nokia Maps:";
			// 
			// cboxMajor
			// 
			this.cboxMajor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboxMajor.Items.AddRange(new object[] { "2", "3" });
			this.cboxMajor.Location = new System.Drawing.Point(90, 12);
			this.cboxMajor.Name = "cboxMajor";
			this.cboxMajor.Size = new System.Drawing.Size(60, 21);
			this.cboxMajor.TabIndex = 0;
			// 
			// btnVersions
			// 
			this.btnVersions.Location = new System.Drawing.Point(160, 11);
			this.btnVersions.Name = "btnVersions";
			this.btnVersions.Size = new System.Drawing.Size(120, 23);
			this.btnVersions.TabIndex = 1;
			this.btnVersions.Text = "Get versions";
			this.btnVersions.Click += new System.EventHandler(this.btnVersions_Click);
			// 
			// labVersion
			// 
			this.labVersion.AutoSize = true;
			this.labVersion.Location = new System.Drawing.Point(12, 45);
			this.labVersion.Name = "labVersion";
			this.labVersion.Text = "Version:";
			// 
			// cboxVersion
			// 
			this.cboxVersion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboxVersion.Location = new System.Drawing.Point(90, 42);
			this.cboxVersion.Name = "cboxVersion";
			this.cboxVersion.Size = new System.Drawing.Size(190, 21);
			this.cboxVersion.TabIndex = 2;
			// 
			// gbWhat
			// 
			this.gbWhat.Controls.Add(this.rbMaps);
			this.gbWhat.Controls.Add(this.rbVoices);
			this.gbWhat.Controls.Add(this.rbVersion);
			this.gbWhat.Controls.Add(this.rbAll);
			this.gbWhat.Location = new System.Drawing.Point(12, 72);
			this.gbWhat.Name = "gbWhat";
			this.gbWhat.Size = new System.Drawing.Size(220, 115);
			this.gbWhat.TabIndex = 3;
			this.gbWhat.TabStop = false;
			this.gbWhat.Text = "Export";
			this.rbMaps.AutoSize = true;
			this.rbMaps.Checked = true;
			this.rbMaps.Location = new System.Drawing.Point(10, 20);
			this.rbMaps.Name = "rbMaps";
			this.rbMaps.Text = "Maps of the version";
			this.rbVoices.AutoSize = true;
			this.rbVoices.Location = new System.Drawing.Point(10, 42);
			this.rbVoices.Name = "rbVoices";
			this.rbVoices.Text = "Voices";
			this.rbVersion.AutoSize = true;
			this.rbVersion.Location = new System.Drawing.Point(10, 64);
			this.rbVersion.Name = "rbVersion";
			this.rbVersion.Text = "Version (maps and voices)";
			this.rbAll.AutoSize = true;
			this.rbAll.Location = new System.Drawing.Point(10, 86);
			this.rbAll.Name = "rbAll";
			this.rbAll.Text = "All versions (maps)";
			// 
			// gbRenderer
			// 
			this.gbRenderer.Controls.Add(this.rbTable);
			this.gbRenderer.Controls.Add(this.rbLists);
			this.gbRenderer.Location = new System.Drawing.Point(240, 72);
			this.gbRenderer.Name = "gbRenderer";
			this.gbRenderer.Size = new System.Drawing.Size(150, 115);
			this.gbRenderer.TabIndex = 4;
			this.gbRenderer.TabStop = false;
			this.gbRenderer.Text = "Format";
			this.rbTable.AutoSize = true;
			this.rbTable.Checked = true;
			this.rbTable.Location = new System.Drawing.Point(10, 20);
			this.rbTable.Name = "rbTable";
			this.rbTable.Text = "HTML table";
			this.rbLists.AutoSize = true;
			this.rbLists.Location = new System.Drawing.Point(10, 42);
			this.rbLists.Name = "rbLists";
			this.rbLists.Text = "HTML lists";
			// 
			// labFile
			// 
			this.labFile.AutoSize = true;
			this.labFile.Location = new System.Drawing.Point(12, 199);
			this.labFile.Name = "labFile";
			this.labFile.Text = "HTML file:";
			// 
			// tbFile
			// 
			this.tbFile.Location = new System.Drawing.Point(90, 196);
			this.tbFile.Name = "tbFile";
			this.tbFile.Size = new System.Drawing.Size(264, 20);
			this.tbFile.TabIndex = 5;
			// 
			// btnFile
			// 
			this.btnFile.Location = new System.Drawing.Point(360, 194);
			this.btnFile.Name = "btnFile";
			this.btnFile.Size = new System.Drawing.Size(30, 23);
			this.btnFile.TabIndex = 6;
			this.btnFile.Text = "...";
			this.btnFile.Click += new System.EventHandler(this.btnFile_Click);
			// 
			// labStatus
			// 
			this.labStatus.Location = new System.Drawing.Point(12, 228);
			this.labStatus.Name = "labStatus";
			this.labStatus.Size = new System.Drawing.Size(378, 20);
			// 
			// btnExport
			// 
			this.btnExport.Location = new System.Drawing.Point(234, 254);
			this.btnExport.Name = "btnExport";
			this.btnExport.Size = new System.Drawing.Size(75, 23);
			this.btnExport.TabIndex = 7;
			this.btnExport.Text = "Export";
			this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
			// 
			// btnClose
			// 
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(315, 254);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(75, 23);
			this.btnClose.TabIndex = 8;
			this.btnClose.Text = "Close";
			// 
			// ExportForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(402, 289);
			this.Controls.Add(this.labMajor);
			this.Controls.Add(this.cboxMajor);
			this.Controls.Add(this.btnVersions);
			this.Controls.Add(this.labVersion);
			this.Controls.Add(this.cboxVersion);
			this.Controls.Add(this.gbWhat);
			this.Controls.Add(this.gbRenderer);
			this.Controls.Add(this.labFile);
			this.Controls.Add(this.tbFile);
			this.Controls.Add(this.btnFile);
			this.Controls.Add(this.labStatus);
			this.Controls.Add(this.btnExport);
			this.Controls.Add(this.btnClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ExportForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Export version info";
			this.gbWhat.ResumeLayout(false);
			this.gbWhat.PerformLayout();
			this.gbRenderer.ResumeLayout(false);
			this.gbRenderer.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private int MapMajor
		{
			// The combo is drop-down only and gets an item in the constructor, so the text is "2"
			// or "3".
			get { return int.Parse(cboxMajor.Text); }
		}

		/// <summary>
		/// Lists the server's versions of the chosen major; the current one is marked and selected.
		/// </summary>
		private void btnVersions_Click(object sender, EventArgs e)
		{
			WebProxy proxy = OptionManager.GetProxy();
			try
			{
				Cursor = Cursors.WaitCursor;
				versions = NmRequest.AllVersions(MapMajor, proxy);
				string current = NmRequest.ActualVersion(MapMajor, proxy);
				cboxVersion.Items.Clear();
				foreach (string ver in versions)
					cboxVersion.Items.Add(ver.Equals(current) ? ver + " (current)" : ver);
				// If the current version is not in the list, IndexOf gives -1 and no version is
				// selected.
				cboxVersion.SelectedIndex = Array.IndexOf(versions, current);
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		private void btnFile_Click(object sender, EventArgs e)
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "HTML files (*.html)|*.html|All files (*.*)|*.*";
			dlg.FileName = tbFile.Text;
			if (dlg.ShowDialog(this) == DialogResult.OK)
				tbFile.Text = dlg.FileName;
		}

		private static void AddItems(NmItemCollection items, NmItemCollection newItems)
		{
			foreach (NmItem item in newItems)
				items.Add(item);
		}

		private void btnExport_Click(object sender, EventArgs e)
		{
			int mapMajor = MapMajor;
			// With no version selected, null is passed on as the version.
			string version = (cboxVersion.SelectedIndex < 0) ? null : versions[cboxVersion.SelectedIndex];
			IExportRenderer renderer = rbTable.Checked ? (IExportRenderer)new RendererHtmlTable() : new RendererHtmlLists();
			WebProxy proxy = OptionManager.GetProxy();
			try
			{
				Cursor = Cursors.WaitCursor;
				labStatus.Text = "Fetching from the server...";
				labStatus.Refresh();
				NmItemCollection items = new NmItemCollection();
				// For "All versions" the list is fetched again rather than read from the combo, so
				// this choice works without pressing "Get versions" first.
				string[] mapVersions = rbAll.Checked ? NmRequest.AllVersions(mapMajor, proxy) : new string[] { version };
				if (!rbVoices.Checked)
				{
					foreach (string ver in mapVersions)
						AddItems(items, NmRequest.DownloadItems(NmRequestType.GetMapsInfo, mapMajor, ver, proxy));
				}
				// Voices are fetched without a version, both for "Voices" and for "Version"; for
				// "Version" they join the maps in one collection.
				if (rbVoices.Checked || rbVersion.Checked)
					AddItems(items, NmRequest.DownloadItems(NmRequestType.GetVoicesInfo, mapMajor, null, proxy));

				string html;
				if (rbMaps.Checked)
					html = renderer.MapsRenderer(items, mapMajor, version, true);
				else if (rbVoices.Checked)
					html = renderer.VoicesRenderer(items, mapMajor, true);
				else if (rbVersion.Checked)
					html = renderer.VersionRenderer(items, mapMajor, version, true);
				else
					html = renderer.VersionsRenderer(items, true);
				File.WriteAllText(tbFile.Text, html);
				labStatus.Text = string.Format("Written: {0}", tbFile.Text);
			}
			catch (Exception exc)
			{
				labStatus.Text = "";
				MessageBox.Show(exc.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}
	}
}

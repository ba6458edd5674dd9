/*
 * Runs a WinForms window that fetches file listings from the map server into a tree, lets the user
 * queue entries into a download schedule, downloads them over HTTP with an MD5 check into a local
 * map directory, and unpacks selected local zip archives into an unpacked map directory whose
 * MapInfo data it updates. Every long operation runs on the UI thread. Progress and cancellation
 * work because the code keeps calling Application.DoEvents, mostly through CancelCheck, so a click
 * on Cancel can set cancelCurrentOperation in the middle of a loop. ActionBegin and ActionEnd
 * bracket the download and extract runs: they set inProgress, which UpdateEnabled uses to lock the
 * inputs, and they reset the cancel flag, the log and the progress area. The local lists are
 * rebuilt from the directory contents by LvMapsUpdateExistingFileList after every change on disk.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using Microsoft.Win32;

using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.BZip2;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib;

using TalteFen;


namespace FenvaDor
{
	/// <summary>
	/// Main window. The left splitter holds the server tree and the detail list of the selected
	/// entry; the right splitter holds the download schedule above the local file tabs; the
	/// progress labels and bar sit under both.
	/// </summary>
	public class NokiaMapsForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		private System.Windows.Forms.MenuStrip mainMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem btnClose;
		/// <summary>
		/// Server tree. Nodes for downloadable entries carry their NmItem in Tag, and grouping
		/// nodes such as a map root or the voices folder have no Tag. TreeNode.Name holds a key so
		/// that a later refresh can find and replace the node.
		/// </summary>
		private System.Windows.Forms.TreeView tvMaps;
		private System.Windows.Forms.GroupBox groupBox1;
		/// <summary>
		/// Local map files. This list and the other three local lists show file names from the
		/// download directory. During a refresh their row Tags briefly hold a bool "still present"
		/// mark.
		/// </summary>
		private System.Windows.Forms.ListView lvMapMaps;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox3;
		/// <summary>
		/// Download schedule. Each row's Tag is the NmItem to fetch, and btnDoDownload_Click
		/// removes a row once its file has been downloaded and verified.
		/// </summary>
		private System.Windows.Forms.ListView lvDownload;
		private System.Windows.Forms.Button btnAddDownload;
		private System.Windows.Forms.ColumnHeader colFileName;
		private System.Windows.Forms.ColumnHeader colFileSize;
		private System.Windows.Forms.ColumnHeader ColName;
		private System.Windows.Forms.ColumnHeader ColSize;
		private System.Windows.Forms.ColumnHeader ColVersion;
		private System.Windows.Forms.Button btnDoDownload;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.SplitContainer splitContainer2;
		private System.Windows.Forms.SplitContainer splitContainer3;
		private System.Windows.Forms.Button btnDelDownload;
		private System.Windows.Forms.Button btnGetDownload;
		private System.Windows.Forms.ProgressBar pgBar;
		private System.Windows.Forms.Label progressLabel;
		private System.Windows.Forms.Label progressTotal;
		private System.Windows.Forms.Button btnMapDir;
		/// <summary>
		/// Read-only; it is the only store of the current download directory and is read and
		/// written through the two CurMapDir overloads.
		/// </summary>
		private System.Windows.Forms.TextBox tbMapDir;
		private System.Windows.Forms.Label labDownloadInfo;
		private System.Windows.Forms.ToolStripMenuItem extrasToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem btnOptions;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem btnAbout;
		private System.Windows.Forms.ListView lvMapDetails;
		private System.Windows.Forms.ColumnHeader colAttribute;
		private System.Windows.Forms.ColumnHeader colValue;
		private System.Windows.Forms.Button btnClearMaps;
		private System.Windows.Forms.Button btnExtractMaps;
		private ToolStripMenuItem btnHelp;
		private Button btnCancel;
		/// <summary>
		/// Set by the Cancel button and polled through CancelCheck. It stays set after an operation
		/// ends until the next CancelReset, which lets each finally block report "canceled".
		/// </summary>
		private bool cancelCurrentOperation;
		private Button btnShowLog;
		/// <summary>
		/// Operation log window; ActionBegin clears it, so it holds only the entries of the last
		/// download or extract run.
		/// </summary>
		private Log log;
		/// <summary>
		/// True between ActionBegin and ActionEnd; UpdateEnabled disables the menu and most buttons
		/// while it is set.
		/// </summary>
		private bool inProgress;
		private ContextMenuStrip contextMenu;	// the last right-click menu, disposed when the next one is made
		private Label progressSpeed;
		private ToolStripMenuItem btnShowMapHist;
		private Panel panel2;
		private CheckBox cbNokiaMaps3;
		private RadioButton rbNokiaMaps3Current;
		private RadioButton rbNokiaMaps3All;
		private Panel panel1;
		private CheckBox cbNokiaMaps2;
		private RadioButton rbNokiaMaps2Current;
		private RadioButton rbNokiaMaps2All;
		private ToolStripMenuItem btnExportVersionInfo;
		private TabControl tcMap;
		private TabPage tcMapTabMaps;
		private TabPage tcMapTabVoices;
		private ListView lvMapVoices;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
		private Label label1;
		/// <summary>
		/// Version filter for the local lists. Its items are ComboItem objects, and it is rebuilt
		/// from the local map files by LvUpdateComboBoxVersions.
		/// </summary>
		private ComboBox cboxVersion;
		private TabPage tcMapTabAll;
		private TabPage tcMapTabCityIndexes;
		private ListView lvMapAll;
		private ColumnHeader columnHeader3;
		private ColumnHeader columnHeader4;
		private ListView lvMapCityIndexes;
		private ColumnHeader columnHeader5;
		private ColumnHeader columnHeader6;
		
		#region Zeug
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the designer container is disposed here; the context menu and the log object
			// are not released by this method.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenuStrip = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.btnClose = new System.Windows.Forms.ToolStripMenuItem();
			this.extrasToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.btnOptions = new System.Windows.Forms.ToolStripMenuItem();
			this.btnShowMapHist = new System.Windows.Forms.ToolStripMenuItem();
			this.btnExportVersionInfo = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.btnHelp = new System.Windows.Forms.ToolStripMenuItem();
			this.btnAbout = new System.Windows.Forms.ToolStripMenuItem();
			this.tvMaps = new System.Windows.Forms.TreeView();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.panel2 = new System.Windows.Forms.Panel();
			this.cbNokiaMaps3 = new System.Windows.Forms.CheckBox();
			this.rbNokiaMaps3Current = new System.Windows.Forms.RadioButton();
			this.rbNokiaMaps3All = new System.Windows.Forms.RadioButton();
			this.panel1 = new System.Windows.Forms.Panel();
			this.cbNokiaMaps2 = new System.Windows.Forms.CheckBox();
			this.rbNokiaMaps2Current = new System.Windows.Forms.RadioButton();
			this.rbNokiaMaps2All = new System.Windows.Forms.RadioButton();
			this.btnGetDownload = new System.Windows.Forms.Button();
			this.lvMapMaps = new System.Windows.Forms.ListView();
			this.colFileName = new System.Windows.Forms.ColumnHeader();
			this.colFileSize = new System.Windows.Forms.ColumnHeader();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.btnShowLog = new System.Windows.Forms.Button();
			this.btnClearMaps = new System.Windows.Forms.Button();
			this.btnExtractMaps = new System.Windows.Forms.Button();
			this.btnMapDir = new System.Windows.Forms.Button();
			this.tbMapDir = new System.Windows.Forms.TextBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.labDownloadInfo = new System.Windows.Forms.Label();
			this.lvDownload = new System.Windows.Forms.ListView();
			this.ColName = new System.Windows.Forms.ColumnHeader();
			this.ColSize = new System.Windows.Forms.ColumnHeader();
			this.ColVersion = new System.Windows.Forms.ColumnHeader();
			this.btnDoDownload = new System.Windows.Forms.Button();
			this.btnAddDownload = new System.Windows.Forms.Button();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.lvMapDetails = new System.Windows.Forms.ListView();
			this.colAttribute = new System.Windows.Forms.ColumnHeader();
			this.colValue = new System.Windows.Forms.ColumnHeader();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.splitContainer2 = new System.Windows.Forms.SplitContainer();
			this.splitContainer3 = new System.Windows.Forms.SplitContainer();
			this.btnDelDownload = new System.Windows.Forms.Button();
			this.pgBar = new System.Windows.Forms.ProgressBar();
			this.progressLabel = new System.Windows.Forms.Label();
			this.progressTotal = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.progressSpeed = new System.Windows.Forms.Label();
			this.tcMap = new System.Windows.Forms.TabControl();
			this.tcMapTabMaps = new System.Windows.Forms.TabPage();
			this.tcMapTabVoices = new System.Windows.Forms.TabPage();
			this.tcMapTabAll = new System.Windows.Forms.TabPage();
			this.lvMapVoices = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.lvMapAll = new System.Windows.Forms.ListView();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.tcMapTabCityIndexes = new System.Windows.Forms.TabPage();
			this.lvMapCityIndexes = new System.Windows.Forms.ListView();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
			this.label1 = new System.Windows.Forms.Label();
			this.cboxVersion = new System.Windows.Forms.ComboBox();
			this.mainMenuStrip.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.splitContainer2.Panel1.SuspendLayout();
			this.splitContainer2.Panel2.SuspendLayout();
			this.splitContainer2.SuspendLayout();
			this.splitContainer3.Panel1.SuspendLayout();
			this.splitContainer3.Panel2.SuspendLayout();
			this.splitContainer3.SuspendLayout();
			this.tcMap.SuspendLayout();
			this.tcMapTabMaps.SuspendLayout();
			this.tcMapTabVoices.SuspendLayout();
			this.tcMapTabAll.SuspendLayout();
			this.tcMapTabCityIndexes.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenuStrip
			// 
			this.mainMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.extrasToolStripMenuItem,
            this.helpToolStripMenuItem});
			this.mainMenuStrip.Location = new System.Drawing.Point(0, 0);
			this.mainMenuStrip.Name = "mainMenuStrip";
			this.mainMenuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.mainMenuStrip.Size = new System.Drawing.Size(792, 24);
			this.mainMenuStrip.TabIndex = 0;
			this.mainMenuStrip.Text = "mainMenuStrip";
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnClose});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
			this.fileToolStripMenuItem.Text = "File";
			// 
			// btnClose
			// 
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(92, 22);
			this.btnClose.Text = "Exit";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// extrasToolStripMenuItem
			// 
			this.extrasToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnOptions,
            this.btnShowMapHist,
            this.btnExportVersionInfo});
			this.extrasToolStripMenuItem.Name = "extrasToolStripMenuItem";
			this.extrasToolStripMenuItem.Size = new System.Drawing.Size(50, 20);
			this.extrasToolStripMenuItem.Text = "Extras";
			// 
			// btnOptions
			// 
			this.btnOptions.Name = "btnOptions";
			this.btnOptions.Size = new System.Drawing.Size(177, 22);
			this.btnOptions.Text = "Options...";
			this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
			// 
			// btnShowMapHist
			// 
			this.btnShowMapHist.Name = "btnShowMapHist";
			this.btnShowMapHist.Size = new System.Drawing.Size(177, 22);
			this.btnShowMapHist.Text = "Show map history...";
			this.btnShowMapHist.Click += new System.EventHandler(this.btnShowMapHist_Click);
			// 
			// btnExportVersionInfo
			// 
			this.btnExportVersionInfo.Name = "btnExportVersionInfo";
			this.btnExportVersionInfo.Size = new System.Drawing.Size(177, 22);
			this.btnExportVersionInfo.Text = "Export version info...";
			this.btnExportVersionInfo.Click += new System.EventHandler(this.btnExportVersionInfo_Click);
			// 
			// helpToolStripMenuItem
			// 
			this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnHelp,
            this.btnAbout});
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			this.helpToolStripMenuItem.Size = new System.Drawing.Size(40, 20);
			this.helpToolStripMenuItem.Text = "Help";
			// 
			// btnHelp
			// 
			this.btnHelp.Name = "btnHelp";
			this.btnHelp.Size = new System.Drawing.Size(115, 22);
			this.btnHelp.Text = "Help...";
			this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
			// 
			// btnAbout
			// 
			this.btnAbout.Name = "btnAbout";
			this.btnAbout.Size = new System.Drawing.Size(115, 22);
			this.btnAbout.Text = "About...";
			this.btnAbout.Click += new System.EventHandler(this.btnAbout_Click);
			// 
			// tvMaps
			// 
			this.tvMaps.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tvMaps.HideSelection = false;
			this.tvMaps.Location = new System.Drawing.Point(3, 102);
			this.tvMaps.Name = "tvMaps";
			this.tvMaps.Size = new System.Drawing.Size(322, 212);
			this.tvMaps.TabIndex = 1;
			this.tvMaps.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvMaps_AfterSelect);
			this.tvMaps.DoubleClick += new System.EventHandler(this.tvMaps_DoubleClick);
			this.tvMaps.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvMaps_MouseDown);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.panel2);
			this.groupBox1.Controls.Add(this.panel1);
			this.groupBox1.Controls.Add(this.tvMaps);
			this.groupBox1.Controls.Add(this.btnGetDownload);
			this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox1.Location = new System.Drawing.Point(0, 0);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(328, 319);
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Files on Nokia Maps Server";
			// 
			// panel2
			// 
			this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.panel2.Controls.Add(this.cbNokiaMaps3);
			this.panel2.Controls.Add(this.rbNokiaMaps3Current);
			this.panel2.Controls.Add(this.rbNokiaMaps3All);
			this.panel2.Location = new System.Drawing.Point(3, 44);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(322, 22);
			this.panel2.TabIndex = 8;
			// 
			// cbNokiaMaps3
			// 
			this.cbNokiaMaps3.AutoSize = true;
			this.cbNokiaMaps3.Checked = true;
			this.cbNokiaMaps3.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbNokiaMaps3.Location = new System.Drawing.Point(3, 3);
			this.cbNokiaMaps3.Name = "cbNokiaMaps3";
			this.cbNokiaMaps3.Size = new System.Drawing.Size(92, 17);
			this.cbNokiaMaps3.TabIndex = 6;
			this.cbNokiaMaps3.Text = "Nokia Maps 3";
			this.cbNokiaMaps3.UseVisualStyleBackColor = true;
			this.cbNokiaMaps3.CheckedChanged += new System.EventHandler(this.CbNokiaMapsCheckedChanged);
			// 
			// rbNokiaMaps3Current
			// 
			this.rbNokiaMaps3Current.AutoSize = true;
			this.rbNokiaMaps3Current.Checked = true;
			this.rbNokiaMaps3Current.Location = new System.Drawing.Point(101, 2);
			this.rbNokiaMaps3Current.Name = "rbNokiaMaps3Actual";
			this.rbNokiaMaps3Current.Size = new System.Drawing.Size(97, 17);
			this.rbNokiaMaps3Current.TabIndex = 4;
			this.rbNokiaMaps3Current.TabStop = true;
			this.rbNokiaMaps3Current.Text = "Current Version";
			this.rbNokiaMaps3Current.UseVisualStyleBackColor = true;
			// 
			// rbNokiaMaps3All
			// 
			this.rbNokiaMaps3All.AutoSize = true;
			this.rbNokiaMaps3All.Location = new System.Drawing.Point(204, 2);
			this.rbNokiaMaps3All.Name = "rbNokiaMaps3All";
			this.rbNokiaMaps3All.Size = new System.Drawing.Size(79, 17);
			this.rbNokiaMaps3All.TabIndex = 5;
			this.rbNokiaMaps3All.Text = "All Versions";
			this.rbNokiaMaps3All.UseVisualStyleBackColor = true;
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.Controls.Add(this.cbNokiaMaps2);
			this.panel1.Controls.Add(this.rbNokiaMaps2Current);
			this.panel1.Controls.Add(this.rbNokiaMaps2All);
			this.panel1.Location = new System.Drawing.Point(3, 19);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(322, 22);
			this.panel1.TabIndex = 7;
			// 
			// cbNokiaMaps2
			// 
			this.cbNokiaMaps2.AutoSize = true;
			this.cbNokiaMaps2.Location = new System.Drawing.Point(3, 3);
			this.cbNokiaMaps2.Name = "cbNokiaMaps2";
			this.cbNokiaMaps2.Size = new System.Drawing.Size(92, 17);
			this.cbNokiaMaps2.TabIndex = 6;
			this.cbNokiaMaps2.Text = "Nokia Maps 2";
			this.cbNokiaMaps2.UseVisualStyleBackColor = true;
			this.cbNokiaMaps2.CheckedChanged += new System.EventHandler(this.CbNokiaMapsCheckedChanged);
			// 
			// rbNokiaMaps2Current
			// 
			this.rbNokiaMaps2Current.AutoSize = true;
			this.rbNokiaMaps2Current.Checked = true;
			this.rbNokiaMaps2Current.Location = new System.Drawing.Point(101, 2);
			this.rbNokiaMaps2Current.Name = "rbNokiaMaps2Actual";
			this.rbNokiaMaps2Current.Size = new System.Drawing.Size(97, 17);
			this.rbNokiaMaps2Current.TabIndex = 4;
			this.rbNokiaMaps2Current.TabStop = true;
			this.rbNokiaMaps2Current.Text = "Current Version";
			this.rbNokiaMaps2Current.UseVisualStyleBackColor = true;
			// 
			// rbNokiaMaps2All
			// 
			this.rbNokiaMaps2All.AutoSize = true;
			this.rbNokiaMaps2All.Location = new System.Drawing.Point(204, 2);
			this.rbNokiaMaps2All.Name = "rbNokiaMaps2All";
			this.rbNokiaMaps2All.Size = new System.Drawing.Size(79, 17);
			this.rbNokiaMaps2All.TabIndex = 5;
			this.rbNokiaMaps2All.Text = "All Versions";
			this.rbNokiaMaps2All.UseVisualStyleBackColor = true;
			// 
			// btnGetDownload
			// 
			this.btnGetDownload.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.btnGetDownload.Location = new System.Drawing.Point(19, 72);
			this.btnGetDownload.Name = "btnGetDownload";
			this.btnGetDownload.Size = new System.Drawing.Size(288, 24);
			this.btnGetDownload.TabIndex = 3;
			this.btnGetDownload.Text = "Get Map Infos from NOKIA Server";
			this.btnGetDownload.UseVisualStyleBackColor = true;
			this.btnGetDownload.Click += new System.EventHandler(this.btnGetDownload_Click);
			// 
			// lvMapMaps
			// 
			this.lvMapMaps.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colFileName,
            this.colFileSize});
			this.lvMapMaps.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvMapMaps.HideSelection = false;
			this.lvMapMaps.Location = new System.Drawing.Point(3, 3);
			this.lvMapMaps.Name = "lvMapMaps";
			this.lvMapMaps.Size = new System.Drawing.Size(398, 141);
			this.lvMapMaps.TabIndex = 3;
			this.lvMapMaps.UseCompatibleStateImageBehavior = false;
			this.lvMapMaps.View = System.Windows.Forms.View.Details;
			this.lvMapMaps.SelectedIndexChanged += new System.EventHandler(this.lvMaps_SelectedIndexChanged);
			this.lvMapMaps.DoubleClick += new System.EventHandler(this.lvMaps_DoubleClick);
			this.lvMapMaps.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvMaps_KeyDown);
			this.lvMapMaps.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lvMaps_MouseDown);
			// 
			// colFileName
			// 
			this.colFileName.Text = "Name";
			this.colFileName.Width = 112;
			// 
			// colFileSize
			// 
			this.colFileSize.Text = "Size";
			this.colFileSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.colFileSize.Width = 83;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.cboxVersion);
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Controls.Add(this.tcMap);
			this.groupBox2.Controls.Add(this.btnShowLog);
			this.groupBox2.Controls.Add(this.btnClearMaps);
			this.groupBox2.Controls.Add(this.btnExtractMaps);
			this.groupBox2.Controls.Add(this.btnMapDir);
			this.groupBox2.Controls.Add(this.tbMapDir);
			this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox2.Location = new System.Drawing.Point(0, 0);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(418, 274);
			this.groupBox2.TabIndex = 4;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Local Nokia Maps Files";
			// 
			// btnShowLog
			// 
			this.btnShowLog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnShowLog.Location = new System.Drawing.Point(308, 247);
			this.btnShowLog.Name = "btnShowLog";
			this.btnShowLog.Size = new System.Drawing.Size(81, 23);
			this.btnShowLog.TabIndex = 11;
			this.btnShowLog.Text = "Show Log...";
			this.btnShowLog.UseVisualStyleBackColor = true;
			this.btnShowLog.Click += new System.EventHandler(this.btnShowLog_Click);
			// 
			// btnClearMaps
			// 
			this.btnClearMaps.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnClearMaps.Location = new System.Drawing.Point(156, 247);
			this.btnClearMaps.Name = "btnClearMaps";
			this.btnClearMaps.Size = new System.Drawing.Size(121, 23);
			this.btnClearMaps.TabIndex = 10;
			this.btnClearMaps.Text = "Clean map dir...";
			this.btnClearMaps.UseVisualStyleBackColor = true;
			this.btnClearMaps.Click += new System.EventHandler(this.btnClearMaps_Click);
			// 
			// btnExtractMaps
			// 
			this.btnExtractMaps.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnExtractMaps.Enabled = false;
			this.btnExtractMaps.Location = new System.Drawing.Point(6, 247);
			this.btnExtractMaps.Name = "btnExtractMaps";
			this.btnExtractMaps.Size = new System.Drawing.Size(121, 23);
			this.btnExtractMaps.TabIndex = 9;
			this.btnExtractMaps.Text = "Extract file(s)...";
			this.btnExtractMaps.UseVisualStyleBackColor = true;
			this.btnExtractMaps.Click += new System.EventHandler(this.btnExtractMaps_Click);
			// 
			// btnMapDir
			// 
			this.btnMapDir.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnMapDir.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnMapDir.Location = new System.Drawing.Point(386, 13);
			this.btnMapDir.Name = "btnMapDir";
			this.btnMapDir.Size = new System.Drawing.Size(29, 23);
			this.btnMapDir.TabIndex = 8;
			this.btnMapDir.Text = "...";
			this.btnMapDir.UseVisualStyleBackColor = true;
			this.btnMapDir.Click += new System.EventHandler(this.btnMapDir_Click);
			// 
			// tbMapDir
			// 
			this.tbMapDir.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tbMapDir.BackColor = System.Drawing.SystemColors.Window;
			this.tbMapDir.Location = new System.Drawing.Point(3, 15);
			this.tbMapDir.Name = "tbMapDir";
			this.tbMapDir.ReadOnly = true;
			this.tbMapDir.Size = new System.Drawing.Size(377, 20);
			this.tbMapDir.TabIndex = 4;
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.labDownloadInfo);
			this.groupBox3.Controls.Add(this.lvDownload);
			this.groupBox3.Controls.Add(this.btnDoDownload);
			this.groupBox3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox3.Location = new System.Drawing.Point(0, 0);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(418, 197);
			this.groupBox3.TabIndex = 5;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Download Schedule";
			// 
			// labDownloadInfo
			// 
			this.labDownloadInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.labDownloadInfo.AutoSize = true;
			this.labDownloadInfo.Location = new System.Drawing.Point(165, 175);
			this.labDownloadInfo.Name = "labDownloadInfo";
			this.labDownloadInfo.Size = new System.Drawing.Size(73, 13);
			this.labDownloadInfo.TabIndex = 8;
			this.labDownloadInfo.Text = "DownloadInfo";
			// 
			// lvDownload
			// 
			this.lvDownload.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lvDownload.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ColName,
            this.ColSize,
            this.ColVersion});
			this.lvDownload.HideSelection = false;
			this.lvDownload.Location = new System.Drawing.Point(3, 16);
			this.lvDownload.Name = "lvDownload";
			this.lvDownload.Size = new System.Drawing.Size(412, 148);
			this.lvDownload.TabIndex = 0;
			this.lvDownload.UseCompatibleStateImageBehavior = false;
			this.lvDownload.View = System.Windows.Forms.View.Details;
			this.lvDownload.SelectedIndexChanged += new System.EventHandler(this.lvDownload_SelectedIndexChanged);
			this.lvDownload.DoubleClick += new System.EventHandler(this.lvDownload_DoubleClick);
			this.lvDownload.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvDownload_KeyDown);
			// 
			// ColName
			// 
			this.ColName.Text = "Name";
			this.ColName.Width = 100;
			// 
			// ColSize
			// 
			this.ColSize.Text = "Size";
			this.ColSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.ColSize.Width = 74;
			// 
			// ColVersion
			// 
			this.ColVersion.Text = "Version";
			// 
			// btnDoDownload
			// 
			this.btnDoDownload.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnDoDownload.Location = new System.Drawing.Point(3, 170);
			this.btnDoDownload.Name = "btnDoDownload";
			this.btnDoDownload.Size = new System.Drawing.Size(124, 23);
			this.btnDoDownload.TabIndex = 7;
			this.btnDoDownload.Text = "Start Download";
			this.btnDoDownload.UseVisualStyleBackColor = true;
			this.btnDoDownload.Click += new System.EventHandler(this.btnDoDownload_Click);
			// 
			// btnAddDownload
			// 
			this.btnAddDownload.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAddDownload.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnAddDownload.Location = new System.Drawing.Point(333, 105);
			this.btnAddDownload.Name = "btnAddDownload";
			this.btnAddDownload.Size = new System.Drawing.Size(32, 23);
			this.btnAddDownload.TabIndex = 6;
			this.btnAddDownload.Text = ">>";
			this.btnAddDownload.UseVisualStyleBackColor = true;
			this.btnAddDownload.Click += new System.EventHandler(this.btnAddDownload_Click);
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.lvMapDetails);
			this.groupBox4.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox4.Location = new System.Drawing.Point(0, 0);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(328, 152);
			this.groupBox4.TabIndex = 8;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Selected File Details";
			// 
			// lvMapDetails
			// 
			this.lvMapDetails.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colAttribute,
            this.colValue});
			this.lvMapDetails.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvMapDetails.FullRowSelect = true;
			this.lvMapDetails.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lvMapDetails.Location = new System.Drawing.Point(3, 16);
			this.lvMapDetails.MultiSelect = false;
			this.lvMapDetails.Name = "lvMapDetails";
			this.lvMapDetails.Size = new System.Drawing.Size(322, 133);
			this.lvMapDetails.TabIndex = 0;
			this.lvMapDetails.UseCompatibleStateImageBehavior = false;
			this.lvMapDetails.View = System.Windows.Forms.View.Details;
			// 
			// colAttribute
			// 
			this.colAttribute.Text = "Attribute";
			// 
			// colValue
			// 
			this.colValue.Text = "Value";
			// 
			// splitContainer1
			// 
			this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.splitContainer1.Location = new System.Drawing.Point(3, 3);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.groupBox1);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.groupBox4);
			this.splitContainer1.Size = new System.Drawing.Size(328, 475);
			this.splitContainer1.SplitterDistance = 319;
			this.splitContainer1.TabIndex = 9;
			// 
			// splitContainer2
			// 
			this.splitContainer2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.splitContainer2.Location = new System.Drawing.Point(3, 3);
			this.splitContainer2.Name = "splitContainer2";
			this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splitContainer2.Panel1
			// 
			this.splitContainer2.Panel1.Controls.Add(this.groupBox3);
			// 
			// splitContainer2.Panel2
			// 
			this.splitContainer2.Panel2.Controls.Add(this.groupBox2);
			this.splitContainer2.Size = new System.Drawing.Size(418, 475);
			this.splitContainer2.SplitterDistance = 197;
			this.splitContainer2.TabIndex = 10;
			// 
			// splitContainer3
			// 
			this.splitContainer3.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.splitContainer3.Location = new System.Drawing.Point(0, 24);
			this.splitContainer3.Name = "splitContainer3";
			// 
			// splitContainer3.Panel1
			// 
			this.splitContainer3.Panel1.Controls.Add(this.btnDelDownload);
			this.splitContainer3.Panel1.Controls.Add(this.splitContainer1);
			this.splitContainer3.Panel1.Controls.Add(this.btnAddDownload);
			// 
			// splitContainer3.Panel2
			// 
			this.splitContainer3.Panel2.Controls.Add(this.splitContainer2);
			this.splitContainer3.Size = new System.Drawing.Size(792, 483);
			this.splitContainer3.SplitterDistance = 364;
			this.splitContainer3.TabIndex = 11;
			// 
			// btnDelDownload
			// 
			this.btnDelDownload.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDelDownload.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnDelDownload.Location = new System.Drawing.Point(333, 134);
			this.btnDelDownload.Name = "btnDelDownload";
			this.btnDelDownload.Size = new System.Drawing.Size(32, 23);
			this.btnDelDownload.TabIndex = 10;
			this.btnDelDownload.Text = "<<";
			this.btnDelDownload.UseVisualStyleBackColor = true;
			this.btnDelDownload.Click += new System.EventHandler(this.btnDelDownload_Click);
			// 
			// pgBar
			// 
			this.pgBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pgBar.Location = new System.Drawing.Point(6, 549);
			this.pgBar.Name = "pgBar";
			this.pgBar.Size = new System.Drawing.Size(780, 13);
			this.pgBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			this.pgBar.TabIndex = 12;
			// 
			// progressLabel
			// 
			this.progressLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.progressLabel.AutoSize = true;
			this.progressLabel.ForeColor = System.Drawing.Color.DarkGreen;
			this.progressLabel.Location = new System.Drawing.Point(67, 520);
			this.progressLabel.Name = "progressLabel";
			this.progressLabel.Size = new System.Drawing.Size(74, 13);
			this.progressLabel.TabIndex = 13;
			this.progressLabel.Text = "ProgressLabel";
			// 
			// progressTotal
			// 
			this.progressTotal.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.progressTotal.AutoSize = true;
			this.progressTotal.ForeColor = System.Drawing.Color.DarkBlue;
			this.progressTotal.Location = new System.Drawing.Point(67, 507);
			this.progressTotal.Name = "progressTotal";
			this.progressTotal.Size = new System.Drawing.Size(72, 13);
			this.progressTotal.TabIndex = 14;
			this.progressTotal.Text = "ProgressTotal";
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnCancel.ForeColor = System.Drawing.Color.Red;
			this.btnCancel.Location = new System.Drawing.Point(6, 513);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(55, 30);
			this.btnCancel.TabIndex = 15;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// progressSpeed
			// 
			this.progressSpeed.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.progressSpeed.AutoSize = true;
			this.progressSpeed.ForeColor = System.Drawing.SystemColors.ControlText;
			this.progressSpeed.Location = new System.Drawing.Point(67, 533);
			this.progressSpeed.Name = "progressSpeed";
			this.progressSpeed.Size = new System.Drawing.Size(79, 13);
			this.progressSpeed.TabIndex = 16;
			this.progressSpeed.Text = "ProgressSpeed";
			// 
			// tcMap
			// 
			this.tcMap.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tcMap.Controls.Add(this.tcMapTabMaps);
			this.tcMap.Controls.Add(this.tcMapTabCityIndexes);
			this.tcMap.Controls.Add(this.tcMapTabVoices);
			this.tcMap.Controls.Add(this.tcMapTabAll);
			this.tcMap.Location = new System.Drawing.Point(3, 68);
			this.tcMap.Name = "tcMap";
			this.tcMap.SelectedIndex = 0;
			this.tcMap.Size = new System.Drawing.Size(412, 173);
			this.tcMap.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
			this.tcMap.TabIndex = 12;
			this.tcMap.SelectedIndexChanged += new System.EventHandler(this.tcMap_SelectedIndexChanged);
			// 
			// tcMapTabMaps
			// 
			this.tcMapTabMaps.Controls.Add(this.lvMapMaps);
			this.tcMapTabMaps.Location = new System.Drawing.Point(4, 22);
			this.tcMapTabMaps.Name = "tcMapTabMaps";
			this.tcMapTabMaps.Padding = new System.Windows.Forms.Padding(3);
			this.tcMapTabMaps.Size = new System.Drawing.Size(404, 147);
			this.tcMapTabMaps.TabIndex = 0;
			this.tcMapTabMaps.Text = "Maps";
			this.tcMapTabMaps.UseVisualStyleBackColor = true;
			// 
			// tcMapTabVoices
			// 
			this.tcMapTabVoices.Controls.Add(this.lvMapVoices);
			this.tcMapTabVoices.Location = new System.Drawing.Point(4, 22);
			this.tcMapTabVoices.Name = "tcMapTabVoices";
			this.tcMapTabVoices.Padding = new System.Windows.Forms.Padding(3);
			this.tcMapTabVoices.Size = new System.Drawing.Size(404, 147);
			this.tcMapTabVoices.TabIndex = 1;
			this.tcMapTabVoices.Text = "Voices";
			this.tcMapTabVoices.UseVisualStyleBackColor = true;
			// 
			// tcMapTabAll
			// 
			this.tcMapTabAll.Controls.Add(this.lvMapAll);
			this.tcMapTabAll.Location = new System.Drawing.Point(4, 22);
			this.tcMapTabAll.Name = "tcMapTabAll";
			this.tcMapTabAll.Padding = new System.Windows.Forms.Padding(3);
			this.tcMapTabAll.Size = new System.Drawing.Size(404, 147);
			this.tcMapTabAll.TabIndex = 2;
			this.tcMapTabAll.Text = "All Files";
			this.tcMapTabAll.UseVisualStyleBackColor = true;
			// 
			// lvMapVoices
			// 
			this.lvMapVoices.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
			this.lvMapVoices.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvMapVoices.HideSelection = false;
			this.lvMapVoices.Location = new System.Drawing.Point(3, 3);
			this.lvMapVoices.Name = "lvMapVoices";
			this.lvMapVoices.Size = new System.Drawing.Size(398, 141);
			this.lvMapVoices.TabIndex = 4;
			this.lvMapVoices.UseCompatibleStateImageBehavior = false;
			this.lvMapVoices.View = System.Windows.Forms.View.Details;
			this.lvMapVoices.SelectedIndexChanged += new System.EventHandler(this.lvMaps_SelectedIndexChanged);
			this.lvMapVoices.DoubleClick += new System.EventHandler(this.lvMaps_DoubleClick);
			this.lvMapVoices.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvMaps_KeyDown);
			this.lvMapVoices.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lvMaps_MouseDown);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Name";
			this.columnHeader1.Width = 112;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Size";
			this.columnHeader2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.columnHeader2.Width = 83;
			// 
			// lvMapAll
			// 
			this.lvMapAll.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3,
            this.columnHeader4});
			this.lvMapAll.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvMapAll.HideSelection = false;
			this.lvMapAll.Location = new System.Drawing.Point(3, 3);
			this.lvMapAll.Name = "lvMapAll";
			this.lvMapAll.Size = new System.Drawing.Size(398, 141);
			this.lvMapAll.TabIndex = 4;
			this.lvMapAll.UseCompatibleStateImageBehavior = false;
			this.lvMapAll.View = System.Windows.Forms.View.Details;
			this.lvMapAll.SelectedIndexChanged += new System.EventHandler(this.lvMaps_SelectedIndexChanged);
			this.lvMapAll.DoubleClick += new System.EventHandler(this.lvMaps_DoubleClick);
			this.lvMapAll.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvMaps_KeyDown);
			this.lvMapAll.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lvMaps_MouseDown);
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Name";
			this.columnHeader3.Width = 112;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Size";
			this.columnHeader4.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.columnHeader4.Width = 83;
			// 
			// tcMapTabCityIndexes
			// 
			this.tcMapTabCityIndexes.Controls.Add(this.lvMapCityIndexes);
			this.tcMapTabCityIndexes.Location = new System.Drawing.Point(4, 22);
			this.tcMapTabCityIndexes.Name = "tcMapTabCityIndexes";
			this.tcMapTabCityIndexes.Padding = new System.Windows.Forms.Padding(3);
			this.tcMapTabCityIndexes.Size = new System.Drawing.Size(404, 147);
			this.tcMapTabCityIndexes.TabIndex = 3;
			this.tcMapTabCityIndexes.Text = "City Indexes";
			this.tcMapTabCityIndexes.UseVisualStyleBackColor = true;
			// 
			// lvMapCityIndexes
			// 
			this.lvMapCityIndexes.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader5,
            this.columnHeader6});
			this.lvMapCityIndexes.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvMapCityIndexes.HideSelection = false;
			this.lvMapCityIndexes.Location = new System.Drawing.Point(3, 3);
			this.lvMapCityIndexes.Name = "lvMapCityIndexes";
			this.lvMapCityIndexes.Size = new System.Drawing.Size(398, 141);
			this.lvMapCityIndexes.TabIndex = 4;
			this.lvMapCityIndexes.UseCompatibleStateImageBehavior = false;
			this.lvMapCityIndexes.View = System.Windows.Forms.View.Details;
			this.lvMapCityIndexes.SelectedIndexChanged += new System.EventHandler(this.lvMaps_SelectedIndexChanged);
			this.lvMapCityIndexes.DoubleClick += new System.EventHandler(this.lvMaps_DoubleClick);
			this.lvMapCityIndexes.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvMaps_KeyDown);
			this.lvMapCityIndexes.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lvMaps_MouseDown);
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = "Name";
			this.columnHeader5.Width = 112;
			// 
			// columnHeader6
			// 
			this.columnHeader6.Text = "Size";
			this.columnHeader6.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.columnHeader6.Width = 83;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(3, 44);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(70, 13);
			this.label1.TabIndex = 13;
			this.label1.Text = "Version Filter:";
			// 
			// cboxVersion
			// 
			this.cboxVersion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboxVersion.FormattingEnabled = true;
			this.cboxVersion.Location = new System.Drawing.Point(79, 41);
			this.cboxVersion.Name = "cboxVersion";
			this.cboxVersion.Size = new System.Drawing.Size(198, 21);
			this.cboxVersion.TabIndex = 14;
			this.cboxVersion.SelectedIndexChanged += new System.EventHandler(this.cboxVersion_SelectedIndexChanged);
			// 
			// NokiaMapsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(792, 566);
			this.Controls.Add(this.progressSpeed);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.progressTotal);
			this.Controls.Add(this.progressLabel);
			this.Controls.Add(this.pgBar);
			this.Controls.Add(this.splitContainer3);
			this.Controls.Add(this.mainMenuStrip);
			this.MainMenuStrip = this.mainMenuStrip;
			this.Name = "NokiaMapsForm";
			this.ShowIcon = false;
			this.Text = "FenvaDor";
			this.mainMenuStrip.ResumeLayout(false);
			this.mainMenuStrip.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.groupBox4.ResumeLayout(false);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			this.splitContainer2.Panel1.ResumeLayout(false);
			this.splitContainer2.Panel2.ResumeLayout(false);
			this.splitContainer2.ResumeLayout(false);
			this.splitContainer3.Panel1.ResumeLayout(false);
			this.splitContainer3.Panel2.ResumeLayout(false);
			this.splitContainer3.ResumeLayout(false);
			this.tcMap.ResumeLayout(false);
			this.tcMapTabMaps.ResumeLayout(false);
			this.tcMapTabVoices.ResumeLayout(false);
			this.tcMapTabAll.ResumeLayout(false);
			this.tcMapTabCityIndexes.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		#region Main

		/// <summary>
		/// Builds the controls first, because every call below reads or writes them, then restores
		/// the download directory and fills the lists.
		/// </summary>
		public NokiaMapsForm()
		{
			InitializeComponent();

			// Falls back to the Personal folder when the stored directory no longer exists. The
			// write-back afterwards means the option then always names a directory that existed at
			// start-up.
			if (Directory.Exists(OptionManager.Get(OptionManager.optMapDir)))
				this.CurMapDir(OptionManager.Get(OptionManager.optMapDir));
			else
				this.CurMapDir(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
			OptionManager.Set(OptionManager.optMapDir, this.CurMapDir());

			// Created before any method that appends to the log can run.
			log = new Log(this);

			this.ProgressClear();
			tvMaps_ClearDetails();
			// Scans the download directory, fills the version filter and the four local lists.
			LvMapsUpdateExistingFileList();
			LvDownloadUpdateDownloadInfo();

			this.Text = string.Format("FenvaDor Version {0}", Program.Version);
			// Called last so the enabled states reflect the lists that have just been filled.
			UpdateEnabled();
		}

		/// <summary>
		/// Size prints only the scaled value; SizeAndBytes also appends the exact byte count in
		/// brackets.
		/// </summary>
		enum SizeFormat { Size, SizeAndBytes };
		/// <summary>
		/// Picks the largest unit the value strictly exceeds, so exactly 1024 bytes prints "1024
		/// bytes". For example, 1536 bytes gives "2 KB" (1.5 rounded to no decimals), and 5,242,880
		/// bytes gives "5.0 MB", or "5.0 MB (5242880 bytes)" with SizeAndBytes.
		/// </summary>
		private string SizeStr(long bytes, SizeFormat format)
		{
			long GB = 1024 * 1024 * 1024;
			long MB = 1024 * 1024;
			long KB = 1024;

			if (bytes > GB)
				return (format == SizeFormat.Size) ?
					string.Format("{0:0.00} GB", (double)bytes / (double)GB) :
					string.Format("{0:0.00} GB ({1} bytes)", (double)bytes / (double)GB, bytes);
			else if (bytes > MB)
				return (format == SizeFormat.Size) ?
					string.Format("{0:0.0} MB", (double)bytes / (double)MB) :
					string.Format("{0:0.0} MB ({1} bytes)", (double)bytes / (double)MB, bytes);
			else if (bytes > KB)
				return (format == SizeFormat.Size) ?
					string.Format("{0:0} KB", (double)bytes / (double)KB) :
					string.Format("{0:0} KB ({1} bytes)", (double)bytes / (double)KB, bytes);
			else
				return string.Format("{0} bytes", bytes);
		}

		/// <summary>
		/// Turns a start time into elapsed time for the overload below; callers keep lastUpdated
		/// between calls to throttle the output.
		/// </summary>
		private string ProgressStatStr(long total, long current, DateTime started, ref DateTime lastUpdated)
		{
			return ProgressStatStr(total, current, DateTime.Now - started, ref lastUpdated);
		}
		/// <summary>
		/// Returns null when less than one second has passed since lastUpdated, so callers skip the
		/// label update; with zero elapsed time it always returns a string. Example: total 10 MB,
		/// current 2 MB, 4 s elapsed gives a speed of 512 KB/s; the remaining time is 8 MB times 2
		/// s per MB, which is 16 s, so the result is "20% (2.0 MB of 10.0 MB) Speed: 512 KB/s
		/// Remain: 00:16  ETA: …".
		/// </summary>
		private string ProgressStatStr(long total, long current, TimeSpan elapsed, ref DateTime lastUpdated)
		{
			double totalKB = total / 1024.0;
			double currentKB = current / 1024.0;
			double currentPercent = (currentKB * 100.0) / totalKB;

			double secsElapsed = elapsed.TotalSeconds;
			
			if (secsElapsed != 0 && DateTime.Now < lastUpdated.AddSeconds(1))
				return null;

			string sSpeed = "";
			double speedKBs = currentKB / secsElapsed;
			double remainSecs = (total - current) * (secsElapsed / current);
			TimeSpan tsRemain = TimeSpan.FromSeconds(remainSecs);
			DateTime tEta = DateTime.Now + tsRemain;
			// Days and hours appear only when non-zero, so 16 seconds prints "00:16" and 1 h 5 min
			// prints "01:05:00".
			string sRemain = string.Concat(new string[]{
				((tsRemain.Days > 0) ? tsRemain.Days.ToString("00") + "." : ""),
				((tsRemain.Hours > 0) ? tsRemain.Hours.ToString("00") + ":" : ""),
				tsRemain.Minutes.ToString("00"), ":", tsRemain.Seconds.ToString("00")
			});
			string sEta = tEta.ToString("dd.MM.yyyy HH:mm:ss");
			// Speed, remaining time and ETA are left out during the first two seconds.
			if (secsElapsed <= 2)
				sSpeed = "";
			else if (speedKBs < 1024)
				sSpeed = string.Format("Speed: {0:0} KB/s  Remain: {1}  ETA: {2}", speedKBs, sRemain, sEta);
			else
				sSpeed = string.Format("Speed: {0:0.0} MB/s  Remain: {1}  ETA: {2}", speedKBs / 1024.0, sRemain, sEta);

			// Written back through ref, so the caller's variable carries the throttle state into
			// the next call.
			lastUpdated = DateTime.Now;
			return string.Format("{0:0}% ({1} of {2}) {3}", currentPercent, SizeStr(current, SizeFormat.Size), SizeStr(total, SizeFormat.Size), sSpeed);
		}

		/// <summary>
		/// Average speed over the whole elapsed time, used for log lines. For example, 3 MB in 4 s
		/// gives "3.0 MB, Speed: 768 KB/s". Runs shorter than 2 s, and a zero duration (which gives
		/// an infinite speed), print "Speed: *".
		/// </summary>
		private string FinalStatStr(long totalBytes, TimeSpan elapsed)
		{
			double totalKB = totalBytes / 1024.0;
			double secsElapsed = elapsed.TotalSeconds;
			double speedKBs = (totalKB / secsElapsed);
			string avgSpeed;
			if (secsElapsed < 2 || Double.IsInfinity(speedKBs))
				avgSpeed = "Speed: *";
			else if (speedKBs < 1024)
				avgSpeed = string.Format("Speed: {0:0} KB/s", speedKBs);
			else
				avgSpeed = string.Format("Speed: {0:0.0} MB/s", speedKBs / 1024.0);

			return string.Format("{0}, {1}", SizeStr(totalBytes, SizeFormat.Size), avgSpeed);
		}

		/// <summary>
		/// Applied to every column of the list, so it has to be called again after rows are added.
		/// </summary>
		private void ResizeLvColumns(ListView lv)
		{
			for (int i = 0; i < lv.Columns.Count; i++)
				lv.Columns[i].Width = -2; // autosize to content size
		}

		#endregion
		#region Misc Stuff

		string CurMapDir()
		{
			return tbMapDir.Text;
		}

		/// <summary>
		/// Moves the caret to the end so a long path shows its last folder in the narrow box.
		/// </summary>
		void CurMapDir(string newMapDir)
		{
			tbMapDir.Text = newMapDir;
			tbMapDir.SelectionStart = tbMapDir.Text.Length;
		}

		/// <summary>
		/// Clears a cancel left over from an earlier operation. Giving the Cancel and Show Log
		/// buttons an explicit arrow cursor keeps them looking clickable while the form shows the
		/// wait cursor.
		/// </summary>
		void CancelReset()
		{
			cancelCurrentOperation = false;
			btnCancel.Focus();
			btnCancel.Cursor = Cursors.Default;
			btnShowLog.Cursor = Cursors.Default;
		}

		// This is important for the heavy HDD I/O functions so they can be canceled
		bool CancelCheck()
		{
			// Pumps pending window messages so the Cancel click handler can run during a long
			// loop; this also lets other handlers run in between, which is why inProgress locks
			// most inputs.
			Application.DoEvents();
			return cancelCurrentOperation;
		}


		/// <summary>
		/// Decides whether an existing file is replaced by an archive entry. Never always keeps it;
		/// every mode except Always keeps a file whose creation time and size both match. Date*
		/// modes: the Younger pair keeps a file that is newer than the entry, the Older pair one
		/// that is older, and on equal dates Smaller keeps a bigger file while Bigger keeps a
		/// smaller one. Size* modes: SizeSmaller keeps a bigger file, SizeBigger a smaller one, and
		/// on equal sizes the Younger pair keeps an older file and the Older pair a newer one. Any
		/// mode not tested here overwrites.
		/// </summary>
		bool DoOverwrite(DateTime existDateTime, long existSize, DateTime newDateTime, long newSize, UnzipForm.OverwriteSpec overMode)
		{
			if (overMode == UnzipForm.OverwriteSpec.Never || 
				(overMode != UnzipForm.OverwriteSpec.Always && existDateTime == newDateTime && existSize == newSize))
				return false;

			if (overMode == UnzipForm.OverwriteSpec.DateYoungerSmaller || overMode == UnzipForm.OverwriteSpec.DateOlderSmaller)
			//if date should be more than size also, newer or older is important
			{
				// Example: an existing file from May against an entry from April in
				// DateYoungerSmaller mode is kept.
				if (overMode == UnzipForm.OverwriteSpec.DateYoungerSmaller && existDateTime > newDateTime)
					return false;
				if (overMode == UnzipForm.OverwriteSpec.DateOlderSmaller && existDateTime < newDateTime)
					return false;
				if (existDateTime == newDateTime && existSize > newSize)
					return false;
			}
			else if (overMode == UnzipForm.OverwriteSpec.DateYoungerBigger || overMode == UnzipForm.OverwriteSpec.DateOlderBigger)
			//if date should be less than size also, newer or older is important
			{
				if (overMode == UnzipForm.OverwriteSpec.DateYoungerBigger && existDateTime > newDateTime)
					return false;
				if (overMode == UnzipForm.OverwriteSpec.DateOlderBigger && existDateTime < newDateTime)
					return false;
				if (existDateTime == newDateTime && existSize < newSize)
					return false;
			}
			else if (overMode == UnzipForm.OverwriteSpec.SizeSmallerYounger || overMode == UnzipForm.OverwriteSpec.SizeBiggerYounger)
			//if size should be more than date also, smaller or bigger is important
			{
				if (overMode == UnzipForm.OverwriteSpec.SizeSmallerYounger && existSize > newSize)
					return false;
				if (overMode == UnzipForm.OverwriteSpec.SizeBiggerYounger && existSize < newSize)
					return false;
				if (existSize == newSize && existDateTime < newDateTime)
					return false;
			}
			else if (overMode == UnzipForm.OverwriteSpec.SizeSmallerOlder || overMode == UnzipForm.OverwriteSpec.SizeBiggerOlder)
			//if size should be less than date also, smaller or bigger is important
			{
				if (overMode == UnzipForm.OverwriteSpec.SizeSmallerOlder && existSize > newSize)
					return false;
				if (overMode == UnzipForm.OverwriteSpec.SizeBiggerOlder && existSize < newSize)
					return false;
				if (existSize == newSize && existDateTime > newDateTime)
					return false;
			}

			return true;
		}


		/// <summary>
		/// Builds the log text that explains how an existing file compares with an archive entry.
		/// UnpackZIP calls it before deleting or writing, so it describes the state before
		/// extraction. It uses creation time, like the overwrite check.
		/// </summary>
		string ReasonStr(string fileName, ZipEntry zEntry)
		{
			FileInfo fInfo = new FileInfo(fileName);
			if (!fInfo.Exists)
				return string.Format("{0}  because file doesn't exist", zEntry.Name);
		
			long fSize = fInfo.Length;
			DateTime fTime = fInfo.CreationTime;
		
			if (fSize == zEntry.Size && fTime == zEntry.DateTime)
				return string.Format("{0}  because files are identical", zEntry.Name);
			else if (fSize == zEntry.Size && fTime < zEntry.DateTime)
				return string.Format("{0}  because same size but existing file is older: {1} < {2}", 
					zEntry.Name, fTime.ToString(), zEntry.DateTime.ToString());
			else if (fSize == zEntry.Size && fTime > zEntry.DateTime)
				return string.Format("{0}  because same size but existing file is newer: {1} > {2}", 
					zEntry.Name, fTime.ToString(), zEntry.DateTime.ToString());
			else if (fSize < zEntry.Size && fTime < zEntry.DateTime)
				return string.Format("{0}  because existing size is smaller {1} < {2} and file is older: {3} < {4}", 
					zEntry.Name, fSize, zEntry.Size, fTime.ToString(), zEntry.DateTime.ToString());
			else if (fSize < zEntry.Size && fTime > zEntry.DateTime)
				return string.Format("{0}  because existing size is smaller {1} < {2} and file is newer: {3} > {4}", 
					zEntry.Name, fSize, zEntry.Size, fTime.ToString(), zEntry.DateTime.ToString());
			else if (fSize > zEntry.Size && fTime < zEntry.DateTime)
				return string.Format("{0}  because existing size is bigger {1} > {2} and file is older: {3} < {4}", 
					zEntry.Name, fSize, zEntry.Size, fTime.ToString(), zEntry.DateTime.ToString());
			else if (fSize > zEntry.Size && fTime > zEntry.DateTime)
				return string.Format("{0}  because existing size is bigger {1} > {2} and file is newer: {3} > {4}", 
					zEntry.Name, fSize, zEntry.Size, fTime.ToString(), zEntry.DateTime.ToString());
			else if (fSize < zEntry.Size && fTime == zEntry.DateTime)
				return string.Format("{0}  because same date but existing file is smaller: {1} < {2}", 
					zEntry.Name, fSize, zEntry.Size);
			else if (fSize > zEntry.Size && fTime == zEntry.DateTime)
				return string.Format("{0}  because same date but existing file is bigger: {1} > {2}", 
					zEntry.Name, fSize, zEntry.Size);
			else
				return string.Format("{0}  because impossible!! Cannot happen!!", zEntry.Name);
		}

		/// <summary>
		/// Compares normalised absolute paths. The trailing separator stops a base of "C:\maps"
		/// from accepting "C:\maps2\x". With that base, an entry named "..\x.txt" resolves to
		/// "C:\x.txt" and is rejected. The comparison ignores case, and the base folder itself does
		/// not count as inside.
		/// </summary>
		private static bool IsInsideDir(string baseDir, string path)
		{
			string fullBase = Path.GetFullPath(baseDir);
			if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
				fullBase += Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Reads the whole archive once just to count file entries and add up their declared sizes;
		/// directory entries count for neither. On cancel it returns the totals reached so far.
		/// </summary>
		void ZipEntries(string filename, out int totalFiles, out long totalBytes)
		{
			totalFiles = 0;
			totalBytes = 0;

			using (FileStream fs = System.IO.File.Open(filename, System.IO.FileMode.Open))
			using (ZipInputStream zipstream = new ZipInputStream(fs))
			{
				ZipEntry theEntry;
				while ((theEntry = zipstream.GetNextEntry()) != null)
				{
					if (theEntry.IsFile)
					{
						totalFiles++;
						totalBytes += theEntry.Size;
						if (CancelCheck()) return;
					}
				}
			}
		}


		#endregion
		#region Progress Functions

		/// <summary>
		/// Resets the three labels and sets the bar back to a 0 to 100 range at zero.
		/// </summary>
		void ProgressClear()
		{
			ProgressTotal("");
			ProgressLabel("");
			ProgressSpeed("");
			pgBar.Minimum = 0;
			pgBar.Maximum = 100;
			pgBar.Value = 0;
			Application.DoEvents();
		}
		
		void ProgressTotal(string fmt, params object[] args)
		{
			ProgressTotal(string.Format(fmt, args));
		}
		/// <summary>
		/// Update repaints the label at once, and DoEvents then processes other pending messages;
		/// the same pattern is used for the other two labels.
		/// </summary>
		void ProgressTotal(string msg)
		{
			progressTotal.Text = msg;
			progressTotal.Update();
			Application.DoEvents();
		}

		void ProgressLabel(string fmt, params object[] args)
		{
			ProgressLabel(string.Format(fmt, args));
		}
		void ProgressLabel(string msg)
		{
			progressLabel.Text = msg;
			progressLabel.Update();
			Application.DoEvents();
		}

		void ProgressSpeed(string fmt, params object[] args)
		{
			ProgressSpeed(string.Format(fmt, args));
		}
		void ProgressSpeed(string msg)
		{
			progressSpeed.Text = msg;
			progressSpeed.Update();
			Application.DoEvents();
		}

		#endregion
		#region File Functions

		/// <summary>
		/// Clears a read-only flag first, because File.Delete refuses read-only files; this sets
		/// the attributes to Normal and so drops all other attributes too. It returns true when the
		/// file did not exist and false on any exception.
		/// </summary>
		bool DeleteFile(string filePath)
		{
			try
			{
				if (File.Exists(filePath))
				{
					if ((File.GetAttributes(filePath) & FileAttributes.ReadOnly)
						== FileAttributes.ReadOnly)
						File.SetAttributes(filePath, FileAttributes.Normal);
					File.Delete(filePath);
				}
			} //end try
			catch
			{
				return false; //ignore invalid params or other possible errors
			}
			return true;
		}

		/// <summary>
		/// For a map item, splits its comma-separated CityIndex attribute and, for each trimmed id,
		/// takes the first CityIndex_*.zip in the top level of the directory that has the same
		/// major number, version and item id. It returns an empty array when the item is null, not
		/// a map, or has no CityIndex value, and null when any listed id has no matching file.
		/// Example: "12, 40" with only the file for 12 present finds one file for two ids, so the
		/// result is null.
		/// </summary>
		NmItem[] FindCityIndexFiles(string directory, NmItem nmItem)
		{
			List<NmItem> list = new List<NmItem>();
			string[] cityIndexes = null;

			if (nmItem != null && nmItem.IsMap)
			{
				string ciAttr = nmItem.Attributes["CityIndex"];
				if (!String.IsNullOrEmpty(ciAttr))
				{
					string[] cityIndexFiles = Directory.GetFiles(directory, "CityIndex_*.zip", SearchOption.TopDirectoryOnly);

					cityIndexes = ciAttr.Split(new char[] { ',' });

					foreach (string ic in cityIndexes)
					{
						foreach (string ci in cityIndexFiles)
						{
							NmItem item = NmItem.ForFile(ci);
							if (item != null && item.MapMajor == nmItem.MapMajor && item.AttrVer.Equals(nmItem.AttrVer) && item.AttrItemId.Equals(ic.Trim()))
							{
								list.Add(item);
								break;
							}
						}
					}
				}
			}

			// A null result tells ExtractMaps that at least one required city index is missing
			// locally.
			return (cityIndexes != null && cityIndexes.Length != list.Count) ? null : list.ToArray();
		}


		/// <summary>
		/// Downloads the item's file and returns the lowercase hex MD5 of the received bytes. It
		/// returns null when the item is null or lacks a file or a positive size, or when the
		/// finished file cannot be moved into place. It returns "" when the run is canceled or
		/// throws. btnDoDownload_Click uses the difference between "" and null to decide whether
		/// the local copy is deleted.
		/// </summary>
		string HttpDownload(NmItem nmItem, string dstFilePath)
		{
			if (nmItem == null)
				return null;

			long byteSize = nmItem.AttrByteSize;
			if (String.IsNullOrEmpty(nmItem.AttrFile) || byteSize <= 0)
				return null;
			
			byte[] buf = new byte[8192];
			MD5CryptoServiceProvider md5Gen = new MD5CryptoServiceProvider();
			WebClient wClient = new WebClient();
			pgBar.Minimum = 0;
			// The bar maximum is capped at int.MaxValue; for larger files the bar stops moving
			// once that many bytes have arrived.
			pgBar.Maximum = (int)Math.Min(byteSize, int.MaxValue);
			pgBar.Value = 0;

			WebProxy proxy = OptionManager.GetProxy();
			if (proxy != null)
				wClient.Proxy = proxy;

			ProgressLabel("Downloading:  {0}...", Path.GetFileName(dstFilePath));
			if (CancelCheck()) return "";
			// Data goes into a side file, so an existing copy at dstFilePath survives a cancel or
			// a network error.
			string partFilePath = dstFilePath + ".part";
			// Removes a partial file left by an earlier interrupted run before writing a new one.
			DeleteFile(partFilePath);
			try
			{
				using (BinaryReader reader = new BinaryReader(wClient.OpenRead(nmItem.AttrFile)))
				using (BinaryWriter writer = new BinaryWriter(System.IO.File.Create(partFilePath, 8192, FileOptions.None)))
				{
					long totalWrote = 0;
					int wrote = 0;
					DateTime dtStarted = DateTime.Now;
					DateTime dtLastShown = dtStarted;
					while ((wrote = reader.Read(buf, 0, buf.Length)) > 0)
					{
						// Hashes exactly the bytes that are written, block by block, so no second
						// read of the file is needed.
						md5Gen.TransformBlock(buf, 0, wrote, buf, 0);
						writer.Write(buf, 0, wrote);
						totalWrote += wrote;
						if (totalWrote <= pgBar.Maximum)
							pgBar.Value = (int)totalWrote;
						string statStr;
						if ((statStr = ProgressStatStr(byteSize, totalWrote, dtStarted, ref dtLastShown)) != null)
							ProgressSpeed(statStr);
						// Breaking out here closes both streams through the using blocks before
						// the partial file is deleted below.
						if (CancelCheck()) break;
					}
				}

				if (CancelCheck()) { DeleteFile(partFilePath); return ""; }
				// Finalising with zero extra bytes completes the digest; md5Gen.Hash is only valid
				// after this call.
				md5Gen.TransformFinalBlock(buf, 0, 0);
				// BitConverter gives pairs such as "9E-10-…", so removing the dashes and lowering
				// the case yields the 32-character form that is compared with AttrMD5.
				string hashStr = BitConverter.ToString(md5Gen.Hash).Replace("-", "").ToLower();

				// The old file is deleted first because File.Move fails when the target exists.
				try { DeleteFile(dstFilePath); File.Move(partFilePath, dstFilePath); }
				catch { DeleteFile(partFilePath); return null; }
				return hashStr;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return "";
			}
			finally
			{
				// Runs on every path; after a successful move the side file is already gone, so
				// this only removes leftovers.
				DeleteFile(partFilePath);
				ProgressLabel("");
				ProgressSpeed("");
				pgBar.Value = 0;
			}
		}

		/// <summary>
		/// Deletes a tree depth-first: subfolders, then files one by one with a progress step each,
		/// then the folder itself unless keepTopDir is set (its subfolders go in every case). It
		/// returns true when the folder does not exist and false on cancel. The bar's Maximum must
		/// already include these files, which ClearDestDir counts beforehand.
		/// </summary>
		bool DeleteDirRecursive(string dirName, bool keepTopDir)
		{
			if (!Directory.Exists(dirName))
				return true;

			DirectoryInfo dirInfo = new DirectoryInfo(dirName);
			foreach (DirectoryInfo subDir in dirInfo.GetDirectories())
			{
				if (!DeleteDirRecursive(subDir.FullName, false))
					return false;
				if (CancelCheck()) return false;
			}

			dirInfo.Refresh();
			foreach (FileInfo file in dirInfo.GetFiles())
			{
				DeleteFile(file.FullName);
				pgBar.Value++;
				if (CancelCheck()) return false;
			}
			// Directory.Delete without recursion needs an empty folder; a file that DeleteFile
			// could not remove makes this call throw.
			if (!keepTopDir)
				Directory.Delete(dirName);
			return true;
		}


		#endregion
		#region Main Operation Functions

		/// <summary>
		/// Empties the cache of an unpacked map directory: the files in the two-level diskcache
		/// hash folders, everything under diskcache\ClientIndex, diskcache\voices and MapLoader,
		/// then the MapInfo file. A first pass only counts files so the bar can run from 0 to that
		/// count; the second pass deletes them. The ClientIndex, voices and MapLoader folders
		/// themselves are kept.
		/// </summary>
		void ClearDestDir(string dirName)
		{
			// All 22 names are tried on both levels, so up to 484 folder pairs are checked; after
			// the trim below this drops to 256.
			string[] hashDirs = new string[]{ "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "a", "b", "c", "d", "e", "f",
						"A", "B", "C", "D", "E", "F" };

			string[] utilDirs = new string[]{ "ClientIndex", "voices" };
			int totalFiles = 0;

			// Needed here as well, because the Clean button calls this method without ActionBegin.
			CancelReset();

			try
			{
				this.Cursor = Cursors.WaitCursor;
				string diskCacheDir = Path.Combine(dirName, "diskcache");
				string mapLoaderDir = Path.Combine(dirName, "MapLoader");
				// where the file system ignores case, "A" to "F" are the folders "a" to "f"
				if (Directory.Exists(diskCacheDir.ToUpperInvariant()) && Directory.Exists(diskCacheDir.ToLowerInvariant()))
					Array.Resize(ref hashDirs, 16);

				//count all files
				foreach (string subDir1 in hashDirs)
				{
					foreach (string subDir2 in hashDirs)
					{
						string hashDir = Path.Combine(Path.Combine(diskCacheDir, subDir1), subDir2);
						if (Directory.Exists(hashDir))
							totalFiles += Directory.GetFiles(hashDir).Length;
						// Returning here still runs the finally block, which reports the cancel.
						if (CancelCheck()) return;
					}
				}
				foreach (string subDir in utilDirs)
				{
					string utilDir = Path.Combine(diskCacheDir, subDir);
					if (Directory.Exists(utilDir))
					{
						string[] files = Directory.GetFiles(utilDir, "*", SearchOption.AllDirectories);
						totalFiles += files.Length;
						if (CancelCheck()) return;
					}
				}
				if (Directory.Exists(mapLoaderDir))
				{
					string[] files = Directory.GetFiles(mapLoaderDir, "*", SearchOption.AllDirectories);
					totalFiles += files.Length;
					if (CancelCheck()) return;
				}

				// Sets the bar's range to the counted total, which DeleteDirRecursive relies on
				// when it advances the bar.
				pgBar.Minimum = 0;
				pgBar.Maximum = totalFiles;
				pgBar.Value = 0;
				log.AppendLine("Deleting {0} files...", totalFiles);
				ProgressTotal("Deleting {0} files...", totalFiles);

				Application.DoEvents();

				foreach (string subDir1 in hashDirs)
				{
					foreach (string subDir2 in hashDirs)
					{
						string hashDir = Path.Combine(Path.Combine(diskCacheDir, subDir1), subDir2);
						if (Directory.Exists(hashDir))
						{
							foreach (string fPath in Directory.GetFiles(hashDir))
							{
								DeleteFile(fPath);
								pgBar.Value++;
								if (CancelCheck()) return;
							}
						}

					}
				}
				foreach (string subDir in utilDirs)
				{
					// False means the operation was canceled or a subfolder could not be removed;
					// the rest is then left untouched.
					if (!DeleteDirRecursive(Path.Combine(diskCacheDir, subDir), true))
						return;
				}
				if (!DeleteDirRecursive(mapLoaderDir, true))
					return;

				// Reset the "MapInfo.xml in the NMD directory
				NmMapInfo.DeleteFile(dirName);

			}
			finally
			{
				// The cancel flag is still set after a cancel, so the status text tells the two
				// outcomes apart.
				ProgressClear();
				ProgressTotal(CancelCheck() ? "Cleaning map dir canceled!" : "Cleaning map dir successfully terminated!");
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Totals that UnpackZIP returns. A canceled call returns all zeros, because its early
		/// returns pass back the freshly made value.
		/// </summary>
		struct Statist
		{
			public long bytesTotal;
			public long filesTotal;
			public TimeSpan dtElapsed;
		}
		/// <summary>
		/// Extracts one archive into dstDirPath and appends to the log. It reads the archive up to
		/// three times: once to count the entries, once to collect top-level folders when
		/// delDirBefore is set, and once to extract. For each file entry it chooses create,
		/// overwrite or skip through DoOverwrite. New data goes straight to the final name, and a
		/// file cut short by a cancel is deleted. Entries whose path would leave dstDirPath are
		/// logged and skipped.
		/// </summary>
		Statist UnpackZIP(string zipFilePath, string dstDirPath, UnzipForm.OverwriteSpec overMode, int curFile, int totalFiles, DateTime dateTimeStarted, bool delDirBefore)
		{
			Statist statist = new Statist();
			statist.bytesTotal = 0;
			statist.filesTotal = 0;
			statist.dtElapsed = TimeSpan.Zero;

			if (!Directory.Exists(dstDirPath))
				Directory.CreateDirectory(dstDirPath);

			ProgressTotal("Calculating statistics for " + zipFilePath + "...");
			Application.DoEvents();

			int totalFilesInZip;
			long totalBytesInZip;
			ZipEntries(zipFilePath, out totalFilesInZip, out totalBytesInZip);
			// Chooses the unit of the progress bar so its int Maximum fits: 1 KB normally, 1 MB
			// when the archive exceeds int.MaxValue bytes. Example: a 3 GB archive, 3,221,225,472
			// bytes, uses 1 MB units and a Maximum of 3072.
			int MB = (totalBytesInZip > Int32.MaxValue) ? (1024 * 1024) : 1024;

			long bytesWrote = 0;
			long bytesIgnored = 0;
			long bytesTotal = 0;

			int filesCreated = 0;
			int filesOverwritten = 0;
			int filesSkipped = 0;
			int fileNum = 0;
		
			// A cancel during counting returns before any file is touched and before the summary
			// block.
			if (CancelCheck()) return statist;
			pgBar.Minimum = 0;
			pgBar.Maximum = (int)(totalBytesInZip / MB);
			pgBar.Value = 0;

			log.AppendLine("Extracting file {0} to {1} ({2}, {3} files)...", Path.GetFileName(zipFilePath), dstDirPath, SizeStr(totalBytesInZip, SizeFormat.Size), totalFilesInZip);
			ProgressTotal("Extracting file {0} of {1}) {2} ({3}, {4} files)...", curFile, totalFiles, Path.GetFileName(zipFilePath), SizeStr(totalBytesInZip, SizeFormat.Size), totalFilesInZip);
			Application.DoEvents();

			// Elapsed time for speed and ETA is measured from the start time the caller passes in,
			// not from the start of this archive.
			DateTime lastShown = dateTimeStarted;

			try
			{
				// Collects the first path component of every entry and deletes that folder under
				// dstDirPath before extracting, so nothing from an earlier extract stays in it.
				// Example: entries "de/a.bin" and "de/x/b.bin" give the single folder "de"; an
				// entry at the archive root has no folder and adds nothing.
				if (delDirBefore)
				{
					List<string> dirNames = new List<string>();
					using (FileStream fs = File.Open(zipFilePath, FileMode.Open))
					using (ZipInputStream zipstream = new ZipInputStream(fs))
					{
						ZipEntry theEntry;
						while ((theEntry = zipstream.GetNextEntry()) != null)
						{
							string dir = null;
							if (theEntry.IsDirectory)
								dir = theEntry.Name.Replace('/', Path.DirectorySeparatorChar);
							else if (theEntry.IsFile)
								dir = Path.GetDirectoryName(theEntry.Name.Replace('/', Path.DirectorySeparatorChar));
							if (dir != null)
							{
								string[] parts = dir.Split(new char[] { Path.DirectorySeparatorChar });
								string subdir = (parts.Length > 0) ? parts[0] : null;
								if (!string.IsNullOrEmpty(subdir) && !dirNames.Contains(subdir))
									dirNames.Add(subdir);
							}
						}
					}
					foreach (string dir in dirNames)
					{
						string delDir = Path.Combine(dstDirPath, dir);
						// The same containment test as for extraction, so a first component such
						// as ".." never leads to deleting outside the target.
						if (!IsInsideDir(dstDirPath, delDir))
						{
							log.AppendLine("Skip: {0} is outside of {1}", dir, dstDirPath);
							continue;
						}
						if (Directory.Exists(delDir))
						{
							Directory.Delete(delDir, true);
							log.AppendLine("DeleteBefore: {0}", delDir);
						}
					}
				}
				using (FileStream fs = File.Open(zipFilePath, FileMode.Open))
				using (ZipInputStream zipstream = new ZipInputStream(fs))
				{
					ZipEntry theEntry;
					while ((theEntry = zipstream.GetNextEntry()) != null)
					{
						if (theEntry.IsDirectory)
						{
							// Directory entry names end in '/', which becomes a trailing separator
							// here and still passes IsInsideDir.
							string dirName = Path.Combine(dstDirPath, theEntry.Name.Replace('/', Path.DirectorySeparatorChar));
							if (!IsInsideDir(dstDirPath, dirName))
							{
								log.AppendLine("Skip: {0} is outside of {1}", theEntry.Name, dstDirPath);
								continue;
							}
							if (!Directory.Exists(dirName))
								Directory.CreateDirectory(dirName);
						}
						else if (theEntry.IsFile)
						{
							string fileName = Path.Combine(dstDirPath, theEntry.Name.Replace('/', Path.DirectorySeparatorChar));
							if (!IsInsideDir(dstDirPath, fileName))
							{
								log.AppendLine("Skip: {0} is outside of {1}", theEntry.Name, dstDirPath);
								continue;
							}

							// Parent folders are created even when the archive has no directory
							// entries for them.
							string dirName = Path.GetDirectoryName(fileName);
							if (!Directory.Exists(dirName))
								Directory.CreateDirectory(dirName);

							// Built before the existing file is deleted, so the log line describes
							// the comparison that led to the decision.
							string reasonStr = ReasonStr(fileName, theEntry);
							bool doCreate = true;
							bool doDelete = false;

							if (File.Exists(fileName))
							{
								// Uses creation time, which this method itself sets to the entry
								// time, so extracting the same archive again finds identical files
								// and skips them.
								if (DoOverwrite(System.IO.File.GetCreationTime(fileName), (new FileInfo(fileName)).Length, theEntry.DateTime, theEntry.Size, overMode))
								{
									DeleteFile(fileName);
									doDelete = true;
								}
								else
									doCreate = false;
							}
							if (CancelCheck()) return statist;
							// doDelete only becomes true while doCreate stays true, so this branch
							// is taken exactly when doCreate is true.
							if (doCreate || doDelete)
							{
								ProgressLabel("File {0} of {1}) {2}: {3} ({4})", fileNum, totalFilesInZip, doDelete ? "Overwrite" : "Create", theEntry.Name, SizeStr(theEntry.Size, SizeFormat.Size));
								Application.DoEvents();
								DateTime dtBegin = DateTime.Now;
								long totalSizeForEntry = 0;

								int size = 65536;
								byte[] data = new byte[65536];
								using (System.IO.FileStream streamWriter = File.Create(fileName, data.Length))
								{
									// Read returns 0 at the end of the current entry's data, not
									// at the end of the archive.
									while ((size = zipstream.Read(data, 0, data.Length)) > 0)
									{
										streamWriter.Write(data, 0, size);
										bytesWrote += size;
										totalSizeForEntry += size;
										string statStr;
										if ((statStr = ProgressStatStr(totalBytesInZip, bytesWrote, dateTimeStarted, ref lastShown)) != null)
											ProgressSpeed(statStr);
										if (CancelCheck()) break;
									}
								}

								// Removes the file that the cancel cut short, so no truncated file
								// remains under its real name.
								if (CancelCheck()) { DeleteFile(fileName); return statist; }
								try
								{
									// Both timestamps are set to the entry time; a failure here is
									// ignored and the extracted file is kept.
									File.SetLastWriteTime(fileName, theEntry.DateTime);
									File.SetCreationTime(fileName, theEntry.DateTime);
								}
								catch {}
								if (doDelete)
								{
									log.AppendLine("Overwrite: {0}, {1}", reasonStr, FinalStatStr(totalSizeForEntry, DateTime.Now - dtBegin));
									filesOverwritten++;
								}
								else
								{
									log.AppendLine("Create: {0}, {1}", reasonStr, FinalStatStr(totalSizeForEntry, DateTime.Now - dtBegin));
									filesCreated++;
								}
							}
							else
							{
								log.AppendLine("Skip: {0}", reasonStr);
								ProgressLabel("File {0} of {1}) Skip: {2} ({3})", fileNum, totalFilesInZip, theEntry.Name, SizeStr(theEntry.Size, SizeFormat.Size));
								if (CancelCheck()) return statist;
								bytesIgnored += theEntry.Size;
								filesSkipped++;
							}
							// Counts every file entry inside the target, written or skipped;
							// entries rejected by IsInsideDir are not counted.
							fileNum++;
							bytesTotal += theEntry.Size;
							// The bar follows the declared sizes of all handled entries, skipped
							// ones included, and is clamped to its Maximum.
							int currentMB = (int)(bytesTotal / MB);
							pgBar.Value = (currentMB > pgBar.Maximum) ? pgBar.Maximum : currentMB;

							if (CancelCheck()) return statist;
						}
					}
				}
			}
			finally
			{
				// The summary is written on every exit from the try, including cancel and
				// exceptions; exceptions then pass on to ExtractMaps.
				log.AppendLine("---------------------------------------------------------------------------------------------");
				if (CancelCheck())
					log.AppendLine("WARNING: extract operation has been canceled!");
				log.AppendLine("Statistics: {0} total, {1} created, {2} overwritten, {3} skipped, {4}", 
					fileNum, 
					filesCreated, filesOverwritten, filesSkipped,
					FinalStatStr(bytesTotal, DateTime.Now - dateTimeStarted));
				log.AppendLine("");
			}

			statist.bytesTotal = bytesTotal;
			statist.filesTotal = fileNum;
			statist.dtElapsed = DateTime.Now - dateTimeStarted;
			return statist;
		}

		/// <summary>
		/// Tells whether the existing MapInfo already lists the item. Maps and city indexes are
		/// matched by item id alone; voices need both the voiceid attribute and the version to
		/// match. It returns false when there is no MapInfo or the item has none of these types.
		/// </summary>
		bool IsInstalled(NmMapInfo mapInfo, NmItem nmItem)
		{
			if (mapInfo == null)
				return false;

			bool found = false;

			if (nmItem.IsMap)
			{
				foreach (NmMapInfoElement mc in mapInfo.GetElements(NmMapInfoElementType.Map))
				{
					if (mc.Id.Equals(nmItem.AttrItemId))
					{
						found = true;
						break;
					}
				}
			}
			else if (nmItem.IsCityIndex)
			{
				foreach (NmMapInfoElement ic in mapInfo.GetElements(NmMapInfoElementType.CityIndex))
				{
					if (ic.Id.Equals(nmItem.AttrItemId))
					{
						found = true;
						break;
					}
				}
			}
			else if (nmItem.IsVoice)
			{
				foreach (NmMapInfoElement vo in mapInfo.GetElements(NmMapInfoElementType.Voice))
				{
					if (vo.Id.Equals(nmItem.Attributes["voiceid"]) &&
						vo.Version.Equals(nmItem.AttrVer))
					{
						found = true;
						break;
					}
				}
			}
			return found;
		}

		/// <summary>
		/// Extracts the rows selected in the active local tab. A dialog asks for the target
		/// directory and overwrite mode; then each selected file is checked against the installed
		/// MapInfo for file type, major number, version, whether it is already installed and
		/// whether its city indexes are present. The files that pass are queued, with the city
		/// indexes a map needs placed before that map. After that, each archive is unpacked into
		/// the folder for its type and recorded in MapInfo.
		/// </summary>
		void ExtractMaps()
		{
			ListView listView = LvActiveListView();
			if (listView.SelectedItems.Count <= 0)
				return;

			UnzipForm unzipDialog = new UnzipForm();
			unzipDialog.DstDir = OptionManager.Get(OptionManager.optMapDirUnzipped);
			DialogResult result = unzipDialog.ShowDialog(this);
			if (result != DialogResult.OK)
				return;
			OptionManager.Set(OptionManager.optMapDirUnzipped, unzipDialog.DstDir);

			UnzipForm.OverwriteSpec overMode = unzipDialog.OverMode;
			// Read back from the option just set, so it is the directory chosen in the dialog.
			string fullMapDir = OptionManager.Get(OptionManager.optMapDirUnzipped);

			// check for existing NMD map information
			NmMapInfo exInfo = NmMapInfo.LoadFile(fullMapDir);

			List<NmItem> zipFilePathsTmp = new List<NmItem>(listView.SelectedItems.Count);
			foreach (ListViewItem lvi in listView.SelectedItems)
			{
				string filePath = Path.Combine(CurMapDir(), lvi.Text);
				NmItem nmItem = NmItem.ForFile(filePath);
				if (!nmItem.IsMap && !nmItem.IsVoice && !nmItem.IsCityIndex)
				{
					// OK skips only this file; Cancel, the default button, stops the whole
					// extraction before anything is written.
					DialogResult result2 = MessageBox.Show(String.Format("The following file has an invalid type and cannot be extracted:{0}{0}    {1}{0}{0}This file will not be extracted", Environment.NewLine, nmItem.Filename),
								"ERROR: Invalid file type!", MessageBoxButtons.OKCancel, MessageBoxIcon.Error, MessageBoxDefaultButton.Button2);
					if (result2 == DialogResult.OK)
						continue;
					return;
				}
				// Rejects a different major number than the installed one, and for maps and city
				// indexes a version that differs from the recorded MapVersion when one exists.
				// Example: installed major 3 with version A; a major-3 map of version B is
				// rejected, while a major-3 voice of any version passes.
				if (exInfo != null &&
					(
					nmItem.MapMajor != exInfo.MapMajor ||
					(
					(nmItem.IsMap || nmItem.IsCityIndex) &&
					(!String.IsNullOrEmpty(exInfo.MapVersion) && !nmItem.AttrVer.Equals(exInfo.MapVersion))
					)
					)
					)
				{
					DialogResult result2 = MessageBox.Show(
						String.Format("The following file has an incompatible version and cannot be extracted:{0}{0}    {1}: {2}{3}{0}    Installed: {4}{5}{0}{0}This file will not be extracted!", 
						Environment.NewLine, nmItem.Filename, nmItem.MapMajor, nmItem.AttrVer, exInfo.MapMajor, exInfo.MapVersion),
						"ERROR: Incompatible file version!", MessageBoxButtons.OKCancel, MessageBoxIcon.Error, MessageBoxDefaultButton.Button2);
					if (result2 == DialogResult.OK)
						continue;
					return;
				}

				if (IsInstalled(exInfo, nmItem))
				{
					DialogResult result2 = MessageBox.Show(String.Format("The following file is already installed:{0}{0}    {1}{0}{0}Ignore this error and extract this file anyway?", Environment.NewLine, nmItem.Filename),
								"WARNING: File is already installed!", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button3);
					// Yes extracts anyway, No skips this file, Cancel stops everything.
					if (result2 == DialogResult.Cancel)
						return;
					else if (result2 != DialogResult.Yes)
						continue;
				}
				if (nmItem.IsMap)
				{
					NmItem[] cityIndexes = FindCityIndexFiles(CurMapDir(), nmItem);
					if (cityIndexes == null)
					{
						DialogResult result2 = MessageBox.Show(String.Format("Cannot find required city index file(s) for file:{0}{0}    {1}{0}{0}Ignore this error and extract this file anyway?", Environment.NewLine, nmItem.Filename),
									"WARNING: City index file(s) not found!", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button3);
						if (result2 == DialogResult.Cancel)
							return;
						if (result2 != DialogResult.Yes)
							continue;
					}
					else
					{
						// City indexes that are already installed are not queued again; the rest
						// go into the queue ahead of the map that needs them.
						foreach (NmItem ci in cityIndexes)
							if (!IsInstalled(exInfo, ci))
								zipFilePathsTmp.Add(ci);
					}
				}
				zipFilePathsTmp.Add(nmItem);
			}

			// The try/finally ensures that ActionEnd runs and the buttons are unlocked on every
			// exit.
			try
			{
				ActionBegin();

				if (overMode == UnzipForm.OverwriteSpec.Clear)
				{
					ProgressTotal("Removing all map files in directory " + fullMapDir + "...");
					Application.DoEvents();
					// In Clear mode the whole cache is wiped before unpacking. ClearDestDir resets
					// the cancel flag itself and writes its own status text.
					ClearDestDir(fullMapDir);
					if (CancelCheck()) return;
				}

				// Target folders by type: city indexes go to diskcache\ClientIndex, voices to
				// diskcache\voices, and maps directly into diskcache.
				string fullDiskCacheDir = Path.Combine(fullMapDir, "diskcache");
				string fullCacheDir = Path.Combine(fullDiskCacheDir, "ClientIndex");
				string fullVoicesDir = Path.Combine(fullDiskCacheDir, "voices");
				string mapLoaderDir = Path.Combine(fullMapDir, "MapLoader");
				string fullCityIndexDir = fullMapDir;

				DateTime dateTimeStarted = DateTime.Now;
				int fileNum = 1;
				int totalFiles = zipFilePathsTmp.Count;
				foreach (NmItem nmItem in zipFilePathsTmp)
				{
					if (CancelCheck()) return;
					string zFile = Path.Combine(CurMapDir(), nmItem.Filename);
					try
					{
						string curDir;
						if (nmItem.IsCityIndex)
							curDir = fullCacheDir;
						else if (nmItem.IsVoice)
							curDir = fullVoicesDir;
						else
							curDir = fullDiskCacheDir;
						// Only city index and voice archives replace their top-level folders, so
						// map archives are merged into the shared diskcache.
						bool delDirBefore = nmItem.IsCityIndex || nmItem.IsVoice;
						Statist statist = UnpackZIP(zFile, curDir, overMode, fileNum, totalFiles, dateTimeStarted, delDirBefore);
						// Copies every .ttf found anywhere under ClientIndex to the root of the
						// map directory when no file of that name is there yet, which also picks
						// up fonts from city indexes extracted earlier.
						if (nmItem.IsCityIndex && !String.IsNullOrEmpty(fullCityIndexDir))
						{
							// copy ttf files if they don't already exist
							string[] ttfFiles = Directory.GetFiles(curDir, "*.ttf", SearchOption.AllDirectories);
							foreach (string ft in ttfFiles)
							{
								string ftName = Path.GetFileName(ft);
								if (!File.Exists(Path.Combine(fullCityIndexDir, ftName)))
									File.Copy(ft, Path.Combine(fullMapDir, ftName));
							}
						}
						ProgressClear();
					}
					catch (Exception exc)
					{
						Cursor = Cursors.Default;
						MessageBox.Show(exc.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}

					// update MapInfo.txt/xml
					if (nmItem.IsCityIndex)
					{
						// City indexes are recorded both in MapInfo and in
						// MapLoader\cityindex.xml; maps and voices only in MapInfo.
						NmMapInfo.AddCityIndex(fullMapDir, nmItem.MapMajor, nmItem.AttrName, nmItem.AttrVer, nmItem.AttrItemId);
						CityIndexList.AddCityIndex(zFile, Path.Combine(mapLoaderDir, "cityindex.xml"));
					}
					else if (nmItem.IsMap)
						NmMapInfo.AddMap(fullMapDir, nmItem.MapMajor, nmItem.AttrName, nmItem.AttrVer, nmItem.AttrItemId);
					else if (nmItem.IsVoice)
						NmMapInfo.AddVoice(fullMapDir, nmItem.MapMajor, nmItem.AttrName, nmItem.AttrVer, nmItem.Attributes["voiceid"]);
					fileNum++;
				}
			}
			finally
			{
				ProgressClear();
				ProgressTotal(CancelCheck() ? "Extracting map(s) canceled!" : "Extracting map(s) successfully terminated!");
				ActionEnd();
			}
		}

		/// <summary>
		/// inProgress is set before UpdateEnabled so the buttons are already locked. The log is
		/// cleared so that it shows only this run.
		/// </summary>
		void ActionBegin()
		{
			Cursor = Cursors.WaitCursor;
			inProgress = true;
			UpdateEnabled();
			CancelReset();
			log.Clear();
			ProgressClear();
		}

		void ActionEnd()
		{
			inProgress = false;
			UpdateEnabled();
			Cursor = Cursors.Default;
		}

		#endregion
		#region Update Enabled

		/// <summary>
		/// Recomputes every enabled state from inProgress and the current selections, so it is
		/// called after almost every change. Add needs a selected tree node with a file URL. Each
		/// pair of radio buttons follows its check box. Extract needs at least one selected row,
		/// all ending in ".zip" in any case. Fetching server info needs at least one major number
		/// checked.
		/// </summary>
		void UpdateEnabled()
		{
			mainMenuStrip.Enabled = !inProgress;
			btnDoDownload.Enabled = !inProgress && lvDownload.Items.Count > 0;

			if (!inProgress && tvMaps.SelectedNode != null && tvMaps.SelectedNode.Tag != null)
			{
				// Every non-null Tag in the tree is an NmItem, set by the TvAdd methods.
				NmItem nmInfo = (NmItem)tvMaps.SelectedNode.Tag;
				btnAddDownload.Enabled = (!String.IsNullOrEmpty(nmInfo.AttrFile));
			}
			else
				btnAddDownload.Enabled = false;

			rbNokiaMaps2All.Enabled = !inProgress && cbNokiaMaps2.Checked;
			rbNokiaMaps2Current.Enabled = !inProgress && cbNokiaMaps2.Checked;
			rbNokiaMaps3All.Enabled = !inProgress && cbNokiaMaps3.Checked;
			rbNokiaMaps3Current.Enabled = !inProgress && cbNokiaMaps3.Checked;
			cbNokiaMaps2.Enabled = !inProgress;
			cbNokiaMaps3.Enabled = !inProgress;
			btnMapDir.Enabled = !inProgress;
			btnDelDownload.Enabled = !inProgress && lvDownload.SelectedItems.Count > 0;
			ListView lv = LvActiveListView();
			bool extractEnabled = true;
			foreach (ListViewItem lvi in lv.SelectedItems)
			{
				if (!(Path.GetExtension(lvi.Text).Equals(".zip", StringComparison.InvariantCultureIgnoreCase)))
				{ extractEnabled = false; break; }
			}
			btnExtractMaps.Enabled = !inProgress && extractEnabled && lv.SelectedItems.Count > 0;
			btnClearMaps.Enabled = !inProgress;
			btnGetDownload.Enabled = !inProgress && (cbNokiaMaps2.Checked || cbNokiaMaps3.Checked);
		}


		#endregion
		#region Button Clicks

		private void btnClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void btnAddDownload_Click(object sender, EventArgs e)
		{
			// Adds only the selected node, without its subnodes; any city indexes and tiles it
			// needs are added along with it.
			if (tvMaps.SelectedNode != null)
				DownloadListAddTreeNode(tvMaps.SelectedNode, false);
		}

		/// <summary>
		/// Downloads the scheduled items one after another into the download directory. The rows
		/// are copied into a list first, because successful or skipped items are removed from the
		/// view during the loop. A downloaded file counts only when its MD5 matches AttrMD5 and its
		/// info file can be saved; failed rows stay scheduled so the user can retry. The local
		/// lists and the status line are refreshed after every item.
		/// </summary>
		private void btnDoDownload_Click(object sender, EventArgs e)
		{
			try
			{
				this.ActionBegin();

				List<ListViewItem> itemList = new List<ListViewItem>(lvDownload.Items.Count);
				foreach (ListViewItem lvi in lvDownload.Items)
					itemList.Add(lvi);

				int totalFiles = itemList.Count;
				int curFile = 1;
				foreach (ListViewItem lvi in itemList)
				{
					NmItem nmItem = (NmItem)lvi.Tag;
					string hashStr = nmItem.AttrMD5;
					string filePath = Path.Combine(CurMapDir(), nmItem.Filename);

					NmItem localNmItem = NmItem.ForFile(filePath);
					// When a matching local copy exists, Yes skips the download and drops the row,
					// No downloads anyway, and Cancel ends the run.
					if (localNmItem != null && nmItem.Equals(localNmItem))
					{
						DialogResult result2 =
							MessageBox.Show(String.Format("Download item{0}    {1}{0}already exists in the local directory!{0}{0}Skip download for this item?", Environment.NewLine, nmItem.AttrName),
							"File already exists!", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
						if (result2 == DialogResult.Yes)
						{
							log.AppendLine("Skip: {0} - identical file already exists!", Path.GetFileName(filePath));
							lvDownload.Items.Remove(lvi);
							continue;
						}
						if (result2 != DialogResult.No)
						{
							// Setting the flag makes the finally block report the run as canceled.
							cancelCurrentOperation = true;
							return;
						}
					}


					DateTime dStarted = DateTime.Now;
					WebProxy proxy = OptionManager.GetProxy();
					string proxyStr = (proxy != null) ? String.Format("(Proxy: {0})", proxy.Address.ToString()) : "(No proxy)";
					ProgressTotal("Downloading{0} item {1} of {2}: {3}", proxyStr, curFile, totalFiles, nmItem.AttrName);
					Application.DoEvents();
					string md5Str = HttpDownload(nmItem, filePath);
					// The info file is saved only when the hash matches, because the condition
					// stops at the first false part.
					if (!String.IsNullOrEmpty(md5Str) && md5Str.Equals(hashStr, StringComparison.InvariantCultureIgnoreCase) &&
						nmItem.SaveForFile(filePath))
					{ 
						lvDownload.Items.Remove(lvi);
						log.AppendLine("Success: downloaded {0} [{1}]", Path.GetFileName(filePath), FinalStatStr(nmItem.AttrByteSize, DateTime.Now - dStarted));
					}
					else
					{
						// "": canceled or failed before the local file was replaced, so it is kept
						if (md5Str != "")
						{
							// A non-matching hash or a null result deletes the file at the target
							// path and its info file, so no unverified copy is listed as present.
							DeleteFile(filePath);
							DeleteFile(NmItem.InfoFilenameFor(filePath));
						}
						log.AppendLine("Error: download {0} [{1} bytes]", Path.GetFileName(filePath), nmItem.AttrByteSize);
					}
					curFile++;
					// Checked after each item, so a cancel during the download still finishes the
					// bookkeeping for that item first.
					if (CancelCheck()) return;
					LvMapsUpdateExistingFileList();
					LvDownloadUpdateDownloadInfo();
				}
			}
			finally
			{
				LvMapsUpdateExistingFileList();
				LvDownloadUpdateDownloadInfo();
				ProgressClear();
				ProgressTotal(CancelCheck() ? "Download operation canceled!" : "Download operation successfully terminated!");
				if (CancelCheck())
					log.AppendLine("Error: download operation canceled!");
				ActionEnd();
			}
		}

		private void btnDelDownload_Click(object sender, EventArgs e)
		{
			LvDownloadRemove();
		}

		private void btnGetDownload_Click(object sender, EventArgs e)
		{
			TvDownloadAndUpdate();
		}

		/// <summary>
		/// The dialog opens in the current directory, else the stored one, else the Personal
		/// folder. Only an existing folder becomes the new download directory and is saved. The
		/// download button state set here lasts only until the next UpdateEnabled, which derives it
		/// from the schedule.
		/// </summary>
		private void btnMapDir_Click(object sender, EventArgs e)
		{
			FolderBrowserDialog dlg = new FolderBrowserDialog();

			if (Directory.Exists(CurMapDir()))
				dlg.SelectedPath = CurMapDir();
			else if (Directory.Exists(OptionManager.Get(OptionManager.optMapDir)))
				dlg.SelectedPath = OptionManager.Get(OptionManager.optMapDir);
			else
				dlg.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

			DialogResult dlgResult = dlg.ShowDialog(this);
			if (dlgResult == DialogResult.OK)
			{
				if (Directory.Exists(dlg.SelectedPath))
				{
					btnDoDownload.Enabled = true;
					CurMapDir(dlg.SelectedPath);
					OptionManager.Set(OptionManager.optMapDir, CurMapDir());
					LvMapsUpdateExistingFileList();
				}
				else
					btnDoDownload.Enabled = false;
			}
		}

		private void btnExtractMaps_Click(object sender, EventArgs e)
		{
			ExtractMaps();
		}

		/// <summary>
		/// Works on the unpacked map directory stored for extraction, not on the download
		/// directory. It runs without ActionBegin, so the log is not cleared and inProgress stays
		/// false.
		/// </summary>
		private void btnClearMaps_Click(object sender, EventArgs e)
		{
			ClearMapsForm dlg = new ClearMapsForm();

			dlg.SelectedPath = OptionManager.Get(OptionManager.optMapDirUnzipped);
			DialogResult dlgResult = dlg.ShowDialog();
			if (dlgResult != DialogResult.OK)
				return;
			OptionManager.Set(OptionManager.optMapDirUnzipped, dlg.SelectedPath);

			string dirName = OptionManager.Get(OptionManager.optMapDirUnzipped);
			ClearDestDir(dirName);
		}

		private void btnHelp_Click(object sender, EventArgs e)
		{
			new HelpForm().Show(this);
		}

		/// <summary>
		/// Only raises the flag; a running loop notices it at its next CancelCheck.
		/// </summary>
		private void btnCancel_Click(object sender, EventArgs e)
		{
			cancelCurrentOperation = true;
		}

		private void btnShowLog_Click(object sender, EventArgs e)
		{
			log.ToggleVisible();
		}

		private void btnAbout_Click(object sender, EventArgs e)
		{
			About dlg = new About();
			dlg.ShowDialog(this);
		}

		/// <summary>
		/// After OK the download directory is read again from the option and the local lists are
		/// refreshed.
		/// </summary>
		private void btnOptions_Click(object sender, EventArgs e)
		{
			Options dlg = new Options();
			DialogResult dlgResult = dlg.ShowDialog(this);
			if (dlgResult == DialogResult.OK)
			{
				CurMapDir(OptionManager.Get(OptionManager.optMapDir));
				LvMapsUpdateExistingFileList();
			}
		}

		private void btnShowMapHist_Click(object sender, EventArgs e)
		{
			new MapHistForm(this).Show();
		}


		#endregion
		#region Treeview Functions

		/// <summary>
		/// Software update entries are labelled by the last segment of their file path, so a value
		/// ending in "/pkg/setup.exe" shows as "setup.exe"; all other entries use their name
		/// attribute.
		/// </summary>
		private string TvNodeText(NmItem nmItem)
		{
			return nmItem.IsUpdate ? Path.GetFileName(nmItem.AttrFile) : nmItem.AttrName;
		}

		/// <summary>
		/// Two items count as the same download when their major number, file, version and type all
		/// match, so an entry reached through several maps is scheduled once.
		/// </summary>
		private bool LvDownloadListContains(NmItem nmItem)
		{
			foreach (ListViewItem lvi in lvDownload.Items)
			{
				NmItem cmp = (NmItem)lvi.Tag;
				if (nmItem.MapMajor == cmp.MapMajor &&
					nmItem.AttrFile.Equals(cmp.AttrFile) && 
					nmItem.AttrVer.Equals(cmp.AttrVer) &&
					nmItem.AttrType.Equals(cmp.AttrType))
						return true;
			}
			return false;
		}


		public delegate bool TvFindNodeMatch(TreeNode tn);
		/// <summary>
		/// Tests every node of the given level first, then searches each node's subtree in order,
		/// and returns the first match or null.
		/// </summary>
		private TreeNode TvFindNode(TreeNodeCollection startNodes, TvFindNodeMatch compFunc)
		{
			foreach (TreeNode tn in startNodes)
				if (compFunc(tn))
					return tn;

			foreach (TreeNode tn in startNodes)
			{
				TreeNode tmp;
				if ((tmp = TvFindNode(tn.Nodes, compFunc)) != null)
					return tmp;
			}

			return null;
		}

		/// <summary>
		/// Collects every match: first the matches at this level, then those found in each subtree
		/// in order.
		/// </summary>
		private TreeNode[] TvFindNodes(TreeNodeCollection startNodes, TvFindNodeMatch compFunc)
		{
			List<TreeNode> list = new List<TreeNode>();
			
			foreach (TreeNode tn in startNodes)
				if (compFunc(tn))
					list.Add(tn);

			foreach (TreeNode tn in startNodes)
				list.AddRange(TvFindNodes(tn.Nodes, compFunc));

			return list.ToArray();
		}

		/// <summary>
		/// Finds the tile entry of the same major number and version anywhere in the tree and
		/// schedules it unless an equal local file already exists. It is also called for the tile
		/// entry itself, where the duplicate check in DownloadListAddTreeNodeRecursive ends the
		/// recursion.
		/// </summary>
		void DownloadListAddMapTiles(NmItem nmItem)
		{
			TreeNode tn = TvFindNode(tvMaps.Nodes, delegate(TreeNode dtn) { NmItem dnmi = dtn.Tag as NmItem; return (dnmi != null && dnmi.MapMajor == nmItem.MapMajor && dnmi.AttrVer.Equals(nmItem.AttrVer) && dnmi.IsMapTiles); });
			if (tn != null)
			{
				NmItem dnmi = tn.Tag as NmItem;
				if (!dnmi.FileExistsAndEquals(CurMapDir()))
					DownloadListAddTreeNodeRecursive(tn, false);
			}
		}

		/// <summary>
		/// Schedules each city index named in the item's CityIndex attribute whose node exists in
		/// the tree and that is not already present locally with equal content; ids without a node
		/// are ignored.
		/// </summary>
		void DownloadListAddCityIndexes(NmItem nmItem)
		{
			if (!String.IsNullOrEmpty(nmItem.Attributes["CityIndex"]))
			{
				string ciAttr = nmItem.Attributes["CityIndex"];
				string[] cityIndexes = ciAttr.Split(new char[] { ',' });

				foreach (string ic in cityIndexes)
				{
					// Copied into a local so that the anonymous method captures this iteration's
					// value.
					string cityIndex = ic;
					TreeNode tn = TvFindNode(tvMaps.Nodes, delegate(TreeNode dtn){ NmItem dnmi = dtn.Tag as NmItem; return(dnmi != null && dnmi.MapMajor == nmItem.MapMajor && dnmi.AttrVer.Equals(nmItem.AttrVer) && dnmi.IsCityIndex && dnmi.AttrItemId.Equals(cityIndex.Trim()));});
					if (tn != null)
					{
						NmItem dnmi = tn.Tag as NmItem;
						if (!dnmi.FileExistsAndEquals(CurMapDir()))
							DownloadListAddTreeNodeRecursive(tn, false);
					}
				}
			}
		}

		/// <summary>
		/// Adds the node's item as a row with name, size and a version text such as "V3 - 1.2" or
		/// "V3", then pulls in the city indexes and tiles it needs. The mutual recursion with those
		/// helpers ends because an item already in the schedule returns at once. Example: adding a
		/// map whose CityIndex is "7" adds the map row, the row for city index 7, and the tile row
		/// for that version.
		/// </summary>
		void DownloadListAddTreeNodeRecursive(TreeNode node, bool recursive)
		{
			NmItem nmItem = node.Tag as NmItem;

			// a node without a file of its own is not added, but its subnodes are
			if (nmItem == null || nmItem.AttrFile.Equals(String.Empty) || nmItem.AttrByteSize <= 0)
			{
				if (recursive)
					foreach (TreeNode subNode in node.Nodes)
						DownloadListAddTreeNodeRecursive(subNode, recursive);
				return;
			}

			if (LvDownloadListContains(nmItem))
				return;

			ListViewItem item = new ListViewItem(TvNodeText(nmItem));
			ListViewItem.ListViewSubItem[] subItems = new ListViewItem.ListViewSubItem[]{
							new ListViewItem.ListViewSubItem(item, SizeStr(nmItem.AttrByteSize, SizeFormat.Size)),
							new ListViewItem.ListViewSubItem(item, 
								String.IsNullOrEmpty(nmItem.AttrVer) ? 
									String.Format("V{0}", nmItem.MapMajor) :
									String.Format("V{0} - {1}", nmItem.MapMajor, nmItem.AttrVer))
							};
			item.SubItems.AddRange(subItems);
			item.Tag = nmItem;
			lvDownload.Items.Add(item);

			// if item is map it might need city indexes also
			DownloadListAddCityIndexes(nmItem);
			DownloadListAddMapTiles(nmItem);

			ResizeLvColumns(lvDownload); // autosize to max-width of all subitems

			if (recursive)
			{
				foreach (TreeNode subNode in node.Nodes)
					DownloadListAddTreeNodeRecursive(subNode, recursive);
			}
		}

		private void DownloadListAddTreeNode(TreeNode tNode, bool recursive)
		{
			// Suppresses repainting while many rows may be added, then updates the file and size
			// total.
			lvDownload.BeginUpdate();
			DownloadListAddTreeNodeRecursive(tNode, recursive);
			lvDownload.EndUpdate();
			LvDownloadUpdateDownloadInfo();
		}

		/// <summary>
		/// Fills a dictionary keyed by major number: the negative key holds the server's current
		/// version as its only entry, and the positive key lists the versions to fetch. Example:
		/// major 3 with "All Versions" gives {-3: [current], 3: [every version]}, and with "Current
		/// Version" gives {-3: [current], 3: [current]}.
		/// </summary>
		private void SetVersionDict(Progress pgDialog, out Dictionary<int, List<string>> nmVersionDict)
		{
			nmVersionDict = new Dictionary<int, List<string>>();

			WebProxy proxy = OptionManager.GetProxy();

			if (cbNokiaMaps2.Checked)
			{
				int mapMajor = 2;
				pgDialog.Line2 = string.Format("Nokia Maps Version {0} current version information...", mapMajor);
				string actualVer = NmRequest.ActualVersion(mapMajor, proxy);
				nmVersionDict.Add(-mapMajor, new List<string>(new string[] { actualVer }));
				
				if (rbNokiaMaps2All.Checked)
				{
					pgDialog.Line2 = string.Format("Nokia Maps Version {0} all versions information...", mapMajor);
					string[] allVer = NmRequest.AllVersions(mapMajor, proxy);
					nmVersionDict.Add(mapMajor, new List<string>(allVer));
				}
				else if (rbNokiaMaps2Current.Checked)
					nmVersionDict.Add(mapMajor, new List<string>(new string[] { actualVer }));
			}

			if (cbNokiaMaps3.Checked)
			{
				int mapMajor = 3;
				pgDialog.Line2 = string.Format("Nokia Maps Version {0} current version information...", mapMajor);
				string actualVer = NmRequest.ActualVersion(mapMajor, proxy);
				nmVersionDict.Add(-mapMajor, new List<string>(new string[] { actualVer }));
				
				if (rbNokiaMaps3All.Checked)
				{
					pgDialog.Line2 = string.Format("Nokia Maps Version {0} all versions information...", mapMajor);
					string[] allVer = NmRequest.AllVersions(mapMajor, proxy);
					nmVersionDict.Add(mapMajor, new List<string>(allVer));
				}
				else if (rbNokiaMaps3Current.Checked)
					nmVersionDict.Add(mapMajor, new List<string>(new string[] { actualVer }));
			}
		}

		/// <summary>
		/// Clears the tree and rebuilds it from the server. For each checked major number it adds
		/// voices, loader software, compatible clients and then one map root per listed version. A
		/// failed request shows its message, and the tree keeps the nodes added before the failure.
		/// The finally block expands the top nodes, ends the tree update and closes the progress
		/// dialog.
		/// </summary>
		private void TvDownloadAndUpdate()
		{
			WebProxy proxy = OptionManager.GetProxy();
			Progress pgDialog = Progress.Show(this, string.Format("Downloading from server {0}{1}HTTP Proxy: {2}", 
				OptionManager.Get(OptionManager.optNokiaMapsServer), Environment.NewLine,
				proxy == null ? "No proxy defined." : proxy.Address.ToString()), "NOKIA Maps Information...");

			try
			{
				this.Cursor = Cursors.WaitCursor;
				tvMaps.Nodes.Clear();
				Application.DoEvents();
				tvMaps.BeginUpdate();

				Dictionary<int, List<string>> nmVersionDict;
				SetVersionDict(pgDialog, out nmVersionDict);

				foreach (int mapMajor in nmVersionDict.Keys)
				{
					// Negative keys only carry the current version and get no node of their own.
					if (mapMajor < 0) continue;

					TreeNode majorTN = new TreeNode(string.Format("NOKIA Maps {0}", mapMajor));
					majorTN.Name = "MapMajor" + mapMajor.ToString();
					tvMaps.Nodes.Add(majorTN);

					// voices START
					pgDialog.Line2 = string.Format("Nokia Maps {0} Voices...", mapMajor);
					NmItemCollection nmVoice = NmRequest.DownloadItems(NmRequestType.GetVoicesInfo, mapMajor, null, proxy);
					TvAddVoices(majorTN.Nodes, nmVoice, mapMajor);
					// voices END
					// current MapsLoader START
					pgDialog.Line2 = string.Format("Nokia Maps {0} Actual MapsLoader Software...", mapMajor);
					NmItemCollection nmUpdates = NmRequest.DownloadItems(NmRequestType.GetSoftwareInfo, mapMajor, null, proxy);
					TvAddUpdates(majorTN.Nodes, nmUpdates, mapMajor);
					// current MapsLoader END
					// compatible clients START
					pgDialog.Line2 = string.Format("Nokia Maps {0} Compatible Clients...", mapMajor);
					NmItemCollection nmClients = NmRequest.DownloadItems(NmRequestType.GetClientsInfo, mapMajor, null, proxy);
					TvAddClients(majorTN.Nodes, nmClients, mapMajor);
					// compatible clients END
					// map versions START
					string actualVer = nmVersionDict.ContainsKey(-mapMajor) ? nmVersionDict[-mapMajor][0] : "";
					foreach (string ver in nmVersionDict[mapMajor])
					{
						pgDialog.Line2 = string.Format("Nokia Maps {0} Version {1}...", mapMajor, ver);
						NmItemCollection nmMap = NmRequest.DownloadItems(NmRequestType.GetMapsInfo, mapMajor, ver, proxy);
						TvAddMaps(majorTN.Nodes, nmMap, actualVer);
					}
					// map versions END
				}

			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message + Environment.NewLine + (exc.InnerException != null ? exc.InnerException.Message : ""), "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Returning here still runs the finally block below.
				return;
			}
			finally
			{
				foreach (TreeNode majorTN in tvMaps.Nodes)
					majorTN.Expand();
				tvMaps.EndUpdate();
				pgDialog.Close();
				this.Cursor = Cursors.Default;
			}
		}
		
		#region Node Names
		/// <summary>
		/// These strings are used as TreeNode.Name keys, so ContainsKey and RemoveByKey can replace
		/// a node when the same data is loaded again; for example major 3 and version "X" give
		/// "MapRoot 3 Version X".
		/// </summary>
		private string NodeNameMapRoot(int mapMajor, string mapVersion)
		{
			return string.Format("MapRoot {0} Version {1}", mapMajor, mapVersion);
		}

		private string NodeNameMapMap(int mapMajor, string mapVersion)
		{
			return string.Format("MapMap {0} Version {1}", mapMajor, mapVersion);
		}

		private string NodeNameIndexes(int mapMajor, string mapVersion)
		{
			return string.Format("Indexes {0} Version {1}", mapMajor, mapVersion);
		}
		
		private string NodeNameVoices(int mapMajor)
		{
			return string.Format("Voices {0}", mapMajor);
		}

		private string NodeNameClients(int mapMajor)
		{
			return string.Format("Clients {0}", mapMajor);
		}

		private string NodeNameUpdates(int mapMajor)
		{
			return string.Format("Updates {0}", mapMajor);
		}

		private string NodeNameTiles(int mapMajor, string mapVersion)
		{
			return string.Format("Tiles {0} Version {1}", mapMajor, mapVersion);
		}
		#endregion

		/// <summary>
		/// Adds the collection's children of nmParent under the given node and recurses, so the
		/// tree depth follows the nesting in the collection; each node's Tag is its NmItem.
		/// </summary>
		private void TvAddMapChildren(TreeNode parent, NmItem nmParent, NmItemCollection nmItems)
		{
			foreach (NmItem child in nmItems.GetChildren(nmParent, false))
			{
				TreeNode tTemp = new TreeNode(TvNodeText(child));
				tTemp.Name = child.ItemId.ToString();
				tTemp.Tag = child;  // = File entry informations
				parent.Nodes.Add(tTemp);

				TvAddMapChildren(tTemp, child, nmItems);
			}
		}

		//mapMajor und mapVersion
		private bool TvAddMaps(TreeNodeCollection parent, NmItemCollection nmItems, string actualVersion)
		{
			foreach (NmItem category in nmItems.GetCategoryMaps())
			{
				int mapMajor = category.MapMajor;
				string mapVersion = category.AttrVer;

				if (parent.ContainsKey(NodeNameMapRoot(mapMajor, mapVersion)))
					parent.RemoveByKey(NodeNameMapRoot(mapMajor, mapVersion));
			
				TreeNode tMapRoot = new TreeNode(string.Format("Map {0} Version {1}", mapMajor, mapVersion));
				if (mapVersion.Equals(actualVersion))
				{
					tMapRoot.Text += " (current)";
					tMapRoot.ForeColor = Color.Blue;
				}
				tMapRoot.Name = NodeNameMapRoot(mapMajor, mapVersion);
				parent.Add(tMapRoot);

				TreeNode tMap = new TreeNode("Maps");
				tMap.Tag = category;
				tMap.Name = NodeNameMapMap(mapMajor, mapVersion);
				tMapRoot.Nodes.Add(tMap);
				TvAddMapChildren(tMap, category, nmItems);

				long items = 0, totalSize = 0;
				// Only entries with a positive size are counted, giving text such as "Maps [120
				// maps, 1.5 GB]".
				TvCalcNmItemStat(tMap, ref items, ref totalSize);
				tMap.Text = String.Format("{0} [{1} maps, {2}]", tMap.Text, items, SizeStr(totalSize, SizeFormat.Size));

				#region maybe city indexes
				NmItemCollection indexCollection = nmItems.GetCityIndexes(mapMajor, mapVersion);
				if (indexCollection.Count > 0)
				{
					TreeNode tIndex = new TreeNode("City Indexes");
					tIndex.Name = NodeNameIndexes(mapMajor, mapVersion);
					tMapRoot.Nodes.Add(tIndex);

					foreach (NmItem nmItem in indexCollection)
					{
						TreeNode tTemp = new TreeNode(TvNodeText(nmItem));
						tTemp.Tag = nmItem;  // = File entry informations
						tTemp.Name = nmItem.ItemId.ToString();
						tIndex.Nodes.Add(tTemp);
					}
					{
						long items2 = 0, totalSize2 = 0;
						TvCalcNmItemStat(tIndex, ref items2, ref totalSize2);
						tIndex.Text = String.Format("{0} [{1} indexes, {2}]", tIndex.Text, items2, SizeStr(totalSize2, SizeFormat.Size));
					}
				}
				#endregion end maybe city indexes

				#region maybe MapTiles
				NmItem nmMapTile = nmItems.GetMapTile(mapMajor, mapVersion);
				if (nmMapTile != null)
				{
					// insert map tiles
					TreeNode tTemp = new TreeNode(TvNodeText(nmMapTile));
					tTemp.Name = NodeNameTiles(mapMajor, mapVersion);
					tTemp.Tag = nmMapTile;
					tMapRoot.Nodes.Add(tTemp);
				}
				#endregion
				
				// Sorts the whole subtree by display text, which also orders Maps, City Indexes
				// and the tile entry under the root.
				TvSortNmItem(tMapRoot);
			}
			return true;
		}

		/// <summary>
		/// Walks the subtree and adds up the count and bytes of entries with a positive size, the
		/// root node included.
		/// </summary>
		private void TvCalcNmItemStat(TreeNode tRoot, ref long nmItemCount, ref long nmItemBytes)
		{
			if (tRoot.Tag != null && tRoot.Tag is NmItem)
			{
				long size = ((NmItem)tRoot.Tag).AttrByteSize;
				if (size > 0)
				{
					nmItemBytes += size;
					nmItemCount++;
				}
			}

			foreach (TreeNode subItem in tRoot.Nodes)
				TvCalcNmItemStat(subItem, ref nmItemCount, ref nmItemBytes);
		}

		/// <summary>
		/// Takes all children out, sorts them by display text, sorts each child's own children, and
		/// puts them back; the node objects are reused, so Tag and Name stay with them.
		/// </summary>
		void TvSortNmItem(TreeNode tNode)
		{
			if (tNode.Nodes.Count <= 0)
				return;
			List<TreeNode> nodes = new List<TreeNode>(tNode.Nodes.Count);
			foreach (TreeNode node in tNode.Nodes)
				nodes.Add(node);
			tNode.Nodes.Clear();
			nodes.Sort(delegate(TreeNode a, TreeNode b) { return a.Text.CompareTo(b.Text); });
			foreach (TreeNode node in nodes)
			{
				TvSortNmItem(node);
				tNode.Nodes.Add(node);
			}
		}

		/// <summary>
		/// Removes any earlier voices node of this major before checking the new data, so an empty
		/// answer leaves no voices node. It returns false for a null or empty collection.
		/// </summary>
		private bool TvAddVoices(TreeNodeCollection parent, NmItemCollection nmItems, int mapMajor)
		{
			if (parent.ContainsKey(NodeNameVoices(mapMajor)))
				parent.RemoveByKey(NodeNameVoices(mapMajor));

			if (nmItems == null || nmItems.Count == 0) return false;

			TreeNode tVoices = new TreeNode("Voices");
			tVoices.Name = NodeNameVoices(mapMajor);
			parent.Add(tVoices);

			NmItemCollection nvCollect = nmItems.GetVoices(mapMajor);
			foreach (NmItem nv in nvCollect)
			{
				TreeNode tTemp = new TreeNode(TvNodeText(nv));
				tTemp.Name = nv.ItemId.ToString();
				tTemp.Tag = nv;  // = File entry informations
				tVoices.Nodes.Add(tTemp);
			}

			long items = 0, totalSize = 0;
			TvCalcNmItemStat(tVoices, ref items, ref totalSize);
			tVoices.Text = String.Format("{0} [{1} voices, {2}]", tVoices.Text, items, SizeStr(totalSize, SizeFormat.Size));

			TvSortNmItem(tVoices);
			return true;
		}

		/// <summary>
		/// Same replace-then-fill pattern as for voices, without size totals.
		/// </summary>
		private bool TvAddUpdates(TreeNodeCollection parent, NmItemCollection nmItems, int mapMajor)
		{
			if (parent.ContainsKey(NodeNameUpdates(mapMajor)))
				parent.RemoveByKey(NodeNameUpdates(mapMajor));

			if (nmItems == null || nmItems.Count == 0) return false;

			TreeNode tUpdates = new TreeNode("Current Map Loader Software");
			tUpdates.Name = NodeNameUpdates(mapMajor);
			parent.Add(tUpdates);

			NmItemCollection nuCollect = nmItems.GetUpdates(mapMajor);
			foreach (NmItem nu in nuCollect)
			{
				TreeNode tTemp = new TreeNode(TvNodeText(nu));
				tTemp.Name = nu.ItemId.ToString();
				tTemp.Tag = nu;  // = File entry informations
				tUpdates.Nodes.Add(tTemp);
			}

			TvSortNmItem(tUpdates);
			return true;
		}

		/// <summary>
		/// Adds every client entry without filtering and shows the count as "[n devices]".
		/// </summary>
		private bool TvAddClients(TreeNodeCollection parent, NmItemCollection nmClients, int mapMajor)
		{
			if (parent.ContainsKey(NodeNameClients(mapMajor)))
				parent.RemoveByKey(NodeNameClients(mapMajor));

			if (nmClients == null || nmClients.Count == 0) return false;

			TreeNode tClients = new TreeNode("Nokia Map compatible devices list");
			tClients.Name = NodeNameClients(mapMajor);
			parent.Add(tClients);

			foreach (NmItem nc in nmClients)
			{
				TreeNode tTemp = new TreeNode(TvNodeText(nc));
				tTemp.Name = nc.ItemId.ToString();
				tTemp.Tag = nc;  // = File entry informations
				tClients.Nodes.Add(tTemp);
			}
			tClients.Text = String.Format("{0} [{1} devices]", tClients.Text, tClients.Nodes.Count);

			TvSortNmItem(tClients);
			return true;
		}


		private void tvMaps_DoubleClick(object sender, EventArgs e) 
		{ 
			// Double-click adds only leaf nodes, so a double-click on a folder just expands or
			// collapses it.
			if (tvMaps.SelectedNode != null && tvMaps.SelectedNode.Nodes.Count <= 0)
				DownloadListAddTreeNode(tvMaps.SelectedNode, false);
        }

		/// <summary>
		/// Right-click first selects the node under the pointer, which the tree does not do by
		/// default, then builds a fresh menu whose items carry Tags 1 to 3 for tvMaps_tsiClick. The
		/// first item is enabled only for a node with a file and a positive size, the other two
		/// only for nodes with children.
		/// </summary>
		private void tvMaps_MouseDown(object sender, MouseEventArgs e)
		{
			TreeView tView = (TreeView)sender;
			base.OnMouseDown(e);

			// Show menu only if the right mouse button is clicked.
			if (e.Button == MouseButtons.Right)
			{
				// Point where the mouse is clicked.
				Point p = new Point(e.X, e.Y);
				// Get the item that is clicked on.
				TreeNode tn = tView.GetNodeAt(p.X, p.Y);
				// Sanity check
				tView.SelectedNode = tn;
				
				// A click on empty space clears the selection and shows no menu.
				if (tView.SelectedNode == null) return;
				NmItem nmInfo = tView.SelectedNode.Tag as NmItem;
				// Only one context menu is kept alive; the previous one is released before a new
				// one is made.
				if (contextMenu != null) contextMenu.Dispose();
				ContextMenuStrip tvMapsMenu = contextMenu = new ContextMenuStrip();
				tvMapsMenu.RenderMode = ToolStripRenderMode.System;
				tvMapsMenu.ShowImageMargin = false;
					System.Windows.Forms.ToolStripItem tsi = new ToolStripMenuItem("Add item to download list");
					tsi.Tag = 1;
					tsi.Enabled = nmInfo != null && !nmInfo.AttrFile.Equals(String.Empty) && nmInfo.AttrByteSize > 0;
					tsi.Click += new EventHandler(tvMaps_tsiClick);
					tvMapsMenu.Items.Add(tsi);
					tsi = new ToolStripMenuItem("Add direct subitems to download list");
					tsi.Tag = 2;
					tsi.Enabled = tView.SelectedNode.Nodes.Count > 0;
					tsi.Click += new EventHandler(tvMaps_tsiClick);
					tvMapsMenu.Items.Add(tsi);
					tsi = new ToolStripMenuItem("Add all subitems to download list");
					tsi.Tag = 3;
					tsi.Enabled = tView.SelectedNode.Nodes.Count > 0;
					tsi.Click += new EventHandler(tvMaps_tsiClick);
					tvMapsMenu.Items.Add(tsi);

				// Show menu.
				tvMapsMenu.Show(tView, e.Location);
			}
		}

		// One of the menu items "Add to DL schedule" were clicked
		private void tvMaps_tsiClick(object sender, EventArgs e)
		{
			// Acts on the node selected by the right-click. Tag 2 adds each direct child without
			// recursion, Tag 3 adds each child with its whole subtree, and every added item still
			// pulls in its city indexes and tiles.
			ToolStripMenuItem tsi = (ToolStripMenuItem)sender;
			int tsiTag = (int)tsi.Tag;
			TreeNode tSelected = tvMaps.SelectedNode;

			// add current item to DL schedule
			if (tsiTag == 1) 
				DownloadListAddTreeNode(tSelected, false);
			else if (tsiTag == 2) // add only direct subitems to DL schedule
			{
				foreach (TreeNode subNodes in tSelected.Nodes)
					DownloadListAddTreeNode(subNodes, false);
			}
			else if (tsiTag == 3) // add all subitems (recursive) to DL schedule
			{
				foreach (TreeNode subNodes in tSelected.Nodes)
					DownloadListAddTreeNode(subNodes, true);
			}
        }

		/// <summary>
		/// Nodes without a Tag are grouping nodes and only clear the details. Otherwise the details
		/// list shows the known attributes in a fixed order, followed by any others in the order
		/// AttributeNames gives them.
		/// </summary>
		private void tvMaps_AfterSelect(object sender, TreeViewEventArgs e)
		{
			TreeNode tSelected = e.Node;
			if (tSelected == null || tSelected.Tag == null)
			{
				btnAddDownload.Enabled = false;
				tvMaps_ClearDetails();
				return;
			}

			NmItem nmInfo = (NmItem)tSelected.Tag;

			#region lvMapDetails
			List<string> detailAttrN = new List<string>(new string[]{"Type", "Name", "ByteSize", "ContentSize", "File", "Ver", "MD5"});
			foreach (string key in nmInfo.AttributeNames)
			{
				if (!detailAttrN.Contains(key))
					detailAttrN.Add(key);
			}

			lvMapDetails.BeginUpdate();
			lvMapDetails.Items.Clear();
			
			foreach (string kEntry in detailAttrN)
			{
				if (!nmInfo.ContainsAttrName(kEntry))
					continue;
				string aName = kEntry;
				string attr = nmInfo[kEntry];
				// Size attributes are formatted, so "1536" becomes "2 KB (1536 bytes)"; text that
				// does not parse shows "<Not A Number>".
				if (kEntry.Equals("ByteSize") || kEntry.Equals("ContentSize"))
				{
					long bytes;
					if (long.TryParse(attr, out bytes))
						attr = SizeStr(bytes, SizeFormat.SizeAndBytes);
					else
						attr = "<Not A Number>";
				}
				ListViewItem item = new ListViewItem(aName);
				// Splits on the literal escape texts "\n" and "\r\n" as well as real line breaks;
				// each further line becomes a row with an empty attribute column.
				string[] seps = new string[] { "\\n", "\n", "\\r\\n" };
				string[] attributes = attr.Split(seps, StringSplitOptions.RemoveEmptyEntries);
				item.SubItems.Add(new ListViewItem.ListViewSubItem(item, attributes.Length > 0 ? attributes[0] : ""));
				lvMapDetails.Items.Add(item);
				for (int i = 1; i < attributes.Length; i++)
				{
					item = new ListViewItem("");
					item.SubItems.Add(new ListViewItem.ListViewSubItem(item, attributes[i]));
					lvMapDetails.Items.Add(item);
				}
			}
			ResizeLvColumns(lvMapDetails);
			lvMapDetails.EndUpdate();
			#endregion

			UpdateEnabled();
		}

		void tvMaps_ClearDetails()
		{
			lvMapDetails.Items.Clear();
		}


		#endregion
		#region Download Event Handlers

		// update DL status line
		private void LvDownloadUpdateDownloadInfo()
		{
			int files = 0;
			long bytes = 0;
			
			lvDownload.Update();
			foreach (ListViewItem item in lvDownload.Items)
			{
				NmItem nmInfo = (NmItem)item.Tag;
				bytes += nmInfo.AttrByteSize;
				files++;
			}
			labDownloadInfo.Text = String.Format("{0} file(s), {1}", files, SizeStr(bytes, SizeFormat.Size));
			labDownloadInfo.Update();

			UpdateEnabled();
		}

		// remove selected items from DL list
		private void LvDownloadRemove()
		{
			if (lvDownload.SelectedItems.Count <= 0)
				return;
			
			List<ListViewItem> list = new List<ListViewItem>(lvDownload.SelectedItems.Count);
			int selIndex = (lvDownload.SelectedIndices.Count > 0) ? lvDownload.SelectedIndices[0] : -1;
			foreach (ListViewItem lvi in lvDownload.SelectedItems)
				list.Add(lvi);
			foreach (ListViewItem lvi in list)
				lvDownload.Items.Remove(lvi);

			if (selIndex >= 0)
			{
				if (selIndex < lvDownload.Items.Count)
					lvDownload.Items[selIndex].Selected = true;
				else if (lvDownload.Items.Count > 0)
					lvDownload.Items[lvDownload.Items.Count-1].Selected = true;
			}

			LvDownloadUpdateDownloadInfo();
		}

		private void lvDownload_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateEnabled();
		}
		
		private void lvDownload_DoubleClick(object sender, EventArgs e)
		{
			LvDownloadRemove();
		}

		private void lvDownload_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				// Delete reuses the remove button's handler; Ctrl+A selects every row.
				btnDelDownload_Click(lvDownload, null);
				e.Handled = true;
			}
			else if (e.Control && e.KeyCode == Keys.A)
			{
				lvDownload.BeginUpdate();
				foreach (ListViewItem item in lvDownload.Items)
					item.Selected = true;
				lvDownload.EndUpdate();
				e.Handled = true;
			}
		}

		#endregion
		#region Maps Event Handlers

		/// <summary>
		/// Maps the visible tab to its list; null would only come from a tab not listed here.
		/// </summary>
		ListView LvActiveListView()
		{
			if (tcMap.SelectedTab == tcMapTabMaps)
				return lvMapMaps;
			else if (tcMap.SelectedTab == tcMapTabCityIndexes)
				return lvMapCityIndexes;
			else if (tcMap.SelectedTab == tcMapTabVoices)
				return lvMapVoices;
			else if (tcMap.SelectedTab == tcMapTabAll)
				return lvMapAll;
			else return null;
		}
		ListView[] LvAllListViews()
		{
			return new ListView[] { lvMapMaps, lvMapCityIndexes, lvMapVoices, lvMapAll };
		}

		/// <summary>
		/// One entry of the version filter: a null item stands for all versions, an item with an
		/// empty version for a whole major number, and any other item for one major number and
		/// version.
		/// </summary>
		class ComboItem
		{
			NmItem nmItem;
			
			public ComboItem(NmItem nmItem)
			{
				this.NmItem = nmItem;
			}

			public NmItem NmItem
			{
				get { return nmItem; }
				set { nmItem = value; }
			}

			public override string ToString()
			{
				if (nmItem == null) 
					return "All versions";
				else if (!String.IsNullOrEmpty(nmItem.AttrVer))
					return String.Format("Maps {0} Version {1}", nmItem.MapMajor, nmItem.AttrVer);
				else
					return String.Format("Maps {0}", nmItem.MapMajor);
			}

		}
		/// <summary>
		/// Builds the filter from the local map files only: "All versions" first, then one entry
		/// per major number and one per major and version, ordered by major and then by
		/// NmUtils.VersionComparer. The previous choice is restored by major and version, else the
		/// first entry is selected. Setting the selection can raise
		/// cboxVersion_SelectedIndexChanged, which refreshes the lists with the new filter.
		/// </summary>
		void LvUpdateComboBoxVersions(Dictionary<FileInfo, NmItem>nmDict)
		{
			ComboItem curVersion = cboxVersion.SelectedItem as ComboItem;
			List<ComboItem> itemList = new List<ComboItem>();
			itemList.Add(new ComboItem(null)); // all versions
			List<int> majorList = new List<int>();
			foreach (NmItem nmInfo in nmDict.Values)
			{
				if (nmInfo.IsMap)
				{
					if (itemList.Find(delegate(ComboItem cb) { return cb.NmItem != null && cb.NmItem.MapMajor == nmInfo.MapMajor && cb.NmItem.AttrVer.Equals(nmInfo.AttrVer); }) == null)
						itemList.Add(new ComboItem(nmInfo));
					if (!majorList.Contains(nmInfo.MapMajor))
					{
						// Made without a version so that the search below treats it as the entry
						// for the whole major number.
						NmItem nmMajor = new NmItem(null, nmInfo.MapMajor);
						if (itemList.Find(delegate(ComboItem cb) { return (cb.NmItem != null && cb.NmItem.MapMajor == nmMajor.MapMajor && String.IsNullOrEmpty(cb.NmItem.AttrVer)); }) == null)
							itemList.Add(new ComboItem(nmMajor));
						majorList.Add(nmInfo.MapMajor);
					}
				}
			}
			itemList.Sort(delegate(ComboItem a, ComboItem b) { 
				if      (a.NmItem == null && b.NmItem == null)        { return 0;  }
				else if (a.NmItem == null)                            { return -1; }
				else if (b.NmItem == null)                            { return 1;  }
				else if (a.NmItem.MapMajor != b.NmItem.MapMajor) { return a.NmItem.MapMajor.CompareTo(b.NmItem.MapMajor); }
				else                                             { return NmUtils.VersionComparer(a.NmItem.AttrVer, b.NmItem.AttrVer); }
			});

			cboxVersion.BeginUpdate();
			cboxVersion.Items.Clear();
			cboxVersion.Items.AddRange(itemList.ToArray());
			if (curVersion != null && curVersion.NmItem != null)
			{
				ComboItem foundItem = itemList.Find(delegate(ComboItem cb) { return cb.NmItem != null && cb.NmItem.MapMajor == curVersion.NmItem.MapMajor && cb.NmItem.AttrVer.Equals(curVersion.NmItem.AttrVer); });
				cboxVersion.SelectedItem = (foundItem == null) ? itemList[0] : foundItem;
			}
			else
				cboxVersion.SelectedIndex = 0;
			cboxVersion.EndUpdate();
		}

		private void LvMapsUpdateExistingFileList()
		{
			LvMapsUpdateExistingFileList(false);
		}

		/// <summary>
		/// Refreshes the four local lists by mark and sweep: it scans the download directory (files
		/// that NmItem.ForFile does not recognise are left out), marks every row false, adds or
		/// re-marks rows for files that pass the version filter, then removes unmarked rows and
		/// sorts by name. The filter is rebuilt only when the call does not come from the filter
		/// itself.
		/// </summary>
		private void LvMapsUpdateExistingFileList(bool selectedIndexChanged)
		{
			Dictionary<FileInfo, NmItem> nmDict = new Dictionary<FileInfo, NmItem>();
			FileInfo[] fInfoArr = (new DirectoryInfo(CurMapDir())).GetFiles();
			foreach (FileInfo fInfo in fInfoArr)
			{
				NmItem nmInfo;
				if ((nmInfo = NmItem.ForFile(fInfo.FullName)) != null)
					nmDict.Add(fInfo, nmInfo);
			}
			if (!selectedIndexChanged)
				LvUpdateComboBoxVersions(nmDict);

			foreach (ListView lv in LvAllListViews())
			{
				// Each BeginUpdate here is paired with the EndUpdate in the second loop over the
				// same lists.
				lv.BeginUpdate();
				foreach (ListViewItem item in lv.Items)
					item.Tag = false;
			}
			ComboItem curVersion = cboxVersion.SelectedItem as ComboItem;

			foreach (FileInfo fInfo in nmDict.Keys)
			{
				NmItem nmInfo = nmDict[fInfo];

				// filter versions here
				if (curVersion.NmItem != null && (curVersion.NmItem.MapMajor != nmInfo.MapMajor ||
					(!nmInfo.AttrVer.Equals(String.Empty) &&
					 !curVersion.NmItem.AttrVer.Equals(String.Empty) &&
					 !curVersion.NmItem.AttrVer.Equals(nmInfo.AttrVer))))
					continue;

				foreach (ListView lv in LvAllListViews())
				{
					// The All Files tab gets every file that passes the filter; the other tabs
					// only their own type.
					if (lv == lvMapAll || 
						(lv == lvMapMaps && nmInfo.IsMap) || 
						(lv == lvMapCityIndexes && nmInfo.IsCityIndex) || 
						(lv == lvMapVoices && nmInfo.IsVoice))
					{
						ListViewItem lvItem = LvMapsGetLvExistingItem(lv, fInfo.Name);
						if (lvItem == null)
						{
							lvItem = new ListViewItem(fInfo.Name);
							ListViewItem.ListViewSubItem[] subItems = new ListViewItem.ListViewSubItem[]{
									new ListViewItem.ListViewSubItem(lvItem, SizeStr(fInfo.Length, SizeFormat.Size)) };
							lvItem.SubItems.AddRange(subItems);
							lv.Items.Add(lvItem);
						}
						lvItem.Tag = true;
					}
				}
			}
			foreach (ListView lv in LvAllListViews())
			{
				// remove items not existing any more
				List<ListViewItem> list = new List<ListViewItem>();
				foreach (ListViewItem item in lv.Items)
				{
					// Every row Tag was set to a bool above, so the cast holds.
					if (!(bool)item.Tag)
						list.Add(item);
				}
				foreach (ListViewItem item in list)
					lv.Items.Remove(item);

				// sort items
				List<ListViewItem> list2 = new List<ListViewItem>();
				foreach (ListViewItem item in lv.Items)
					list2.Add(item);
				list2.Sort(delegate(ListViewItem a, ListViewItem b) { return a.Text.CompareTo(b.Text); });
				lv.Items.Clear();
				lv.Items.AddRange(list2.ToArray());

				ResizeLvColumns(lv); // autosize to max-width of all subitems
				lv.EndUpdate();
			}
		}

		/// <summary>
		/// Linear search by exact file name, used to reuse existing rows.
		/// </summary>
		private ListViewItem LvMapsGetLvExistingItem(ListView lv, string filename)
		{
			foreach (ListViewItem item in lv.Items)
				if (item.Text == filename)
					return item;
			return null;
		}

		/// <summary>
		/// After a confirmation, deletes each selected file and its info file from the download
		/// directory, checking for cancel between files. The finally block refreshes the lists and
		/// selects the row at the first old index, or the last row when the list got shorter.
		/// </summary>
		private void LvMapsDeleteSelectedFiles(ListView lv)
		{
			if (lv == null || lv.SelectedItems.Count <= 0)
				return;

			DialogResult result = MessageBox.Show(string.Format("Really delete {0} files!", lv.SelectedItems.Count),
							"Delete confirmation", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
			if (result != DialogResult.OK) return;

			// Saved before the refresh, because the rows are rebuilt afterwards.
			int selectedIndex = lv.SelectedIndices[0];

			try
			{
				this.Cursor = Cursors.WaitCursor;

				CancelReset();
				foreach (ListViewItem lvItem in lv.SelectedItems)
				{
					if (CancelCheck()) return;
					string filePath = Path.Combine(CurMapDir(), lvItem.Text);
					DeleteFile(filePath);
					DeleteFile(NmItem.InfoFilenameFor(filePath));
				}
			}
			finally
			{
				LvMapsUpdateExistingFileList();
				foreach (ListViewItem item in lv.Items)
					item.Selected = false;
				if (selectedIndex >= lv.Items.Count)
					selectedIndex = lv.Items.Count - 1;
				lv.Focus();
				if (selectedIndex >= 0)
				{
					lv.Items[selectedIndex].Focused = true;
					lv.Items[selectedIndex].Selected = true;
				}
				this.Cursor = Cursors.Default;
			}
		}


		private void lvMaps_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateEnabled();
		}

		/// <summary>
		/// Delete removes the selected local files after confirmation; Ctrl+A selects all rows of
		/// the list that has focus.
		/// </summary>
		private void lvMaps_KeyDown(object sender, KeyEventArgs e)
		{
			ListView lv = (ListView)sender;
			if (e.KeyCode == Keys.Delete)
			{
				LvMapsDeleteSelectedFiles(lv);
				e.Handled = true;
			}
			else if (e.Control && e.KeyCode == Keys.A)
			{
				lv.BeginUpdate();
				foreach (ListViewItem item in lv.Items)
					item.Selected = true;
				lv.EndUpdate();
				e.Handled = true;
			}
		}

		/// <summary>
		/// Right-click adds the row under the pointer to the selection without clearing the rest,
		/// so a multi-selection survives. The single menu item deletes the selected files of the
		/// active tab, which is the list that was clicked.
		/// </summary>
		private void lvMaps_MouseDown(object sender, MouseEventArgs e)
		{
			ListView senderLv = (ListView)sender;
			base.OnMouseDown(e);

			// Show menu only if the right mouse button is clicked.
			if (e.Button == MouseButtons.Right)
			{
				// Point where the mouse is clicked.
				Point p = new Point(e.X, e.Y);
				// Get the item that is clicked on.
				ListViewItem lvItem = senderLv.GetItemAt(p.X, p.Y);
				// Sanity check
				if (lvItem != null)
					lvItem.Selected = true;
            
				if (senderLv.SelectedItems.Count <= 0)
					return;

				if (contextMenu != null) contextMenu.Dispose();
				ContextMenuStrip lvMapMapsMenu = contextMenu = new ContextMenuStrip();
				lvMapMapsMenu.RenderMode = ToolStripRenderMode.System;
				lvMapMapsMenu.ShowImageMargin = false;
				System.Windows.Forms.ToolStripItem tsi;
				tsi = new ToolStripMenuItem("Delete file(s)");
				tsi.Tag = 1;
				tsi.Enabled = senderLv.SelectedItems.Count > 0;
				tsi.Click += new EventHandler(lvMaps_RightClick);
				lvMapMapsMenu.Items.Add(tsi);
				
				// Show menu.
				lvMapMapsMenu.Show(senderLv, e.Location);
			}
		}

		// One of the context menu items were clicked
		private void lvMaps_RightClick(object sender, EventArgs e)
		{
			ToolStripMenuItem tsi = (ToolStripMenuItem)sender;
			int tsiTag = (int)tsi.Tag;

			// delete one or more files from local dir
			if (tsiTag == 1)
				LvMapsDeleteSelectedFiles(LvActiveListView());
		}
		
		private void lvMaps_DoubleClick(object sender, EventArgs e)
		{
		}
	
		#endregion

		/// <summary>
		/// Both check boxes share this handler, because they only change which radio buttons and
		/// fetch button are enabled.
		/// </summary>
		private void CbNokiaMapsCheckedChanged(object sender, EventArgs e)
		{
			UpdateEnabled();

		}

		private void btnExportVersionInfo_Click(object sender, EventArgs e)
		{
			new ExportForm().ShowDialog(this);
		}

		/// <summary>
		/// The Extract button depends on the selection of the tab now shown.
		/// </summary>
		private void tcMap_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateEnabled();
		}

		private void cboxVersion_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Passing true skips rebuilding the filter, which would change its selection again
			// from inside its own handler.
			LvMapsUpdateExistingFileList(true);
		}

	}
}

/*
 * Dialog that collects a map folder path, typed or picked with the folder browser, and closes with
 * OK only when NmUtils.IsValidMapsDir accepts the path; the caller reads SelectedPath afterwards.
 * Its two static helpers are also called from outside, as Options does for its folder button.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TalteFen;

namespace FenvaDor
{
	/// <summary>
	/// Asks for the map folder whose map files are to be removed.
	/// </summary>
	public class ClearMapsForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label labPath;
		private System.Windows.Forms.TextBox tbPath;
		private System.Windows.Forms.Button btnPath;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public ClearMapsForm()
		{
			InitializeComponent();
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
			this.labPath = new System.Windows.Forms.Label();
			this.tbPath = new System.Windows.Forms.TextBox();
			this.btnPath = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labPath
			// 
			this.labPath.AutoSize = true;
			this.labPath.Location = new System.Drawing.Point(12, 9);
			this.labPath.Name = "labPath";
			this.labPath.Text = "Remove the map files (diskcache, MapLoader, FenvaDor.xml) in:";
			// 
			// tbPath
			// 
			this.tbPath.Location = new System.Drawing.Point(12, 27);
			this.tbPath.Name = "tbPath";
			this.tbPath.Size = new System.Drawing.Size(390, 20);
			this.tbPath.TabIndex = 0;
			// 
			// btnPath
			// 
			this.btnPath.Location = new System.Drawing.Point(408, 25);
			this.btnPath.Name = "btnPath";
			this.btnPath.Size = new System.Drawing.Size(30, 23);
			this.btnPath.TabIndex = 1;
			this.btnPath.Text = "...";
			this.btnPath.Click += new System.EventHandler(this.btnPath_Click);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(282, 60);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(363, 60);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			// 
			// ClearMapsForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(450, 95);
			this.Controls.Add(this.labPath);
			this.Controls.Add(this.tbPath);
			this.Controls.Add(this.btnPath);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ClearMapsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Clean map dir";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		public string SelectedPath
		{
			get { return tbPath.Text; }
			set { tbPath.Text = value; }
		}

		/// <summary>
		/// Lets the user choose a folder; returns the one given when the user cancels.
		/// </summary>
		internal static string BrowseMapsDir(IWin32Window owner, string path)
		{
			FolderBrowserDialog dlg = new FolderBrowserDialog();
			// A path that does not exist is not preset, so the browser opens at its own default
			// location.
			if (Directory.Exists(path))
				dlg.SelectedPath = path;
			// On cancel the path passed in comes back unchanged, so assigning the result keeps
			// whatever the user had typed.
			return (dlg.ShowDialog(owner) == DialogResult.OK) ? dlg.SelectedPath : path;
		}

		/// <summary>
		/// True for a folder that NmUtils.IsValidMapsDir accepts; else tells the user so.
		/// </summary>
		internal static bool CheckMapsDir(string path)
		{
			if (NmUtils.IsValidMapsDir(path, true))
				return true;
			MessageBox.Show(string.Format("The folder{0}    {1}{0}is not a map folder: it holds other files.", Environment.NewLine, path),
				"ERROR: Invalid map folder!", MessageBoxButtons.OK, MessageBoxIcon.Error);
			return false;
		}

		private void btnPath_Click(object sender, EventArgs e)
		{
			SelectedPath = BrowseMapsDir(this, SelectedPath);
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// btnOK has no DialogResult of its own, so when the check fails the dialog stays open
			// after the error message.
			if (CheckMapsDir(SelectedPath))
				DialogResult = DialogResult.OK;
		}
	}
}

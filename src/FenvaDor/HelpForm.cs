/*
 * Shows a fixed help text on a label that fills the resizable window, walking through the
 * program's steps from fetching map infos to scheduling, downloading and extracting them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FenvaDor
{
	/// <summary>
	/// A short help on the steps of the program.
	/// </summary>
	public class HelpForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label labHelp;

		public HelpForm()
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
			this.labHelp = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// labHelp
			// 
			this.labHelp.Dock = System.Windows.Forms.DockStyle.Fill;
			this.labHelp.Name = "labHelp";
			this.labHelp.Padding = new System.Windows.Forms.Padding(6);
			this.labHelp.TabIndex = 0;
			this.labHelp.Text = "1. Get map infos: choose Nokia Maps 2 and/or 3, the current or all versions, and press "
				+ "\"Get Map Infos from NOKIA Server\". The tree lists voices, the map loader software, the compatible "
				+ "devices and the maps of each version. Extras > Options sets the map server and an HTTP proxy.\r\n\r\n"
				+ "2. Schedule: select a node and press \">>\", double-click it or right-click it to add the item, its "
				+ "direct subitems or all its subitems. A map brings its city indexes and map tiles along. \"<<\", "
				+ "the Delete key or a double-click removes items from the schedule.\r\n\r\n"
				+ "3. Download: choose the local folder with \"...\" and press \"Start Download\". Each file is saved "
				+ "with its *_info.xml and listed under Local Nokia Maps Files. \"Cancel\" stops the download.\r\n\r\n"
				+ "4. Extract: select local zip files and press \"Extract file(s)...\", choose the map folder and what "
				+ "to do with existing files. \"Clean map dir...\" removes the map files from a map folder, "
				+ "Extras > Show map history lists what was extracted, \"Show Log...\" shows what the last operation did.";
			// 
			// HelpForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(500, 320);
			this.Controls.Add(this.labHelp);
			this.Name = "HelpForm";
			this.ShowInTaskbar = false;
			this.Text = "FenvaDor Help";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}

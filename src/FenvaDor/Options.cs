/*
 * Dialog that edits three options from OptionManager: the download folder, the map server and the
 * HTTP proxy. The constructor loads their current values, so an unset server shows the built-in
 * default. OK writes all three back to the registry, and through OptionManager.Set the server
 * NmRequest uses changes at once.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FenvaDor
{
	/// <summary>
	/// Edits the map folder, the map server and the HTTP proxy; OK saves them.
	/// </summary>
	public class Options : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label labMapDir;
		private System.Windows.Forms.TextBox tbMapDir;
		private System.Windows.Forms.Button btnMapDir;
		private System.Windows.Forms.Label labServer;
		private System.Windows.Forms.TextBox tbServer;
		private System.Windows.Forms.Label labProxy;
		private System.Windows.Forms.TextBox tbProxy;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public Options()
		{
			InitializeComponent();
			tbMapDir.Text = OptionManager.Get(OptionManager.optMapDir);
			tbServer.Text = OptionManager.Get(OptionManager.optNokiaMapsServer);
			tbProxy.Text = OptionManager.Get(OptionManager.optHttpProxy);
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
			this.labMapDir = new System.Windows.Forms.Label();
			this.tbMapDir = new System.Windows.Forms.TextBox();
			this.btnMapDir = new System.Windows.Forms.Button();
			this.labServer = new System.Windows.Forms.Label();
			this.tbServer = new System.Windows.Forms.TextBox();
			this.labProxy = new System.Windows.Forms.Label();
			this.tbProxy = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labMapDir
			// 
			this.labMapDir.AutoSize = true;
			this.labMapDir.Location = new System.Drawing.Point(12, 9);
			this.labMapDir.Name = "labMapDir";
			this.labMapDir.Text = "Map folder (downloads):";
			// 
			// tbMapDir
			// 
			this.tbMapDir.Location = new System.Drawing.Point(12, 27);
			this.tbMapDir.Name = "tbMapDir";
			this.tbMapDir.Size = new System.Drawing.Size(390, 20);
			this.tbMapDir.TabIndex = 0;
			// 
			// btnMapDir
			// 
			this.btnMapDir.Location = new System.Drawing.Point(408, 25);
			this.btnMapDir.Name = "btnMapDir";
			this.btnMapDir.Size = new System.Drawing.Size(30, 23);
			this.btnMapDir.TabIndex = 1;
			this.btnMapDir.Text = "...";
			this.btnMapDir.Click += new System.EventHandler(this.btnMapDir_Click);
			// 
			// labServer
			// 
			this.labServer.AutoSize = true;
			this.labServer.Location = new System.Drawing.Point(12, 57);
			this.labServer.Name = "labServer";
			this.labServer.Text = "Map server (host or host:port):";
			// 
			// tbServer
			// 
			this.tbServer.Location = new System.Drawing.Point(12, 75);
			this.tbServer.Name = "tbServer";
			this.tbServer.Size = new System.Drawing.Size(426, 20);
			this.tbServer.TabIndex = 2;
			// 
			// labProxy
			// 
			this.labProxy.AutoSize = true;
			this.labProxy.Location = new System.Drawing.Point(12, 105);
			this.labProxy.Name = "labProxy";
			this.labProxy.Text = "HTTP proxy (host:port, empty for none):";
			// 
			// tbProxy
			// 
			this.tbProxy.Location = new System.Drawing.Point(12, 123);
			this.tbProxy.Name = "tbProxy";
			this.tbProxy.Size = new System.Drawing.Size(426, 20);
			this.tbProxy.TabIndex = 3;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(282, 158);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(363, 158);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			// 
			// Options
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(450, 193);
			this.Controls.Add(this.labMapDir);
			this.Controls.Add(this.tbMapDir);
			this.Controls.Add(this.btnMapDir);
			this.Controls.Add(this.labServer);
			this.Controls.Add(this.tbServer);
			this.Controls.Add(this.labProxy);
			this.Controls.Add(this.tbProxy);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Options";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Options";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private void btnMapDir_Click(object sender, EventArgs e)
		{
			tbMapDir.Text = ClearMapsForm.BrowseMapsDir(this, tbMapDir.Text);
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// The text is stored as entered, and btnOK's DialogResult closes the dialog after this
			// handler. An empty proxy later makes OptionManager.GetProxy return null, meaning no
			// proxy.
			OptionManager.Set(OptionManager.optMapDir, tbMapDir.Text);
			OptionManager.Set(OptionManager.optNokiaMapsServer, tbServer.Text);
			OptionManager.Set(OptionManager.optHttpProxy, tbProxy.Text);
		}
	}
}

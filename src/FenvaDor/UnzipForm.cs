/*
 * Dialog that asks for the folder to extract into and how to treat files that already exist there.
 * The combo box's selected index is cast straight to OverwriteSpec, so the item order in
 * InitializeComponent must follow the enum order. OK closes the dialog only when
 * ClearMapsForm.CheckMapsDir accepts the folder, and Cancel closes it through the button's
 * DialogResult.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TalteFen;

namespace FenvaDor
{
	/// <summary>
	/// Asks for the map folder to extract into and what to do with files that exist there.
	/// </summary>
	public class UnzipForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// How DoOverwrite treats a file that exists; the combo box lists them in this order.
		/// </summary>
		public enum OverwriteSpec
		{
			Never, Always, Clear,
			DateYoungerSmaller, DateOlderSmaller, DateYoungerBigger, DateOlderBigger,
			SizeSmallerYounger, SizeBiggerYounger, SizeSmallerOlder, SizeBiggerOlder
		}

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label labDstDir;
		private System.Windows.Forms.TextBox tbDstDir;
		private System.Windows.Forms.Button btnDstDir;
		private System.Windows.Forms.Label labOverMode;
		private System.Windows.Forms.ComboBox cboxOverMode;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public UnzipForm()
		{
			InitializeComponent();
			// Selects Never, index 0, so OverMode has a value before the user picks one.
			cboxOverMode.SelectedIndex = (int)OverwriteSpec.Never;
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
			this.labDstDir = new System.Windows.Forms.Label();
			this.tbDstDir = new System.Windows.Forms.TextBox();
			this.btnDstDir = new System.Windows.Forms.Button();
			this.labOverMode = new System.Windows.Forms.Label();
			this.cboxOverMode = new System.Windows.Forms.ComboBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labDstDir
			// 
			this.labDstDir.AutoSize = true;
			this.labDstDir.Location = new System.Drawing.Point(12, 9);
			this.labDstDir.Name = "labDstDir";
			this.labDstDir.Text = "Map folder to extract into:";
			// 
			// tbDstDir
			// 
			this.tbDstDir.Location = new System.Drawing.Point(12, 27);
			this.tbDstDir.Name = "tbDstDir";
			this.tbDstDir.Size = new System.Drawing.Size(390, 20);
			this.tbDstDir.TabIndex = 0;
			// 
			// btnDstDir
			// 
			this.btnDstDir.Location = new System.Drawing.Point(408, 25);
			this.btnDstDir.Name = "btnDstDir";
			this.btnDstDir.Size = new System.Drawing.Size(30, 23);
			this.btnDstDir.TabIndex = 1;
			this.btnDstDir.Text = "...";
			this.btnDstDir.Click += new System.EventHandler(this.btnDstDir_Click);
			// 
			// labOverMode
			// 
			this.labOverMode.AutoSize = true;
			this.labOverMode.Location = new System.Drawing.Point(12, 57);
			this.labOverMode.Name = "labOverMode";
			this.labOverMode.Text = "Existing files:";
			// 
			// cboxOverMode
			// 
			this.cboxOverMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboxOverMode.Items.AddRange(new object[] {
            "Never overwrite existing files",
            "Always overwrite existing files",
            "Remove all map files before extracting",
            "Overwrite with newer files; at the same date, with bigger files",
            "Overwrite with older files; at the same date, with bigger files",
            "Overwrite with newer files; at the same date, with smaller files",
            "Overwrite with older files; at the same date, with smaller files",
            "Overwrite with bigger files; at the same size, with older files",
            "Overwrite with smaller files; at the same size, with older files",
            "Overwrite with bigger files; at the same size, with newer files",
            "Overwrite with smaller files; at the same size, with newer files"});
			this.cboxOverMode.Location = new System.Drawing.Point(12, 75);
			this.cboxOverMode.Name = "cboxOverMode";
			this.cboxOverMode.Size = new System.Drawing.Size(426, 21);
			this.cboxOverMode.TabIndex = 2;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(282, 110);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(363, 110);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			// 
			// UnzipForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(450, 145);
			this.Controls.Add(this.labDstDir);
			this.Controls.Add(this.tbDstDir);
			this.Controls.Add(this.btnDstDir);
			this.Controls.Add(this.labOverMode);
			this.Controls.Add(this.cboxOverMode);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UnzipForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Extract file(s)";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		public string DstDir
		{
			get { return tbDstDir.Text; }
			set { tbDstDir.Text = value; }
		}

		public OverwriteSpec OverMode
		{
			// Moving an item in the combo box list changes which spec its index stands for.
			get { return (OverwriteSpec)cboxOverMode.SelectedIndex; }
		}

		private void btnDstDir_Click(object sender, EventArgs e)
		{
			DstDir = ClearMapsForm.BrowseMapsDir(this, DstDir);
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// When the folder is not accepted, DialogResult stays unset and the dialog stays open.
			if (ClearMapsForm.CheckMapsDir(DstDir))
				DialogResult = DialogResult.OK;
		}
	}
}

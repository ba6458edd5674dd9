/*
 * Shows a small fixed dialog with no control box that reports a blocking operation on two lines.
 * Show builds it, sets the caption and first line, shows it over the owner and paints it at once,
 * then returns it so the caller can update Line2 while it works.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FenvaDor
{
	/// <summary>
	/// Small window that tells what a blocking operation is doing.
	/// </summary>
	public class Progress : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label labLine1;
		private System.Windows.Forms.Label labLine2;

		public Progress()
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
			this.labLine1 = new System.Windows.Forms.Label();
			this.labLine2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// labLine1
			// 
			this.labLine1.Location = new System.Drawing.Point(12, 9);
			this.labLine1.Name = "labLine1";
			this.labLine1.Size = new System.Drawing.Size(400, 36);
			this.labLine1.TabIndex = 0;
			// 
			// labLine2
			// 
			this.labLine2.Location = new System.Drawing.Point(12, 50);
			this.labLine2.Name = "labLine2";
			this.labLine2.Size = new System.Drawing.Size(400, 20);
			this.labLine2.TabIndex = 1;
			// 
			// Progress
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(424, 80);
			this.ControlBox = false;
			this.Controls.Add(this.labLine1);
			this.Controls.Add(this.labLine2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "Progress";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}
		#endregion

		public static Progress Show(Form owner, string text, string caption)
		{
			Progress dlg = new Progress();
			dlg.Text = caption;
			dlg.labLine1.Text = text;
			dlg.Show(owner);
			// The caller's work blocks the message loop that would otherwise paint the new dialog,
			// so it is repainted here before returning.
			dlg.Refresh();
			return dlg;
		}

		/// <summary>
		/// Sets the second line and repaints it at once, while the caller blocks.
		/// </summary>
		public string Line2
		{
			set
			{
				labLine2.Text = value;
				labLine2.Refresh();
			}
		}
	}
}

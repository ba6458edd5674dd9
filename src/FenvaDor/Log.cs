/*
 * Holds a read-only, unwrapped text log owned by another form; callers append lines, clear it and
 * toggle its visibility. A user's close is cancelled and turned into a hide, so the same instance
 * and its text survive.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FenvaDor
{
	/// <summary>
	/// Window with the lines of the last operation. Closing it only hides it.
	/// </summary>
	public class Log : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.TextBox tbLog;

		public Log(Form owner)
		{
			InitializeComponent();
			this.Owner = owner;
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
			this.tbLog = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// tbLog
			// 
			this.tbLog.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tbLog.Font = new System.Drawing.Font("Courier New", 8.25F);
			this.tbLog.Multiline = true;
			this.tbLog.Name = "tbLog";
			this.tbLog.ReadOnly = true;
			this.tbLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.tbLog.TabIndex = 0;
			this.tbLog.WordWrap = false;
			// 
			// Log
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(700, 300);
			this.Controls.Add(this.tbLog);
			this.Name = "Log";
			this.ShowInTaskbar = false;
			this.Text = "Log";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Log_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		public void AppendLine(string line)
		{
			tbLog.AppendText(line + Environment.NewLine);
		}

		public void AppendLine(string format, params object[] args)
		{
			// Uses string.Format, so literal braces in the format must be doubled.
			AppendLine(string.Format(format, args));
		}

		public void Clear()
		{
			tbLog.Clear();
		}

		public void ToggleVisible()
		{
			if (Visible)
				Hide();
			else
				Show();
		}

		private void Log_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Only a user close becomes a hide; closes for other reasons, such as the owner
			// closing, go ahead.
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
			}
		}
	}
}

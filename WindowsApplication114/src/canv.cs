/*
 * Sheet window: an MDI child of Form1 that holds one BelreRex.CanvasControl and passes Form1's
 * calls on to it. It also turns the keys it receives into the command strings that
 * CanvasControl.Insert understands. Whatever reaches the sheet through Insert (but "RECALC"),
 * SetColor or SetSize marks it edited in Form1.edited[posit], and a successful SaveCanvas clears
 * that mark.
 * The save prompt on closing belongs to Form1, so this window never asks anything itself.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EquationCanvas
{
	/// <summary>
	/// Окно листа (MDI child) с одним CanvasControl
	/// </summary>
	public class canv : Form
	{
		private BelreRex.CanvasControl cc;

		/// <summary>
		/// Index of this sheet in Form1's parallel arrays; Form1 sets and renumbers it.
		/// </summary>
		public int posit;
		/// <summary>
		/// Form1's status bar panel, shared by all sheets.
		/// </summary>
		public StatusBarPanel sbp;

		public canv()
		{
			this.cc = new BelreRex.CanvasControl();
			this.cc.Location = new Point(0, 0);
			this.cc.Size = this.ClientSize;
			this.Controls.Add(this.cc);
		}

		public int ScrollLength
		{
			get { return this.cc.ScrollLength; }
			set { this.cc.ScrollLength = value; }
		}

		/// <summary>
		/// The sheet always fills the client area; a minimized window is skipped, because its
		/// client area is empty and the sheet's inner sizes would become negative.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (this.cc != null && this.WindowState != FormWindowState.Minimized)
				this.cc.CanvasResize(this.ClientSize.Width, this.ClientSize.Height);
		}

		public void Insert(string value)
		{
			this.cc.Insert(value);
			if (value != "RECALC") this.MarkEdited();
		}

		public void ExportHTML()
		{
			this.cc.ExportHTML();
		}

		public void SetColor(Color color, int slot)
		{
			this.cc.SetColor(color, slot);
			this.MarkEdited();
		}

		public void SetSize(int size)
		{
			this.cc.SetSize(size);
			this.MarkEdited();
		}

		/// <summary>
		/// Writes the sheet to file. Only a successful save counts the sheet as unchanged, so a
		/// cancelled Save As (file "") keeps the unsaved mark.
		/// </summary>
		public bool SaveCanvas(string file, bool outside)
		{
			bool ok = this.cc.SaveToXML(file, outside);
			if (ok)
			{
				this.cc.edited = false;
				if (WindowsApplication114.Form1.edited != null && this.posit < WindowsApplication114.Form1.edited.Length)
					WindowsApplication114.Form1.edited[this.posit] = false;
			}
			return ok;
		}

		/// <summary>
		/// Opens a sheet file into this window; a freshly opened sheet counts as unchanged.
		/// </summary>
		public bool OpenCanvas(string file, bool outside)
		{
			bool ok = this.cc.OpenFile(file, outside);
			if (WindowsApplication114.Form1.edited != null && this.posit < WindowsApplication114.Form1.edited.Length)
				WindowsApplication114.Form1.edited[this.posit] = false;
			return ok;
		}

		// отметка "лист изменён" в Form1
		private void MarkEdited()
		{
			if (WindowsApplication114.Form1.edited != null && this.posit < WindowsApplication114.Form1.edited.Length)
				WindowsApplication114.Form1.edited[this.posit] = true;
		}

		/// <summary>
		/// Special keys are taken here, before the form or a focused child can use them (a Form
		/// eats arrows and Tab), and returning true also stops their KeyPress.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			string value = null;
			switch (keyData)
			{
				case Keys.Left: value = "LEFT"; break;
				case Keys.Right: value = "RIGHT"; break;
				case Keys.Up: value = "UP"; break;
				case Keys.Down: value = "DOWN"; break;
				case Keys.Back: value = "BACK"; break;
				case Keys.Delete: value = "DELETE"; break;
				case Keys.Enter: value = "\r"; break;
				case Keys.Tab: value = "TAB"; break;
				case Keys.Control | Keys.C: value = "COPY"; break;
				case Keys.Control | Keys.X: value = "CUT"; break;
				case Keys.Control | Keys.V: value = "PASTE"; break;
				case Keys.Control | Keys.Z: value = "UNDO"; break;
				case Keys.Control | Keys.Y: value = "REDO"; break;
				case Keys.Control | Keys.A: value = "SELECTALL"; break;
			}
			if (value != null)
			{
				this.Insert(value);
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>
		/// Printable characters go to the sheet as one-character strings. Control characters
		/// ('\b', '\r', '\t', Ctrl+letter) are skipped, since the special keys were already sent by
		/// ProcessCmdKey. Ctrl alone blocks a character; Ctrl+Alt (AltGr) does not.
		/// </summary>
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			if (e.KeyChar >= ' ' && (Control.ModifierKeys & (Keys.Control | Keys.Alt)) != Keys.Control)
			{
				this.Insert(e.KeyChar.ToString());
				e.Handled = true;
			}
		}
	}
}

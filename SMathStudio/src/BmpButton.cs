/*
 * Draws a keypad key into an off-screen bitmap shown by a child PictureBox and turns taps and
 * drags on it into text inserted into the active worksheet. A press sets IsClick and draws the key
 * shifted by one pixel. Each move redraws it with the symbol for the direction the finger has left
 * the key toward. Release inserts that symbol into Form1.canvasControl[Form1.canvasNum] and resets
 * the state. Slot 0 is the centre symbol, 1 up, 2 down, 3 left and 4 right; an empty string in
 * text turns that direction off.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WindowsApplication114;

namespace SMathStudio
{
	public class BmpButton : System.Windows.Forms.Control
	{
		protected int width, height;
		protected Image[] bmp;
		protected string[] text;
		protected Graphics g;
		protected Font font;
		protected Brush brush = new SolidBrush(Color.Black);
		protected Pen pen = new Pen(Color.Black);
		private System.Windows.Forms.PictureBox pb1 = new PictureBox();
		private Bitmap page;
		/// <summary>
		/// For each slot, whether an opening parenthesis follows the inserted text.
		/// </summary>
		public bool[] IsFunction = new bool[5];
		/// <summary>
		/// Set by a left press on the key and cleared on release; the move and up handlers act only
		/// while it is set.
		/// </summary>
		private bool IsClick = false;

		public Image[] Image
		{
			get
			{
				return bmp;
			}
			set
			{
				bmp = value;
				Invalidate();
			}
		}

		public string[] Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
				Painter(0, 0, Enabled, 0);
			}
		}
		
		/// <summary>
		/// width and height fix the size of the control, the picture box and every bitmap Painter draws.
		/// </summary>
		public BmpButton(int width, int height, int FontSize)
		{
			this.width = width;
			this.height = height;
			font = new Font("Microsoft Sans Serif", FontSize);

			pb1.Location = new Point(0,0);
			pb1.Size = new Size(width, height);

			pb1.MouseUp += new MouseEventHandler(pb1_MouseUp);
			pb1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pb1_MouseMove);
			pb1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pb1_MouseDown);
			this.Controls.Add(pb1);

			this.Size = new Size(width, height);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			Painter(0, 0, Enabled, 0);
		}

		/// <summary>
		/// Rebuilds the whole key image on each call. px and py shift the face by one pixel to look
		/// pressed, and mass picks which slot's symbol is shown. text is indexed up to 4, so it
		/// must hold five entries.
		/// </summary>
		private void Painter(int px, int py, bool enabled, int mass)
		{
			if(bmp != null || text != null)
			{
			// the face shown so far and its Graphics are released once the new face is drawn
			Bitmap old = page;
			if(g != null) g.Dispose();
			page = new Bitmap(width, height);
			g = Graphics.FromImage(page);
			using(Brush face = new SolidBrush(Color.FromArgb(236, 233, 216))) g.FillRectangle(face, 0, 0, page.Width, page.Height);
				// The enabled check covers only the symbol drawing, so a disabled key still shows
				// its background, direction lines and frame.
				if(enabled)
					
				if(bmp == null || bmp[mass] == null)
					g.DrawString(text[mass], font, brush, page.Width/2 - g.MeasureString(text[mass], font).Width/2 + px,
						page.Height/2 - g.MeasureString(text[mass], font).Height/2 +  py - 1);
				else g.DrawImage(bmp[mass], px, py);

				// Blue lines mark the available drag directions: top for slot 1, bottom for 2,
				// left for 3 and right for 4.
				Pen p1 = Pens.Blue;
				if(text[1] != "")
					g.DrawLine(p1, 1+px, 1+py, page.Width-2+px, 1+py);
				if(text[2] != "")
					g.DrawLine(p1, 1, page.Height-2, page.Width-2, page.Height-2);
				if(text[3] != "")
					g.DrawLine(p1, 1+px, 1+py, 1+px, page.Height-2+py);
				if(text[4] != "")
					g.DrawLine(p1, page.Width-2, 1, page.Width-2, page.Height-2);
			
				// Two frames, one at the pressed offset and one fixed, give the key a sunken edge
				// when px and py are 1.
				g.DrawRectangle(pen, px, py, page.Width-1, page.Height-1);
				g.DrawRectangle(pen, 0, 0, page.Width-1, page.Height-1);


				pb1.Image = page;
				if(old != null) old.Dispose();
			}
				
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged (e);
			Painter(0, 0, Enabled, 0);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
			Painter(0, 0, Enabled, 0);
		}

		private void pb1_MouseDown(object sender, MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Left)
			{
				IsClick = true;
				Painter(1, 1, Enabled, 0);
			}
		}

		private void pb1_MouseMove(object sender, MouseEventArgs e)
		{
			// Bounds are inclusive, so a pointer exactly on an edge counts as inside. A point past
			// both an X and a Y edge, such as after a diagonal drag, or past an edge whose slot is
			// empty, falls back to the unpressed look.
			if(e.Button == MouseButtons.Left)
			if(IsClick)
				if(e.X >=0 && e.X <= page.Width && e.Y >= 0 && e.Y <= page.Height)
					Painter(1, 1, Enabled, 0);
				else  if(e.X >=0 && e.X <= page.Width && e.Y < 0 && text[1] != "")
					Painter(1, 1, Enabled, 1);
				else  if(e.X >=0 && e.X <= page.Width && e.Y > page.Height && text[2] != "")
					Painter(1, 1, Enabled, 2);
				else  if(e.X < 0 && e.Y >= 0 && e.Y <= page.Height && text[3] != "")
					Painter(1, 1, Enabled, 3);
				else  if(e.X > page.Width && e.Y >= 0 && e.Y <= page.Height && text[4] != "")
					Painter(1, 1, Enabled, 4);
				else  Painter(0, 0, Enabled, 0);
		}

		private void pb1_MouseUp(object sender, MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Left)
			if(IsClick)
			{
				// Nothing is inserted unless Form1.edited is non-empty. The slot is chosen by the
				// same direction tests as in the move handler. For example, with text[0] "sin" and
				// IsFunction[0] true, a release inside the key inserts "sin(".
				if(Form1.edited != null && Form1.edited.Length > 0)
				{
					if(e.X >=0 && e.X <= page.Width && e.Y >= 0 && e.Y <= page.Height)
						Form1.canvasControl[Form1.canvasNum].Insert(text[0] + (IsFunction[0] ? "(" : ""));
					else  if(e.X >=0 && e.X <= page.Width && e.Y < 0 && text[1] != "")
						Form1.canvasControl[Form1.canvasNum].Insert(text[1] + (IsFunction[1] ? "(" : ""));
					else  if(e.X >=0 && e.X <= page.Width && e.Y > page.Height && text[2] != "")
						Form1.canvasControl[Form1.canvasNum].Insert(text[2] + (IsFunction[2] ? "(" : ""));
					else  if(e.X < 0 && e.Y >= 0 && e.Y <= page.Height && text[3] != "")
						Form1.canvasControl[Form1.canvasNum].Insert(text[3] + (IsFunction[3] ? "(" : ""));
					else  if(e.X > page.Width && e.Y >= 0 && e.Y <= page.Height && text[4] != "")
						Form1.canvasControl[Form1.canvasNum].Insert(text[4] + (IsFunction[4] ? "(" : ""));
					// The current canvas is marked as edited even when the release lands in a
					// corner and nothing was inserted.
					Form1.edited[Form1.canvasNum] = true;
				}

				// Whenever a left press ends, the key is redrawn unpressed and the state cleared,
				// whether or not anything was inserted.
				Painter(0, 0, Enabled, 0);
				IsClick = false;
			}
			}
	}
}

/*
 * Palette windows of the Вид→Панели menu. Each is a small tool window around one palette panel
 * (TabsControl), whose keys insert straight into the active sheet. Form1 creates the windows as
 * field initialisers, before LangSelection is loaded, so the TabsControl is built only on the
 * first Show (OnLoad). Closing a palette, from its own close box or from the panel's close glyph,
 * only hides it, so the instance survives, and clears its check mark in Form1's menu.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SMathStudio;

namespace WindowsApplication114
{
	/// <summary>
	/// Общая часть панелей Form2..Form6
	/// </summary>
	public abstract class Palette : Form
	{
		/// <summary>
		/// Main window; Form1_Load sets it before any palette can be shown.
		/// </summary>
		public Form1 f1;

		private TabsType kind;
		private TabsControl tc;

		protected Palette(TabsType kind, string caption)
		{
			this.kind = kind;
			this.Text = caption;
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.ShowInTaskbar = false;
		}

		/// <summary>
		/// Form1's menu entry whose check mark mirrors this palette.
		/// </summary>
		protected abstract MenuItem Item { get; }

		// первый Show: LangSelection уже загружен
		protected override void OnLoad(EventArgs e)
		{
			if (this.tc == null)
			{
				this.tc = new TabsControl(this.kind);
				this.tc.Location = new Point(0, 0);
				this.ClientSize = this.tc.Size;
				this.Controls.Add(this.tc);
				this.tc.VisibleChanged += new EventHandler(this.tc_VisibleChanged);
			}
			base.OnLoad(e);
		}

		/// <summary>
		/// The close box only hides the window. Other reasons (the owner Form1 closing, the
		/// application exiting) are let through, since a cancel there would stop Form1 closing.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				this.HidePalette();
			}
		}

		/// <summary>
		/// The panel's close glyph hides only the TabsControl. The window is still visible then,
		/// unlike when the window itself is hidden, which also raises this event.
		/// </summary>
		private void tc_VisibleChanged(object sender, EventArgs e)
		{
			if (this.Visible && !this.tc.Visible)
			{
				this.HidePalette();
				this.tc.Show();	// панель снова видима для следующего Show
			}
		}

		private void HidePalette()
		{
			this.Hide();
			if (this.f1 != null) this.Item.Checked = false;
		}
	}

	public class Form2 : Palette
	{
		public Form2() : base(TabsType.Number, "Арифметика") {}
		protected override MenuItem Item => this.f1.menuItem8;
	}

	public class Form3 : Palette
	{
		public Form3() : base(TabsType.Matrix, "Матрицы") {}
		protected override MenuItem Item => this.f1.menuItem12;
	}

	public class Form4 : Palette
	{
		public Form4() : base(TabsType.Symbols, "Символы") {}
		protected override MenuItem Item => this.f1.menuItem14;
	}

	public class Form5 : Palette
	{
		public Form5() : base(TabsType.Functions, "Функции") {}
		protected override MenuItem Item => this.f1.menuItem15;
	}

	public class Form6 : Palette
	{
		public Form6() : base(TabsType.Boolean, "Булева") {}
		protected override MenuItem Item => this.f1.menuItem32;
	}
}

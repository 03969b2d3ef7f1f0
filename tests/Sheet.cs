/*
 * Drives the worksheet through files, key commands and mouse presses. Pages are written as XML
 * text and opened into a CanvasControl or a canv window. They are then changed by Insert commands
 * or simulated presses, and checked through the element array or the saved text. xUnit builds a
 * new instance for each test, so each test gets its own temp directory and a freshly shown host
 * form, and Dispose removes both. The static constructor calls Engine.Defaults before the first
 * instance is made.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using BelreRex;
using EquationCanvas;
using ioman;
using Xunit;

namespace Tests
{
	// The worksheet, hosted in a shown window so that its elements count as visible.
	public class Sheet : IDisposable
	{
		static Sheet()
		{
			Engine.Defaults();
		}

		Form host = new Form();
		CanvasControl cc = new CanvasControl();
		/// <summary>
		/// A fresh Guid per instance keeps one test's files apart from another's; Dispose deletes
		/// the folder with everything in it.
		/// </summary>
		string dir = Path.Combine(Path.GetTempPath(), "sheet-tests-" + Guid.NewGuid().ToString("N"));

		public Sheet()
		{
			Directory.CreateDirectory(this.dir);
			this.host.Controls.Add(this.cc);
			this.host.Show();
			this.cc.CanvasResize(800, 600);
		}

		public void Dispose()
		{
			this.host.Dispose();
			Directory.Delete(this.dir, true);
		}

		/// <summary>
		/// SheetRoundTripsThroughOpenAndSave compares the saved file with the page text byte for
		/// byte, so this header has to match what SaveToXML writes.
		/// </summary>
		string Head()
		{
			return "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?><?application progid=\""
				+ LangSelection.FTitle + "\" version=\"" + LangSelection.FVersion + "\"?><Page>";
		}

		// opens a sheet of plain text blocks, each "text@x,y"
		void OpenTexts(params string[] texts)
		{
			string page = this.Head();
			foreach (string text in texts)
			{
				// "inside@18,36" splits into "inside", "18" and "36", so the text itself can't
				// hold '@' or ','.
				string[] at = text.Split('@', ',');
				page += "<Element Type=\"Txt\"><String>" + at[0] + "</String><X>" + at[1] + "</X><Y>" + at[2]
					+ "</Y><FontSize>10</FontSize><CLR0>-16777216</CLR0><CLR2>-1</CLR2></Element>";
			}
			// Every call writes the same file name, so a second call in one test replaces the
			// first page.
			string file = Path.Combine(this.dir, "texts.sm");
			File.WriteAllText(file, page + "</Page>");
			Assert.True(this.cc.OpenFile(file, true));
		}

		static string Hex(Bitmap bmp)
		{
			// The bitmap's bytes as uppercase hex with no separators, the form a Pic element's
			// value takes in the page built below.
			return BitConverter.ToString(BitmapSaver.SaveBitmapToBytes(bmp)).Replace("-", "");
		}

		// a press on an element, as the mouse gives it
		static void Press(Control element, int x, int y)
		{
			MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
			// OnMouseDown and OnMouseUp are protected, so they are reached by reflection; Invoke
			// dispatches virtually, so the element's own overrides run, with coordinates relative
			// to the element.
			MethodInfo down = typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance);
			MethodInfo up = typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance);
			down.Invoke(element, new object[] { e });
			up.Invoke(element, new object[] { e });
		}

		// a shown sheet window with keys typed in: "RIGHT" as the arrow key, the rest one character at a time
		static canv Window(params string[] keys)
		{
			canv sheet = new canv();
			sheet.ScrollLength = 17;
			sheet.Show();
			// "RIGHT" goes in whole as a command; any other string, including a "\r" inside it,
			// goes in one character at a time.
			foreach (string key in keys)
				if (key == "RIGHT")
					sheet.Insert(key);
				else
					foreach (char c in key)
						sheet.Insert(c.ToString());
			return sheet;
		}

		[Fact]
		public void SheetRoundTripsThroughOpenAndSave()
		{
			Bitmap picture = new Bitmap(20, 12);
			using (Graphics g = Graphics.FromImage(picture))
			{
				g.Clear(Color.White);
				g.FillRectangle(Brushes.Red, 4, 2, 8, 6);
			}
			string colors = "<CLR0>-16777216</CLR0><CLR2>-1</CLR2>";
			string page = this.Head()
				+ "<Element Type=\"Equ\"><String>x:5</String><X>18</X><Y>0</Y><FontSize>10</FontSize>" + colors + "</Element>"
				+ "<Element Type=\"Txt\"><String>see page two</String><b>True</b><a>page2.sm</a><X>45</X><Y>18</Y><FontSize>12</FontSize>" + colors + "</Element>"
				+ "<Element Type=\"Are\"><Collapse>True</Collapse>" + colors + "<BottomY>63</BottomY><Quantity>2</Quantity><Y>54</Y>"
				+ "<Element Type=\"Txt\"><String>inside</String><X>45</X><Y>54</Y><AlterX>45</AlterX><AlterY>27</AlterY><FontSize>10</FontSize>" + colors + "</Element>"
				+ "<Element Type=\"Pic\"><value>" + Hex(picture) + "</value><X>324</X><Y>54</Y><AlterX>324</AlterX><AlterY>9</AlterY>" + colors + "</Element>"
				+ "</Element>"
				+ "<Element Type=\"Txt\"><String>below</String><X>45</X><Y>72</Y><FontSize>10</FontSize>" + colors + "</Element>"
				+ "<Element Type=\"Equ\"><String>x+1=6</String><X>180</X><Y>72</Y><FontSize>10</FontSize>" + colors + "</Element>"
				+ "</Page>";
			string file = Path.Combine(this.dir, "a.sm");
			File.WriteAllText(file, page);

			Assert.True(this.cc.OpenFile(file, true));
			Assert.False(this.cc.edited);
			Assert.Equal(this.dir + Path.DirectorySeparatorChar, this.cc.localpath);

			Elements[] els = this.cc.els;
			// The nested area becomes four entries: its top marker at 2, its two children at 3 and
			// 4, and a bottom marker at 5, with the page's other four elements around them.
			Assert.Equal(8, els.Length);
			Assert.Equal("x:5", els[0].equation);
			Assert.True(els[1].txt.bold);
			Assert.Equal("page2.sm", els[1].link);
			Assert.Equal(new Point(45, 18), els[1].Location);
			Assert.True(els[2].are.top && els[2].are.collapsed);
			Assert.Equal(63, els[2].are.collapsedHeight);
			// The area is collapsed, so its children are hidden and keep their expanded place in
			// aloc, taken from AlterX and AlterY.
			Assert.False(els[3].Visible);
			Assert.Equal(new Point(45, 27), els[3].aloc);
			// The red of the drawn rectangle must come back from the hex-decoded picture.
			Assert.Equal(Color.Red.ToArgb(), ((Bitmap)els[4].Image).GetPixel(3 + 5, 3 + 3).ToArgb());
			Assert.False(els[5].are.top || els[5].Visible);
			// A Txt element's string is read back through equation as well.
			Assert.Equal("below", els[6].equation);
			Assert.True(els[7].dec.sync);

			string saved = Path.Combine(this.dir, "b.sm");
			Assert.True(this.cc.SaveToXML(saved, true));
			// Equal text means the save writes the same tags, in the same order and with the same
			// header, as the page was built with.
			Assert.Equal(page, File.ReadAllText(saved));
			// saving leaves nothing selected, so Delete finds nothing to take
			Assert.DoesNotContain(els, el => el.select);
		}

		[Fact]
		public void OlderTextFormatOpensThroughTheLegacyReader()
		{
			string file = Path.Combine(this.dir, "old.sm");
			// The file holds no XML page; OpenFile still has to read it, and the asserts expect
			// one text element from it.
			File.WriteAllText(file, "0.49\u0003txt\u0016hello\u001618\u001627\u001610\u0016-16777216\u00160\u0016-1\u00160\u0003");
			Assert.True(this.cc.OpenFile(file, true));
			Assert.Equal("hello", this.cc.els[0].equation);
			Assert.Equal(new Point(18, 27), this.cc.els[0].Location);
		}

		[Fact]
		public void AreaBoxCollapsesAndExpandsWithItsElements()
		{
			this.OpenTexts("inside@18,36", "below@18,108");
			this.cc.Insert("DOWN");
			this.cc.Insert("DOWN");
			this.cc.Insert("INSERTAREA");
			// The area's markers follow the two texts in the array: top at y 18 and bottom at y
			// 81, so the area holds "inside" at 36 but not "below" at 108.
			Elements top = this.cc.els[2], bottom = this.cc.els[3];
			Assert.Equal(18, top.Location.Y);
			Assert.Equal(81, bottom.Location.Y);

			Press(top, 6, 6);
			Assert.True(top.are.collapsed);
			Assert.False(this.cc.els[0].Visible || bottom.Visible);
			Assert.Equal(new Point(18, 18), this.cc.els[0].Location);
			// Collapsing closes the 81 − 18 = 63 pixels between the markers: "inside" moves up
			// onto the top marker at y 18, and "below" moves from 108 to 45.
			Assert.Equal(108 - 63, this.cc.els[1].Location.Y);

			Press(top, 6, 6);
			Assert.False(top.are.collapsed);
			Assert.True(this.cc.els[0].Visible && bottom.Visible);
			// Expanding puts every element back where it stood before the collapse.
			Assert.Equal(new Point(18, 36), this.cc.els[0].Location);
			Assert.Equal(81, bottom.Location.Y);
			Assert.Equal(108, this.cc.els[1].Location.Y);

			// a selected collapsed area goes with what it holds
			Press(top, 6, 6);
			this.cc.Insert("SELECTALL");
			this.cc.Insert("DELETE");
			Assert.Null(this.cc.els[0]);
		}

		[Fact]
		public void PasteLandsRelativeToTheCross()
		{
			this.OpenTexts("one@18,27", "two@54,45");
			this.cc.Insert("SELECTALL");
			this.cc.Insert("COPY");
			// Copy goes through a file: the clipboard holds the temp file's path, not the
			// elements.
			Assert.Equal(LangSelection.path + CanvasControl.tempFile, CanvasControl.clipboard);
			this.cc.Insert("DELETE");
			Assert.Null(this.cc.els[0]);

			foreach (string key in new[] { "RIGHT", "RIGHT", "RIGHT", "DOWN", "DOWN" })
				this.cc.Insert(key);
			this.cc.Insert("PASTE");
			// The pasted block's top-left lands at (27,18), and the offset between the two texts
			// is kept: 54 − 18 = 36 across and 45 − 27 = 18 down.
			Assert.Equal(new Point(27, 18), this.cc.els[0].Location);
			Assert.Equal(new Point(27 + 36, 18 + 18), this.cc.els[1].Location);
			// Pasted elements are left selected.
			Assert.True(this.cc.els[0].select && this.cc.els[1].select);
		}

		[Fact]
		public void TextSelectionIsTheRangeBetweenCaretPositions()
		{
			TextControl text = new TextControl();
			text.Init("hello world");
			int[] at = new int[12];
			// Scanning x downward leaves in at[i] the smallest x that puts the caret at index i;
			// "hello world" has caret places 0 to 11, hence twelve slots.
			for (int x = 300; x >= 0; x--)
				at[text.MousePlace(x, 5)] = x;

			text.Click("hello world", at[6], 5);
			// A click at caret 6 and a drag to 11 select "world".
			text.Drag("hello world", at[11], 5);
			text.InsertManager("COPY");
			Assert.Equal("world", CanvasControl.clipboard);
			// CUT returns the changed text, and the "!" typed next goes in where "world" was.
			Assert.Equal("hello ", text.InsertManager("CUT").equ);
			Assert.Equal("hello !", text.InsertManager("!").equ);

			// from the very start, with the caret at 0
			text.Click("hello !", at[0], 5);
			text.Drag("hello !", at[5], 5);
			// Positions 0 to 5 of "hello !" cover "hello", so deleting them leaves " !".
			Assert.Equal(" !", text.InsertManager("DELETE").equ);
		}

		[Fact]
		public void SheetWindowTypesSavesAndOpens()
		{
			canv first = Window();
			first.Insert("INSERTTEXT");
			first.Insert("two words");
			first.Insert("SELECTALL");
			// The saved text expects "!" to be added after the typed words, not put in their
			// place.
			first.Insert("!");
			string file = Path.Combine(this.dir, "w.sm");
			Assert.True(first.SaveCanvas(file, true));
			Assert.Contains("<String>two words!</String>", File.ReadAllText(file));

			canv second = Window();
			Assert.True(second.OpenCanvas(file, true));
			string again = Path.Combine(this.dir, "w2.sm");
			Assert.True(second.SaveCanvas(again, true));
			// A second window that opens and saves the file writes the same text, so this sheet
			// survives open and save unchanged.
			Assert.Equal(File.ReadAllText(file), File.ReadAllText(again));
			first.Dispose();
			second.Dispose();
		}

		[Fact]
		public void TypedEquationsEvaluateOnTheSheet()
		{
			// Each "\r" ends a line, and "RIGHT" follows the keys typed into a fraction, power or
			// argument list. Worked: a:3 and then a^2= gives 9, 2+3*4 gives 14, 1/3+1/6 gives 0.5,
			// and the sum of i for i from 1 to 10 gives 55. "—" after diff(x^3;x) gives 3*{x}^{2}.
			canv sheet = Window("a:3\r", "a^2", "RIGHT", "=\r", "2+3*4=\r", "1/3", "RIGHT", "+1/6", "RIGHT", "=\r",
				"diff(x^3", "RIGHT", ";x", "RIGHT", "RIGHT", "—\r", "sum(i;i;1;10", "RIGHT", "=\r");
			string file = Path.Combine(this.dir, "typed.sm");
			Assert.True(sheet.SaveCanvas(file, true));
			string saved = File.ReadAllText(file);
			sheet.Dispose();
			Assert.Contains("=9</String>", saved);
			Assert.Contains("=14</String>", saved);
			Assert.Contains("=0.5</String>", saved);
			Assert.Contains("=55</String>", saved);
			Assert.Contains("—3*{x}^{2}</String>", saved);
		}

		[Fact]
		public void ARecalculatedAnswerPutsACaretOnlyInTheElementBeingEdited()
		{
			canv sheet = Window("5/6", "RIGHT", "=", "\r", "2/3", "RIGHT", "=");
			Elements[] els = ((CanvasControl)sheet.Controls[0]).els;
			// With two digits shown, 5/6 gives 0.83 and 2/3 gives 0.67.
			LangSelection.num_ISO = 2;
			sheet.Insert("RECALC");
			// Defaults is restored before the asserts, so a failing assert can't leave two digits
			// set for later tests.
			Engine.Defaults();
			// Replace makes the check independent of the decimal separator in use.
			Assert.Equal("5/{6}=0.83|2/{3}=0.67", (els[0].equation + "|" + els[1].equation).Replace(',', '.'));
			Assert.Equal(new[] { -1, -1 }, els[0].vis.watch);
			// Only the second element, the one last typed into, keeps a caret position; the first
			// carries -1 for both.
			Assert.NotEqual(-1, els[1].vis.watch[0]);
			sheet.Dispose();
		}
	}
}

/*
 * Runs the real Form1 with its palettes, settings dialog and sheets, and checks the static state
 * they share: canvasControl, the edited marks, canvasNum and the LangSelection settings. Members
 * that are not public are reached by reflection, and typed keys go through canv.OnKeyPress. Answer
 * must be armed before the call that opens a dialog, because that call blocks until the dialog
 * closes. The constructor resets Form1's statics and keeps copies of the settings, and Dispose
 * puts them back, so each test starts from a new window.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using BelreRex;
using EquationCanvas;
using ioman;
using SMathStudio;
using WindowsApplication114;
using Xunit;

namespace Tests
{
	// The main window's jobs as the program joins them: menu items through PerformClick, toolbar
	// buttons through their handler, and each dialog answered by a timer while it is open.
	public class MainWindow : IDisposable
	{
		const BindingFlags Own = BindingFlags.NonPublic | BindingFlags.Instance;
		static string Caption { get { return ioman.LangSelection.FTitle; } }
		Form1 form;
		string dir = Path.Combine(Path.GetTempPath(), "main-tests-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// The colour array is changed in place, so a copy is kept; Dispose copies its four entries
		/// back.
		/// </summary>
		Color[] colors = (Color[])LangSelection.clr.Clone();
		int digits = LangSelection.num_ISO;
		FractionType fraction = LangSelection.fraction_ISO;
		CornerType corner = LangSelection.corner_ISO;
		AnswerType answer = LangSelection.ansType_ISO;

		public MainWindow()
		{
			// These statics outlive a Form1, so they are cleared before the window for this test
			// is built.
			Form1.canvasControl = null;
			Form1.edited = null;
			Form1.title = null;
			Form1.canvasNum = 0;
			Directory.CreateDirectory(this.dir);
			this.form = new Form1(new string[0]);
			// the file dialogs start here, whatever folder Mono remembers from earlier use
			this.Field<OpenFileDialog>("openFileDialog1").InitialDirectory = this.dir;
			this.Field<SaveFileDialog>("saveFileDialog1").InitialDirectory = this.dir;
			// The window is shown and its pending messages handled before any test step runs.
			this.form.Show();
			Application.DoEvents();
		}

		public void Dispose()
		{
			// Clearing the marks keeps disposing the form from asking to save the edited sheets.
			if (Form1.edited != null)
				for (int i = 0; i < Form1.edited.Length; i++) Form1.edited[i] = false;
			this.form.Dispose();
			Array.Copy(this.colors, LangSelection.clr, 4);
			LangSelection.num_ISO = this.digits;
			LangSelection.fraction_ISO = this.fraction;
			LangSelection.corner_ISO = this.corner;
			LangSelection.ansType_ISO = this.answer;
			Directory.Delete(this.dir, true);
		}

		/// <summary>
		/// Reads a non-public Form1 field by name; a wrong name makes GetField return null and the
		/// call throw.
		/// </summary>
		T Field<T>(string name) { return (T)typeof(Form1).GetField(name, Own).GetValue(this.form); }
		void Click(string item) { this.Field<MenuItem>(item).PerformClick(); }
		/// <summary>
		/// canv adds its CanvasControl first, so it is control 0 of the sheet window.
		/// </summary>
		CanvasControl Sheet(int i) { return (CanvasControl)Form1.canvasControl[i].Controls[0]; }

		/// <summary>
		/// Finds the button by its image index and calls the toolbar handler with it and a null
		/// sender.
		/// </summary>
		void Tool(int image)
		{
			foreach (ToolBarButton b in this.Field<ToolBar>("toolBar1").Buttons)
				if (b.ImageIndex == image)
					typeof(Form1).GetMethod("toolBar1_ButtonClick", Own).Invoke(this.form, new object[] { null, new ToolBarButtonClickEventArgs(b) });
		}

		// keys typed into the active sheet
		static void Type(string keys)
		{
			// OnKeyPress is protected, so it is invoked on the active sheet; it skips control
			// characters, which is why RIGHT and \r go through Form1.Insert instead.
			MethodInfo press = typeof(canv).GetMethod("OnKeyPress", Own);
			foreach (char c in keys)
				press.Invoke(Form1.canvasControl[Form1.canvasNum], new object[] { new KeyPressEventArgs(c) });
		}

		static void Mouse(Control c, string what, int x, int y)
		{
			// One left-button event at (x, y), sent to the protected handler named by what.
			typeof(Control).GetMethod(what, Own).Invoke(c, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
		}

		// a press on a palette key, released at (x, y) of the key
		static void Key(Palette palette, int index, int x, int y)
		{
			// Control 0 of a palette is its TabsControl, whose control index is a key, and control
			// 0 of a key is the PictureBox with its face.
			Control face = palette.Controls[0].Controls[index].Controls[0];
			Mouse(face, "OnMouseDown", 8, 8);
			// The press is always at (8, 8); only the release point varies, so a release outside
			// the key can be tested.
			Mouse(face, "OnMouseUp", x, y);
		}

		// Answers the next open dialog titled title: fill may set its controls (or the file name
		// box is given name), then the button with that text is clicked. Returns the dialog seen.
		static Form[] Answer(string title, string button, string name = null, Action<Form> fill = null)
		{
			// A one-element array lets the tick handler hand the dialog back after Answer has
			// returned.
			Form[] seen = new Form[1];
			Timer timer = new Timer { Interval = 50 };
			timer.Tick += delegate
			{
				// OpenForms is copied first, because clicking a button closes the dialog while the
				// loop runs.
				foreach (Form f in new System.Collections.ArrayList(Application.OpenForms))
					if (f.Modal && f.Visible && f.Text == title && seen[0] == null)
					{
						// The timer stops only on a match, so an Answer whose dialog never comes
						// keeps waiting and can answer a later one.
						timer.Stop();
						seen[0] = f;
						foreach (Control c in f.Controls)
							if (c is ComboBox && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown && name != null)
								c.Text = name;
						if (fill != null) fill(f);
						foreach (Control c in f.Controls)
							if (c is Button && c.Text == button)
								((Button)c).PerformClick();
					}
			};
			timer.Start();
			return seen;
		}

		string Texts(string name, string text)
		{
			string file = Path.Combine(this.dir, name);
			// A sheet file with one text element; a later save is checked against its FontSize,
			// CLR0 and CLR2 entries.
			File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?><Page><Element Type=\"Txt\"><String>"
				+ text + "</String><X>18</X><Y>18</Y><FontSize>10</FontSize><CLR0>-16777216</CLR0><CLR2>-1</CLR2></Element></Page>");
			return file;
		}

		[Fact]
		public void PalettesShowAndHideFromTheMenuAndFromTheirOwnWindow()
		{
			Form2 f2 = this.Field<Form2>("f2");
			this.form.menuItem8.PerformClick();
			// menuItem8 toggles Form2: shown and checked now, hidden and unchecked after its third
			// click below.
			Assert.True(f2.Visible && this.form.menuItem8.Checked);
			// each key draws its face, which Mono never asks it to paint
			Assert.NotNull(((PictureBox)f2.Controls[0].Controls[0].Controls[0]).Image);
			// a press on the sheet, on an empty place or on an element, takes the keys back from the shown palette
			CanvasControl sheet = this.Sheet(0);
			// A press on the sheet's inner control brings the focus to the sheet; showing the
			// palette again takes it away.
			Mouse(sheet.Controls[2].Controls[0], "OnMouseDown", 40, 40);
			Assert.True(Form1.canvasControl[0].ContainsFocus);
			Type("1");
			this.form.menuItem8.PerformClick();
			this.form.menuItem8.PerformClick();
			Assert.False(Form1.canvasControl[0].ContainsFocus);
			// Typing 1 made element 0, and a press on it also gives the focus back.
			Mouse(sheet.els[0], "OnMouseDown", 4, 4);
			Mouse(sheet.els[0], "OnMouseUp", 4, 4);
			Assert.True(Form1.canvasControl[0].ContainsFocus);
			this.form.menuItem8.PerformClick();
			Assert.False(f2.Visible || this.form.menuItem8.Checked);

			MenuItem[] items = { this.form.menuItem8, this.form.menuItem12, this.form.menuItem14, this.form.menuItem15, this.form.menuItem32 };
			string[] palettes = { "f2", "f3", "f4", "f5", "f6" };
			this.Click("menuItem10");
			for (int i = 0; i < 5; i++)
				Assert.True(this.Field<Form>(palettes[i]).Visible && items[i].Checked);
			this.Click("menuItem11");
			for (int i = 0; i < 5; i++)
				Assert.False(this.Field<Form>(palettes[i]).Visible || items[i].Checked);

			// closed by its window's close box, or by the panel's close glyph
			this.Click("menuItem10");
			Form6 f6 = this.Field<Form6>("f6");
			// Close counts as the user's own close, so the palette only hides, and the same f6 is
			// shown again at the end.
			f6.Close();
			Assert.False(f6.Visible || this.form.menuItem32.Checked);
			Control panel = this.Field<Form5>("f5").Controls[0];
			// The press and release near the panel's top right corner hit its close glyph, which
			// hides the TabsControl and so the whole window.
			Mouse(panel, "OnMouseDown", panel.Width - 6, 6);
			Mouse(panel, "OnMouseUp", panel.Width - 6, 6);
			Assert.False(this.Field<Form5>("f5").Visible || this.form.menuItem15.Checked);
			this.form.menuItem32.PerformClick();
			Assert.True(f6.Visible && this.form.menuItem32.Checked);
		}

		[Fact]
		public void PaletteKeysInsertTheirTextOrTheMarkedEdge()
		{
			this.Click("menuItem10");
			this.form.Insert("INSERTTEXT");
			// The mark left by INSERTTEXT is cleared so the last assertion shows that palette keys
			// set it.
			Form1.edited[0] = false;
			Form4 symbols = this.Field<Form4>("f4");
			Image face = ((PictureBox)symbols.Controls[0].Controls[0].Controls[0]).Image;
			Key(symbols, 0, 8, 8);
			// a redrawn key releases the face it showed
			Assert.Throws<ArgumentException>(() => face.Width);
			Control panel = symbols.Controls[0];
			// After this press near the panel's top right, key 0 inserts α where it inserted q
			// before.
			Mouse(panel, "OnMouseDown", panel.Width - 30, 6);
			Key(symbols, 0, 8, 8);
			// the ± key dragged off its top edge gives %
			Key(this.Field<Form2>("f2"), 3, 8, -5);
			// The three keys give q, α and % in the text block INSERTTEXT made.
			Assert.Equal("qα%", this.Sheet(0).els[0].equation);
			Assert.True(Form1.edited[0]);
		}

		[Fact]
		public void SettingsOkAppliesEverywhereAndCancelChangesNothing()
		{
			Action<Form> fill = delegate
			{
				this.form.sett.numericUpDown1.Value = 7;
				this.form.sett.comboBox5.SelectedIndex = 3;
				this.form.sett.comboBox7.SelectedIndex = 4;
			};
			// fill sets 7 digits, colour 3 for the text and colour 4 for the background.
			Answer("Настройки", "Отмена", null, fill);
			this.Click("menuItem2");
			Assert.Equal(this.digits, LangSelection.num_ISO);

			Answer("Настройки", "OK", null, fill);
			this.Click("menuItem2");
			Assert.Equal(7, LangSelection.num_ISO);
			// the sheets' colours: a new text block takes them; the recalculation is no edit
			Assert.False(Form1.edited[0]);
			this.form.Insert("INSERTTEXT");
			// Colour choices 3 and 4 are red and green, stored in clr[0] for the text and clr[2]
			// for the background.
			Assert.Equal(Color.Red, this.Sheet(0).els[0].txt.clr[0]);
			Assert.Equal(Color.Green, this.Sheet(0).els[0].txt.clr[2]);
		}

		// the answers on the active sheet after Settings OK with fill
		string[] Settle(Action<Settings> fill)
		{
			Answer("Настройки", "OK", null, f => fill((Settings)f));
			this.Click("menuItem2");
			Elements[] els = this.Sheet(Form1.canvasNum).els;
			string[] answers = new string[els.Length];
			for (int i = 0; i < els.Length; i++)
				answers[i] = els[i].equation.Substring(els[i].equation.IndexOf('=') + 1).Replace(',', '.');
			return answers;
		}

		[Fact]
		public void SettingsShowInTheAnswers()
		{
			// Four equations, each closed by = and a new line.
			foreach (string key in new[] { "1/3", "RIGHT", "=", "\r", "sin(90", "RIGHT", "=", "\r", "4^1/2", "RIGHT", "RIGHT", "=", "\r", "2/3", "RIGHT", "=", "\r" })
				if (key == "RIGHT" || key == "\r")
					this.form.Insert(key);
				else
					Type(key);
			// With 4 digits in radians, sin(90) = 0.8940 shows as 0.894 with the trailing zero
			// dropped, and all values of the square root give both roots.
			Assert.Equal("0.3333|0.894|sys{2;-2;2;1}|0.6667", string.Join("|", this.Settle(s =>
				{ s.numericUpDown1.Value = 4; s.comboBox2.SelectedIndex = 0; s.comboBox4.SelectedIndex = 0; s.comboBox1.SelectedIndex = 0; })));
			// The dialog keeps the values of the previous call, so fractions stay decimal while
			// degrees make sin(90) = 1 and 2 digits give 0.33.
			Assert.Equal("0.33|1|sys{2;-2;2;1}|0.67", string.Join("|", this.Settle(s =>
				{ s.numericUpDown1.Value = 2; s.comboBox4.SelectedIndex = 1; s.comboBox1.SelectedIndex = 1; })));
			// Fractions show 1/3 in braces, and answer type 3 keeps one root.
			Assert.Equal("{1}/{3}|1|2|{2}/{3}", string.Join("|", this.Settle(s => { s.comboBox2.SelectedIndex = 1; s.comboBox1.SelectedIndex = 3; })));
			// With answer type 2 the root gets no value and shows #.
			Assert.Equal("{1}/{3}|1|#|{2}/{3}", string.Join("|", this.Settle(s => { s.comboBox2.SelectedIndex = 2; s.comboBox1.SelectedIndex = 2; })));
			Assert.Equal("2", this.Settle(s => s.comboBox1.SelectedIndex = 4)[2]);
		}

		[Fact]
		public void ToolbarOpensCopiesPastesColoursSizesAndSaves()
		{
			string file = this.Texts("t.sm", "one");
			// Tool(1) then opens t.sm as a second, unedited sheet.
			Answer("Open", "Open", file);
			this.Tool(1);
			Assert.Equal(2, Form1.canvasControl.Length);
			Assert.False(Form1.edited[1]);
			CanvasControl sheet = this.Sheet(1);

			this.form.Insert("SELECTALL");
			// The toolbar takes the focus here, and button 4 must hand it back to the sheet.
			this.Field<ToolBar>("toolBar1").Focus();
			this.Tool(4);
			Assert.True(Form1.canvasControl[1].Focused);	// keys go to the sheet again
			this.Tool(3);
			// After select all, button 3 leaves no element, and button 5 brings the text one back.
			Assert.Null(sheet.els[0]);
			this.Tool(5);
			Assert.Equal("one", sheet.els[0].equation);

			ColorDialog dialog = this.Field<ColorDialog>("colorDialog1");
			// The colour is preset on the dialog and the answer only confirms it: red through
			// button 8, blue through button 9.
			dialog.Color = Color.Red;
			Answer("Color", "OK");
			this.Tool(8);
			dialog.Color = Color.Blue;
			Answer("Color", "OK");
			this.Tool(9);
			this.Click("menuItem23");
			Assert.True(Form1.edited[1]);

			this.Tool(2);
			// Button 2 saves to the file the sheet came from and clears its mark; the file then
			// holds size 12 and both colours as ARGB numbers.
			Assert.False(Form1.edited[1]);
			string saved = File.ReadAllText(file);
			Assert.Contains("<FontSize>12</FontSize><CLR0>" + Color.Red.ToArgb() + "</CLR0><CLR2>" + Color.Blue.ToArgb() + "</CLR2>", saved);

			this.Tool(0);
			Assert.Equal(3, Form1.canvasControl.Length);
			Type("2+3");
			this.Tool(6);
			this.Tool(6);
			// Two undos on 2+3 leave 2, and a redo gives 2+#.
			Assert.Equal("2", this.Sheet(2).els[0].equation);
			this.Tool(7);
			Assert.Equal("2+#", this.Sheet(2).els[0].equation);
		}

		[Fact]
		public void SheetsAddSwitchAndCloseWithTheSavePrompt()
		{
			this.Click("menuItem59");
			this.Click("menuItem4");
			MenuItem[] mi = this.Field<MenuItem[]>("mi");
			// mi holds one menu item per sheet; the newest is checked and active.
			Assert.Equal(3, mi.Length);
			Assert.True(mi[2].Checked && Form1.canvasNum == 2);
			mi[0].PerformClick();
			Assert.True(mi[0].Checked && !mi[2].Checked && Form1.canvasNum == 0);
			Assert.Same(Form1.canvasControl[0], this.form.ActiveMdiChild);
			// under a maximized sheet Mono shows and clicks a copy of the menu
			this.Field<MenuItem>("menuItem54").CloneMenu().MenuItems[4].PerformClick();
			Assert.True(mi[1].Checked && Form1.canvasNum == 1);

			this.form.Insert("INSERTTEXT");
			Type("ab");
			Assert.True(Form1.edited[1]);
			// Cancel at the save prompt keeps all three sheets; No closes the active one unsaved,
			// and the sheet behind it is renumbered to posit 1.
			Answer(Caption, "Cancel");
			this.Click("menuItem5");
			Assert.Equal(3, Form1.canvasControl.Length);
			Answer(Caption, "No");
			this.Click("menuItem63");
			Assert.Equal(2, Form1.canvasControl.Length);
			Assert.Equal(1, Form1.canvasControl[1].posit);

			// the sheet's own close box: Cancel keeps it, Yes saves it and closes it
			canv last = Form1.canvasControl[1];
			this.Field<MenuItem[]>("mi")[1].PerformClick();
			this.form.Insert("INSERTTEXT");
			Type("c");
			Answer(Caption, "Cancel");
			last.Close();
			// Cancel from the sheet's own close box leaves it open and in its place.
			Assert.False(last.IsDisposed);
			Assert.Same(last, Form1.canvasControl[1]);
			string file = Path.Combine(this.dir, "yes.sm");
			// Yes leads to Save As, and the file is written before the sheet closes.
			Answer(Caption, "Yes");
			Answer("Save As", "Save", file);
			last.Close();
			Assert.True(last.IsDisposed);
			Assert.Single(Form1.canvasControl);
			Assert.True(File.Exists(file));

			// a sheet made when none is maximized fills its window too
			this.Click("menuItem63");
			this.Click("menuItem4");
			// The new sheet's CanvasControl fills the client area of its window.
			Assert.Equal(Form1.canvasControl[0].ClientSize, this.Sheet(0).Size);
		}

		[Fact]
		public void ExitOffersEditedSheetsAndCancelKeepsTheProgram()
		{
			this.Click("menuItem59");
			this.form.Insert("INSERTTEXT");
			Type("a");
			canv sheet = Form1.canvasControl[1];
			Answer(Caption, "Cancel");
			this.Click("menuItem16");
			Assert.False(this.form.IsDisposed);
			// The edited sheet is still the last one.
			Assert.Same(sheet, Form1.canvasControl[Form1.canvasControl.Length - 1]);
			// with two edited sheets, Cancel at the first prompt asks nothing more and keeps both
			this.Click("menuItem59");
			this.form.Insert("INSERTTEXT");
			Type("b");
			Answer(Caption, "Cancel");
			// Cancel ends the prompts, so this No is never used here and more[0] stays null.
			Form[] more = Answer(Caption, "No");
			this.Click("menuItem16");
			Assert.Null(more[0]);
			Assert.Equal(2, Form1.canvasControl.Length);
			// The No armed above is still waiting, so with this one both edited sheets get No and
			// the program closes.
			Answer(Caption, "No");
			this.Click("menuItem16");
			Assert.True(this.form.IsDisposed);
		}

		[Fact]
		public void AboutBoxAndTheHiddenLanguageReload()
		{
			// The about box title is the caption followed by 0.49.
			Form[] about = Answer(Caption + " 0.49", "OK");
			this.Click("menuItem65");
			Assert.NotNull(about[0]);

			LangSelection.LanguageCanvas[22] = "";
			// menuItem33 reloads the language strings and fills entry 22 again.
			this.Click("menuItem33");
			Assert.Equal("Арифметика", LangSelection.LanguageCanvas[22]);
		}

		[Fact]
		public void CancelledSaveAsAndOpenChangeNothing()
		{
			this.form.Insert("INSERTTEXT");
			Type("a");
			string file = Path.Combine(this.dir, "no.sm");
			Answer("Save As", "Cancel", file);
			// A cancelled Save As writes nothing and keeps the mark.
			this.Click("menuItem52");
			Assert.False(File.Exists(file));
			Assert.True(Form1.edited[0]);
			// a save that fails is reported, and the sheet stays unsaved
			Form[] failed = Answer(Caption, "OK");
			// A folder that does not exist makes the save fail; the message box is answered OK.
			Answer("Save As", "Save", Path.Combine(this.dir, "missing", "no.sm"));
			this.Click("menuItem52");
			Assert.NotNull(failed[0]);
			Assert.True(Form1.edited[0]);
			Answer("Open", "Cancel");
			this.Click("menuItem46");
			// A cancelled Open adds no sheet.
			Assert.Single(Form1.canvasControl);
			// Yes whose Save As is cancelled keeps the sheet
			Answer(Caption, "Yes");
			Answer("Save As", "Cancel", file);
			// menuItem63 closes the active sheet only after its prompt, so with the Save As
			// cancelled it stays.
			this.Click("menuItem63");
			Assert.Single(Form1.canvasControl);
			Assert.False(File.Exists(file));
		}
	}
}

/*
 * Builds a Visual from a start text and feeds it keys through Action, then checks what the editor
 * holds: the text strng, the token list equation, the cursor watch and the value Equ computes from
 * the image IMG. Each test makes its own Visual, so only the static settings and the static
 * CanvasControl.clipboard carry over between tests.
 */
using System;
using BelreRex;
using ioman;
using Xunit;

namespace Tests
{
	// The equation editor as the sheet drives it: every key goes through Action(strng, key).
	public class Editor
	{
		public Editor()
		{
			// Calling into Engine also runs its static constructor, which loads the language and
			// function names before any Visual is built; Defaults then resets the settings other
			// test classes change.
			Engine.Defaults();
		}

		/// <summary>
		/// Init loads the start text, and every key is passed with the current strng, so each key
		/// acts on the result of the one before.
		/// </summary>
		static Visual Keys(string text, params string[] keys)
		{
			Visual vis = new Visual();
			vis.Init(text);
			foreach (string key in keys)
				vis.Action(vis.strng, key);
			return vis;
		}

		static string Value(Visual vis)
		{
			// The comma is swapped for a point so the expected numbers hold whatever decimal
			// separator the culture gives.
			return new Equ().EquDecision(vis.IMG).Replace(',', '.');
		}

		[Fact]
		public void TypingFillsPlaceholdersAndEvaluates()
		{
			Visual vis = Keys("", "2", "+");
			// The operator opens an empty slot shown as #, and watch[0] = 2 puts the cursor on it,
			// token 2 of 2, +, #; evaluating then fails with the message LanguageCanvas[0].
			Assert.Equal("2+#", vis.strng);
			Assert.Equal(new[] {2, 0}, vis.watch);
			Assert.Equal(LangSelection.LanguageCanvas[0], Assert.ThrowsAny<Exception>(() => Value(vis)).Message);
			vis = Keys("", "2", "+", "3", "*", "4");
			Assert.Equal("14", Value(vis));
			// A key starting with = appends that answer to the equation.
			vis.Action(vis.strng, "=14");
			Assert.Equal("2+3*4=14", vis.strng);
			Assert.Equal("1", Value(Keys("", "(", "1", "+", "2", ")", "/", "3")));
			Assert.Equal("1024", Value(Keys("", "2", "^", "1", "0")));
			// A minus right after an operator is read as a sign, so 2*(-3) = -6.
			Assert.Equal("-6", Value(Keys("", "2", "*", "-", "3")));
			// The slash puts 2+3 into the denominator as one braced group, and RIGHT leaves it, so
			// +4 lands outside the fraction.
			Assert.Equal(new[] {"1", "/", "{", "2", "+", "3", "}", "+", "4"}, Keys("", "1", "/", "2", "+", "3", "RIGHT", "+", "4").equation);
		}

		[Fact]
		public void FunctionsGetTheirArguments()
		{
			Assert.Equal("3", Value(Keys("", "sqr(", "9")));
			Assert.Equal("el(#;#;#)", Keys("", "el(").strng);
			Assert.Equal("sin(#)", Keys("", "s", "i", "n", "(").strng);
			// The ; key moves to the next argument, so log(8;2) = 3.
			Assert.Equal("3", Value(Keys("", "log(", "8", ";", "2")));
			Assert.Equal("0.25", Value(Keys("", "4", "^{-1}")));
			// Starting from the text 2, a function key joins the new function to it with $.
			Assert.Equal("2$sin(#)", Keys("2", "sin(").strng);
		}

		[Fact]
		public void DraggedTemplatesKeepTheirEntries()
		{
			Visual vis = Keys("mat{1;2;3;4;2;2}");
			vis.watch = new[] {0, 0};
			vis.Action(vis.strng, "mat{#;#;#;#;#;#;3;2}");
			Assert.Equal("mat{1;2;3;4;#;#;3;2}", vis.strng);
			vis = Keys("sys{1;2;2;1}");
			vis.watch = new[] {0, 0};
			vis.Action(vis.strng, "sys{#;#;#;3;1}");
			Assert.Equal("sys{1;2;#;3;1}", vis.strng);
			Assert.StartsWith("graph{#;", Keys("", "graph(").strng);
		}

		[Fact]
		public void AnswersReplaceWhatFollowsTheSign()
		{
			Visual vis = Keys("2+3=5");
			vis.watch = new[] {2, 0};
			vis.Action("2+3", "=@-7");
			Assert.Equal("2+3=-7", vis.strng);
			Assert.Equal(new[] {"2", "+", "3", "=", "@", "-", "7"}, vis.equation);
			vis.Action(vis.strng, "—#");
			Assert.Equal("2+3—#", vis.strng);
			Assert.Equal(new[] {2, 0}, vis.watch);
		}

		[Fact]
		public void BackDeleteAndArrows()
		{
			Assert.Equal("23", Keys("", "1", "2", "3", "LEFT", "LEFT", "BACK").strng);
			Assert.Equal("13", Keys("", "1", "2", "3", "LEFT", "LEFT", "DELETE").strng);
			Assert.Equal("2", Keys("", "2", "+", "3", "BACK", "BACK").strng);
			Assert.Equal("#", Keys("", "sin(", "x", "BACK", "BACK").strng);
			Visual vis = Keys("", "sin(", "x", "RIGHT", "+", "1", "LEFT", "LEFT");
			Assert.Equal("sin(x)+1", vis.strng);
			Assert.Equal(new[] {0, 0}, vis.watch);
			vis = Keys("", "1", "/", "3", "UP", "2", "DOWN", "4");
			Assert.Equal("12/{34}", vis.strng);
		}

		[Fact]
		public void SelectionCopyCutPaste()
		{
			Visual vis = Keys("2+3*4");
			vis.sel = new[] {2, 4};
			vis.Action(vis.strng, "COPY");
			Assert.Equal("3*4", CanvasControl.clipboard);
			vis.Action(vis.strng, "CUT");
			Assert.Equal("2+#", vis.strng);
			vis.Action(vis.strng, "PASTE");
			Assert.Equal("2+{3*4}", vis.strng);
			vis.sel = new[] {0, 6};
			vis.Action(vis.strng, "7");
			Assert.Equal("7", vis.strng);
		}

		[Fact]
		public void UndoAndRedo()
		{
			Visual vis = Keys("", "2", "+", "3", "UNDO", "UNDO");
			Assert.Equal("2", vis.strng);
			vis.Action(vis.strng, "REDO");
			Assert.Equal("2+#", vis.strng);
			Assert.Equal(new[] {2, 0}, vis.watch);
			vis.Action(vis.strng, "4");
			vis.Action(vis.strng, "REDO");
			Assert.Equal("2+4", vis.strng);
		}
	}
}

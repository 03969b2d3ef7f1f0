/*
 * Lays out texts through Visual.Init and checks three things: each template evaluates to its
 * answer, the templates the engine unfolds keep all their arguments in the RPN image, and clicks
 * and drags at laid-out coordinates hit the right tokens. The records in equ line up with equation
 * by index, which the click checks rely on.
 */
using System;
using BelreRex;
using ioman;
using Xunit;

namespace Tests
{
	// The equation editor lays out each kind of template, and clicks and drags land on the tokens laid out.
	public class Layout
	{
		// Opens the editor's token records to the tests.
		class Editor : Visual
		{
			/// <summary>
			/// equ and corner are not public, so this subclass reads them; Open returns it for that
			/// reason.
			/// </summary>
			public MemEqu[] Records { get { return this.equ; } }
			public string Corner { get { return this.corner; } }
		}

		public Layout()
		{
			Engine.Defaults();
		}

		/// <summary>
		/// Writes the image back in the notation Engine.Rpn reads, with name/n for a function of n
		/// arguments, so each string shows the argument count.
		/// </summary>
		static string Rpn(Visual vis)
		{
			string s = "";
			foreach (EquImage e in vis.IMG)
				s += e.equ + (e.type == EquType.Function ? "/" + e.rev : "") + " ";
			return s.TrimEnd();
		}

		static Editor Open(string text)
		{
			Editor vis = new Editor();
			EndVision end = vis.Init(text);
			// A bitmap of zero size would mean nothing was laid out; the text is the failure
			// message.
			Assert.True(end.bmp.Width > 0 && end.bmp.Height > 0, text);
			return vis;
		}

		[Fact]
		public void TemplatesLayOutAndEvaluate()
		{
			string[,] cases = {
				{"2+3*4=14", "14"}, {"(1+2)/3", "1"}, {"{2}^{10}", "1024"}, {"-5+8", "3"}, {"5!", "120"},
				{"sqr(9)+sqrt(27;3)", "6"}, {"log(8;2)", "3"}, {"abs(-3)", "3"}, {"mod(7;4)", "3"},
				{"det(mat(1;2;3;4;2;2))", "-2"}, {"el(mat(1;2;3;4;2;2);2;1)", "3"},
				{"transpose(mat(1;2;3;4;2;2))", "mat{1;3;2;4;2;2}"}, {"minor(mat(1;2;3;4;2;2);1;1)", "4"},
				{"sys(1;2;2;1)", "sys{1;2;2;1}"}};
			// Each row pairs a text with the answer its laid-out image evaluates to.
			for (int k = 0; k < cases.GetLength(0); k ++)
				Assert.Equal(cases[k, 1], new Equ().EquDecision(Open(cases[k, 0]).IMG).Replace(',', '.'));
		}

		[Fact]
		public void TemplatesTheEngineUnfoldsKeepTheirArguments()
		{
			Assert.Equal("x 3 ^ x diff/2", Rpn(Open("diff(x^3;x)")));
			Assert.Equal("i i 1 10 sum/4 i i 1 5 product/4 +", Rpn(Open("sum(i;i;1;10)+product(i;i;1;5)")));
			// int appears both as int/4 and int/2, so one name keeps whichever argument count was
			// typed.
			Assert.Equal("x x 0 1 int/4 x x int/2 +", Rpn(Open("int(x;x;0;1)+int(x;x)")));
			Assert.Equal("x 1 > 1 0 if/3", Rpn(Open("if(x>1;1;0)")));
			// The line template nested in for keeps its own three arguments inside the four of
			// for.
			Assert.Equal("i 0 : i 3 < i i 1 + : a i : 1 1 line/3 for/4", Rpn(Open("for{i:0;i<3;i:i+1;line{a:i;1;1}}")));
			Assert.Equal("i 3 < i i 1 + : while/2", Rpn(Open("while{i<3;i:i+1}")));
			// a ';' outside any function, as a sheet file may hold it
			Assert.Equal("1 2", Rpn(Open("1;2")));
			Assert.Equal("a b c f/3", Rpn(Open("f(a;b;c)")));
			// a text that starts with the graph name goes to the key handling; in brackets it does not
			Editor graph = Open("(graph{x;0;10;0;10;63;72;0;1})");
			// Record 1 is the graph token here; its box must be at least 68 by 75 pixels.
			Assert.True(graph.Records[1].width >= 68 && graph.Records[1].height >= 75);
		}

		[Fact]
		public void ClicksAndDragsLandOnTheTokensLaidOut()
		{
			foreach (string text in new[] {"2+3*4", "{1+2}/{3}", "f(x;y)", "mat(1;2;3;4;2;2)", "-5+sqr(x)"})
			{
				Editor vis = Open(text);
				for (int k = 0; k < vis.equation.Length; k ++)
				{
					MemEqu r = vis.Records[k];
					Assert.True(r != null, text + " " + k);
					// Only visible operands are clicked, each at its middle, and the click must
					// put watch[0] on that token's index.
					if (r.type != EquType.Operand || !r.visible) continue;
					vis.Click(text, r.absX + r.width / 2, r.absY + r.height / 2);
					Assert.Equal(k, vis.watch[0]);
				}
			}

			Editor mat = Open("mat(1;2;3;4;2;2)");
			MemEqu[] e = mat.Records;
			// Tokens 2 and 4 share a row with 4 to the right, and token 6 sits under token 2 in
			// the same column, so the entries form a grid.
			Assert.True(e[2].absY == e[4].absY && e[4].absX > e[2].absX && e[6].absY > e[2].absY && e[6].absX == e[2].absX);
			mat.Click(mat.strng, e[0].absX + 2, e[0].absY + e[0].height / 2);
			Assert.Equal(0, mat.watch[0]);
			// This point is taken from the size of token 0, not its absolute place, and the click
			// sets corner to the template name.
			mat.Click(mat.strng, e[0].width - 2, e[0].height - 2);
			Assert.Equal("mat", mat.Corner);

			Editor sum = Open("2+3*4");
			sum.Click(sum.strng, sum.Records[2].absX + 3, 7);
			// A press in token 2 dragged into token 4 at the same height selects 3*4.
			sum.Drag(sum.strng, sum.Records[4].absX + 4, 7);
			Assert.Equal("3*4", sum.DotChoice());

			Editor frac = Open("3/4");
			frac.Click(frac.strng, frac.Records[2].absX + 2, frac.Records[2].absY + 7);
			frac.Drag(frac.strng, frac.Records[2].absX + 6, frac.Records[2].absY + 10);
			// Press and release both fall inside token 2, yet the choice is the whole fraction.
			Assert.Equal("3/4", frac.DotChoice());
		}
	}
}

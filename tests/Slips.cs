/*
 * Runs postfix expressions through Engine.Eval, or through the Sheet helper, which copies the
 * worksheet's line-by-line handling of definitions and answers, and checks the answer strings. In
 * these strings "@ 8 -" stands for −8, and a name such as mat/7 is a function with its argument
 * count. The constructor calls Engine.Defaults before each test, since several tests change the
 * answer type, angle unit or digit count in LangSelection.
 */
using System;
using BelreRex;
using ioman;
using Xunit;

namespace Tests
{
	// Slips in the engine of part 001, each driven through the classes the sheet joins:
	// Equ for "=", OPZAlg for "—", and definitions through Decision.ParamAdd and ParamWizard.
	public class Slips
	{
		public Slips()
		{
			Engine.Defaults();
		}

		// A sheet read top to bottom: each line ending in ":" is a definition, stored as
		// CanvasControl.Definition does; any other line is evaluated against the definitions
		// above it, as CanvasControl.Calculate does: with "=", and the last line with op ("=" or "—").
		// Returns the last answer.
		static string Sheet(string op, params string[] lines)
		{
			Decision[] dec = new Decision[lines.Length];
			string answer = null;
			for (int n = 0; n < lines.Length; n++)
			{
				dec[n] = new Decision();
				EquImage[] image = Engine.Rpn(lines[n]);
				// Each line sees only the definitions from lines above it, gathered afresh for
				// every line.
				ParamWizard param = ParamsAbove(dec, n);
				// A definition is a line whose postfix form ends with ":", such as "x 5 :";
				// Localize splits the tokens at that colon into the defined side and its body.
				if (image[image.Length - 1].equ == ":")
				{
					EquFinImage parts = CanvasControl.Localize(image, image.Length - 1);
					dec[n].param = param;
					dec[n].ParamAdd(new OPZAlg[] { new OPZAlg(parts.fin1[0].ea), new OPZAlg(parts.fin2[0].ea) }, false);
				}
				else
					answer = op == "—" && n == lines.Length - 1 ? dec[n].Symbolic(image, param) : dec[n].Numeric(image, param);
			}
			return answer;
		}

		// CanvasControl.ParamsAbove: copies of the Parametrs of every definition above line n.
		static ParamWizard ParamsAbove(Decision[] dec, int n)
		{
			// A first pass counts the parameters so the array is sized exactly; lines with no
			// values add nothing.
			int count = 0;
			for (int i = 0; i < n; i++)
				if (dec[i].values != null) count += dec[i].values.pars.Length;
			ParamWizard wizard = new ParamWizard(new Parametr[count]);
			int index = 0;
			for (int i = 0; i < n; i++)
				if (dec[i].values != null)
					foreach (Parametr p in dec[i].values.pars)
						wizard.pars[index++] = new Parametr(p.equ, p.ans, p.var, p.type);
			return wizard;
		}

		[Fact]
		public void QuarticPolyroots()
		{
			// Coefficients 1, −10, 35, −50, 24 from the highest power give (x−1)(x−2)(x−3)(x−4).
			// The five coefficients and the 5 by 1 shape make mat/7's seven arguments, and the
			// roots come back as a 4 by 1 column with its shape at the end.
			Assert.Equal("mat{1;2;3;4;4;1}", Engine.Eval("1 @ 10 - 35 @ 50 - 24 5 1 mat/7 polyroots/1"));
			// x^4 − 5x^2 + 4 = (x^2 − 1)(x^2 − 4), whose roots are −2, −1, 1 and 2.
			Assert.Equal("mat{-2;-1;1;2;4;1}", Engine.Eval("1 0 @ 5 - 0 4 5 1 mat/7 polyroots/1"));
		}

		[Fact]
		public void FunctionArgumentsAreSubstitutedOnce()
		{
			// With x = 5, y = 3 and f(x;y) = x − y, f(y;x) is 3 − 5 = −2.
			Assert.Equal("-2", Sheet("=", "x 5 :", "y 3 :", "x y f/2 x y - :", "y x f/2"));
			Assert.Equal("2", Sheet("=", "x 5 :", "y 3 :", "x y f/2 x y - :", "x y f/2"));
			// Without values defined, the symbolic answer keeps the swapped names.
			Assert.Equal("y-x", Sheet("—", "x y f/2 x y - :", "y x f/2"));
		}

		[Fact]
		public void RealAndImaginaryAnswerTypes()
		{
			LangSelection.ansType_ISO = AnswerType.Real;
			// The real cube root of −8 is −2; the imaginary answer lists all three roots, with
			// 1.7321 as √3 to four places.
			Assert.Equal("-2", Engine.Eval("@ 8 - 1 3 / ^"));
			LangSelection.ansType_ISO = AnswerType.Imaginary;
			Assert.Equal("sys{1+1.7321*i;1-1.7321*i;2;1}", Engine.Eval("@ 8 - 1 3 / ^"));
		}

		[Fact]
		public void DegreesTouchOnlyAngles()
		{
			LangSelection.corner_ISO = CornerType.Deg;
			// arcctg 1 is 45 degrees; the loop checks that each hyperbolic function answers the
			// same in either unit.
			Assert.Equal("45", Engine.Eval("1 arcctg/1"));
			foreach (string f in new[] { "sh", "ch", "th", "cth", "arsh", "arch", "arth", "arcth" })
			{
				// Real arch needs x ≥ 1 and arcth needs |x| > 1, so they get 2 and the rest get
				// 0.5.
				string x = f == "arch" || f == "arcth" ? "2" : "0.5";
				LangSelection.corner_ISO = CornerType.Rad;
				string radians = Engine.Eval(x + " " + f + "/1");
				LangSelection.corner_ISO = CornerType.Deg;
				Assert.Equal(radians, Engine.Eval(x + " " + f + "/1"));
			}
		}

		[Fact]
		public void MatrixToZeroLeavesTheMatrix()
		{
			// M^0 is the 2 by 2 identity, and M read on a later line must still be the original
			// matrix.
			Assert.Equal("mat{1;0;0;1;2;2}", Sheet("=", "M 1 2 3 4 2 2 mat/6 :", "M 0 ^"));
			Assert.Equal("mat{1;2;3;4;2;2}", Sheet("=", "M 1 2 3 4 2 2 mat/6 :", "M 0 ^", "M"));
		}

		[Fact]
		public void InfinityCompares()
		{
			Assert.Equal("1", Engine.Eval("∞ ∞ ≡"));
			Assert.Equal("0", Engine.Eval("5 ∞ ≡"));
			// "@ ∞ -" is −∞, which differs from ∞.
			Assert.Equal("1", Engine.Eval("@ ∞ - ∞ ≠"));
			Assert.Equal("0", Engine.Eval("5 ∞ >"));
			Assert.Equal("1", Engine.Eval("5 ∞ ≤"));
		}

		[Fact]
		public void RankCountsIndependentRowsAndTruncKeepsLargeNumbers()
		{
			// The 3 by 4 matrix has rows 1 2 3 4, 0 0 0 1 and 0 0 0 2; the last two are multiples
			// of each other, so the rank is 2.
			Assert.Equal("2", Engine.Eval("1 2 3 4 0 0 0 1 0 0 0 2 3 4 mat/14 rank/1"));
			Assert.Equal("1*{10}^{10}", Engine.Eval("10000000000.5 trunc/1"));
		}

		[Fact]
		public void EveryLoopOfAProgramRuns()
		{
			// the first while, passed over, ran later on values already put in and never ended
			System.Threading.Tasks.Task<string> run = System.Threading.Tasks.Task.Run(() =>
				Sheet("=", "x 0 :", "y 0 :", "x 3 < x x 1 + ← while/2 y 2 < y y 1 + ← while/2 line/2", "x"));
			// The ten-second wait turns a hang into a failed assert; the first loop counts x from
			// 0 up to 3.
			Assert.True(run.Wait(10000));
			Assert.Equal("3", run.Result);
		}

		[Fact]
		public void InfinityPowers()
		{
			Assert.Equal("∞", Engine.Eval("@ ∞ - 2 ^"));
			Assert.Equal("-∞", Engine.Eval("@ ∞ - 3 ^"));
			Assert.Equal("0", Engine.Eval("0.5 ∞ ^"));
			Assert.Equal("∞", Engine.Eval("0.5 @ ∞ - ^"));
			Assert.Equal("∞", Engine.Eval("2 ∞ ^"));
			Assert.Equal("0", Engine.Eval("2 @ ∞ - ^"));
			// (−2) raised to ∞ fails with entry 11 of the language table as its message.
			Assert.Equal(LangSelection.LanguageCanvas[11], Assert.Throws<Exception>(() => Engine.Eval("@ 2 - ∞ ^")).Message);
		}

		[Fact]
		public void SymbolicFactorialCrossProductAndNot()
		{
			Assert.Equal("5!", Sheet("—", "5 !"));
			// Compound operands are put in parentheses.
			Assert.Equal("(a+1)!", Sheet("—", "a 1 + !"));
			Assert.Equal("a†b", Sheet("—", "a b †"));
			Assert.Equal("a*(b†c)", Sheet("—", "a b c † *"));
			Assert.Equal("~(a+1)", Sheet("—", "a 1 + ~"));
			Assert.Equal("~a", Sheet("—", "a ~"));
		}

		[Fact]
		public void A2tOfADefinedNumber()
		{
			// |3+4i| = 5, and atan(4/3) ≈ 0.9273 radians gives the angle.
			Assert.Equal("5*(cos{0.9273}+i*sin{0.9273})", Sheet("=", "z 3 4 i * + :", "z a2t/1").Replace(',', '.'));
		}

		[Fact]
		public void IntegerArgumentsIgnoreTheDigitsShown()
		{
			// One digit shown, yet the answers expect integer arguments such as 200 and 100 to be
			// read in full.
			LangSelection.num_ISO = 1;
			Assert.StartsWith("200_199_", Sheet("=", "x 0 10 0 10 200 200 0 1 graph/9"));
			Assert.Equal("1", Engine.Eval("100 identity/1 100 100 el/3"));
			Assert.Equal("1", Engine.Eval("100 identity/1 100 row/2 rows/1"));
		}

		[Fact]
		public void GraphSkipsAnEmptyToken()
		{
			EquImage[] image = Engine.Rpn("x 0 10 0 10 200 200 # 1 graph/9");
			// Index 7 is the "#" token, so GraphicsDecision gets the token array with a null in
			// that place.
			image[7] = null;
			Assert.StartsWith("200_199_", new Equ().GraphicsDecision(image));
		}

		[Fact]
		public void SymbolicInfinityFolds()
		{
			// With a defined as ∞, −∞ or ∞*i, adding 1 folds into the infinity.
			Assert.Equal("∞", Sheet("—", "a ∞ :", "a 1 +"));
			Assert.Equal("-∞", Sheet("—", "a @ ∞ - :", "a 1 +"));
			Assert.Equal("1+∞*i", Sheet("—", "a ∞ i * :", "a 1 +"));
		}

		[Fact]
		public void SolveListsARootOnce()
		{
			// With t = √x, the equation t − t² + 0.1 = 0 has the positive root t ≈ 1.0916, so x ≈
			// 1.1916, listed once.
			Assert.Equal("1.1916", Sheet("=", "x sqr/1 x - 0.1 + x solve/2").Replace(',', '.'));
		}

		[Fact]
		public void EvaluationLeavesTheTokensAlone()
		{
			Assert.Equal("{e}^{x}", Sheet("—", "y e x ^ :", "y"));
			// Graphing y in between must leave y's definition as it was.
			Assert.Equal("{e}^{x}", Sheet("—", "y e x ^ :", "y 0 1 0 1 2 2 0 1 graph/9", "y"));
		}

		[Fact]
		public void BitmapSizesMatchTheData()
		{
			string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "slips-bitmap.bmp");
			using (System.Drawing.Bitmap picture = new System.Drawing.Bitmap(5, 7))
			{
				for (int x = 0; x < 5; x++)
					for (int y = 0; y < 7; y++)
						picture.SetPixel(x, y, System.Drawing.Color.FromArgb(x * 50, y * 30, 200));
				BitmapSaver.SaveBitmapToFile(picture, file);
			}
			byte[] bytes = System.IO.File.ReadAllBytes(file);
			// Five pixels at 3 bytes make 15 bytes a row, padded to 16, times 7 rows, after a
			// 54-byte header.
			Assert.Equal(54 + 7 * 16, bytes.Length);
			// The BMP header holds the file size at offset 2 and the pixel data size at offset 34.
			Assert.Equal(bytes.Length, BitConverter.ToInt32(bytes, 2));
			Assert.Equal(bytes.Length - 54, BitConverter.ToInt32(bytes, 34));
			using (System.Drawing.Bitmap back = new System.Drawing.Bitmap(file))
				Assert.Equal(System.Drawing.Color.FromArgb(200, 180, 200).ToArgb(), back.GetPixel(4, 6).ToArgb());
			System.IO.File.Delete(file);
		}
	}
}

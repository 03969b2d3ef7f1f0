using System;
using BelreRex;
using ioman;
using Xunit;

namespace Tests
{
	// The language and function names load as the program loads them at start.
	public class Engine
	{
		static Engine()
		{
			LangSelection.LoadLanguage("ru");
			LangSelection.FunctionsChooser("e");
		}

		public Engine()
		{
			Defaults();
		}

		// the settings every test starts from
		public static void Defaults()
		{
			LangSelection.num_ISO = 4;
			LangSelection.fraction_ISO = FractionType.None;
			LangSelection.corner_ISO = CornerType.Rad;
			LangSelection.ansType_ISO = AnswerType.Standart;
			LangSelection.sysset_ISO = SysSettings.UnRepeatable;
		}

		// RPN tokens separated by spaces: numbers and names are operands, "name/n" is a
		// function of n arguments, the rest are operators ("!" and "~" take one operand).
		public static EquImage[] Rpn(string text)
		{
			string[] t = text.Split(' ');
			EquImage[] image = new EquImage[t.Length];
			for (int i = 0; i < t.Length; i++)
				if (t[i].Length > 1 && t[i].Contains("/"))
					image[i] = new EquImage(t[i].Split('/')[0], EquType.Function, Convert.ToInt32(t[i].Split('/')[1]));
				else if ("+-*/^±%≡≠<>≤≥&|¤†!~:←".Contains(t[i]))
					image[i] = new EquImage(t[i], EquType.Operator, t[i] == "!" || t[i] == "~" ? 1 : 2);
				else
					image[i] = new EquImage(t[i], EquType.Operand, 0);
			return image;
		}

		public static string Eval(string rpn)
		{
			return new Equ().EquDecision(Rpn(rpn));
		}

		[Fact]
		public void SettingsEnumsSteerTheNumbers()
		{
			LangSelection.fraction_ISO = FractionType.Fraction;
			Assert.Equal("{1}/{3}", Eval("1 3 /"));
			LangSelection.fraction_ISO = FractionType.None;
			Assert.Equal("0.3333", Eval("1 3 /").Replace(',', '.'));

			LangSelection.corner_ISO = CornerType.Deg;
			Assert.Equal("1", Eval("90 sin/1"));
			LangSelection.corner_ISO = CornerType.Rad;
			Assert.Equal("0.8415", Eval("1 sin/1").Replace(',', '.'));

			LangSelection.ansType_ISO = AnswerType.All;
			Assert.Equal("sys{2;-2;2;1}", Eval("4 sqr/1"));
		}

		[Fact]
		public void ImaginaryNumbersReadAsNumbers()
		{
			Assert.Equal("5+5*i", Eval("1 2i + 3 i - *"));
		}

		[Fact]
		public void RootAndPlusMinusDoNotRecurse()
		{
			Assert.Equal("2", Eval("4 sqr/1"));
			Assert.Equal("sys{3;1;2;1}", Eval("2 1 ±"));
		}
	}
}

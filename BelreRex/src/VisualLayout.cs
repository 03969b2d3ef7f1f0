/*
 * Lays out one formula node from the operand images already on the finish stack: where each
 * operand goes, the page size, the center line and which token indices the result covers, then
 * passes all of it to DrawWizard. NewVis hands brackets to Bracket, reads the top operands from
 * finish, picks a placement branch by operator or function and its argument count, then normalizes
 * positions and merges token lists. Token lists are strings like "3_4_7_" that Span and Int parse.
 * Txt measures text with the shared this.g and this.font, so every size depends on them.
 */
using System;
using System.Drawing;
using ioman;

namespace BelreRex
{
	public partial class Visual
	{
		// раскладка оператора/функции/скобки: размер страницы, линия центра, места операндов; рисует DrawWizard
		private void NewVis(EquImage value, int num)
		{
			string v = value.equ;
			string[] F = LangSelection.Functions;
			int close = this.i;

			if (v == "(" || v == "{" || v == ")" || v == "}")
			{
				Bracket(value, num);
				return;
			}

			// Function arity comes from value.rev. The operands are the top all entries of finish,
			// oldest first, so a[0] is the left or first argument.
			int all = (value.type == EquType.Function) ? value.rev : ((v == "!" || v == "~") ? 1 : 2); // операнды в finish
			int n = all;	// из них рисуются
			VisEqu[] a = new VisEqu[all];
			for (int k = 0; k < all; k ++)
				a[k] = this.finish[this.finishNum - all + k];
			Point[] p = new Point[all];
			int w = 0, h = 0, maxC = 0, center = 0, open = num, layer = 0;
			bool template = false;	// шаблон mat/sys/line/graph
			string els = "";
			this.asFunction = false;

			if (value.type == EquType.Function)
			{
				if (this.equ[num + 1] != null)
					close = this.equ[num + 1].close;
				// The result's token list starts with the function's opening bracket token and,
				// when it is known and in range, its closing bracket token.
				els = (num + 1) + "_" + (close < this.equation.Length && this.equ[close] != null ? close + "_" : "");
			}

			if (value.type == EquType.Function && (v == F[40] || v == F[41] || v == F[74]) && value.rev >= 3)
			{
				int r = 0, c = 0;
				// A template counts only when the last two arguments are single-token positive
				// integers and the element count matches: r*c for a matrix, r for the column
				// forms. For example, a matrix with r=2 and c=3 needs all=8. Otherwise asFunction
				// is set and the default function branch draws it.
				template = Int(a[all - 2], ref r) && Int(a[all - 1], ref c) && r > 0 && c > 0 && ((v == F[40]) ? r * c : r) == all - 2;
				this.asFunction = !template; // не сходится с размерами - рисуется как функция
			}
			else if (value.type == EquType.Function && v == F[1] && value.rev == 9)
				template = true;

			if (value.type == EquType.Operator && v != "/" && v != "^" && v != "!" && v != "~")
			{
				// A leading "@" operand marks a unary sign: its image becomes a 1x1 bitmap, p[0]
				// stays at the origin and the right operand starts 8 pixels in.
				if (a[0].equ == "@" && (v == "+" || v == "-" || v == "±" || v == "%"))
				{
					a[0].bmp = new Bitmap(1, 1); // невидимый 0 перед унарным знаком
					p[1] = new Point(8, 0);
					maxC = a[1].center;
				}
				else
				{
					// Both operands share one center line. Example: "+" with a left operand of
					// width 20 and center 5, and a right operand with center 7, gives maxC=7,
					// p[0]=(0,2) and p[1]=(28,0).
					maxC = Math.Max(a[0].center, a[1].center);
					p[0] = new Point(0, maxC - a[0].center);
					p[1] = new Point(a[0].bmp.Width + ((v == "*") ? 4 : (v == ":" || v == "←" || v == "—") ? 10 : 8), maxC - a[1].center);
				}
				center = maxC;
			}
			else if (v == "/")
			{
				// Example: widths 10 and 16 give w=20, the numerator at x=5 and the denominator at
				// x=2, one pixel below the numerator. Here maxC carries the bar length, not a
				// center.
				w = Math.Max(a[0].bmp.Width, a[1].bmp.Width) + 4;
				p[0] = new Point((w - a[0].bmp.Width) / 2, 0);
				p[1] = new Point((w - a[1].bmp.Width) / 2, a[0].bmp.Height + 1);
				maxC = w - 3; // черта дроби до maxC + 1
				center = a[0].bmp.Height;
			}
			else if (v == "^")
			{
				// The base is pushed down so its middle meets the exponent's bottom. With an
				// exponent of height 10 and a base of height 12, the base goes to Y=4.
				p[0] = new Point(0, Math.Max(a[1].bmp.Height - a[0].bmp.Height / 2, 0));
				p[1] = new Point(a[0].bmp.Width, 0);
				center = maxC = p[0].Y + a[0].center;
			}
			else if (v == "!")
			{
				w = a[0].bmp.Width - 2 + Txt("!").Width;
				center = maxC = a[0].center;
			}
			else if (v == "~")
			{
				p[0] = new Point(8, 0);
				center = maxC = a[0].center;
			}
			else if (v == F[0] && value.rev == 2) // d/dx f
			{
				Size d = Txt("d");
				center = maxC = Math.Max(d.Height, a[0].center);
				// The variable sits beside the lower d and f follows after it; h reaches down past
				// the lower d.
				p[1] = new Point(2 + d.Width, maxC + 2 + d.Height / 2 - a[1].center);
				p[0] = new Point(d.Width + a[1].bmp.Width + 6, maxC - a[0].center);
				h = maxC + 2 + d.Height;
			}
			else if (v == F[29] && value.rev == 2) // корень n-й степени: подкоренное, показатель
			{
				// h is the larger of the radicand plus 2 pixels above it and the index overlapping
				// the radicand's upper half.
				h = Math.Max(a[0].bmp.Height + 2, a[1].bmp.Height + a[0].bmp.Height / 2 - 4);
				p[0] = new Point(a[1].bmp.Width + 5, h - a[0].bmp.Height);
				p[1] = new Point(0, h - a[0].bmp.Height / 2 - a[1].bmp.Height + 4);
				w = p[0].X + a[0].bmp.Width + 3;
				center = maxC = p[0].Y + a[0].center;
			}
			else if (template && v == F[40]) // матрица, элементы по строкам; последние два - строки и столбцы
			{
				int r = 0, c = 0;
				Int(a[all - 2], ref r);
				Int(a[all - 1], ref c);
				n = all - 2;
				// cw holds column widths, ra and rb the largest extents above and below center in
				// each row, and cx and ry the column and row starts. Element k is in row k/c and
				// column k%c, so with c=3, k=4 is row 1, column 1.
				int[] cw = new int[c], ra = new int[r], rb = new int[r], cx = new int[c], ry = new int[r];
				for (int k = 0; k < n; k ++)
				{
					cw[k % c] = Math.Max(cw[k % c], a[k].bmp.Width);
					ra[k / c] = Math.Max(ra[k / c], a[k].center);
					rb[k / c] = Math.Max(rb[k / c], a[k].bmp.Height - a[k].center);
				}
				w = 5;	// шаг столбцов близок к 10 точкам, которыми Drag меряет столбцы
				for (int k = 0; k < c; k ++)
				{
					cx[k] = w;
					w += cw[k] + 2;
				}
				w += 3;
				h = 1;
				for (int k = 0; k < r; k ++)
				{
					ry[k] = h;
					h += ra[k] + rb[k];
				}
				for (int k = 0; k < n; k ++)
					p[k] = new Point(cx[k % c] + (cw[k % c] - a[k].bmp.Width) / 2, ry[k / c] + ra[k / c] - a[k].center);
				h += 1;
				center = maxC = h / 2;
			}
			else if (template && (v == F[41] || v == F[74])) // система со скобкой, программный блок с двойной чертой: столбец
			{
				n = all - 2;
				h = 1;
				for (int k = 0; k < n; k ++)
				{
					// Elements stack with no gap, starting after a left margin that leaves room
					// for the brace or the double bar.
					p[k] = new Point((v == F[41]) ? 8 : 6, h);
					h += a[k].bmp.Height;
				}
				h += 1;
				center = maxC = h / 2;
			}
			else if (template) // график: f, x0, x1, y0, y1; ширина, высота, точки, 1 - скрыты
			{
				n = 5;
				// Arguments 5 and 6 give the plot width and height, plus margins of 5 and 3. Only
				// the first five arguments are placed, so the hidden-argument loop below handles
				// the rest.
				int pw = Convert.ToInt16(a[5].equ) + 5, ph = Convert.ToInt16(a[6].equ) + 3;
				p[4] = new Point(pw, 0);
				// a[4] sits at the plot's top right and a[3] at its bottom right, never above
				// a[4]'s bottom. a[1] and a[2] go under the plot at left and right, and a[0] is
				// centered below them.
				p[3] = new Point(pw, Math.Max(ph - 1 - a[3].bmp.Height, a[4].bmp.Height));
				p[1] = new Point(0, ph);
				p[2] = new Point(Math.Max(pw - 1 - a[2].bmp.Width, a[1].bmp.Width), ph);
				p[0] = new Point(Math.Max((pw - a[0].bmp.Width) / 2, 0), ph + Math.Max(a[1].bmp.Height, a[2].bmp.Height));
				w = Math.Max(pw, Math.Max(p[2].X + a[2].bmp.Width, p[0].X + a[0].bmp.Width));
				center = maxC = (p[0].Y + a[0].bmp.Height) / 2;
			}
			else if (v == F[28] && value.rev == 1) // квадратный корень
			{
				p[0] = new Point(10, 2);
				w = a[0].bmp.Width + 13;
				h = a[0].bmp.Height + 3;
				center = maxC = 2 + a[0].center;
			}
			else if (v == F[26] && value.rev == 2) // log с основанием внизу
			{
				Size t = Txt(v);
				center = maxC = 1 + a[0].center;
				p[1] = new Point(t.Width, center - 2);
				p[0] = new Point(t.Width + a[1].bmp.Width + 6, 1);
				w = p[0].X + a[0].bmp.Width + 6;
				h = a[0].bmp.Height + 2;
			}
			else if (v == F[44] && value.rev == 4) // определенный интеграл: f, x, от, до
			{
				// xs is half the wider limit. Both limits are centered on it above and below the
				// sign, and f starts after the sign, at least xs+4 from the left.
				int xs = Math.Max(a[2].bmp.Width, a[3].bmp.Width) / 2;
				center = maxC = a[3].bmp.Height + 12;
				p[3] = new Point(xs - a[3].bmp.Width / 2, 0);
				p[2] = new Point(xs - a[2].bmp.Width / 2, a[3].bmp.Height + 26);
				p[0] = new Point(Math.Max(2 * xs, xs + 4) + 3, center - a[0].center);
				p[1] = new Point(p[0].X + a[0].bmp.Width + Txt("d").Width, center - a[1].center);
			}
			else if (v == F[73] && value.rev == 2) // while: условие, тело под ним
			{
				p[0] = new Point(Txt(v).Width + 4, 0);
				p[1] = new Point(p[0].X, a[0].bmp.Height);
				center = maxC = a[0].center;
			}
			else if (v == F[68] && value.rev == 3) // if: условие, значение, else значение
			{
				int x = Math.Max(Txt(v).Width, Txt("else").Width) + 4;
				p[0] = new Point(x, 0);
				p[1] = new Point(x, a[0].bmp.Height);
				p[2] = new Point(x, p[1].Y + a[1].bmp.Height);
				h = p[2].Y + Txt("else").Height;
				center = maxC = a[0].center;
			}
			else if (v == F[71] && value.rev == 4) // for начало; условие; шаг, тело под ними
			{
				int x = Txt(v).Width + 4, s = Txt(";").Width, y = 0;
				// The header items share one center line with the keyword. The body then goes
				// below the lowest of them, at the first item's x.
				center = maxC = Math.Max(Math.Max(a[0].center, a[1].center), Math.Max(a[2].center, Txt(v).Height / 2));
				for (int k = 0; k < 3; k ++)
				{
					p[k] = new Point(x, center - a[k].center);
					x += a[k].bmp.Width + s;
					y = Math.Max(y, p[k].Y + a[k].bmp.Height);
				}
				p[3] = new Point(Txt(v).Width + 4, y);
			}
			else if (v == F[44] && value.rev == 2) // неопределенный интеграл
			{
				center = maxC = Math.Max(Math.Max(a[0].center, a[1].center), 12);
				p[0] = new Point(11, center - a[0].center);
				p[1] = new Point(p[0].X + a[0].bmp.Width + Txt("d").Width, center - a[1].center);
				h = center + 14;
			}
			else if ((v == F[53] || v == F[54]) && value.rev == 4) // сумма, произведение: f, i, от, до
			{
				// The lower line reads "i=from" and is centered with the upper limit on xs; lc
				// puts i and from on one center line.
				int eq = Txt("=").Width, low = a[1].bmp.Width + eq + a[2].bmp.Width;
				int xs = Math.Max(a[3].bmp.Width, low) / 2, lc = Math.Max(a[1].center, a[2].center), ly = a[3].bmp.Height + 24;
				center = maxC = a[3].bmp.Height + 11;
				p[3] = new Point(xs - a[3].bmp.Width / 2, 0);
				p[1] = new Point(xs - low / 2, ly + lc - a[1].center);
				p[2] = new Point(p[1].X + a[1].bmp.Width + eq, ly + lc - a[2].center);
				p[0] = new Point(Math.Max(2 * xs, xs + 10) + 3, center - a[0].center);
			}
			else if (v == F[35] && value.rev == 1) // транспонирование: T сверху справа
			{
				Size t = Txt("T");
				p[0] = new Point(0, Math.Max(t.Height - a[0].bmp.Height / 2, 0));
				w = a[0].bmp.Width + t.Width;
				center = maxC = p[0].Y + a[0].center;
			}
			else if ((v == F[39] || v == F[38] || v == F[37]) && value.rev == 3) // A/M с индексами и матрицей в скобках
			{
				int m = Txt("M").Width;
				center = maxC = 1 + a[0].center;
				p[1] = new Point(m, center - 2);
				p[2] = new Point(m + a[1].bmp.Width + 1, center - 2);
				p[0] = new Point(m + a[1].bmp.Width + a[2].bmp.Width + 7, 1);
				w = p[0].X + a[0].bmp.Width + 6;
				h = a[0].bmp.Height + 2;
			}
			else if (v == F[48] && value.rev == 3) // элемент с индексами
			{
				center = maxC = a[0].center;
				p[1] = new Point(a[0].bmp.Width, center);
				p[2] = new Point(p[1].X + a[1].bmp.Width + 3, center);
			}
			else if ((v == F[31] || v == F[32]) && value.rev == 1) // |x|
			{
				p[0] = new Point(5, 1);
				w = a[0].bmp.Width + 10;
				h = a[0].bmp.Height + 2;
				center = maxC = 1 + a[0].center;
			}
			else // функция: имя(аргументы через разделитель)
			{
				n = all;
				// Arguments follow the name separated by the width of ";". The extra pixel in maxC
				// leaves room above, and w drops the last separator.
				int s = Txt(";").Width, x = Txt(v).Width + 6, b = 0;
				for (int k = 0; k < n; k ++)
				{
					maxC = Math.Max(maxC, a[k].center + 1);
					b = Math.Max(b, a[k].bmp.Height - a[k].center);
				}
				for (int k = 0; k < n; k ++)
				{
					p[k] = new Point(x, maxC - a[k].center);
					x += a[k].bmp.Width + s;
				}
				w = x - s + 6;
				h = maxC + b + 1;
				center = maxC;
				open = n;
			}

			// выше 0 ничего, размеры по операндам
			int top = 0;
			// A branch can place an operand above 0. If top is -3, every Y, center, maxC and h
			// grow by 3.
			for (int k = 0; k < n; k ++)
				top = Math.Min(top, p[k].Y);
			if (top < 0)
			{
				for (int k = 0; k < n; k ++)
					p[k].Y -= top;
				center -= top;
				maxC -= top;
				h -= top;
			}
			// w and h grow to hold every drawn operand, so the branches set them only for extra
			// drawing beyond the operands.
			for (int k = 0; k < n; k ++)
			{
				w = Math.Max(w, p[k].X + a[k].bmp.Width);
				h = Math.Max(h, p[k].Y + a[k].bmp.Height);
				els += a[k].els;
				layer = Math.Max(layer, a[k].layer); // DrawWizard не поднимает слой mat/sys/line/graph сам
			}
			// Arguments past n, such as template sizes or graph settings, are not drawn, and all
			// their tokens are marked invisible.
			for (int k = n; k < all; k ++)	// скрытые аргументы шаблона
				foreach (string e in a[k].els.Split('_'))
					if (e != "")
						this.equ[Convert.ToInt16(e)].visible = false;
			els += num + "_";
			// An operator's span runs from the lowest to the highest token index among its own
			// token and its operands' tokens.
			if (value.type == EquType.Operator)
			{
				open = Span(els)[0];
				close = Span(els)[1];
			}
			if (v == "/" || v == "^") // Drag расширяет выбор от "/" и "^" через open левого и close правого операнда
			{
				// l is the left operand's last token and r is the right operand's first token.
				// Only values still at -1 are filled.
				int l = Span(a[0].els)[1], r = Span(a[1].els)[0];
				if (this.equ[l].open == -1)
					this.equ[l].open = Span(a[0].els)[0];
				if (this.equ[r].close == -1)
					this.equ[r].close = Span(a[1].els)[1];
			}
			// Matrices, systems and blocks drop their hidden size arguments from the finish count
			// here.
			if (template && v != F[1])
				this.finishNum -= all - n; // график сдвигает сам DrawWizard

			// DrawWizard gets only the n drawn positions.
			Point[] bmp = new Point[n];
			Array.Copy(p, bmp, n);
			DrawWizard(w, h, bmp, maxC, value, num, center, true, open, close, els, layer);
		}

		// скобки: "(" рисует свои скобки вокруг содержимого, скобки функции рисует функция, остальные только запоминаются
		private void Bracket(EquImage value, int num)
		{
			string v = value.equ;
			int open = num, close = this.i;
			// fun means the bracket follows a function name.
			bool fun = num > 0 && this.eType[num - 1] == EquType.Function;
			string br = num + "_" + (close < this.equation.Length ? close + "_" : "");
			if (v == ")" || v == "}")
			{
				// This searches back for the opening bracket whose close is num; if none is found,
				// open ends at -1.
				for (open = num - 1; open >= 0; open--)	// парная открывающая скобка
					if (this.equ[open] != null && this.equ[open].close == num && (this.equ[open].equ == "(" || this.equ[open].equ == "{"))
						break;
				close = num;
			}
			else if (v == "(" && !fun)
			{
				VisEqu a = this.finish[this.finishNum - 1];
				// The content gets 6 pixels of padding on each side and 1 pixel above and below.
				// For example, content 30x14 with center 7 gives a 42x16 page with center 8. Its
				// token list takes br, so the bracket pair belongs to the content.
				DrawWizard(a.bmp.Width + 12, a.bmp.Height + 2, new Point[] {new Point(6, 1)}, a.center + 1, value, num, a.center + 1, true, num, close, a.els + br, 0);
				return;
			}
			else if (!fun)
				this.finish[this.finishNum - 1].els += br; // невидимые скобки идут с содержимым
			// Each bracket that reaches this line is recorded in equ with its open and close.
			// NewVis reads that close through equ[num + 1], and the backward search above matches
			// on it.
			this.equ[num] = new MemEqu(v, 0, 0, 0, 0, num, num + "_", EquType.Bracket, num + "_", false, null, null, open, close, 0, false, 0, 0);
		}

		private Size Txt(string s)
		{
			// The float size is truncated to whole pixels.
			SizeF z = this.g.MeasureString(s, this.font);
			return new Size((int)z.Width, (int)z.Height);
		}

		// первый и последний токен в списке "3_4_7_"
		private int[] Span(string els)
		{
			// An empty list returns {int.MaxValue, -1}, while "3_4_7_" gives {3, 7}.
			int[] m = new int[] {int.MaxValue, -1};
			foreach (string e in els.Split('_'))
				if (e != "")
				{
					m[0] = Math.Min(m[0], Convert.ToInt16(e));
					m[1] = Math.Max(m[1], Convert.ToInt16(e));
				}
			return m;
		}

		// целое число из одного токена (размеры шаблона)
		private bool Int(VisEqu value, ref int x)
		{
			// "5_" splits into "5" and an empty string, so a length of 2 means exactly one token;
			// "5_6_" fails.
			return value.els.Split('_').Length == 2 && int.TryParse(value.equ, out x);
		}
	}
}

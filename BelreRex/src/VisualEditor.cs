/*
 * Edits an expression that is held both as a token array (equation) and as its joined text
 * (strng), with the cursor stored as a token index and a position within it (watch). InsertManager
 * turns that cursor into a character offset through Scan and Offset. It then edits the text with
 * Put, Erase, Step or Vertical, normalizes the result with Repair, re-tokenizes it with
 * StringModifier and maps the offset back to a token cursor with Place. Scan runs an operator
 * stack and a value stack, with Reduce and Priority, to give every token its start offset and the
 * lo..hi span of the structure it heads. Hidden @ tokens have zero width in the text, and UndoRedo
 * is called before and after each edit.
 */
using System;
using ioman;

namespace BelreRex
{
	public partial class Visual
	{
		/// <summary>
		/// Membership is tested with IndexOf on the whole token, so a one-character token matches
		/// when it is one of these characters; Plain rejects the empty string before this test.
		/// </summary>
		private const string binary = "+-*/^=—:←≡≠<>≤≥&|¤±%†$";	// двуместные операторы
		/// <summary>
		/// Put and Repair use this list to decide that a minus is unary: after one of these, or at
		/// the very start, no # is placed in front of it.
		/// </summary>
		private const string beforeSign = "=—←≡≠<>≤≥&|¤~({;";	// после них StringModifier ставит @ перед минусом

		// правка выражения клавишей insert: меняет equation и strng, курсор watch следует за правкой.
		// Внутри правка идёт по тексту: c - позиция курсора в strng (без скрытых @)
		private void InsertManager(string insert)
		{
			// The text is rebuilt without @ markers, so every offset computed below refers to this
			// visible text.
			string text = Joined(this.equation);
			int[] start, lo, hi;
			string[] t = this.Scan(text, out start, out lo, out hi);
			// From here on all edits work on the character offset c; the token cursor is rebuilt
			// from it only after the edit.
			int c = this.Offset(t, start, lo, hi, this.watch);

			if (insert == "UNDO" || insert == "REDO")
			{
				// undoPos is 1-based: the state for position p sits in undoredo[p - 1], so UNDO
				// stops at 1 and REDO stops at undoEnd.
				if (insert == "UNDO" && this.undoPos > 1)
					this.undoPos--;
				else if (insert == "REDO" && this.undoPos < this.undoEnd)
					this.undoPos++;
				else
				{
					// Nothing to step to: only strng is refreshed and the expression stays as it
					// is.
					this.strng = text;
					return;
				}
				Undos back = this.undoredo[this.undoPos - 1];
				this.strng = back.equ;
				this.equation = this.StringModifier(back.equ);
				// A new array is built, so later cursor moves do not write into the stored
				// snapshot's array.
				this.watch = new int[] {back.watch[0], back.watch[1]};
				// The selection holds token indexes of the text before the step, so it is dropped.
				this.sel = new int[] {-1, -1};
				return;
			}
			// An empty insert only refreshes the display and records no undo state.
			if (insert != "")
			{
				this.strng = text;
				this.UndoRedo();	// состояние до правки
			}

			// @ is dropped from the input because StringModifier places it by itself.
			insert = insert.Replace("@", "");
			// A selection counts only when both ends are valid token indexes in order; otherwise
			// it is ignored.
			bool selected = this.sel[0] > -1 && this.sel[0] <= this.sel[1] && this.sel[1] < t.Length;
			int s0 = 0, s1 = 0;	// выделенный текст - целыми структурами (скобки, функции, операторы)
			if (selected)
			{
				// The selection grows until it covers whole structures. Each token's structure
				// starts at lo[k], or one token earlier when that is an opening bracket after a
				// function name. If that start lies left of a, the loop restarts from the new a so
				// the added tokens are widened too; otherwise b grows to hi[k]. Example: selecting
				// only + in 2+3 gives lo = 0 and hi = 2, so tokens 0..2 and characters 0..3 are
				// taken.
				int a = this.sel[0], b = this.sel[1];
				for (int k = a; k <= b; k++)
				{
					int from = lo[k];
					if ((t[from] == "(" || t[from] == "{") && from > 0 && this.Func(t, from - 1))
						from--;
					if (from < a)
					{
						a = from;
						k = a - 1;
					}
					else
						b = Math.Max(b, hi[k]);
				}
				s0 = start[a];
				s1 = End(t, start, b);
			}
			// Empty input and COPY leave the text as it is, but still pass through Repair and the
			// re-placement of the cursor below.
			if (insert == "" || insert == "COPY")
			{
				if (selected && insert == "COPY")
					CanvasControl.clipboard = text.Substring(s0, s1 - s0);
			}
			else if (insert == "LEFT" || insert == "RIGHT")
				c = this.Step(text, c, insert == "LEFT" ? -1 : 1);
			else if (insert == "UP" || insert == "DOWN")
				c = this.Vertical(t, start, c, insert == "UP");
			else
			{
				if (selected)
				{	// выделение удаляется (CUT - в буфер), ввод идёт на место выделения
					if (insert == "CUT")
						CanvasControl.clipboard = text.Substring(s0, s1 - s0);
					// The selection is cut out first and Repair fills the gap, for example with #,
					// before the new input is placed at s0.
					c = s0;
					text = this.Repair(text.Remove(s0, s1 - s0), ref c);
				}
				if (insert == "BACK" || insert == "DELETE")
				{
					// With a selection, BACK and DELETE remove only the selection.
					if (!selected)
						text = this.Erase(text, insert == "BACK", ref c);
				}
				else if (insert == "PASTE")
				{
					if (CanvasControl.clipboard != null && CanvasControl.clipboard != "")
						text = this.Put(text, CanvasControl.clipboard.Replace("@", ""), ref c);
				}
				else if (insert != "CUT")
					text = this.Put(text, insert, ref c);
			}

			// Every non-undo path ends here, so the text is re-normalized and equation, strng and
			// watch are rebuilt from the same new text; the old token indexes are no longer valid.
			text = this.Repair(text, ref c);
			this.equation = this.StringModifier(text);
			this.strng = text;
			t = this.Scan(text, out start, out lo, out hi);
			this.watch = this.Place(t, start, lo, hi, c);
			// Cursor moves also record a state and clear the selection; only the empty refresh and
			// COPY do not.
			if (insert != "" && insert != "COPY")
			{
				this.sel = new int[] {-1, -1};
				this.UndoRedo();	// состояние после правки
			}
		}

		// вставка строки в позицию курсора: символ, оператор, функция, шаблон, ответ
		private string Put(string text, string insert, ref int c)
		{
			if (insert == "")
				return text;
			int[] start, lo, hi;
			string[] t = this.Scan(text, out start, out lo, out hi);
			int[] w = this.Place(t, start, lo, hi, c);
			// h is the character offset of the # under the cursor, or -1.
			int h = (w[0] > -1 && t[w[0]] == "#") ? start[w[0]] : -1;	// курсор на пустом месте #
			string[] fn = LangSelection.Functions;
			// Formatting 0.5 in the current culture and trimming the 0 and the 5 leaves the
			// decimal separator, for example "," from "0,5"; both . and , typed by the user become
			// it.
			string sep = Convert.ToString(0.5).TrimStart('0').TrimEnd('5');
			insert = insert.Replace(".", sep).Replace(",", sep);
			string op = insert.Substring(0, 1);

			if (op == "=" || op == "—")
			{	// ответ: всё после первого = или — заменяется
				// The loop runs from the end, so cut ends at the first = or —. The old answer is
				// replaced by the insert, and the cursor is kept inside the left part.
				int cut = text.Length;
				for (int k = t.Length - 1; k >= 0; k--)
					if (t[k] == "=" || t[k] == "—")
						cut = start[k];
				if (c > cut) c = cut;
				return text.Substring(0, cut) + insert;
			}
			if (insert == " " || insert == "\r" || insert == "\t" || insert == "TAB")
				return text;

			// When the cursor's token is one of these function names and the insert starts with
			// the same name and {, the whole call is replaced. fn[1] takes the insert as it
			// stands, while the others go through Resize so existing elements are kept. The cursor
			// goes to the start of the call when watch[1] is -1, otherwise past the new template.
			int f = this.watch[0];
			if (f > -1 && f < t.Length && this.Func(t, f) && insert.StartsWith(t[f] + "{") &&
				(t[f] == fn[40] || t[f] == fn[41] || t[f] == fn[74] || t[f] == fn[1]))
			{	// Drag: новый размер шаблона под курсором
				string tpl = (t[f] == fn[1]) ? insert : this.Resize(t, f, insert);
				c = start[f] + (this.watch[1] == -1 ? 0 : tpl.Length);
				return text.Substring(0, start[f]) + tpl + text.Substring(End(t, start, hi[f]));
			}

			// A name comes from an insert of the form name(, from fn[1] itself, or from a bracket
			// typed right after a letter-led operand that ends at c. Example: text sin with c = 3
			// and ( typed: sin is removed, c = 0, and the template is built from it.
			string name = null;
			if (insert.Length > 1 && insert.EndsWith("(") && char.IsLetter(insert[0]))
				name = insert.Substring(0, insert.Length - 1);
			else if (insert == fn[1])
				name = insert;
			else if ((op == "(" || op == "{") && h == -1)
				for (int k = 0; k < t.Length; k++)
					if (End(t, start, k) == c && start[k] < c && this.Operand(t, k) && char.IsLetter(t[k][0]))
					{	// набранное имя и скобка - вызов функции
						name = t[k];
						text = text.Remove(start[k], t[k].Length);
						c = start[k];
						break;
					}
			if (name != null || op == "(" || op == "{")
			{	// функция с пустыми аргументами или скобки, курсор на первом #
				if (name == fn[1] && text != "#" && text != "")
					return text;	// график - только всё выражение
				// Without a name this is a plain (#) or {#}. Putting c just past the first # makes
				// Place report the cursor on that #.
				string tpl = (name != null) ? this.Call(name, op == "{" ? "{" : "(") : op + "#" + (op == "(" ? ")" : "}");
				if (h > -1)
				{
					text = text.Remove(h, 1);
					c = h;
				}
				else if (name != null && this.Ends(t, start, c))
					tpl = "$" + tpl;	// имя не сливается с операндом слева
				text = text.Insert(c, tpl);
				c += tpl.IndexOf('#') + 1;
				return text;
			}

			if (op == ")" || op == "}")
			{	// выход из ближайших скобок
				// Later opening brackets that contain c are nested in earlier ones, so the last
				// match is the innermost; the cursor jumps past its closing bracket and nothing is
				// inserted.
				int o = -1;
				for (int k = 0; k < t.Length; k++)
					if ((t[k] == "(" || t[k] == "{") && start[k] < c && c <= start[hi[k]])
						o = k;
				if (o > -1)
					c = start[hi[o]] + 1;
				return text;
			}

			if (h > -1 && (op == "-" && insert.Length == 1 || op == "~"))
			{	// одноместный минус или отрицание на пустом месте
				int p = this.Prev(t, w[0]);
				// Example: on a # after *, which is not in beforeSign, - becomes {-#}; after ( or
				// at the start it becomes -#.
				string tpl = (op == "~" || p == -1 || beforeSign.IndexOf(t[p]) > -1) ? op + "#" : "{" + op + "#}";
				c = h + tpl.IndexOf('#') + 1;
				return text.Remove(h, 1).Insert(h, tpl);
			}
			if (op == ";" || op == "!" || op == "~" || binary.IndexOf(op) > -1)
			{	// оператор: недостающие операнды - #, курсор на первом новом #
				// The cursor moves past the #, so that # stays as the left operand.
				if (h > -1)
					c = h + 1;	// # - левый операнд
				if (op == ";")
				{	// разделитель аргументов - только в скобках функции; перед ; - переход к следующему аргументу
					// Typing ; right before an existing ; only steps over it.
					int n = this.Right(t, start, c);
					if (n > -1 && t[n] == ";" && start[n] == c)
					{
						c++;
						return text;
					}
					// The last match is the innermost bracket, and ; is kept only when that
					// bracket follows a function name.
					bool inside = false;
					for (int k = 1; k < t.Length; k++)
						if ((t[k] == "(" || t[k] == "{") && start[k] < c && c <= start[hi[k]])
							inside = this.Func(t, k - 1);
					if (!inside)
						return text;
				}
				bool left = this.Ends(t, start, c), right = this.Starts(t, start, c);
				int p = this.Prev(t, this.Right(t, start, c));
				// A # is put before the operator when nothing ends at c, except for ~ and a unary
				// minus.
				string pre = (left || op == "~" || op == "-" && (p == -1 || beforeSign.IndexOf(t[p]) > -1)) ? "" : "#";
				string ins = pre + insert;
				// Only when no operand follows: ^ and / get a {#} right operand, other
				// one-character operators a plain #, and the postfix ! gets none.
				if (insert.Length == 1 && !right && (op == "^" || op == "/"))
					ins += "{#}";
				else if (insert.Length == 1 && !right && op != "!")
					ins += "#";
				// Example: text 2 with c = 1 and + typed gives ins +#, q = 1, text 2+# and c = 3,
				// just after the new #.
				int q = ins.IndexOf('#', pre.Length);
				text = text.Insert(c, ins);
				if (q > -1)
					c += q + 1;
				else if (pre != "")
					c++;
				else if (h > -1)
					c = h + 1;
				else
					c += ins.Length;
				return text;
			}

			// символы и числа, вставляемый текст (без ответа: = и — только на верхнем уровне)
			if (insert.IndexOfAny(new char[] {'=', '—'}) > 0)
				insert = insert.Substring(0, insert.IndexOfAny(new char[] {'=', '—'}));
			// Text that splits into several tokens is wrapped in {} so it stays one operand,
			// except when the whole expression is the lone #.
			if (insert.Length > 1 && text != "#" && this.StringModifier(insert).Length > 1)
				insert = "{" + insert + "}";
			if (h > -1)
			{
				c = h + insert.Length;
				return text.Remove(h, 1).Insert(h, insert);
			}
			// $ is added before the insert when it would merge with an operand ending at c, and
			// after it when it would touch a following operand, bracket or function name. The
			// leading $ is counted in c, so the cursor lands after the inserted text.
			int r = this.Right(t, start, c);
			bool join = insert.Length > 1 && this.Ends(t, start, c);	// вставка не сливается с соседними операндами
			text = text.Insert(c, (join ? "$" : "") + insert + ((r > -1 && (insert.Length > 1 && this.Starts(t, start, c) ||
				start[r] == c && (t[r] == "(" || t[r] == "{" || this.Func(t, r)))) ? "$" : ""));
			c += insert.Length + (join ? 1 : 0);
			return text;
		}

		// BACK (back) или DELETE у курсора
		private string Erase(string text, bool back, ref int c)
		{
			int[] start, lo, hi;
			string[] t = this.Scan(text, out start, out lo, out hi);
			int[] w = this.Place(t, start, lo, hi, c);
			if (w[0] > -1 && t[w[0]] == "#")
			{	// пустое место удаляется вместе со своей скобкой, функцией и оператором
				// u0..u1 grows outward while an enclosing bracket pair wraps exactly this span,
				// taking a function name before it as well.
				int u0 = w[0], u1 = w[0];
				while (u0 > 0 && (t[u0 - 1] == "(" || t[u0 - 1] == "{") && hi[u0 - 1] == u1 + 1)
				{
					u0--;
					u1++;
					if (u0 > 0 && this.Func(t, u0 - 1))
						u0--;
				}
				// An operator next to the span goes with it: BACK prefers the one on the left,
				// DELETE the one on the right, and each falls back to the other side. Example:
				// BACK on # in 2+# removes +# and leaves 2 with c = 1.
				int b = this.Prev(t, u0), a = (u1 + 1 < t.Length) ? u1 + 1 : -1;
				bool ob = b > -1 && (t[b] == ";" || binary.IndexOf(t[b]) > -1);
				bool oa = a > -1 && (t[a] == ";" || binary.IndexOf(t[a]) > -1);
				if (ob && (back || !oa))
					u0 = b;
				else if (oa)
					u1 = a;
				c = start[u0];
				return text.Remove(start[u0], End(t, start, u1) - start[u0]);
			}

			// x is the character to remove: left of the cursor for BACK, under it for DELETE.
			int x = back ? c - 1 : c;
			int n = -1;
			for (int k = 0; k < t.Length; k++)
				if (t[k] != "@" && start[k] <= x && x < End(t, start, k))
					n = k;
			if (n == -1)
				return text;
			// Brackets and function names are not deleted; the cursor only moves over them, onto
			// the start of the whole call when going back.
			if (t[n] == ")" || t[n] == "}")
				c = back ? c - 1 : c + 1;	// в скобку или из неё
			else if (t[n] == "(" || t[n] == "{")
				c = back ? start[(n > 0 && this.Func(t, n - 1)) ? n - 1 : n] : c + 1;
			else if (this.Func(t, n))
				c = back ? start[n] : start[n + 1] + 1;
			else if (this.Operand(t, n))
			{
				c = x;
				return text.Remove(x, 1);
			}
			else
			{	// оператор: вместе с ним снимаются невидимые скобки его операндов
				// Slots left at -1 sort to the front and are skipped. The removals go from the
				// highest offset down, so the lower offsets stay valid, and c drops by one for
				// every character removed before x.
				int[] del = new int[] {x, -1, -1, -1, -1};
				int p = this.Prev(t, n);
				if (p > -1 && t[p] == "}" && !(lo[p] > 0 && this.Func(t, lo[p] - 1)))
				{
					del[1] = start[p];
					del[2] = start[lo[p]];
				}
				if (n + 1 < t.Length && t[n + 1] == "{")
				{
					del[3] = start[n + 1];
					del[4] = start[hi[n + 1]];
				}
				Array.Sort(del);
				c = x;
				for (int k = del.Length - 1; k >= 0; k--)
					if (del[k] > -1)
					{
						text = text.Remove(del[k], 1);
						if (del[k] < x)
							c--;
					}
			}
			return text;
		}

		// LEFT / RIGHT: ближайшая позиция с другим видимым положением курсора
		private int Step(string text, int c, int d)
		{
			int[] start, lo, hi;
			string[] t = this.Scan(text, out start, out lo, out hi);
			int[] w = this.Place(t, start, lo, hi, c);
			// Positions inside a function name are skipped, as are positions whose cursor matches
			// the current one or points at a token hidden in the last layout. If no position
			// qualifies, c is returned.
			for (int n = c + d; n >= 0 && n <= text.Length; n += d)
			{
				bool name = false;
				for (int k = 0; k < t.Length; k++)
					if (this.Func(t, k) && start[k] < n && n <= End(t, start, k))
						name = true;
				int[] v = this.Place(t, start, lo, hi, n);
				if (!name && (v[0] != w[0] || v[1] != w[1]) && this.Shown(t, v[0]))
					return n;
			}
			return c;
		}

		// UP / DOWN: ближайший операнд выше или ниже по прошлой раскладке equ
		private int Vertical(string[] t, int[] start, int c, bool up)
		{
			// The stored layout is used only when it matches the current tokens (t.Length + 1
			// entries) and the cursor token has an entry.
			if (this.equ == null || this.equ.Length != t.Length + 1 || this.watch[0] < 0 || this.watch[0] >= t.Length || this.equ[this.watch[0]] == null)
				return c;
			MemEqu now = this.equ[this.watch[0]];
			int best = -1, dy = 0, dx = 0;
			for (int k = 0; k < t.Length; k++)
				if (this.Operand(t, k) && t[k] != "@" && this.equ[k] != null && this.equ[k].visible)
				{
					MemEqu e = this.equ[k];
					// y is the gap between the current token's edge and the candidate's opposite
					// edge in the chosen direction, and it must not be negative. Ties are broken
					// by the horizontal distance between centres.
					int y = up ? now.absY - e.absY - e.height : e.absY - now.absY - now.height;
					int x = Math.Abs(e.absX + e.width / 2 - now.absX - now.width / 2);
					if (y >= 0 && (best == -1 || y < dy || y == dy && x < dx))
					{
						best = k;
						dy = y;
						dx = x;
					}
				}
			return (best == -1) ? c : End(t, start, best);
		}

		// лексема видна в прошлой раскладке (скрытые аргументы графика курсор обходит)
		private bool Shown(string[] t, int k)
		{
			// Without a usable layout every token counts as shown.
			return k < 0 || this.equ == null || this.equ.Length != t.Length + 1 || this.equ[k] == null || this.equ[k].visible;
		}

		// приводит текст к виду, который понимает Action: # на месте недостающих операндов, $ на месте
		// недостающего оператора, скобки парами, ; только в скобках функции, = и — только вне скобок
		private string Repair(string text, ref int c)
		{
			int[] start, lo, hi;
			string[] t = this.Scan(text, out start, out lo, out hi);
			// call and shut are indexed by bracket depth, one entry for each bracket that is still
			// open.
			bool[] call = new bool[t.Length + 1];	// открытые скобки: скобки функции?
			string[] shut = new string[t.Length + 1];	// и их закрывающие скобки
			string res = "", prev = "";
			int at = 0, depth = 0;	// at - новая позиция курсора
			bool expect = true, name = false;	// ждём операнд; предыдущая лексема - имя функции
			for (int k = 0; k <= t.Length; k++)
			{
				string s = (k < t.Length) ? t[k] : "", add = "";
				if (s == "@" || k < t.Length && s == "" || (s == ")" || s == "}") && depth == 0)
					continue;	// скрытый операнд, пустой текст, лишняя закрывающая скобка
				// A # inside a longer typed token is dropped.
				if (this.Plain(s) && s.Length > 1 && s.Replace("#", "") != "")
					s = s.Replace("#", "");	// # не слипается с набранным
				else if (s == ";" && (depth == 0 || !call[depth - 1]) || (s == "=" || s == "—") && depth > 0)
					s = "$";
				if (k == t.Length)
				{	// незакрытые скобки закрываются
					for (; depth > 0; depth--)
					{
						add += (expect ? "#" : "") + shut[depth - 1];
						expect = false;
					}
					res += add + (expect ? "#" : "");
					break;
				}
				// Closers, ; and the postfix ! need a left operand, so a # goes before them when
				// an operand is expected.
				if (s == ")" || s == "}" || s == ";" || s == "!")
					add = expect ? "#" : "";
				else if (binary.IndexOf(s) > -1)
					add = (expect && !(s == "-" && (prev == "" || beforeSign.IndexOf(prev) > -1))) ? "#" : "";
				else
					add = expect ? "" : "$";
				res += add + s;
				// at counts the new text before c: each added # or $ before c, plus each original
				// character before c except a stripped #. Example: +3 with c = 1 becomes #+3 with
				// c = 2, still right after the plus.
				if (add != "" && start[k] < c)
					at++;
				for (int j = 0; j < t[k].Length && start[k] + j < c; j++)
					if (s.Length == t[k].Length || t[k][j] != '#')
						at++;
				if (s == "(" || s == "{")
				{
					call[depth] = name;
					shut[depth++] = (s == "(") ? ")" : "}";
				}
				if (s == ")" || s == "}")
					depth--;
				// name is read from the original tokens, so the next opening bracket can record
				// whether it belongs to a function.
				name = this.Func(t, k) && char.IsLetter(s[0]);
				expect = !(s == ")" || s == "}" || s == "!" || !name && this.Plain(s));
				prev = s;
			}
			c = at;
			return res;
		}

		// лексемы текста (как их даёт StringModifier), их начала в тексте и охват каждой лексемы:
		// lo..hi - лексемы её структуры (операнды оператора, скобки функции)
		private string[] Scan(string text, out int[] start, out int[] lo, out int[] hi)
		{
			string[] t = this.StringModifier(text);
			start = new int[t.Length];
			lo = new int[t.Length];
			hi = new int[t.Length];
			int[] ops = new int[t.Length], vlo = new int[t.Length + 1], vhi = new int[t.Length + 1], bases = new int[t.Length];
			int on = 0, vn = 0, pos = 0;
			for (int k = 0; k < t.Length; k++)
			{
				// Each token is searched for from the end of the previous one; @ takes the current
				// position with no width, and a token that is not found also falls back to that
				// position.
				start[k] = pos;
				if (t[k] != "@")
				{
					int p = text.IndexOf(t[k], pos, StringComparison.Ordinal);
					start[k] = (p < 0) ? pos : p;
					pos = start[k] + t[k].Length;
				}
				lo[k] = hi[k] = k;
				string s = t[k];
				// Opening brackets and function names are pushed, and bases remembers the height
				// of the value stack so the bracket's contents can be dropped when it closes.
				if (s == "(" || s == "{" || this.Func(t, k))
				{
					ops[on++] = k;
					bases[k] = vn;
				}
				else if (s == ")" || s == "}" || s == ";")
				{
					// Pending operators inside the bracket are reduced; ; stops there, and a
					// closer with no opening bracket is ignored.
					while (on > 0 && t[ops[on - 1]] != "(" && t[ops[on - 1]] != "{")
						this.Reduce(t, ops[--on], vlo, vhi, ref vn, lo, hi);
					if (s == ";" || on == 0)
						continue;
					// The bracket's values are replaced by one value spanning the pair, and by the
					// function name too when that sits directly below it on the stack.
					int o = ops[--on];
					vn = bases[o];
					lo[k] = o;
					hi[o] = k;
					int f = (on > 0 && ops[on - 1] == o - 1 && this.Func(t, o - 1)) ? ops[--on] : o;
					hi[f] = k;
					vlo[vn] = f;
					vhi[vn++] = k;
				}
				else if (s == "~" || binary.IndexOf(s) > -1 || s == "!")
				{
					// Operators of equal or higher priority are reduced first, so 2-3-4 groups as
					// (2-3)-4; a prefix ~ reduces nothing.
					while (s != "~" && on > 0 && t[ops[on - 1]] != "(" && t[ops[on - 1]] != "{" && !this.Func(t, ops[on - 1]) &&
						Priority(t[ops[on - 1]]) >= Priority(s))
						this.Reduce(t, ops[--on], vlo, vhi, ref vn, lo, hi);
					ops[on++] = k;
				}
				else
				{
					vlo[vn] = k;
					vhi[vn++] = k;
				}
			}
			while (on > 0)
				this.Reduce(t, ops[--on], vlo, vhi, ref vn, lo, hi);
			return t;
		}

		// охват оператора o из охватов его операндов
		private void Reduce(string[] t, int o, int[] vlo, int[] vhi, ref int vn, int[] lo, int[] hi)
		{
			// Only brackets and function names left open at the end reach this point.
			if (t[o] == "(" || t[o] == "{" || this.Func(t, o))
				return;	// незакрытая скобка
			// ~ takes only a right operand, ! only a left one, and binary operators both; a
			// missing operand leaves the operator's own index as that end of the span.
			int a = o, b = o;
			if (t[o] == "~")
			{
				if (vn > 0) b = vhi[--vn];
			}
			else if (t[o] == "!")
			{
				if (vn > 0) a = vlo[--vn];
			}
			else
			{
				if (vn > 0) b = vhi[--vn];
				if (vn > 0) a = vlo[--vn];
			}
			lo[o] = a;
			hi[o] = b;
			vlo[vn] = a;
			vhi[vn++] = b;
		}

		// приоритеты операторов, как в Shunt
		private static int Priority(string s)
		{
			// A higher number binds tighter; 10 covers everything not listed.
			switch (s)
			{
				case "=": case "—": return 1;
				case "|": return 2;
				case "¤": return 3;
				case "&": return 4;
				case "≡": case "≠": case "←": case ":": return 5;
				case "<": case ">": case "≤": case "≥": return 6;
				case "%": case "±": case "$": case "+": case "-": return 7;
				case "*": case "†": return 8;
				case "/": case "^": case "!": return 9;
				default: return 10;
			}
		}

		// курсор по позиции c в тексте: {лексема, позиция в ней} или {структура, -1 перед / 0 за}
		private int[] Place(string[] t, int[] start, int[] lo, int[] hi, int c)
		{
			// An operand containing c wins, then an operand starting at c, then a structure ending
			// at c with a closer or !, then a structure starting at c. Example: in 2+3 with c = 2
			// the answer is {2, -1}, the cursor just before 3.
			int left = -1, right = -1;
			for (int k = 0; k < t.Length; k++)
			{
				if (t[k] == "@")
					continue;
				if (this.Operand(t, k) && start[k] < c && c <= End(t, start, k))
					return new int[] {k, c - start[k] - 1};
				if (End(t, start, k) == c)
					left = k;
				if (start[k] == c && right == -1)
					right = k;
			}
			if (right > -1 && this.Operand(t, right))
				return new int[] {right, -1};
			if (left > -1 && (t[left] == ")" || t[left] == "}" || t[left] == "!"))
				return new int[] {this.Structure(t, lo, hi, left, true), 0};
			if (right > -1)
				return new int[] {this.Structure(t, lo, hi, right, false), -1};
			return new int[] {left, 0};
		}

		// позиция в тексте по курсору w
		private int Offset(string[] t, int[] start, int[] lo, int[] hi, int[] w)
		{
			// This is the inverse of Place: {2, -1} in 2+3 gives start 2 plus 0, back to offset 2.
			int k = w[0];
			if (k < 0 || k >= t.Length)
			{	// курсора нет - в конец левой части
				for (int j = 0; j < t.Length; j++)
					if (t[j] == "=" || t[j] == "—")
						return start[j];
				return (t.Length > 0) ? End(t, start, t.Length - 1) : 0;
			}
			if (this.Operand(t, k))
				return start[k] + Math.Min(Math.Max(w[1] + 1, 0), End(t, start, k) - start[k]);
			if (w[1] > -1)
				return End(t, start, hi[k]);
			k = lo[k];
			return start[(k > 0 && (t[k] == "(" || t[k] == "{") && this.Func(t, k - 1)) ? k - 1 : k];
		}

		// наименьшая видимая структура, которая кончается (last) или начинается лексемой k
		private int Structure(string[] t, int[] lo, int[] hi, int k, bool last)
		{
			// A structure with its own image beats a hidden one, then the smallest span wins; k
			// itself is returned when nothing matches.
			int best = -1;
			for (int j = 0; j < t.Length; j++)
				if (!this.Operand(t, j) && t[j] != ")" && t[j] != "}" && (last ? hi[j] == k : lo[j] == k))
					if (best == -1 || this.Hidden(t, best) && !this.Hidden(t, j) ||
						this.Hidden(t, best) == this.Hidden(t, j) && hi[j] - lo[j] < hi[best] - lo[best])
						best = j;
			return (best == -1) ? k : best;
		}

		// скобка без своего изображения: { или скобка функции
		private bool Hidden(string[] t, int k)
		{
			return t[k] == "{" || t[k] == "(" && k > 0 && this.Func(t, k - 1);
		}

		// имя функции: за ним скобка (как в Action)
		private bool Func(string[] t, int k)
		{
			return k + 1 < t.Length && (t[k + 1] == "(" || t[k + 1] == "{") && this.Plain(t[k]);
		}

		// операнд: число, имя, #, @
		private bool Operand(string[] t, int k)
		{
			return this.Plain(t[k]) && !this.Func(t, k);
		}

		/// <summary>
		/// Anything that is not empty, a bracket, ;, ~, ! or a binary operator counts as plain.
		/// </summary>
		private bool Plain(string s)
		{
			return s != "" && s != "(" && s != ")" && s != "{" && s != "}" && s != ";" && s != "~" && s != "!" && binary.IndexOf(s) == -1;
		}

		// перед c кончается операнд или закрытая структура
		private bool Ends(string[] t, int[] start, int c)
		{
			for (int k = 0; k < t.Length; k++)
				if (t[k] != "@" && start[k] < c && c <= End(t, start, k))
					return this.Operand(t, k) || t[k] == ")" || t[k] == "}" || t[k] == "!";
			return false;
		}

		// с c начинается операнд, скобка, функция или отрицание
		private bool Starts(string[] t, int[] start, int c)
		{
			int r = this.Right(t, start, c);
			return r > -1 && (start[r] < c || this.Plain(t[r]) || t[r] == "(" || t[r] == "{" || t[r] == "~");
		}

		// лексема у позиции c справа (или содержащая c)
		private int Right(string[] t, int[] start, int c)
		{
			for (int k = 0; k < t.Length; k++)
				if (t[k] != "@" && start[k] <= c && c < End(t, start, k))
					return k;
			return -1;
		}

		// предыдущая видимая лексема
		private int Prev(string[] t, int k)
		{
			// k = -1 means searching back from the end.
			if (k == -1)
				k = t.Length;
			for (k--; k >= 0; k--)
				if (t[k] != "@")
					return k;
			return -1;
		}

		/// <summary>
		/// @ has no width in the text.
		/// </summary>
		private static int End(string[] t, int[] start, int k)
		{
			return start[k] + ((t[k] == "@") ? 0 : t[k].Length);
		}

		/// <summary>
		/// Builds the visible text without the @ markers.
		/// </summary>
		private static string Joined(string[] t)
		{
			string text = "";
			foreach (string s in t)
				if (s != "@")
					text += s;
			return text;
		}

		// шаблон вызова функции с пустыми аргументами #
		private string Call(string name, string bracket)
		{
			// Three names get fixed templates; the rest get 1 to 4 empty # arguments by list, for
			// example name(#;#) for those with n = 2.
			string[] fn = LangSelection.Functions;
			if (name == fn[40])
				return name + "{#;#;#;#;2;2}";
			if (name == fn[41] || name == fn[74])
				return name + "{#;#;2;1}";
			if (name == fn[1])
				return name + "{#;-5;5;-5;5;126;126;0;1}";
			int n = 1;
			if (name == fn[37] || name == fn[38] || name == fn[39] || name == fn[48] || name == fn[68])
				n = 3;
			else if (name == fn[44] || name == fn[53] || name == fn[54] || name == fn[71])
				n = 4;
			else if (name == fn[0] || name == fn[26] || name == fn[27] || name == fn[29] || name == fn[46] || name == fn[47] ||
				name == fn[52] || name == fn[64] || name == fn[65] || name == fn[70] || name == fn[73] || name == fn[75])
				n = 2;
			string res = name + bracket + "#";
			for (int i = 1; i < n; i++)
				res += ";#";
			return res + ((bracket == "{") ? "}" : ")");
		}

		// новый размер матрицы (name{…;r;c}) или системы (name{…;n;1}) с сохранением имеющихся элементов
		private string Resize(string[] t, int f, string insert)
		{
			// The old call's top-level arguments are split on ; at depth 0. The last two are the
			// sizes and the earlier ones are the elements, row by row.
			string[] old = new string[t.Length];
			int n = 0, depth = 0;
			old[0] = "";
			for (int k = f + 2; k < t.Length && (depth > 0 || t[k] != ")" && t[k] != "}"); k++)
			{
				if (t[k] == "(" || t[k] == "{") depth++;
				if (t[k] == ")" || t[k] == "}") depth--;
				if (depth == 0 && t[k] == ";")
					old[++n] = "";
				else if (t[k] != "@")
					old[n] += t[k];
			}
			n++;
			string[] now = insert.Substring(insert.IndexOf('{') + 1).TrimEnd('}').Split(';');
			// Without the fn[40] name the column count is 1.
			int m = now.Length, rows = Count(now[m - 2]), cols = (t[f] == LangSelection.Functions[40]) ? Count(now[m - 1]) : 1;
			int rows0 = (n > 2) ? Count(old[n - 2]) : 0, cols0 = (t[f] == LangSelection.Functions[40]) ? Count(old[n - 1]) : 1;
			string res = t[f] + "{";
			// Old elements are kept where they fit the new grid, and the rest become #. Example:
			// fn[40] going from {a;b;c;d;2;2} to 3 rows and 2 columns gives {a;b;c;d;#;#;3;2}.
			for (int i = 0; i < rows; i++)
				for (int j = 0; j < cols; j++)
					res += ((i < rows0 && j < cols0 && i * cols0 + j < n - 2) ? old[i * cols0 + j] : "#") + ";";
			return res + now[m - 2] + ";" + now[m - 1] + "}";
		}

		/// <summary>
		/// A size that does not parse counts as 0, which gives an empty grid.
		/// </summary>
		private static int Count(string s)
		{
			int v;
			return int.TryParse(s, out v) ? v : 0;
		}
	}
}

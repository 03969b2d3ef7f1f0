/*
 * Lays out an expression string as a two-dimensional picture and maps mouse positions back to its
 * tokens. Action splits the text into tokens with StringModifier, then runs a shunting-yard pass:
 * Shunt turns operands into small bitmaps through FinVis, holds operators, brackets and functions
 * on a stack until precedence lets them be popped into NewVis, and DrawWizard merges the newest
 * child bitmaps into one composite. The pass keeps its working state in shared fields (the token
 * index i, prior, stackNum, finishNum, g, page). It also fills equ with each token's box for
 * hit-testing and image with the tokens in postfix order. Click, Drag, MousePlace and DotChoice
 * read equ, equation and g from the last pass, so Init or Action must have run before them.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Xml.Schema;
using System.Security.Cryptography;
using ioman;

namespace BelreRex
{
	/// <summary>
	/// Builds the two-dimensional image of an expression.
	/// </summary>
	public partial class Visual
	{
		/// <summary>
		/// Postfix order of operators, functions and operands from the last pass; Shunt writes an
		/// entry only for a token whose index is below imageNeed.
		/// </summary>
		protected EquImage[] image;
		/// <summary>
		/// The getter returns a compact copy of image without null slots and bracket tokens, or
		/// null before any pass. Its first loop counts the entries that pass the filter, and its
		/// second copies until j reaches that count. The setter stores the given array as is,
		/// unfiltered.
		/// </summary>
		public EquImage[] IMG
		{
			get {
				if (image == null) return null;
				int i = 0,j = 0, k = 0;
				for (; i < image.Length; i++)
					if (image[i] != null && 
						image[i].equ != "{" && 
						image[i].equ != "}" && 
						image[i].equ != "(" && 
						image[i].equ != ")")
						k++;
				EquImage[] P = new EquImage[k];
				for (i = 0; j < k; i++)
					if (image[i] != null && 
						image[i].equ != "{" && 
						image[i].equ != "}" && 
						image[i].equ != "(" && 
						image[i].equ != ")")
						P[j++] = image[i];
				return P;
			}
			set {
				image = value;
			}
		} // форматированные пересылаемое выражение, через это поле происходит передача выражения из - контрола и пересылка его в ласттаб индекс
		/// <summary>
		/// Next free slot in image; Action resets it to zero at the start of every pass.
		/// </summary>
		public int imageNum;
		/// <summary>
		/// Token index bound for image: starts at equation.Length and is lowered to the index of
		/// each '=' or '—' met, so tokens from the latest one on are not recorded.
		/// </summary>
		protected int imageNeed;	
		protected MemEqu[] equ;	//MemEqu - cтруктура для описания двумерной структуры выражения, в массиве equ хранятся все графические элементы, сохарняя их координаты, в масиив хранятся все элементы имеющие графическое представление, также есть ПУСТЫЕ значения, для корректного отображения
		/// <summary>
		/// Set by Drag when it resizes a template and cleared by Click.
		/// </summary>
		protected bool drag = false;			
		public int[] watch = new int[2];		// индекс символа  под мышью, во 2-ом индексе хранит позицию курсра в символе
		public string[] equation;		// разобранное выражение (разделенное пробелами) записанное в массив
		private EquType[] eType;		// для каждого элемента записанного в массив записывает тип, для правильной работы шаблона
		/// <summary>
		/// -1 in both slots means no selection; FinVis and DrawWizard switch to the selection pen
		/// and brushes for indices from sel[0] to sel[1] inclusive.
		/// </summary>
		public int[] sel = new int[] {-1,-1};		// массив выбора участка выражения перед копированием, начинает от первого элемента, заканчивая последним
		/// <summary>
		/// Filled by Shunt(2) and emptied by Shunt(3); stackNum is the count, so the top is
		/// stack[stackNum - 1].
		/// </summary>
		protected Stack[] stack;		// стек операторов, скобок и функций
		/// <summary>
		/// Bitmaps still waiting to be merged; DrawWizard folds the last count entries into the
		/// first of them, and Action reads the result of a pass from index 0.
		/// </summary>
		protected VisEqu[] finish;		// все графические элементы, находящиеся в массиве
		protected int stackNum;			// количество элементов в стеке
		protected int finishNum;		// количество готовых графических элементов
		public string strng = "";			// строка с выражением
		protected string select = "";	// выражения для вычисления истинного выбора пользователя выраженное в строчном тексте для более простой работы
		/// <summary>
		/// Set by Click only when the press lands in the 6-pixel handle of one of four template
		/// kinds; Drag compares it with those names to decide between resizing and selecting.
		/// </summary>
		protected string corner = "";	// если клик в нижнем правом краю, происходит манипуляция с шаблонами, это нижний правый терминал записанный в строчном эквиваленте
		/// <summary>
		/// Precedence of the current stack top, recomputed by Shunt after each push or pop: 0 for
		/// an empty stack, 1 for brackets, '=' and '—', up to 11 for functions and anything
		/// unlisted.
		/// </summary>
		protected int prior;			// приоритет для определения необходимости добавления или необходимости выполнения очереди стека
		/// <summary>
		/// Read by FinVis and Shunt as the token being processed; the loops in MousePlace,
		/// DotChoice and DrawWizard declare their own local i instead of using this field.
		/// </summary>
		protected int i;				// индекс текущего элемента, примерено самомодифицирующийся
		protected int maxC = 0;			// расстояние от основания знака(напрмиер, умножения), для выглядывающего символа за пределы фрейма
		/// <summary>
		/// Press position stored by Click; Drag ignores motion within 2 pixels of it.
		/// </summary>
		protected int X = 0, Y = 0;		//  координаты точки x, y
		/// <summary>
		/// Created from page by FinVis and DrawWizard, each disposing the previous one; MousePlace
		/// measures text with the last one made.
		/// </summary>
		protected Graphics g;			// графическая поверхность
		/// <summary>
		/// Entries 0 and 2 feed the normal pen, text brush and background brush in Action; the
		/// selection colours come from LangSelection.clr instead.
		/// </summary>
		public Color[] clr = new Color[]{SystemColors.WindowText,SystemColors.HighlightText,SystemColors.Window,SystemColors.Highlight};	// массив цветов с запрограндиованным выбором пользователя
		/// <summary>
		/// Index 0 is the normal pen and index 1 the selection pen; both are rebuilt on every
		/// Action.
		/// </summary>
		protected Pen[] pen;			// ф-я графики для отрисовки границ
		/// <summary>
		/// Index 0 normal text, 1 normal background, 2 selection background, 3 selection text; the
		/// drawing code picks 0 and 1, or 3 and 2, by whether the token is selected.
		/// </summary>
		protected Brush[] brush;		// ф-я графики для закрашивания графических элементов
		/// <summary>
		/// The bitmap being drawn now; each FinVis or DrawWizard call starts a new one and hands it
		/// on into finish.
		/// </summary>
		protected Bitmap page;			// активная страница для запоминания нарисованного
		/// <summary>
		/// Point size Action uses each time it rebuilds font.
		/// </summary>
		public int FontHeight = 10;				// высота текста
		protected Font font = new Font("Courier New", 10, FontStyle.Regular); //стиль текста
		protected bool undo = false;			// необходмость выполнения UndoRedo
		/// <summary>
		/// Ring of 1000 snapshots; UndoRedo wraps undoPos and undoEnd back to 0 once the end is
		/// reached.
		/// </summary>
		protected Undos[] undoredo = new Undos[1000];	//массив истории
		/// <summary>
		/// dragRows and dragCols hold the size from the last Drag resize, so an unchanged size
		/// returns without a new layout.
		/// </summary>
		protected int undoPos = 0, undoEnd = 0, dragRows = 0, dragCols = 0;
		/// <summary>
		/// argCounts holds one counter per open function call: pushed as 1 when a function token is
		/// met, raised by each ';', and popped into the function's stack entry when its bracket
		/// pops. When asFunction is set, DrawWizard skips the three bracket-template branches that
		/// test it.
		/// </summary>
		private System.Collections.Stack argCounts = new System.Collections.Stack(); private bool asFunction = false; // число аргументов функций; шаблон рисуется как функция

		public Visual()
		{
		}

		/// <summary>
		/// Appends the current strng and cursor as a history snapshot, but only when undo is not
		/// set and the text differs from the newest snapshot, so repeated calls with no edit add
		/// nothing. Writing sets undoEnd to undoPos, which drops any redo entries past it. When
		/// undoPos reaches 1000, both positions go back to 0 and older entries are overwritten from
		/// the start.
		/// </summary>
		private void UndoRedo()
		{
			if (!this.undo)
				if (undoPos - 1 < 0 || undoredo[undoPos - 1] == null || undoredo[undoPos - 1].equ != strng)
				{
					if (undoPos >= this.undoredo.Length)
						undoPos = undoEnd = 0;
					this.undoredo[undoPos] = new Undos(strng, new int[]{this.watch[0], this.watch[1]});
					undoPos++;
					undoEnd = undoPos; undo = false;
				}
		}

		/// <summary>
		/// Handles mouse movement after Click and returns null unless there is a cursor token and
		/// the pointer has moved more than 2 pixels from the press. If Click armed a template
		/// corner, the drag resizes that template by rewriting it through Action's insert argument.
		/// Otherwise it widens sel to cover the cursor token and the token under the pointer, then
		/// lays out again. A size or selection equal to the last one returns the current bitmap
		/// with no new pass.
		/// </summary>
		public EndVision Drag(string str, int x, int y)
		{
			if (watch[0] < equation.Length && watch[0] != -1)
				if (x < this.X - 2 || x > this.X + 2 || y < this.Y - 2 || y > this.Y + 2)
				{
					if (corner == LangSelection.Functions[40]) // Matrix
					{
						// Rows step every 14 pixels and columns every 10 below and right of the
						// template's box origin, with at least one of each; a pointer 41 pixels
						// down and 25 across gives (1 + 41) / 14 = 3 rows and (5 + 25) / 10 = 3
						// columns.
						int rows = (1 + y - equ[watch[0]].absY) / 14;
						int cols = (5 + x - equ[watch[0]].absX) / 10;
						if (rows < 1) rows = 1;
						if (cols < 1) cols = 1;
						if (dragRows == rows && dragCols == cols) return new EndVision(this.finish[0].bmp, this.strng);
						dragRows = rows; dragCols = cols;
						drag = true;
							
						// The replacement text lists one '#' placeholder per cell, then the row
						// and column counts: 2 rows by 2 columns gives the template name followed
						// by {#;#;#;#;2;2}.
						string nstr = LangSelection.Functions[40] + "{";
						for (int k = 0; k < cols; k ++)
							for (int h = 0; h < rows; h ++)
								nstr += "#;";
						nstr += rows + ";" + cols + "}";
						return this.Action(str, nstr);
					} 
					else
						if (corner == LangSelection.Functions[41] || corner == LangSelection.Functions[74]) // [] {}
						{
							// Uses the same 14-pixel row step with a fixed single column, so 3
							// rows gives the name followed by {#;#;#;3;1}.
							int rows = (1 + y - equ[watch[0]].absY) / 14;
							if (rows < 1) rows = 1;
							if (dragRows == rows) return new EndVision(this.finish[0].bmp, this.strng);
							dragRows = rows;
							drag = true;
							string nstr = corner + "{";
							for (int k = 0; k < rows; k ++)
									nstr += "#;";
							nstr += rows + ";1}";
							return this.Action(str, nstr);
						} 
						else
							if (corner == LangSelection.Functions[1]) // Graphic
							{
								// Plot size steps every 9 pixels with a floor of 7 steps, so the
								// smallest size written is 63 by 63.
								int HH = (y - equ[watch[0]].absY) / 9;
								int HW = (x - equ[watch[0]].absX) / 9;
								if (HH < 7) HH = 7; 
								if (HW < 7) HW = 7;
								if (dragRows == HH && dragCols == HW) return new EndVision(this.finish[0].bmp, this.strng);
								dragRows = HH; dragCols = HW;
								drag = true;
								string nstr = "";
								// Keeps every ';'-separated field of strng except the last four,
								// then appends the new width and height, each a multiple of 9,
								// followed by 0;1}; a drag 100 pixels across gives 100 / 9 = 11
								// steps and a width of 99.
								string[] s = this.strng.Split(';');
								for (int k = 0; k < s.Length - 4; k ++)
									nstr += s[k] + ";";
								return this.Action(str, nstr + HW * 9 + ";" + HH * 9 + ";0;1}");
							}
			// The index strings of the cursor token and of the token under the pointer are joined
			// after a leading '_', so splitting on '_' yields an empty first and last part with
			// token indices between them; '4_' and '9_' give _4_9_.
			this.select = "_" + equ[watch[0]].top;
			int el = MousePlace(x, y)[0];
			int[] _sel = new int[]{-1, -1};
			if (el != -1)
				this.select += equ[el].top;

			string[] equat = this.select.Split('_');
			// Takes the smallest and largest index in the joined list as the first draft of the
			// selection; with nothing under the pointer, only the cursor token's indices count.
			for (int k = 1; k < equat.Length - 1; k ++)
			{
				if (_sel[0] == -1 || Convert.ToInt16(equat[k]) < _sel[0])
					_sel[0] = Convert.ToInt16(equat[k]);
				if (_sel[1] == -1 || Convert.ToInt16(equat[k]) > _sel[1])
					_sel[1] = Convert.ToInt16(equat[k]);
			}
			if (this.sel[0] == _sel[0] && this.sel[1] == _sel[1]) return new EndVision(this.finish[0].bmp, this.strng);
			// Any covered token that belongs to a bracket group pulls the range out to that
			// group's open and close indices, so a selection never cuts through a bracket pair.
			for (int k = _sel[0]; k <= _sel[1]; k ++)
				if (equ[k] != null && equ[k].open > -1)
				{
					if (equ[k].open < _sel[0]) _sel[0] = equ[k].open;
					if (equ[k].close > _sel[1]) _sel[1] = equ[k].close;
				}
			
			int num = 1;
			// num stays 1, so this steps left one token at a time across function names just
			// before the range, pulling each name in with its argument list.
			while ((_sel[0] - num) >= 0 && equ[_sel[0] - num] != null && equ[_sel[0] - num].type == EquType.Function)
				_sel[0] = _sel[0] - num;
			// A '/' or '^' just outside the range pulls in the other operand. On the left, the
			// range jumps to the open index of the token two places back: for ( a ) / ( b ) with
			// the range starting at 4, it moves to 0. On the right, it jumps to the close index of
			// the token two places on.
			while (_sel[0] - 1 >= 0 && equ[_sel[0] - 1] != null && (equ[_sel[0] - 1].equ == "/" || equ[_sel[0] - 1].equ == "^"))
					_sel[0] = equ[_sel[0] - 2].open;
			while (_sel[1] + 1 < equation.Length && equ[_sel[1] + 1] != null && (equ[_sel[1] + 1].equ == "/" || equ[_sel[1] + 1].equ == "^"))
					_sel[1] = equ[_sel[1] + 2].close;
			// Runs again because widening across '/' or '^' can leave a new function name just
			// before the range.
			num = 1;
			while ((_sel[0] - num) >= 0 && equ[_sel[0] - num] != null && equ[_sel[0] - num].type == EquType.Function)
				_sel[0] = _sel[0] - num;
			sel = _sel;

			return this.Action(str, "");
				}
			return null;
		}

		/// <summary>
		/// Finds the token under a point and the character position inside it, returned as {token
		/// index, character index} with -1 where nothing matches. Only visible, non-brace entries
		/// whose box holds the point strictly count. When boxes overlap, the one with the lower
		/// layer wins; DrawWizard gives composites a layer above their parts, so an inner token
		/// beats the composite around it.
		/// </summary>
		private int[] MousePlace(int x, int y)
		{
			int[] _watch = new int[2] {-1, 0};
			for (int i = 0; i < equ.Length; i ++)
				if (equ[i] != null && equ[i].equ != "{" && equ[i].equ != "}" && equ[i].absX < x && equ[i].absX + equ[i].width > x && 
					equ[i].absY < y && equ[i].absY + equ[i].height > y && equ[i].visible)
				{
					if (_watch[0] == -1 || _watch[0] != -1 && equ[_watch[0]].layer > equ[i].layer)
					{
						_watch[0] = equ[i].num;
						int k = 0;
						string sym = "";
						bool found = false;
						// Walks the characters, measuring the prefix up to and including character
						// k and half the width of character k. The caret goes to k when x lies
						// within half a character either side of the prefix end, shifted left by 2
						// and by the element's sin value. A mono element uses its whole width for
						// both measures. With no match the index is -1, which FinVis and
						// DrawWizard draw as a caret at the left edge.
						for (; k < equ[i].equ.Length; k++)
						{
							sym += equ[i].equ[k];
							float prefixWidth = g.MeasureString(sym, this.font).Width;
							float halfWidth = g.MeasureString(sym[k].ToString(), this.font).Width / 2;
							if (equ[i].mono)
							{
								prefixWidth = equ[i].width;
								halfWidth = equ[i].width / 2;
							}
							if (x > equ[i].absX + prefixWidth - halfWidth - 2 - equ[i].sin && x < equ[i].absX + prefixWidth + halfWidth - 2 - equ[i].sin)
							{
								_watch[1] = k;
								found = true;
								break;
							}
						}
						if (!found) _watch[1] = -1;
					}
				}
			return _watch;
		}	// определяет положение курсора относительно выбранного элемента

		/// <summary>
		/// Starts a new press: clears the selection and template corner and stores the point for
		/// Drag's movement threshold. It then either arms a corner resize or moves the cursor, and
		/// in both cases lays out again so the caret and highlight are redrawn. The corner test
		/// uses the token that is already the cursor, so the handle only responds once that
		/// template is current and shows its filled square.
		/// </summary>
		public Bitmap Click(string str, int x, int y)
		{
			sel[0] = -1; 
			sel[1] = -1;
			select = ""; 
			this.X = x; 
			this.Y = y; 
			drag = false;
			corner = "";
			if (watch[0] < equation.Length && watch[0] != -1)
				{
					// Bottom-right corner of the cursor token's box. A press within 6 pixels left
					// of and above it, edges included, on one of the four template kinds sets
					// corner and leaves watch unchanged.
					int xAbs = equ[watch[0]].absX + equ[watch[0]].width;
					int yAbs = equ[watch[0]].absY + equ[watch[0]].height;
					if (equ[watch[0]].equ == LangSelection.Functions[40] || 
						equ[watch[0]].equ == LangSelection.Functions[41] || 
						equ[watch[0]].equ == LangSelection.Functions[74] || 
						equ[watch[0]].equ == LangSelection.Functions[1])
						if (x >= xAbs - 6 && x <= xAbs && y >= yAbs - 6 && y <= yAbs)
						{
							corner = equ[watch[0]].equ;
							return this.Action(str, "").bmp;
						}
				}	
			watch = MousePlace(x, y);
			return this.Action(str, "").bmp;
		}	// определяет координаты курсора мыши, при нажатии переопределяет позицию
		
		/// <summary>
		/// Concatenates the tokens from sel[0] to sel[1] inclusive with no separators, stopping at
		/// the end of equation; returns an empty string when either bound is -1.
		/// </summary>
		public string DotChoice()
		{
			string chc = "";
			if (sel[0] != -1 && sel[1] != -1)
				for (int i = sel[0]; i <= sel[1]; i ++)
					if (i < equation.Length)
						chc += equation[i];
					else break;
			return chc;
		}

		/// <summary>
		/// Performs one shunting-yard step on equation[i], then refreshes prior from the new stack
		/// top. Action 1 draws an operand straight into finish. Action 2 pushes the token with an
		/// initial arity of 2 for operators and 1 otherwise. Action 3 pops the top and hands it to
		/// NewVis together with its token index.
		/// </summary>
		private void Shunt(int action)
		{
			switch (action)
			{
				case 1: // buffer
					// FinVis reads the field i, which matches the token given here because
					// Action's loop drives both.
					finish[finishNum++] = new VisEqu(this.FinVis(equation[i]));
					if (imageNeed > i)
						image[imageNum++] = new EquImage(equation[i], EquType.Operand, 0);
					break;
				case 2: // add
					stack[stackNum++] = new Stack(equation[i], i, eType[i], (eType[i] == EquType.Operator) ? 2 : 1);
					break; // addToStack
				case 3: // visual
					stackNum--;
					NewVis(new EquImage(stack[stackNum].equ, stack[stackNum].type, stack[stackNum].rev), stack[stackNum].num); 
					
					// When the popped entry was the bracket that follows a function, the function
					// beneath takes its argument count from argCounts: 3 after two ';' inside its
					// brackets. This happens before the function itself is popped, so it reaches
					// NewVis and image with that arity.
					if (stackNum > 0)
						if (stack[stackNum - 1].type == EquType.Function)
							if (stack[stackNum].equ == "{" || stack[stackNum].equ == "(")
								stack[stackNum - 1].rev = (int)argCounts.Pop();
					// Only functions and operators go to image, with their arity: 1 for '!' and
					// '~', 2 for other operators, and the argument count for functions. Brackets
					// are not recorded here.
					if (imageNeed > stack[stackNum].num)
						if (stack[stackNum].type == EquType.Function)
							image[imageNum++] = new EquImage(stack[stackNum].equ, stack[stackNum].type, stack[stackNum].rev);
						else
							if (stack[stackNum].type == EquType.Operator)
								image[imageNum++] = new EquImage(stack[stackNum].equ, stack[stackNum].type, (stack[stackNum].equ == "!" || stack[stackNum].equ == "~") ? 1 : 2);
					break; // removeFromStack and visualisation
			}

			// Precedence table for the stack top. With '*' on top, prior is 8, so a following '+'
			// (level 7) pops it before being pushed, while a following '^' (level 9) is pushed
			// above it.
			if (stackNum >= 1)
				switch (stack[stackNum - 1].equ)
				{
					case "(": 
					case "{": 
					case "=": 
					case "—": 
						prior = 1; break;
					case "|": 
						prior = 2; break;
					case "¤": 
						prior = 3; break;
					case "&": 
						prior = 4; break;
					case "≡": 
					case "≠": 
					case "←": 
					case ":": 
						prior = 5; break;
					case "<": 
					case ">": 
					case "≤": 
					case "≥": 
						prior = 6; break;
					case "%": 
					case "±": 
					case "$": 
					case "+": 
					case "-": 
						prior = 7; break;
					case "*": 
					case "†": 
						prior = 8; break;
					case "/": 
					case "^": 
					case "!": 
						prior = 9; break;
					case "~": 
						prior = 10; break;
					default: 
						prior = 11; break;
				}
			else prior = 0;
		}

		/// <summary>
		/// Turns raw expression text into the token array used by the pass. A sign at the start, or
		/// right after '(', '{', ';' (minus only) or one of ←, ≡, ~, ≠, &lt;, &gt;, ≤, ≥, &amp;, |,
		/// ¤, = and —, is prefixed with '@'; that '@' becomes its own operand token, so a unary
		/// sign is parsed and drawn as a binary operator with an invisible left operand. A unary
		/// '+' at the start or after a bracket is dropped instead. Both '.' and ',' become the
		/// culture's decimal separator, spaces go around every operator and bracket, and the text
		/// is split: -a*(b+c) gives @, -, a, *, (, b, +, c, ).
		/// </summary>
		private string[] StringModifier(string value)
		{
			// Formatting 0.5 with the current culture and trimming the 0 and the 5 leaves just
			// that culture's decimal separator.
			string str = Convert.ToString(0.5), num;
			// The tab marks the start of the text so a leading sign can be told apart from one
			// inside it; it is trimmed off again on this same line.
			num = ("\t" + value).Replace("\t+", "").Replace("\t%", "@%").Replace("\t±", "@±").Replace("\t-", "@-").TrimStart('\t');
			num = num.Replace("←-", "←@-").Replace("←%", "←@%").Replace("←±", "←@±").Replace("←+", "←@+");
			num = num.Replace("≡-", "≡@-").Replace("≡%", "≡@%").Replace("≡±", "≡@±").Replace("≡+", "≡@+");
			num = num.Replace("~-", "~@-").Replace("~%", "~@%").Replace("~±", "~@±").Replace("~+", "~@+");
			num = num.Replace("≠-", "≠@-").Replace("≠%", "≠@%").Replace("≠±", "≠@±").Replace("≠+", "≠@+");
			num = num.Replace("<-", "<@-").Replace("<%", "<@%").Replace("<±", "<@±").Replace("<+", "<@+");
			num = num.Replace(">-", ">@-").Replace(">%", ">@%").Replace(">±", ">@±").Replace(">+", ">@+");
			num = num.Replace("≤-", "≤@-").Replace("≤%", "≤@%").Replace("≤±", "≤@±").Replace("≤+", "≤@+");
			num = num.Replace("≥-", "≥@-").Replace("≥%", "≥@%").Replace("≥±", "≥@±").Replace("≥+", "≥@+");
			num = num.Replace("&-", "&@-").Replace("&%", "&@%").Replace("&±", "&@±").Replace("&+", "&@+");
			num = num.Replace("|-", "|@-").Replace("|%", "|@%").Replace("|±", "|@±").Replace("|+", "|@+");
			num = num.Replace("¤-", "¤@-").Replace("¤%", "¤@%").Replace("¤±", "¤@±").Replace("¤+", "¤@+");
			num = num.Replace("=-", "=@-").Replace("=%", "=@%").Replace("=±", "=@±").Replace("=+", "=@+");
			num = num.Replace("—-", "—@-").Replace("—%", "—@%").Replace("—±", "—@±").Replace("—+", "—@+");
			num = num.Replace("(-", "(@-").Replace("{-", "{@-").Replace("(%", "(@%").Replace("(±", "(@±").Replace("(+", "(").Replace("{+", "{").Replace("{%", "{@%").Replace("{±", "{@±");
			num = num.Replace(";-", ";@-").Replace(".", str.TrimStart('0').TrimEnd('5')).Replace(",", str.TrimStart('0').TrimEnd('5'));
			num = num.Replace("~", " ~ ").Replace("<", " < ").Replace(">", " > ").Replace("≤", " ≤ ").Replace("≥", " ≥ ").Replace("&", " & ").Replace("|", " | ").Replace("¤", " ¤ ").Replace("≠", " ≠ ").Replace("←", " ← ").Replace("≡", " ≡ ");
			num = num.Replace("=", " = ").Replace("—", " — ").Replace(":", " : ").Replace("+", " + ").Replace("$", " $ ").Replace("%", " % ").Replace("±", " ± ").Replace("-", " - ").Replace("*", " * ").Replace("†", " † ").Replace("/", " / ");
			num = num.Replace("(", " ( ").Replace("{", " { ").Replace(")", " ) ").Replace("}", " } ").Replace("!", " ! ").Replace("^", " ^ ").Replace(";", " ; ");
			// Leading spaces and a leading '*' or '†' are trimmed before the split, so such an
			// operator at the very start produces no token.
			return num.Replace("   ", " ").Replace("  ", " ").TrimStart(' ', '*').TrimStart(' ', '†').TrimEnd(' ').Split(' ');
		}	// элементы для правильного отображения чисел и других частей выражения, важно : ставишуюся кавештечка (в тексте) выглядит как "регион"

		/// <summary>
		/// Loads a new expression with no cursor and no selection, then lays it out.
		/// </summary>
		public EndVision Init(string str)
		{
			this.strng = str;
			this.watch = new int[] {-1, -1};
			this.sel = new int[] {-1, -1};

			return this.Action(this.strng, "");
		}	// иннициализация выражения

		/// <summary>
		/// Rebuilds the whole picture from str, optionally merging insert into the token list
		/// first, and returns the final bitmap with strng. Every call recreates the drawing
		/// resources, tokenizes again and reruns the full shunting-yard pass, so the fields it
		/// resets describe only the last layout.
		/// </summary>
		public EndVision Action(string str, string insert)
		{
			// An empty expression becomes a single '#' placeholder, which FinVis draws as a filled
			// box.
			if (str == "") str = "#";
			// On the first call, with equ still null, a nested pass with the internal marker value
			// and no insert builds an initial layout, equ and g before the real pass runs; the
			// marker is then turned into an empty insert.
			if (equ == null && insert != "_talvimex_") this.Action(str, "_talvimex_");
			if (insert == "_talvimex_") insert = "";

			// the font, pens and brushes of the last layout are released before new ones are made
			this.font.Dispose();
			if (this.pen != null) foreach (Pen p in this.pen) p.Dispose();
			if (this.brush != null) foreach (Brush b in this.brush) b.Dispose();
			this.font = new Font("Courier New", this.FontHeight, FontStyle.Regular);
			this.pen = new Pen[] {new Pen(this.clr[0]), new Pen(LangSelection.clr[1])};	// записываем цвета по priority for user
			this.brush = new SolidBrush[] {new SolidBrush(this.clr[0]), new SolidBrush(this.clr[2]), 
											  new SolidBrush(LangSelection.clr[3]), new SolidBrush(LangSelection.clr[1])};
			// Counters and the argument stack restart at zero so a pass never sees entries from
			// the previous one.
			this.prior = 0; this.stackNum = 0; this.finishNum = 0; this.imageNum = 0;
			this.i = 0; this.argCounts.Clear();

			this.equation = StringModifier(str); // определяем строку (выражение) как массив
			// InsertManager runs before the arrays below are sized, because it may change
			// equation. An insert equal to the Functions[1] name is skipped unless the expression
			// is the lone placeholder, and an expression starting with that name calls it even
			// with an empty insert.
			if (insert != "" || str.StartsWith(LangSelection.Functions[1]))
				if (!(insert == LangSelection.Functions[1] && str != "#")) // если графиком вставляем не график меняем выражение
					this.InsertManager(insert);

			eType = new EquType[equation.Length];
			this.equ = new MemEqu[equation.Length + 1];
			this.stack = new Stack[equation.Length];
			this.finish = new VisEqu[equation.Length];
			this.image = new EquImage[equation.Length];
			// image starts at full length with imageNeed equal to the token count, so every token
			// qualifies until an '=' or '—' lowers the bound.
			this.imageNeed = equation.Length;
			// Each operator case pops while the stack top has equal or higher precedence, and then
			// pushes. For '~' only strictly higher precedence pops, making it right-associative.
			// In a - b - c, the second '-' pops the first, so the expression groups as (a - b) -
			// c.
			for (i = 0; i < equation.Length; i++)
				switch (equation[i])
				{
					case "~": eType[i] = EquType.Operator; while (prior > 10) Shunt(3); Shunt(2); break;
					case "/": case "^": case "!": eType[i] = EquType.Operator; while (prior >= 9) Shunt(3); Shunt(2); break;
					case "*": case "†": eType[i] = EquType.Operator; while (prior >= 8) Shunt(3); Shunt(2); break;
					case "%": case "±": case "$": case "+": case "-": eType[i] = EquType.Operator; while (prior >= 7) Shunt(3); Shunt(2); break;
					case "<": case ">": case "≤": case "≥": eType[i] = EquType.Operator; while (prior >= 6) Shunt(3); Shunt(2); break;
					case "≡": case "≠": case "←": case ":": eType[i] = EquType.Operator; while (prior >= 5) Shunt(3); Shunt(2); break;
					case "&": eType[i] = EquType.Operator; while (prior >= 4) Shunt(3); Shunt(2); break;
					case "¤": eType[i] = EquType.Operator; while (prior >= 3) Shunt(3); Shunt(2); break;
					case "|": eType[i] = EquType.Operator; while (prior >= 2) Shunt(3); Shunt(2); break;
					case "=": case "—": this.imageNeed = i; eType[i] = EquType.Operator; while (prior >= 1) Shunt(3); Shunt(2); break;
					case "(": case "{": eType[i] = EquType.Bracket; Shunt(2); break;
					// A closing bracket pops down to the nearest level-1 entry and pops that too,
					// then pushes and pops itself, so NewVis sees the closing bracket right after
					// its opening one.
					case ")": case "}": eType[i] = EquType.Bracket; while (prior > 1) Shunt(3); Shunt(3); Shunt(2); Shunt(3); break;
					// A ';' counts one more argument for the innermost open function and pops
					// operators down to its bracket, leaving the bracket on the stack; the ';'
					// itself is never pushed.
					case ";": if (argCounts.Count > 0) argCounts.Push((int)argCounts.Pop() + 1); eType[i] = EquType.Other;  while (prior > 1) Shunt(3); break; // (fun)
					// A token followed by '(' or '{' is a function: it starts an argument counter
					// at 1 and is pushed. Every other token, including '#' and '@', is drawn at
					// once as an operand.
					default: if (i + 1 < equation.Length) if (equation[i + 1] == "(" || equation[i + 1] == "{")
					{argCounts.Push(1); eType[i] = EquType.Function; while (prior >= 11) Shunt(3); Shunt(2);} 
							else {eType[i] = EquType.Operand; Shunt(1);} else {eType[i] = EquType.Operand; Shunt(1);} break; // остальная часть
				}
			// Whatever is left on the stack is popped in order, and the result of the pass is then
			// read from finish[0].
			while (this.stackNum > 0)
				Shunt(3); // если стек еще имеет что-то
			return new EndVision(finish[0].bmp, this.strng);
		}	// кропотливый метод разбора выражения и правильного представления его

		/// <summary>
		/// Draws a single operand token into a new bitmap sized to its text and records its box in
		/// equ at the current index i, at position 0,0 until DrawWizard shifts it. Selected tokens
		/// get the selection pen and colours, the '#' placeholder is drawn as a filled box, and '_'
		/// shows as a space. An '@' entry is stored as not visible, so MousePlace never picks it.
		/// </summary>
		private VisEqu FinVis(string value)
		{
			int pen = 0, brush = 1, circle = 0;	// индексы пера и кистей
			if (i >= this.sel[0] && i <= this.sel[1])
			{
				pen = 1; brush = 2; circle = 3;
			}
			// A throwaway 1-by-1 bitmap gives a Graphics to measure with before the page exists.
			using (Bitmap one = new Bitmap(1, 1)) using (Graphics measure = Graphics.FromImage(one))
				page = new Bitmap((int)measure.MeasureString(value, this.font).Width, (int)measure.MeasureString(value, this.font).Height );
			if (g != null) g.Dispose();
			g = Graphics.FromImage(page);

			g.FillRectangle(this.brush[brush], 0, 0, page.Width, page.Height);
			if (value == "#")
				g.FillRectangle(this.brush[circle], 1 + page.Width / 3, page.Height * 2 / 9 + 2, page.Width / 3, page.Height / 2 - 1);
			else
				g.DrawString(value.Replace("_", " "), this.font, this.brush[circle], 0, 0);
			// The cursor token gets an underline 2 pixels above the bottom, plus a vertical caret.
			if (this.watch[0] == this.i)
			{
				g.DrawLine(this.pen[pen], 0, page.Height - 2, page.Width - 1, page.Height - 2);
				try 
				{
					// Removing all but the first watch[1] characters and the last one leaves
					// watch[1] + 1 characters. In the monospaced Courier New font, their width
					// puts the caret just after character watch[1]; for 'abc' with watch[1] = 1 it
					// measures 'ac'. An index the string cannot take makes Remove throw, and the
					// empty catch then draws no caret.
					if (this.watch[1] > -1)
						g.DrawLine(this.pen[pen], (int)g.MeasureString(value.Remove(this.watch[1], value.Length - this.watch[1] - 1), this.font).Width - 1, 2, (int)g.MeasureString(value.Remove(this.watch[1], value.Length - this.watch[1] - 1), this.font).Width - 1, page.Height - 2);
					else
						g.DrawLine(this.pen[pen], 0, 2, 0, page.Height - 2);
				} catch {}
			}
			this.equ[this.i] = new MemEqu(value, 0, 0, page.Height, page.Width, this.i, this.i + "_", EquType.Operand, this.i + "_", value != "@", null, null, -1, -1, 1, false, 0, 0);
			// The returned entry carries the bitmap, the text, half the text height and the index
			// string i + '_', which DrawWizard splits on '_' to find the equ boxes to shift.
			return new VisEqu(page, value, (int)g.MeasureString(value, this.font).Height / 2, this.i + "_", 1, this.i);
		}

		/// <summary>
		/// Merges the last count bitmaps in finish into one composite for an operator, function or
		/// template. It draws each child at its offset from bmp, shifts the equ boxes the child
		/// holds by the same offset, draws the symbol, brackets or marks that value calls for, and
		/// stores the composite in the first of those slots. maxC is the line the operator symbol
		/// is centred on, num the token index, open and close its bracket link, elements the index
		/// list of every box inside, and layer the base for nesting. On return finishNum has
		/// dropped by count - 1.
		/// </summary>
		private void DrawWizard(int pageWidth, int pageHeight, Point[] bmp, int maxC, EquImage value, int num, int center, bool visible, int open, int close, string elements, int layer)
		{
			int pen = 0, brush = 1, circle = 0;
			if (num >= this.sel[0] && num <= this.sel[1])
			{
				pen = 1; brush = 2; circle = 3;
			}

			int count = bmp.Length;
			// For the Functions[1] branch with 9 arguments, the last four finished entries are
			// left out of the merge; the first three of them are read below as plot width, height
			// and curve data.
			if (value.equ == LangSelection.Functions[1] && value.rev == 9) this.finishNum -= 4;
			this.page = new Bitmap(pageWidth, pageHeight);
			if (this.g != null) this.g.Dispose();
			this.g = Graphics.FromImage(page);

			this.g.FillRectangle(this.brush[brush], 0, 0, this.page.Width, this.page.Height);	// цвета выполненного и невыполненного выражения разные
			
			// Children are the last count entries of finish, in order. Each is drawn at its
			// offset, and every box index in its els list gets the same offset added, so boxes
			// reach page positions once all enclosing composites are drawn.
			for (int i = 0; i < count; i ++)
			{
				this.g.DrawImage(this.finish[this.finishNum - (count - i)].bmp, bmp[i].X, bmp[i].Y);
				string[] px = this.finish[this.finishNum - (count - i)].els.Split('_'); // перерисовка элементов, при сдвиге
				for (int j = 0; j < px.Length - 1; j ++)
				{
					this.equ[Convert.ToInt16(px[j])].absX += bmp[i].X;
					this.equ[Convert.ToInt16(px[j])].absY += bmp[i].Y;
				}
			}	

			int add = 0, rev = 0;	// add - высота скобок, rev - смещение левой скобки
			bool brackets = false, chn = false;
			// Binary signs are drawn just right of the left operand, finish[finishNum - 2]. When
			// that operand is the '@' placeholder from StringModifier, the sign is unary and is
			// drawn at the left edge instead, from x 1 to 7 around maxC.
			if (value.equ == "+" && finish[finishNum - 2].equ != "@")
			{
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC, finish[finishNum - 2].bmp.Width + 7, maxC);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 4, maxC - 3, finish[finishNum - 2].bmp.Width + 4, maxC + 3);
			}
			else if (value.equ == "-" && finish[finishNum - 2].equ != "@")
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC, finish[finishNum - 2].bmp.Width + 7, maxC);
			else if (value.equ == "±" && finish[finishNum - 2].equ != "@")
			{
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC - 1, finish[finishNum - 2].bmp.Width + 7, maxC - 1);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 4, maxC - 4, finish[finishNum - 2].bmp.Width + 4, maxC + 2);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC + 4, finish[finishNum - 2].bmp.Width + 7, maxC + 4);
			}
			else if (value.equ == "%" && finish[finishNum - 2].equ != "@")
			{
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC - 4, finish[finishNum - 2].bmp.Width + 7, maxC - 4);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 4, maxC - 2, finish[finishNum - 2].bmp.Width + 4, maxC + 4);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC + 1, finish[finishNum - 2].bmp.Width + 7, maxC + 1);
			}
			else if (value.equ == "+")
			{
				this.g.DrawLine(this.pen[pen], 1, maxC, 7, maxC);
				this.g.DrawLine(this.pen[pen], 4, maxC - 3, 4, maxC + 3);
			}
			else if (value.equ == "-")
				this.g.DrawLine(this.pen[pen], 1, maxC, 7, maxC);
			else if (value.equ == "±")
			{
				this.g.DrawLine(this.pen[pen], 1, maxC - 1, 7, maxC - 1);
				this.g.DrawLine(this.pen[pen], 4, maxC - 4, 4, maxC + 2);
				this.g.DrawLine(this.pen[pen], 1, maxC + 4, 7, maxC + 4);
			}
			else if (value.equ == "%")
			{
				this.g.DrawLine(this.pen[pen], 1, maxC - 4, 7, maxC - 4);
				this.g.DrawLine(this.pen[pen], 4, maxC - 2, 4, maxC + 4);
				this.g.DrawLine(this.pen[pen], 1, maxC + 1, 7, maxC + 1);
			}
			else if (value.equ == "$")
				this.g.DrawRectangle(this.pen[pen], finish[finishNum - 2].bmp.Width + 2, maxC - 4, 4, 7);
			else if (value.equ == "*")
				this.g.DrawEllipse(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC - 1, 0, 1);
			else if (value.equ == "†")
			{
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 2, maxC - 2, finish[finishNum - 2].bmp.Width + 6, maxC + 2);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 2, maxC + 2, finish[finishNum - 2].bmp.Width + 6, maxC - 2);
			}
			else if (value.equ == "/")
				this.g.DrawLine(this.pen[pen], 2, finish[finishNum - 2].bmp.Height, maxC + 1, finish[finishNum - 2].bmp.Height);
			else if (value.equ == ":")
			{
				this.g.DrawEllipse(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC - 2, 0, 1);
				this.g.DrawEllipse(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC + 1, 0, 1);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 3, maxC - 1, finish[finishNum - 2].bmp.Width + 9, maxC - 1);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 3, maxC + 1, finish[finishNum - 2].bmp.Width + 9, maxC + 1);
			}
			else if (value.equ == "=")
			{
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC - 1, finish[finishNum - 2].bmp.Width + 7, maxC - 1);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC + 1, finish[finishNum - 2].bmp.Width + 7, maxC + 1);
			}
			else if (value.equ == "≡")
			{
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC - 2, finish[finishNum - 2].bmp.Width + 7, maxC - 2);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC - 1, finish[finishNum - 2].bmp.Width + 7, maxC - 1);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC + 1, finish[finishNum - 2].bmp.Width + 7, maxC + 1);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC + 2, finish[finishNum - 2].bmp.Width + 7, maxC + 2);
			}
			else if (value.equ == "≠")
			{
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC - 1, finish[finishNum - 2].bmp.Width + 7, maxC - 1);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC + 1, finish[finishNum - 2].bmp.Width + 7, maxC + 1);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 2, maxC + 3, finish[finishNum - 2].bmp.Width + 6, maxC - 3);
			}
			else if (value.equ == "<")
			{
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC, finish[finishNum - 2].bmp.Width + 7, maxC - 3);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC, finish[finishNum - 2].bmp.Width + 7, maxC + 3);
			}
			else if (value.equ == ">")
			{
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC - 3, finish[finishNum - 2].bmp.Width + 7, maxC);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC + 3, finish[finishNum - 2].bmp.Width + 7, maxC);
			}
			else if (value.equ == "≤")
			{
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC - 1, finish[finishNum - 2].bmp.Width + 7, maxC - 4);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC - 1, finish[finishNum - 2].bmp.Width + 7, maxC + 2);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC + 4, finish[finishNum - 2].bmp.Width + 7, maxC + 4);
			}
			else if (value.equ == "≥")
			{
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC - 4, finish[finishNum - 2].bmp.Width + 7, maxC - 1);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC + 2, finish[finishNum - 2].bmp.Width + 7, maxC - 1);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC + 4, finish[finishNum - 2].bmp.Width + 7, maxC + 4);
			}
			else if (value.equ == "&")
			{
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC + 4, finish[finishNum - 2].bmp.Width + 4, maxC - 4);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 4, maxC - 4, finish[finishNum - 2].bmp.Width + 7, maxC + 4);
			}
			else if (value.equ == "|")
			{
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC - 4, finish[finishNum - 2].bmp.Width + 4, maxC + 4);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 4, maxC + 4, finish[finishNum - 2].bmp.Width + 7, maxC - 4);
			}
			else if (value.equ == "¤")
			{
				this.g.DrawEllipse(this.pen[pen], finish[finishNum - 2].bmp.Width, maxC - 4, 8, 8);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 2, maxC, finish[finishNum - 2].bmp.Width + 6, maxC);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 4, maxC - 2, finish[finishNum - 2].bmp.Width + 4, maxC + 2);
			}
			else if (value.equ == "~")
			{
				this.g.DrawLine(this.pen[pen], 1, maxC - 2, 7, maxC - 2);
				this.g.DrawLine(this.pen[pen], 7, maxC + 1, 7, maxC - 2);
			}
			else if (value.equ == "—")
			{
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC, finish[finishNum - 2].bmp.Width + 9, maxC);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 6, maxC + 3, finish[finishNum - 2].bmp.Width + 9, maxC);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 6, maxC - 3, finish[finishNum - 2].bmp.Width + 9, maxC);
			}
			else if (value.equ == "←")
			{
				this.g.DrawEllipse(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC - 2, 0, 1);
				this.g.DrawEllipse(this.pen[pen], finish[finishNum - 2].bmp.Width + 1, maxC + 1, 0, 1);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 3, maxC - 1, finish[finishNum - 2].bmp.Width + 9, maxC - 1);
				this.g.DrawLine(this.pen[pen], finish[finishNum - 2].bmp.Width + 3, maxC + 1, finish[finishNum - 2].bmp.Width + 9, maxC + 1);
			}
			else if (value.equ == LangSelection.Functions[0] && value.rev == 2)
			{
				// The Functions[0] branch with two arguments draws one 'd' centred over a bar and
				// one 'd' below it at the left, with the bar spanning the 'd' and the last child.
				SizeF txt = this.g.MeasureString("d", this.font);
				this.g.DrawString("d", this.font, this.brush[circle], ((int)(txt.Width) + this.finish[this.finishNum - 1].bmp.Width) / 2 - (int)txt.Width / 2, maxC - (int)txt.Height);
				this.g.DrawString("d", this.font, this.brush[circle], 2, maxC + 2);
				this.g.DrawLine(this.pen[pen], 2, maxC, (int)txt.Width + this.finish[this.finishNum - 1].bmp.Width + 2, maxC);
				chn = true;
			}	// производная
			else if (value.equ == LangSelection.Functions[29] && value.rev == 2)
			{
				this.g.DrawLine(this.pen[pen], this.finish[this.finishNum - 1].bmp.Width - 5, this.page.Height - this.finish[this.finishNum - 2].bmp.Height / 2 + 3, finish[finishNum - 1].bmp.Width - 1, page.Height - finish[finishNum - 2].bmp.Height / 2 + 1);
				this.g.DrawLine(this.pen[pen], this.finish[this.finishNum - 1].bmp.Width - 1, this.page.Height - this.finish[this.finishNum - 2].bmp.Height / 2 + 1, finish[finishNum - 1].bmp.Width, page.Height - 3);
				this.g.DrawLine(this.pen[pen], this.finish[this.finishNum - 1].bmp.Width, this.page.Height - 3, finish[finishNum - 1].bmp.Width + 4, page.Height -  this.finish[this.finishNum - 2].bmp.Height - 1);
				this.g.DrawLine(this.pen[pen], this.finish[this.finishNum - 1].bmp.Width + 4, this.page.Height -  this.finish[this.finishNum - 2].bmp.Height - 1, page.Width - 3, page.Height -  this.finish[this.finishNum - 2].bmp.Height - 1);
				this.g.DrawLine(this.pen[pen], page.Width - 3, page.Height -  this.finish[this.finishNum - 2].bmp.Height - 1, page.Width - 3, page.Height - this.finish[this.finishNum - 2].bmp.Height + 2);
				chn = true;
			} // корень n-й степени
			else if (value.equ == "!")
				this.g.DrawString(value.equ, this.font, this.brush[circle], this.finish[this.finishNum - 1].bmp.Width - 2, maxC - (int)g.MeasureString(value.equ, this.font).Height / 2);	// факториал !
			else if (!asFunction && value.equ == LangSelection.Functions[40] && value.rev >= 3)
			{
				add = this.page.Height;
				brackets = true;
				chn = true;
			}	// матрица
			else if (!asFunction && value.equ == LangSelection.Functions[41] && value.rev >= 3)
			{
				this.g.DrawLine(this.pen[pen], 6, 1, 5, 2);
				this.g.DrawLine(this.pen[pen], 5, 2, 4,	5);
				this.g.DrawLine(this.pen[pen], 4, 5, 5,	this.page.Height / 2 - 2);
				this.g.DrawLine(this.pen[pen], 5, this.page.Height / 2 - 2, 2,	this.page.Height / 2);
				this.g.DrawLine(this.pen[pen], 2, this.page.Height / 2, 5,	this.page.Height / 2 + 2);
				this.g.DrawLine(this.pen[pen], 5, this.page.Height / 2 + 2, 4,	this.page.Height - 6);
				this.g.DrawLine(this.pen[pen], 4, this.page.Height - 6, 5,	this.page.Height - 3);
				this.g.DrawLine(this.pen[pen], 5, this.page.Height - 3, 6,	this.page.Height - 2);
				chn = true;
			} // []
			else if (!asFunction && value.equ == LangSelection.Functions[74] && value.rev >= 3)
			{
				this.g.DrawLine(this.pen[pen], 2,	2,	2,	this.page.Height - 2);
				this.g.DrawLine(this.pen[pen], 3,	2,	3,	this.page.Height - 2);// {}
				chn = true;
			} 
			else if (value.equ == LangSelection.Functions[28] && value.rev == 1) // sqrt
			{
				this.g.DrawLine(this.pen[pen], 1, this.page.Height / 2 + 4, 5,	this.page.Height / 2 + 2);
				this.g.DrawLine(this.pen[pen], 5,	this.page.Height / 2 + 2, 6,	this.page.Height - 3);
				this.g.DrawLine(this.pen[pen], 6,	this.page.Height - 3,	this.page.Width - this.finish[this.finishNum - 1].bmp.Width - 3, 	1);
				this.g.DrawLine(this.pen[pen], this.page.Width - this.finish[this.finishNum - 1].bmp.Width - 3, 	1, this.page.Width - 3, 1);
				this.g.DrawLine(this.pen[pen], this.page.Width - 3, 	1, this.page.Width - 3, 4);
			}
			else if (value.equ == LangSelection.Functions[1] && value.rev == 9)
			{
				// Width and height come from the text of two entries left out of the merge above;
				// the axes cross at the middle of that area.
				int plotHeight = Convert.ToInt16(this.finish[finishNum + 1].equ);
				int plotWidth = Convert.ToInt16(this.finish[finishNum].equ);
				Pen axisPen = (circle == 0) ? Pens.Gray : this.pen[pen];
				Pen[] curvePens;
				if (circle != 0)
				{
					curvePens = new Pen[10] {
										  this.pen[pen],
										  this.pen[pen],
										  this.pen[pen],
										  this.pen[pen],
										  this.pen[pen],
										  this.pen[pen],
										  this.pen[pen],
										  this.pen[pen],
										  this.pen[pen],
										  this.pen[pen]};
				}
				else
					curvePens = new Pen[10] 
										{
										  Pens.Red,
										  Pens.Blue,
										  Pens.Brown,
										  Pens.YellowGreen,
										  Pens.Pink,
										  Pens.DarkGoldenrod,
										  Pens.Firebrick,
										  Pens.Indigo,
										  Pens.Khaki,
										  Pens.Violet
									  };
				g.DrawLine(axisPen, 1, plotHeight / 2 + 1, plotWidth + 3, plotHeight / 2 + 1);
				g.DrawLine(axisPen, plotWidth / 2 + 2, 1, plotWidth / 2 + 2, plotHeight);
				// The third left-out entry holds the samples. Splitting on '|' and '_' gives one
				// string per x step, and each of those splits on '¦' into one value per curve, so
				// curveY[i, j] is the y of curve j at step i. Each step is read with as many
				// values as the first one holds.
				string[] dig = this.finish[this.finishNum + 2].equ.Split('|', '_');
				string[,] curveY = new string[dig.Length, dig[0].Split('¦').Length];
				for (int j = 0; j < curveY.GetLength(1); j ++)
					for (int i = 0; i < curveY.GetLength(0); i ++)
						curveY[i, j] = dig[i].Split('¦')[j];
				// Consecutive samples are joined unless either is NaN or they differ by exactly
				// the plot height, and curves past the tenth reuse pen index 1. When the plot is
				// selected, the axes and every curve use the selection pen.
				for (int j = 0; j < curveY.GetLength(1); j ++)
					for (int i = 1; i < curveY.GetLength(0); i ++)
					if (curveY[i - 1, j] != "NaN" && curveY[i, j] != "NaN" && Math.Abs(Convert.ToInt32(curveY[i - 1, j]) - Convert.ToInt32(curveY[i, j])) != plotHeight)
							this.g.DrawLine(curvePens[(j > 9) ? 1 : j], i - 1 + 2, Convert.ToInt32(curveY[i - 1, j]) + 1, i + 2, Convert.ToInt32(curveY[i, j]) + 1);
				this.g.DrawLine(this.pen[pen], 1, 1, 1, plotHeight);
				this.g.DrawLine(this.pen[pen], 1, 1, plotWidth + 3, 1);
				this.g.DrawLine(this.pen[pen], plotWidth + 3, 1, plotWidth + 3, plotHeight);
				this.g.DrawLine(this.pen[pen], 1, plotHeight + 1, plotWidth + 3, plotHeight + 1);
				chn = true;
			}	// matplot
			else if (value.equ == LangSelection.Functions[26] && value.rev == 2)
			{
				this.g.DrawString(value.equ, this.font, this.brush[circle], 0, center - (int)this.g.MeasureString(value.equ, this.font).Height / 2);
				rev = (int)this.g.MeasureString(value.equ, this.font).Width + this.finish[this.finishNum - 1].bmp.Width;
				add = this.finish[this.finishNum - 2].bmp.Height + 2;
				brackets = true;
				chn = true; // log
			}
			else if (value.equ == LangSelection.Functions[44] && value.rev == 4)
			{
				// The integral sign is centred on half the wider of the last two children and
				// starts below the child at bmp[3]; 'd' is drawn just left of the child at bmp[1],
				// level with that child's centre.
				int x = Math.Max(this.finish[finishNum - 2].bmp.Width, finish[finishNum - 1].bmp.Width) / 2;
				int y = bmp[3].Y + finish[finishNum - 1].bmp.Height;
				this.g.DrawLine(this.pen[pen], x + 3, y, x + 4, y + 2);
				this.g.DrawLine(this.pen[pen], x + 1, y, x + 3, y);
				this.g.DrawLine(this.pen[pen], x + 1, y, x, y + 1);
				this.g.DrawLine(this.pen[pen], x, y + 1, x, y + 24);
				this.g.DrawLine(this.pen[pen], x, y + 24, x - 1, y + 25);
				this.g.DrawLine(this.pen[pen], x - 1, y + 25, x - 3, y + 25);
				this.g.DrawLine(this.pen[pen], x - 3, y + 25, x - 4, y + 23);
				this.g.DrawString("d", this.font, this.brush[circle], bmp[1].X - (int)this.g.MeasureString("d", this.font).Width, bmp[1].Y + this.finish[this.finishNum - 3].center - (int)this.g.MeasureString("d", this.font).Height / 2);
				chn = true; // int definite
			}
			else if (value.equ == LangSelection.Functions[73] && value.rev == 2)
			{
				int hd = (int)g.MeasureString(value.equ, this.font).Height;
				this.g.DrawString(value.equ, this.font, this.brush[circle], 0, this.finish[this.finishNum - 2].center - hd / 2);
				chn = true; // while
			}
			else if (value.equ == LangSelection.Functions[68] && value.rev == 3)
			{
				int hd = (int)g.MeasureString(value.equ, this.font).Height;
				this.g.DrawString(value.equ, this.font, this.brush[circle], 0, this.finish[this.finishNum - 3].center - hd / 2);
				this.g.DrawString("else", this.font, this.brush[circle], 0, bmp[1].Y + this.finish[this.finishNum - 2].bmp.Height);
				chn = true; // if-else
			}
			else if (value.equ == LangSelection.Functions[71] && value.rev == 4)
			{
				int hd = (int)g.MeasureString(value.equ, this.font).Height;
				this.g.DrawString(value.equ, this.font, this.brush[circle], 0, center - hd / 2);
				for (int i = 0; i < 2; i ++)
					this.g.DrawString(";", this.font, this.brush[circle], bmp[i].X + this.finish[this.finishNum - 4 + i].bmp.Width, center - hd / 2);
				chn = true; // for (i = 0; n - 1; k)
			}
			else if (value.equ == LangSelection.Functions[44] && value.rev == 2)
			{
				int x = 5;
				int y = Math.Max(bmp[1].Y + this.finish[this.finishNum - 1].center - 12, 0);
				this.g.DrawLine(this.pen[pen], x + 3, y, x + 4, y + 2);
				this.g.DrawLine(this.pen[pen], x + 1, y, x + 3, y);
				this.g.DrawLine(this.pen[pen], x + 1, y, x, y + 1);
				this.g.DrawLine(this.pen[pen], x, y + 1, x, y + 24);
				this.g.DrawLine(this.pen[pen], x, y + 24, x - 1, y + 25);
				this.g.DrawLine(this.pen[pen], x - 1, y + 25, x - 3, y + 25);
				this.g.DrawLine(this.pen[pen], x - 3, y + 25, x - 4, y + 23);
				this.g.DrawString("d", this.font, this.brush[circle], bmp[1].X - (int)this.g.MeasureString("d", this.font).Width, bmp[1].Y + this.finish[this.finishNum - 1].center - (int)this.g.MeasureString("d", this.font).Height / 2);
				chn = true; // int indefinite
			}
			else if (value.equ == LangSelection.Functions[53] && value.rev == 4)
			{
				// The sign's x is half the wider of the last child and of the lower line made of a
				// child, '=' and another child. The sign starts below the child at bmp[3], and '='
				// is drawn left of the child at bmp[2].
				int x = Math.Max(this.finish[finishNum - 1].bmp.Width, this.finish[finishNum - 3].bmp.Width + (int)this.g.MeasureString("=", this.font).Width + this.finish[this.finishNum - 2].bmp.Width) / 2;
				int y = bmp[3].Y + this.finish[this.finishNum - 1].bmp.Height;
				this.g.DrawLine(this.pen[pen], x - 8, y, x + 8, y);
				this.g.DrawLine(this.pen[pen], x - 8, y, x, y + 11);
				this.g.DrawLine(this.pen[pen], x - 7, y, x + 1, y + 11);
				this.g.DrawLine(this.pen[pen], x + 8, y, x + 8, y + 2);
				this.g.DrawLine(this.pen[pen], x + 7, y, x + 8, y + 2);
				this.g.DrawLine(this.pen[pen], x + 8, y + 19, x + 6, y + 21);
				this.g.DrawLine(this.pen[pen], x + 8, y + 19, x + 8, y + 21);
				this.g.DrawLine(this.pen[pen], x + 1, y + 11, x - 8, y + 22);
				this.g.DrawLine(this.pen[pen], x - 8, y + 22, x + 8, y + 22);
				this.g.DrawLine(this.pen[pen], x - 7, y + 21, x + 8, y + 21);
				this.g.DrawString("=", this.font, this.brush[circle], bmp[2].X - (int)this.g.MeasureString("=", this.font).Width, bmp[2].Y + this.finish[this.finishNum - 2].center - (int)this.g.MeasureString("=", this.font).Height / 2);
				chn = true; // сумма
			}
			else if (value.equ == LangSelection.Functions[54] && value.rev == 4)
			{
				int x = Math.Max(this.finish[finishNum - 1].bmp.Width, this.finish[finishNum - 3].bmp.Width + (int)this.g.MeasureString("=", this.font).Width + this.finish[this.finishNum - 2].bmp.Width) / 2;
				int y = bmp[3].Y + this.finish[this.finishNum - 1].bmp.Height;
				this.g.DrawLine(this.pen[pen], x - 10, y, x + 10, y);
				this.g.DrawLine(this.pen[pen], x - 8, y, x - 8, y + 22);
				this.g.DrawLine(this.pen[pen], x - 7, y, x - 7, y + 22);
				this.g.DrawLine(this.pen[pen], x + 8, y, x + 8, y + 22);
				this.g.DrawLine(this.pen[pen], x + 7, y, x + 7, y + 22);
				this.g.DrawLine(this.pen[pen], x - 10, y + 22, x - 5, y + 22);
				this.g.DrawLine(this.pen[pen], x + 5, y + 22, x + 10, y + 22);
				this.g.DrawString("=", this.font, this.brush[circle], bmp[2].X - (int)this.g.MeasureString("=", this.font).Width, bmp[2].Y + this.finish[this.finishNum - 2].center - (int)this.g.MeasureString("=", this.font).Height / 2);
				chn = true; // произведение
			}
			else if (value.equ == LangSelection.Functions[35] && value.rev == 1)
				this.g.DrawString("T", this.font, this.brush[circle], this.finish[this.finishNum - 1].bmp.Width, 0);
			else if ((value.equ == LangSelection.Functions[39] || 
					value.equ == LangSelection.Functions[38] ||
					value.equ == LangSelection.Functions[37]) && value.rev == 3)
			{
				// Draws 'A' when the name is 'alg' and 'M' otherwise, then a bracket pair whose
				// left side sits after the letter and the last two children's widths.
				this.g.DrawString(value.equ == "alg" ? "A" : "M", this.font, this.brush[circle], 0, center - (int)this.g.MeasureString(value.equ, this.font).Height / 2);
				rev = (int)this.g.MeasureString("M", this.font).Width + this.finish[this.finishNum - 1].bmp.Width + this.finish[this.finishNum - 2].bmp.Width + 1;
				add = this.finish[this.finishNum - 3].bmp.Height + 2;
				brackets = true;
				chn = true;
			}
			else if (value.equ == LangSelection.Functions[48] && value.rev == 3)
			{
				chn = true;
			}	// el
			else if ((value.equ == LangSelection.Functions[31] || value.equ == LangSelection.Functions[32]) && value.rev == 1)
			{
				this.g.DrawLine(this.pen[pen], 2, 1, 2, page.Height - 2);
				this.g.DrawLine(this.pen[pen], page.Width - 3, 1, page.Width - 3, page.Height - 2);
			}
			else if (value.equ == "(")
			{
				add = this.page.Height;
				brackets = true;
			}
			else if (!(value.equ == "{" || value.equ == "}" || value.equ == ")" || value.equ == "^"))
			{
				// Any other function: its name is drawn at the left, a CanvasControl.fun separator
				// is drawn before each child from index 1 while below open, and the arguments are
				// wrapped in brackets that start after the name. open is then set to -1 for the
				// stored box.
				this.g.DrawString(value.equ, this.font, this.brush[circle], 0, maxC - (int)this.g.MeasureString(value.equ, this.font).Height / 2 + 1);
				for (int j = 1; j < open; j ++)
					g.DrawString(CanvasControl.fun.ToString(), font, this.brush[circle], bmp[j].X - (int)this.g.MeasureString(";", this.font).Width, maxC - (int)this.g.MeasureString(";", this.font).Height / 2 + 1);
				rev = (int)this.g.MeasureString(value.equ, this.font).Width;
				add = this.page.Height;
				open = -1;
				brackets = true;
				chn = true;
			}
			// The left bracket sits at x rev + 2 and the right one ends 3 pixels from the right
			// edge, both add pixels tall; for the branch marked log, rev is the name width plus
			// the width of the last child.
			if (brackets)
			{
				this.g.DrawLine(this.pen[pen], rev + 4, 1, rev + 3, 2);
				this.g.DrawLine(this.pen[pen], rev + 3, 2, rev + 2,	5);
				this.g.DrawLine(this.pen[pen], rev + 2, 5, rev + 2,	add - 6);
				this.g.DrawLine(this.pen[pen], rev + 2, add - 6, rev + 3, add - 3);
				this.g.DrawLine(this.pen[pen], rev + 3, add - 3, rev + 4, add - 2);
				this.g.DrawLine(this.pen[pen], page.Width - 5, 1, page.Width - 4, 2);
				this.g.DrawLine(this.pen[pen], page.Width - 4, 2, page.Width - 3,	5);
				this.g.DrawLine(this.pen[pen], page.Width - 3, 5, page.Width - 3,	add - 6);
				this.g.DrawLine(this.pen[pen], page.Width - 3, add - 6, page.Width - 4, add - 3);
				this.g.DrawLine(this.pen[pen], page.Width - 4, add - 3, page.Width - 5, add - 2);
			} // brackets
			// When chn is set, empty slots between the bracket after num and its close get
			// zero-size placeholder boxes linked to that bracket, so Drag's bracket expansion
			// widens any selection inside the arguments to the whole group.
			if (chn)
				for (int j = num + 2; j < this.equ[num + 1].close; j++)
					if (this.equ[j] == null) 
						this.equ[j] = new MemEqu("", 0, 0, 0, 0, j, "", EquType.Other, "", false, null, null, num + 1, equ[num + 1].close, -1, false, 0, 0);
			// The first child slot becomes the composite: it takes the element list, the last
			// child's text and the centre.
			this.finish[this.finishNum - count].els = elements; 
			this.finish[this.finishNum - count].equ = this.finish[this.finishNum - 1].equ;
			this.finish[this.finishNum - count].center = center;
			// Outside the four resizable templates, the layer is one above the highest child
			// layer; those four use the given layer plus one.
			if (!(value.equ == LangSelection.Functions[40] || 
				value.equ == LangSelection.Functions[41] || 
				value.equ == LangSelection.Functions[74] || 
				value.equ == LangSelection.Functions[1]))
				for (int j = 0; j < count; j ++)
					layer = Math.Max(layer, finish[this.finishNum - j - 1].layer); // слой выше вложенных элементов
			this.finish[this.finishNum - count].layer = layer + 1;
			// The cursor composite gets an underline at the bottom and a caret on the right edge
			// when watch[1] is set, or on the left otherwise. The four resizable templates also
			// get a filled square about 5 pixels wide in the bottom-right corner, which is the
			// handle Click tests for.
			if (this.watch[0] == num)
			{
				if (visible)
				{
					this.g.DrawLine(this.pen[pen], 0, this.page.Height - 1, this.page.Width - 1, this.page.Height - 1);
					if (this.watch[1] > -1)
						this.g.DrawLine(this.pen[pen], this.page.Width - 1, 1, this.page.Width - 1, this.page.Height - 1);
					else
						this.g.DrawLine(this.pen[pen], 0, 1, 0, this.page.Height - 1);
					if (value.equ == LangSelection.Functions[40] || 
						value.equ == LangSelection.Functions[41] || 
						value.equ == LangSelection.Functions[1] ||
						value.equ == LangSelection.Functions[74])
					this.g.FillRectangle(this.brush[circle], this.page.Width - 5, this.page.Height - 5, page.Width, page.Height);
				}
			}
			// The main box for num records size, type, element list, bracket link, layer and the
			// arity value.rev; its position starts at 0,0 and is shifted as enclosing composites
			// are drawn.
			this.equ[num] = new MemEqu(value.equ, 0, 0, this.page.Height, this.page.Width, num, num + "_", this.eType[num], this.finish[this.finishNum - count].els, true, null, null, open, close, this.finish[this.finishNum - count].layer, true, 0, value.rev); // The Main Equ 
			this.finish[this.finishNum - count].bmp = this.page;
			// With finishNum 5 and count 2, the children sat in slots 3 and 4; the composite is
			// now in slot 3 and finishNum becomes 4.
			this.finishNum -= count - 1;
		}	// отрисовка выражений
	}
}

/*
 * Holds the editor's helpers and element controllers. A numeric check and fixed-point formatter
 * sit beside PictureBox-based elements, whose Init picks a visual, text, frame or picture
 * controller by element type, and each controller returns an EndVision pairing a bitmap with a
 * string. TextControl keeps its text, a caret (watch), an anchor (tw) and two selection pairs.
 * Click places caret and anchor from the mouse, Drag extends a selection from the anchor, and
 * InsertManager applies keys and commands against that selection, then clears it. PictureControl
 * must have a bitmap and Graphics from LoadBackgroundImage before Borderer or Drag draw on them.
 * The remaining classes are plain holders of equation, undo and layout data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Policy;

namespace BelreRex
{
    //проверка на число
    public class IsNumber
    {
        /// <summary>
        /// Holds no state; both helpers are static, so no instance is needed to call them.
        /// </summary>
        public IsNumber()
        { }

        //проверка на число: цифры, разделитель и i
        public static bool IsNumeral(string value)
        {
            // A null string skips the loop and counts as a numeral, and so does an empty string.
            if (value != null)
                for (int i = 0; i < value.Length; i++)
                {
                    // Each character must be a Unicode numeric character, the separator
                    // CanvasControl.sep or 'i'. A sign is rejected, so "-5" gives false, while
                    // repeated separators are not checked, so "1..2" gives true.
                    if (!Char.IsNumber(value[i]) && value[i] != CanvasControl.sep
                        && value[i] != 'i') //проверка на комлпексность
                        return false;
                }
            return true;
        }

        //воссстановление длинного десятичного числа
        public static string LongNumber(string D)
        {
            return LongNumber(Convert.ToDouble(D));
        }

        public static string LongNumber(double D)
        {
            string str;
            // One-element array reused as the trim set, first holding '0', then the separator.
            char[] chars = new char[1];
            
            // Fixed-point with 99 fractional digits avoids exponent notation. Trailing zeros are
            // then cut, and then a bare separator: 2.5 becomes "2.5000…" then "2.5", and 3 becomes
            // "3.000…", then "3." and then "3".
            str = D.ToString("f99");
            chars[0] = '0';
            str = str.TrimEnd(chars);
            chars[0] = CanvasControl.sep;
            return str.TrimEnd(chars);
        }
    }

    //элементы - Картинка вывода
    public partial class Elements : PictureBox
    {
        //слово Equation (и префикс LinkEquation)
        public string equation;
        public string link;
        //Визуализация элемента
        public Visual vis;
        //Принятие решение при визуализации элемента
        public Decision dec;
        //выделение элемента
        public bool select;
        //тип элемента 
        public ElType et;
        //управление текстом
        public TextControl txt;
        //управление рамкой
        public AreaControl are;
        //управление объектом
        public PictureControl pic;
        //абсолютные координаты 
        public Point aloc;
        //жирность Equation
        public bool bold;

        /// <summary>
        /// Dispatches on et. Equ and Txt hand the string on, Are parses it as an integer frame
        /// width (Convert.ToInt32 throws on non-integer text), and Pic ignores it and redraws the
        /// border in white. Any other type yields an EndVision with no bitmap and an empty string.
        /// </summary>
        public EndVision Init(string value)
        {
            if (et == ElType.Equ)
                return vis.Init(value);
            else if (et == ElType.Txt)
                return txt.Init(value);
            else if (et == ElType.Are)
                return are.Init(Convert.ToInt32(value));
            else if (et == ElType.Pic)
                return pic.Init(Color.White);
            else return new EndVision(null, String.Empty);
        }

    }
    //класс регистратора ошибок
    public partial class ErrorProvider : PictureBox
    {
        protected Bitmap bmp;
        protected int width;
        protected int height;
        public string error;
        protected Graphics g;
        protected Font font = new Font("Microsoft Sans Serif", 10, FontStyle.Regular);
        protected Brush brush = new SolidBrush(Color.Black);
        protected Pen pen = new Pen(Color.Black);

        /// <summary>
        /// Keeps the message and paints it at once, so the control shows content as soon as it is
        /// built.
        /// </summary>
        public ErrorProvider(string str)
        {
            error = str;
            Painter();
        }

        /// <summary>
        /// Wraps an existing image instead of painting text, still keeping the message in error.
        /// </summary>
        public ErrorProvider(Bitmap img, string error)
        {
            this.error = error;
            ImageDraw(img);
        }

        private void ImageDraw(Bitmap img)
        {
            // The bitmap is two pixels larger each way so the image, drawn at offset 1, has room
            // for a one-pixel frame: a 100x20 image gives a 102x22 control.
            bmp = new Bitmap(img.Width + 2, img.Height + 2);
            g = Graphics.FromImage(bmp);
            // Width and height minus one put the frame's right and bottom edges on the last pixel
            // column and row.
            g.DrawRectangle(new Pen(Color.Black),
               0, 0, bmp.Width - 1, bmp.Height - 1);
            g.DrawImage(img, 1, 1);
            Size = new Size(img.Width + 2, img.Height + 2);
            Image = bmp;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Only the right button hides the control; other buttons are ignored.
            if (e.Button == MouseButtons.Right)
                Hide();
        }
    }
    //класс текстового элемента
    public partial class TextControl
    {
        //растровый рисунок
        protected Bitmap bmp;
        //ширина рисунка
        protected int width;
        //высота рисунка
        protected int height;
        //Equation дельатного элемента
        protected string text;
        //link на Equation до создания текстового элемента
        public string link;
        //графика для написания текста
        protected Graphics g;
        //перо для разного вывода рамки
        protected Pen[] pen;
        //кисть для разного вывода текста
        protected Brush[] brush;
        //положение курсора
        public int watch;
        //положение курсора для кросивого вывода
        public int tw;
        //координаты запуска курсора
        public int X;
        public int Y;
        //цвета
        public Color[] clr = new Color[]
		{
			SystemColors.WindowText,
			SystemColors.HighlightText,
			SystemColors.Window,
			SystemColors.Highlight
		};
        //высота текста для курсора
        public int FontHeight = 10;
        //шрифт для вывода текста
        protected Font font = new Font("Courier New", 10, FontStyle.Regular);
        //положение выделяемого текста
        protected int[] sel = new int[] { -1, -1 };
        /// <summary>
        /// sl is the selection last drawn and the one edits act on; sel is the working pair Drag
        /// computes and compares with it. Both use -1 for no selection.
        /// </summary>
        protected int[] sl = new int[] { -1, -1 };
        public bool bold;

        /// <summary>
        /// Starts with empty text and the caret and anchor at position 0.
        /// </summary>
        public TextControl()
        {
            text = String.Empty;
            watch = tw = 0;
        }

        /// <summary>
        /// Replaces the whole text and clears sel, but not sl. It sets caret and anchor to -1,
        /// which InsertManager treats as position 0 when inserting.
        /// </summary>
        public EndVision Init(string str)
        {
            str = StringModifier(str);
            sel[0] = -1;
            sel[1] = -1;
            text = str;
            watch = tw = -1;
            return new EndVision(Draw(text), text);
        }

        public string StringModifier(string value)
        {
            // Turns every line break into one '\r', so each break counts as one character. "\r\n"
            // must be replaced first, since replacing "\n" first would turn "\r\n" into "\r\r".
            return value.Replace("\r\n", "\r").Replace("\n", "\r");
        }

        /// <summary>
        /// Takes either literal text or a command word. PASTE is swapped for the clipboard before
        /// the other checks run, so clipboard text then goes through the TAB and command tests like
        /// typed input.
        /// </summary>
        public EndVision InsertManager(string insert)
        {
            insert = StringModifier(insert);
            //если вставить переменную с клавиатуры
            if (insert == "PASTE")
            {
                string var = CanvasControl.clipboard;
                // An empty or null clipboard becomes an empty insert. That still reaches the final
                // branch, where an active selection is removed and nothing is added.
                if (var == null || var == "")
                    insert = String.Empty;
                else insert = var;
            }
            //если TAB
            if (insert == "TAB" || insert == "\t")
                insert = "      ";
            //если удаление слева или справа
            if (insert == "DELETE" || insert == "BACK" || insert == "CUT" || insert == "COPY")
            {  //если есть выделенный текст
                // A selection is the half-open range [sl[0], sl[1]), and equal ends mean none.
                // With sl = {2,5} on "abcdefg", CUT puts "cde" on the clipboard, leaves "abfg" and
                // sets the caret to 2.
                if (sl[0] != -1 && sl[1] != -1 && sl[0] != sl[1])
                {
                    //и если EQU имеет символы
                    if (text.Length > 0)
                    {
                        //удаление выделенной области [sl[0], sl[1])
                        int l = sl[1] - sl[0];
                        // COPY only fills the clipboard and leaves the text and caret untouched.
                        if (insert == "CUT" || insert == "COPY")
                            CanvasControl.clipboard = text.Substring(sl[0], l);
                        if (insert == "CUT" || insert == "DELETE" || insert == "BACK")
                        {
                            text = text.Remove(sl[0], l);
                            watch = sl[0];
                        }
                    }
                }
                else if (insert == "BACK")
                {
                    // Backspace removes the character before the caret: "abcd" with the caret at 3
                    // becomes "abd" with the caret at 2.
                    if (text.Length > 0 && watch > 0)
                    {
                        text = text.Remove(watch - 1, 1);
                        watch--;
                    }
                }
                //если удаление справа
                else if (insert == "DELETE")
                    if (text.Length > 0 && watch < text.Length)
                        text = text.Remove(watch, 1);
            }
            //перемещение курсора
            else if (insert == "LEFT" || insert == "UP")
            {
                // UP moves like LEFT, one character back, not one line, and stops at 0.
                if (text.Length > 0 && watch > 0)
                    watch--;
            }
            else if (insert == "RIGHT" || insert == "DOWN")
            {
                // DOWN moves like RIGHT, one character on, and stops at text.Length.
                if (text.Length > watch)
                    watch++;
            }
            //если undo или redo
            else if (insert == "UNDO" || insert == "REDO")
            {
            }
            else
            {
                //если есть выделенный текст
                if (sl[0] != -1 && sl[1] != -1 && sl[0] != sl[1])
                {
                    //удаление выделенной области и запись символа
                    text = text.Remove(sl[0], sl[1] - sl[0]);
                    // Typing over a selection puts the caret where the removed range began, before
                    // the new text goes in.
                    watch = sl[0];
                }
                // A negative caret, as left by Init, inserts at the start.
                text = text.Insert(watch < 0 ? 0 : watch, insert);
                // The caret lands after the inserted text: "xy" at caret 1 in "ab" gives "axyb"
                // with the caret at 3.
                watch += insert.Length;
            }
            // The anchor follows the caret, so the next Drag measures its selection from here.
            tw = watch; //сохранение положения для кросивого вывода
            // COPY keeps the selection visible; every other command, cursor moves included, clears
            // both sel and sl.
            if (insert != "COPY")
                sel[0] = sel[1] = sl[0] = sl[1] = -1;
            return new EndVision(Draw(text), text);
        }

        /// <summary>
        /// Mouse motion within two pixels of the press point (X, Y) is ignored, so slight jitter
        /// does not start a selection. Past that, the range runs between the anchor tw and the
        /// character under the mouse, ordered low to high.
        /// </summary>
        public EndVision Drag(string str, int x, int y)
        {
            str = StringModifier(str);
            if (x < X - 2 || x > X + 2 || y < Y - 2 || y > Y + 2)
            {
                int l = MousePlace(x, y);
                if (l >= tw)
                {
                    sel[0] = tw;
                    sel[1] = l;
                }
                else
                {
                    sel[0] = l;
                    sel[1] = tw;
                }
                // If the range equals the one already drawn, the cached bitmap is returned and no
                // redraw is done.
                if (sl[0] == sel[0] && sl[1] == sel[1])
                    return new EndVision(bmp, text);
                else
                {
                    sl[0] = sel[0];
                    sl[1] = sel[1];
                    return new EndVision(Draw(text), text);
                }
            }
            return new EndVision(bmp, text);
        }

        /// <summary>
        /// Resets the selection, records the press point for Drag's threshold and replaces the
        /// text. It sets the text before MousePlace because MousePlace measures the current text.
        /// </summary>
        public Bitmap Click(string value, int x, int y)
        {
            value = StringModifier(value);
            sel[0] = sel[1] = sl[0] = sl[1] = -1;
            X = x;
            Y = y;
            text = value;
            watch = tw = MousePlace(x, y);
            return Draw(text);
        }

        //функция крсора - установка ближайшего положения курсора к точке наищатия мыши
        public int MousePlace(int x, int y)
        {
            // Padding each '\r' with spaces lets one split on ' ' yield words and line breaks as
            // separate tokens. Each word advances the index i by its length plus one, for the
            // space or break after it: "ab\rcd" gives tokens "ab", "\r" and "cd", and "cd" starts
            // at i = 3, its index in the text.
            string value = text.Replace("\r", " \r ");
            int pos = watch, // позиция курсора
                i, // позиция начала обрабатываемого слова в тексте
                max_width, // ширина самой широкой строки
                line_height, // высота строки
                space_width, // ширина пробела
                test_ps_x; // позиция по оси абсцисс текущего обрабатываемого символа
            SizeF size;
            bool test = false; // найдено ли положение внутри слова
            // The previous Graphics is released before a new one is made from bmp; bmp must
            // already exist or FromImage throws.
            if (g != null) g.Dispose();
            g = Graphics.FromImage(bmp);
            Point ps = new Point(0, 0); // основная позиция - храним максимальные значения координат
            // Line height comes from measuring a single letter; with the space width it drives all
            // hit-testing.
            line_height = (int)g.MeasureString("Х", font).Height;
            space_width = (int)g.MeasureString(" ", font).Width;
            string[] words = value.Split(' '); // разбиваем текст на слова
            i = max_width = 0;
            for (int j = 0; j < words.Length; j++)
            {
                if (words[j] != "\r")
                {
                    size = g.MeasureString(words[j], font);
                    // A word is hit when y falls in its line band and x lies between one and a
                    // half spaces left of the word and half a space past its end.
                    if (y >= ps.Y && y <= ps.Y + line_height &&
                        x >= ps.X - space_width * 3 / 2 && x <= ps.X + size.Width + space_width / 2)
                    {
                        //линейный поиск по символам слова
                        for (int k = 0; k <= words[j].Length; k++)
                        {
                            // Width of the first k characters. The first boundary whose x lies
                            // within that same window wins, giving the caret index i + k.
                            test_ps_x = k > 0 ? (int)g.MeasureString(words[j].Substring(0, k), font).Width : 0;
                            if (x >= ps.X + test_ps_x - space_width * 3 / 2 && x <= ps.X + test_ps_x + space_width / 2)
                            {
                                pos = i + k;
                                test = true;
                                break;
                            }
                        }
                        // A hit on the word with no matching boundary puts the caret at the word's
                        // start.
                        if (!test)
                            pos = i;
                        break;
                    }
                    else
                    {
                        // A click on this line but beyond this word moves the caret to the word's
                        // end. Because words are scanned left to right, a click past a line's last
                        // word lands at that line's end.
                        if (y >= ps.Y && y <= ps.Y + line_height)
                            pos = i + words[j].Length;
                    }
                    // The x position advances by the word width, then by one space for the next
                    // word.
                    ps.X += (int)size.Width;
                    if (ps.X > max_width)
                        max_width = ps.X;
                    ps.X += space_width;
                    i += words[j].Length + 1;
                }
                else
                {
                    // A break token starts the next line at x = 0 and does not advance i; the
                    // preceding word's +1 already counted it.
                    ps.X = 0;
                    ps.Y += line_height;
                }
            }
            // When no line band contains y, such as a click below the text, the caret keeps its
            // old value.
            return pos;
        }
    }
    //класс рамки
    public class AreaControl
    {
        //растровый рисунок
        protected Bitmap bmp;
        //ширина рисунка
        protected int width;
        //высота рисунка
        protected int height;
        //Equation в рамке (рамка допускает только вывод line)
        protected string text;
        //графика для написания текста
        protected Graphics g;
        //перо для разного вывода рамки
        protected Pen[] pen;
        //кисть для разного вывода рамки
        protected Brush[] brush;
        //положение курсора
        public int watch;
        //положение курсора для кросивого вывода
        public int tw;
        /// <summary>
        /// X and Y hold a point like the other controllers' launch coordinates, but nothing here
        /// reads them.
        /// </summary>
        public int X;
        public int Y;
        //на сколько сдвигаются элементы ниже свёрнутой рамки
        public int collapsedHeight;
        //координаты запуска курсора
        public Point[] els;
        //цвета
        public Color[] clr = new Color[]
		{
			SystemColors.WindowText,
			SystemColors.HighlightText,
			SystemColors.Window,
			SystemColors.Highlight
		};
        //высота текста для курсора
        public int FontHeight = 10;
        //true - рамка с вершиной
        public bool top = false;
        //рамка свёрнута (на вершине знак +)
        public bool collapsed = false;


        public AreaControl()
        {
            text = String.Empty;
        }

        /// <summary>
        /// The integer is the frame's pixel width; the text stays empty because a frame carries no
        /// equation.
        /// </summary>
        public EndVision Init(int width)
        {
            return new EndVision(Draw(width), String.Empty);
        }

        private Bitmap Draw(int width)
        {
            // Pens and brushes are rebuilt from clr on each draw. brush[1] uses the window color
            // for the background fill, while the others map clr[0], clr[3] and clr[1].
            pen = new Pen[2] { new Pen(clr[0]), new Pen(clr[1]) };
            brush = new SolidBrush[4] {new SolidBrush(clr[0]),new SolidBrush(clr[2]),
                   new SolidBrush(clr[3]),new SolidBrush(clr[1])};
            // Nine pixels high, so row 4 is the center line for the rule and the box's sign.
            bmp = new Bitmap(width, 9);
            g = Graphics.FromImage(bmp);
            g.FillRectangle(brush[1], 0, 0, bmp.Width, bmp.Height);
            // A top frame draws a 9x9 box at the left holding a minus (2..6 on row 4), with the
            // rule starting at x = 10. Collapsed adds a vertical stroke, turning the minus into a
            // plus.
            if (top)
            {
                g.DrawLine(pen[0], 10, 4, bmp.Width, 4);
                if (collapsed)
                    g.DrawLine(pen[0], 4, 2, 4, 6);
                g.DrawLine(pen[0], 2, 4, 6, 4);
                g.DrawRectangle(pen[0], 0, 0, 8, 8);
            }
            else g.DrawLine(pen[0], 0, 4, bmp.Width, 4);
            return bmp;
        }
    }
    //класс картинки
    public class PictureControl
    {
        /// <summary>
        /// One segment from the previous mouse point to the current one.
        /// </summary>
        private struct LineToDraw
        {
            public int StartX;
            public int StartY;
            public int EndX;
            public int EndY;
        }

        /// <summary>
        /// End of the last drawn segment; Drag chains each new segment from it.
        /// </summary>
        public Point LastMouseCoordinates;

        protected Bitmap bmp;
        protected int width;
        protected int height;
        //Equation в картинке (картинка допускает только вывод line)
        protected string text;
        //графика для написания текста
        protected Graphics g;
        //цвета
        public Color[] clr = new Color[] {
            SystemColors.WindowText,
            SystemColors.HighlightText,
            SystemColors.Window,
            SystemColors.Highlight
        };
        //перо для разного вывода рамки
        protected Pen[] pen;
        //кисть для разного вывода рамки
        protected Brush[] brush;
        //высота текста для курсора
        public int FontHeight = 10;
        //шрифт для вывода текста
        protected Font font = new Font("Courier New", 10, FontStyle.Regular);
        //положение курсора
        public int watch;
        //положение курсора для кросивого вывода
        public int tw;
        public int X;
        public int Y;
        //положение выделяемого текста
        protected int[] sel = new int[] { -1, -1 };
        protected int[] sl = new int[] { -1, -1 };
        /// <summary>
        /// When true, Drag resizes the canvas instead of drawing a line.
        /// </summary>
        public bool resize = false;

        /// <summary>
        /// A new blank canvas is made only when paint is set or none exists yet; otherwise the
        /// drawing is kept and only its border is redrawn.
        /// </summary>
        public EndVision Init(int w, int h, bool paint)
        {
            if (paint || bmp == null)
                LoadBackgroundImage(w, h);
            Borderer(Color.Black);
            return new EndVision(bmp, text);
        }

        //загрузка картинки
        public EndVision Browse(string fileName)
        {
            // The Bitmap constructor throws if the file is missing or not an image. The canvas is
            // sized to the image plus the 6-pixel margin, and the image drawn at (3,3) inside the
            // border band is then disposed.
            Image img = new Bitmap(fileName);
            LoadBackgroundImage(img.Width, img.Height);
            g.DrawImage(img, 3, 3);
            Borderer(Color.Black);
            img.Dispose();
            return new EndVision(bmp, text);
        }

        /// <summary>
        /// Redraws the border in the given color, first making a 10x10 canvas if none exists. A
        /// non-black color draws no resize handle.
        /// </summary>
        public EndVision Init(Color value)
        {
            if (bmp == null)
                LoadBackgroundImage(10, 10);
            Borderer(value);
            return new EndVision(bmp, text);
        }


        //ставим место для первой точки
        public Bitmap Click(int x, int y)
        {
            // Sets the start point for the next Drag segment.
            LastMouseCoordinates.X = x;
            LastMouseCoordinates.Y = y;
            return bmp;
        }

        //рисуем линию + размер рамки
        public Bitmap Drag(int x, int y)
        {
            if (resize)
            {
                // The old border is painted white first so it does not stay behind inside the
                // copied image.
                Borderer(Color.White);
                Bitmap img = bmp;
                g.Dispose();
                // The old Graphics is disposed first because LoadBackgroundImage replaces g. The
                // new size is the mouse point, clamped to at least 10 and widened by 6: a drag to
                // (50,40) gives a 56x46 canvas.
                LoadBackgroundImage(x, y);
                // The old picture is copied at the top-left, so shrinking crops it and growing
                // leaves white space.
                g.DrawImage(img, 0, 0);
                img.Dispose();
                Borderer(Color.Black);
                return bmp;
            }
            else
            {
                LineToDraw Line = new LineToDraw();
                Line.StartX = LastMouseCoordinates.X;
                Line.StartY = LastMouseCoordinates.Y;
                Line.EndX = x;
                Line.EndY = y;
                // The same segment is drawn four times, shifted one pixel in x, in y and in both,
                // making a stroke two pixels thick.
                g.DrawLine(pen[0],
                    Line.StartX + 1, Line.StartY, Line.EndX + 1, Line.EndY);
                g.DrawLine(pen[0],
                   Line.StartX, Line.StartY + 1, Line.EndX, Line.EndY + 1);
                g.DrawLine(pen[0],
                    Line.StartX + 1, Line.StartY + 1, Line.EndX + 1, Line.EndY + 1);
                g.DrawLine(pen[0],
                    Line.StartX, Line.StartY, Line.EndX, Line.EndY);
                LastMouseCoordinates.X = Line.EndX;
                LastMouseCoordinates.Y = Line.EndY;
                // The border is redrawn because a stroke may have crossed the margin.
                Borderer(Color.Black);
                return bmp;
            }
        }

        /// <summary>
        /// Pen and brush are recreated from clr[0] after the previous ones are disposed. It then
        /// draws three one-pixel rings, white at 0, the chosen color at 1 and white at 2, which
        /// fill the 3-pixel margin LoadBackgroundImage reserves.
        /// </summary>
        private void Borderer(Color value)
        {
            if (pen != null) pen[0].Dispose();
            if (brush != null) brush[0].Dispose();
            pen = new Pen[1] { new Pen(clr[0]) };
            brush = new Brush[1] { new SolidBrush(clr[0]) };
            g.DrawRectangle(Pens.White,
                0, 0, bmp.Width - 1, bmp.Height - 1);
            using (Pen border = new Pen(value))
                g.DrawRectangle(border,
                   1, 1, bmp.Width - 3, bmp.Height - 3);
            g.DrawRectangle(Pens.White,
               2, 2, bmp.Width - 5, bmp.Height - 5);
            // Black borders get an L-shaped handle at the bottom-right corner: a 5x3 bar and a 3x5
            // bar overlapping in the corner.
            if (value == Color.Black)
            {
                g.FillRectangle(brush[0],
                    bmp.Width - 5, bmp.Height - 3, 5, 3);
                g.FillRectangle(brush[0],
                    bmp.Width - 3, bmp.Height - 5, 3, 5);
            }
        }

        //создание и загрузка картинки
        private void LoadBackgroundImage(int w, int h)
        {
            // Sizes are clamped to at least 10, then 6 is added for the 3-pixel border on each
            // side: w = 4, h = 30 gives a 16x36 bitmap.
            if (w < 10)
                w = 10;
            if (h < 10)
                h = 10;
            bmp = new Bitmap(w + 6, h + 6);
            g = Graphics.FromImage(bmp);
            g.Clear(Color.White);
        }
    }

    //класс целей
    public class EndVision
    {
        //растровый рисунок
        public Bitmap bmp;
        //Equation конечного элемента 
        public string equ;

        /// <summary>
        /// Stores both references as given; the bitmap is not copied.
        /// </summary>
        public EndVision(Bitmap bmp, string equ)
        {
            this.bmp = bmp;
            this.equ = equ;
        }
    }

    public class VisEqu
    {
        //растровый рисунок
        public Bitmap bmp;
        //Equation элемента
        public string equ;
        //сдвиг по высоте
        public int center;
        //Equation element's
        public string els;
        //слой
        public int layer;
        //номер
        public int num;

        public VisEqu(Bitmap bmp, string equ, int center, string els, int layer, int num)
        {
            this.bmp = bmp;
            this.equ = equ;
            this.center = center;
            this.els = els;
            this.layer = layer;
            this.num = num;
        }

        /// <summary>
        /// Copies field by field, so the copy shares the same Bitmap object as the source.
        /// </summary>
        public VisEqu(VisEqu value)
        {
            bmp = value.bmp;
            equ = value.equ;
            center = value.center;
            els = value.els;
            layer = value.layer;
            num = value.num;
        }
    }

    public class MemEqu
    {
        public EquType type; //тип equ
        public string equ; //Equation
        public string els; //Equation детей
        public string top;// Equation макс. элемента
        public int absX; //абсолютная координата
        public int absY;
        public int height;
        public int width;
        public int mass;
        public int num;
        public int open;
        public int close;
        public int layer;
        public int rev; //наличие ! если равно 1
        public int sin; //наличие - (минус или дробь) после уравнения, если равно 1
        public int[] maxRows; //максимальное количество строк у каждого ребенка
        public int[] maxCols;

        public bool visible;
        public bool mono; //от 9 до A

        /// <summary>
        /// The maxRows and maxCols arrays are stored by reference, so later changes by the caller
        /// show here.
        /// </summary>
        public MemEqu(string equ, int absX, int absY, int height, int width,
            int num, string els, EquType type, string top, bool visible,
            int[] maxRows, int[] maxCols, int open, int close, int layer, bool mono, int sin, int rev)
        {
            this.equ = equ;
            this.absX = absX;
            this.absY = absY;
            this.height = height;
            this.width = width;
            this.num = num;
            this.els = els;
            this.type = type;
            this.top = top;
            this.visible = visible;
            this.maxRows = maxRows;
            this.maxCols = maxCols;
            this.open = open;
            this.close = close;
            this.layer = layer;
            this.mono = mono;
            this.sin = sin;
            this.rev = rev;
        }
    }

    public class Stack
    {
        public string equ;
        public int num;
        public EquType type;
        public int rev;

        public Stack(string equ, int num, EquType type, int rev)
        {
            this.equ = equ;
            this.num = num;
            this.type = type;
            this.rev = rev;
        }
    }

    public class Undos
    {
        public string equ;
        public int[] watch;

        /// <summary>
        /// The watch array is stored by reference, so changing it afterwards changes this undo
        /// entry too.
        /// </summary>
        public Undos(string equ, int[] watch)
        {
            this.equ = equ;
            this.watch = watch;
        }
    }

    public class FinImage
    {
        public string EQU;
        public TNumber num;

        /// <summary>
        /// Text set in EQU takes precedence; only when it is null is the number's string form used.
        /// </summary>
        public string equ
        {
            get
            {
                if (EQU != null)
                    return EQU;
                else
                    return num.ToString();
            }
            // Setting writes EQU alone, so any non-null value hides num from this property.
            set { EQU = value; }
        }

        public EquType type;
        public int rev;
        public bool scob;

        public FinImage(string EQU, TNumber num, EquType type, int rev, bool scob)
        {
            this.EQU = EQU;
            this.num = num;
            this.type = type;
            this.rev = rev;
            this.scob = scob;
        }

        /// <summary>
        /// Leaves num, type and rev at their defaults, so only EQU supplies the text.
        /// </summary>
        public FinImage(string EQU, bool scob)
        {
            this.EQU = EQU;
            this.scob = scob;
        }
    }

}

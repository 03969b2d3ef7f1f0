/*
 * Builds the per-type parts of a worksheet element and draws two kinds of bitmaps. The Elements
 * constructor creates the helper for its ElType and gives it its own copy of the colour array.
 * ErrorProvider.Painter sizes a framed light-yellow box to its message. TextControl.Draw first
 * measures every word to place it and size the bitmap, then paints the words, the selection and
 * the caret in a second pass.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Policy;

namespace BelreRex
{
    //элементы - создание частей по типу
    public partial class Elements
    {
        /// <summary>
        /// Only the helper matching et is created; the other helper fields stay null.
        /// </summary>
        public Elements(string equation, bool select, int fontSize, Color[] clr, ElType et, string link, bool bold)
        {
            this.equation = equation;
            this.select = select;
            this.et = et;
            this.link = link;
            this.bold = bold;
            //-1 - область не свёрнута
            aloc = new Point(-1, -1);
            if (et == ElType.Equ)
            {
                vis = new Visual();
                vis.FontHeight = fontSize;
                // The array is cloned, so later writes into the caller's colour array do not reach
                // this element.
                vis.clr = (Color[])clr.Clone();
                dec = new Decision();
            }
            else if (et == ElType.Txt)
            {
                txt = new TextControl();
                txt.FontHeight = fontSize;
                txt.clr = (Color[])clr.Clone();
                txt.link = link;
                txt.bold = bold;
            }
            else if (et == ElType.Are)
            {
                are = new AreaControl();
                are.FontHeight = fontSize;
                are.clr = (Color[])clr.Clone();
            }
            else if (et == ElType.Pic)
            {
                pic = new PictureControl();
                pic.FontHeight = fontSize;
                pic.clr = (Color[])clr.Clone();
            }
        }
    }

    //регистратор ошибок - вывод
    public partial class ErrorProvider
    {
        //вывод текста ошибки в рамке
        private void Painter()
        {
            // The 1×1 bitmap serves only to get a Graphics for measuring.
            g = Graphics.FromImage(new Bitmap(1, 1));
            SizeF size = g.MeasureString(error ?? String.Empty, font);
            // Width is at least 10 and height at least one font line, plus 2 pixels of padding on
            // each side. Text 57.3 pixels wide gives 58 + 4 = 62.
            width = Math.Max((int)Math.Ceiling(size.Width), 10) + 4;
            height = Math.Max((int)Math.Ceiling(size.Height), font.Height) + 4;
            bmp = new Bitmap(width, height);
            g = Graphics.FromImage(bmp);
            g.Clear(Color.LightYellow);
            g.DrawRectangle(pen, 0, 0, width - 1, height - 1);
            // A null message is drawn as empty text.
            g.DrawString(error ?? String.Empty, font, brush, 2, 2);
            Size = new Size(width, height);
            Image = bmp;
        }
    }

    //текстовый элемент - вывод
    public partial class TextControl
    {
        //вывод текста; раскладка слов та же, что в MousePlace
        public Bitmap Draw(string text)
        {
            // A non-empty link adds an underline and draws the text in blue.
            FontStyle style = bold ? FontStyle.Bold : FontStyle.Regular;
            if (!String.IsNullOrEmpty(link))
                style |= FontStyle.Underline;
            font = new Font("Courier New", FontHeight, style);
            pen = new Pen[1] { new Pen(clr[0]) };
            // Brush order: 0 for the text, 1 for the background (clr[2]), 2 for the selection fill
            // (clr[3]), 3 for selected text (clr[1]).
            brush = new Brush[4] {new SolidBrush(String.IsNullOrEmpty(link) ? clr[0] : Color.Blue),
                   new SolidBrush(clr[2]), new SolidBrush(clr[3]), new SolidBrush(clr[1])};
            bmp = new Bitmap(1, 1);
            g = Graphics.FromImage(bmp);
            int line_height = (int)g.MeasureString("Х", font).Height; // высота строки
            int space_width = (int)g.MeasureString(" ", font).Width; // ширина пробела
            // A \r padded with spaces becomes a word of its own. Split keeps empty tokens, so
            // repeated spaces still advance positions.
            string[] words = text.Replace("\r", " \r ").Split(' ');
            //позиции слов: x, y, ширина, начало в тексте
            int[] px = new int[words.Length], py = new int[words.Length],
                pw = new int[words.Length], pi = new int[words.Length];
            Point ps = new Point(0, 0);
            int i = 0, max_width = 0;
            for (int j = 0; j < words.Length; j++)
            {
                if (words[j] != "\r")
                {
                    px[j] = ps.X;
                    py[j] = ps.Y;
                    // pi is the word's start index in text; each word advances it by its length
                    // plus one separator. \r tokens add nothing, since the \r is that separator:
                    // in ab\rcd, ab starts at 0 and cd at 3.
                    pi[j] = i;
                    pw[j] = (int)g.MeasureString(words[j], font).Width;
                    ps.X += pw[j];
                    if (ps.X > max_width)
                        max_width = ps.X;
                    ps.X += space_width;
                    i += words[j].Length + 1;
                }
                else
                {
                    ps.X = 0;
                    ps.Y += line_height;
                }
            }
            // The bitmap is as wide as the longest line, but no narrower than one measured letter,
            // plus 2; it is as tall as every line plus 1.
            width = Math.Max(max_width, (int)g.MeasureString("Х", font).Width) + 2;
            height = ps.Y + line_height + 1;
            //выделение [s0, s1) - как удаляет InsertManager
            int s0 = -1, s1 = -1;
            // A selection is drawn only when both ends are set and differ.
            if (sel[0] != -1 && sel[1] != -1 && sel[0] != sel[1])
            {
                s0 = sel[0];
                s1 = sel[1];
            }
            bmp = new Bitmap(width, height);
            g = Graphics.FromImage(bmp);
            g.FillRectangle(brush[1], 0, 0, width, height);
            // tw below zero means no caret. Otherwise the first word whose range from pi to end
            // holds tw draws it.
            bool caret = tw < 0;
            for (int j = 0; j < words.Length; j++)
            {
                if (words[j] == "\r")
                    continue;
                string w = words[j];
                int end = pi[j] + w.Length;
                g.DrawString(w, font, brush[0], px[j], py[j]);
                //выделенная часть слова
                int a = Math.Max(s0, pi[j]) - pi[j], b = Math.Min(s1, end) - pi[j];
                if (a < b)
                {
                    int x0 = px[j] + (a > 0 ? (int)g.MeasureString(w.Substring(0, a), font).Width : 0);
                    int x1 = px[j] + (int)g.MeasureString(w.Substring(0, b), font).Width;
                    Rectangle r = new Rectangle(x0, py[j], x1 - x0, line_height);
                    g.FillRectangle(brush[2], r);
                    // The selected slice is filled, then the word is drawn again, clipped to that
                    // slice, in the selected-text colour.
                    g.SetClip(r);
                    g.DrawString(w, font, brush[3], px[j], py[j]);
                    g.ResetClip();
                }
                //выделенный пробел (или перевод строки) после слова
                if (s0 <= end && end < s1)
                    g.FillRectangle(brush[2], px[j] + pw[j], py[j], space_width, line_height);
                //курсор
                if (!caret && tw >= pi[j] && tw <= end)
                {
                    int k = tw - pi[j];
                    // The caret's x is clamped to width−1, so a caret at the end of the widest
                    // line stays inside the bitmap.
                    int x = Math.Min(px[j] + (k > 0 ? (int)g.MeasureString(w.Substring(0, k), font).Width : 0), width - 1);
                    g.DrawLine(pen[0], x, py[j], x, py[j] + line_height - 1);
                    caret = true;
                }
            }
            return bmp;
        }
    }
}

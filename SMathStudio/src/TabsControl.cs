/*
 * Builds a small floating palette of BmpButton children whose layout and labels come from a table
 * of BB records, chosen by the panel kind passed to the constructor. The constructor fills the
 * letter tables, stores the kind in tt and then sets Type. The Type setter builds the shared
 * function-name tables once, points the static type at one of them and runs the matching Init
 * method. Each Init method rebuilds its BB table and copies it onto the same BmpButton objects,
 * creating them and sizing the panel only on the first pass. The 12-pixel title strip above the
 * buttons is painted here and takes the clicks that switch between Latin and Greek letters or hide
 * the panel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using WindowsApplication114;

namespace SMathStudio
{
    /// <summary>
    /// A palette panel whose kind is fixed once by the constructor. Every later rebuild for an
    /// instance must produce a table with at least as many entries as the first one, because bt is
    /// sized only on the first pass and the copy loops index the table by bt.Length.
    /// </summary>
    public class TabsControl : Control
    {
        /// <summary>
        /// Function names in one spelling: 69 rows of three strings, indices 0 to 68, and 68 (if)
        /// is the highest index read here. Column 0 is the text put on buttons. Rows line up with
        /// TypeWORLD by index, so type[21, 0] gives "tg" here and "tan" there. The Type setter
        /// builds this lazily, and all panels share it.
        /// </summary>
        public static string[,] TypeEURO;
        /// <summary>
        /// The other spelling set, with the same row layout as TypeEURO. Some rows hold an empty
        /// name; row 25, for example, is empty here but "lg" in TypeEURO, and FunctionsInit tests
        /// for that.
        /// </summary>
        public static string[,] TypeWORLD;
        /// <summary>
        /// Points at TypeEURO or TypeWORLD. Because it is static, every TabsControl shares it:
        /// setting Type on one panel repoints it for all, but only that panel rebuilds, so the
        /// others pick up the new names at their next Init call.
        /// </summary>
        public static string[,] type;
        protected Graphics g;
        protected Font font;
        /// <summary>
        /// 7-point font for the caption that OnPaint draws in the title strip.
        /// </summary>
        protected Font titlefont;
        protected Brush brush;
        /// <summary>
        /// White brush for the caption text drawn on the ActiveCaption-coloured strip.
        /// </summary>
        protected Brush titlebrush;
        protected Pen titlepen;
        /// <summary>
        /// Black pen for the one-pixel outline around the whole panel.
        /// </summary>
        protected Pen pen;        
        /// <summary>
        /// Panel kind, set once in the constructor before Type is assigned, because the Type setter
        /// reads it to choose which Init method to run.
        /// </summary>
        public TabsType tt;
        /// <summary>
        /// Panel height taken right after the first layout, for example 88 for a Number panel,
        /// whose last row starts at y 72 and is 16 tall.
        /// </summary>
        public int hght;

        /// <summary>
        /// Resource set of Form1; every button image and title glyph is fetched from it by name. It
        /// must exist before the first Init call, so the constructor creates it before assigning
        /// Type.
        /// </summary>
        private ResourceManager resources;
        /// <summary>
        /// The live child buttons. Allocated once, with the length of the first table built, and
        /// reused by every rebuild after that; entries are relabelled and repositioned but never
        /// removed.
        /// </summary>
        private BmpButton[] bt = null;
        /// <summary>
        /// The table built most recently; the copy loop at the end of each Init method reads it.
        /// </summary>
        private BB[] bd;
        /// <summary>
        /// Per-kind tables of BB records. Each Init method replaces its own array on every call, so
        /// the current function names or letters are read again each time.
        /// </summary>
        private BB[] bdFunction;
        private BB[] bdMatrix;
        private BB[] bdSymbols;
        private BB[] bdNum;
        private BB[] bdSystems;
        private BB[] bdBoolean;
        /// <summary>
        /// Latin letters in keyboard-row order: lowercase in column 0, uppercase in column 1.
        /// </summary>
        private string[,] strEN;
        /// <summary>
        /// Greek letters in the same 26-row layout. Only 24 letters exist, so the last two rows are
        /// empty strings.
        /// </summary>
        private string[,] strGR;
        /// <summary>
        /// Letter table that SymbolsInit reads. It is set only for a Symbols panel and must be
        /// assigned before SymbolsInit runs.
        /// </summary>
        private string[,] str;
        /// <summary>
        /// True while a Symbols panel shows Greek letters. OnMouseDown toggles it from the
        /// title-strip glyph, and OnPaint uses it to choose that glyph's image.
        /// </summary>
        public bool rasklad = false;
        /// <summary>
        /// Chooses which of two glyphs OnPaint draws 24 pixels from the right edge. Nothing in this
        /// class changes it, so a caller that sets it needs a repaint before the glyph updates.
        /// </summary>
        public bool min = false;        
        /// <summary>
        /// Armed when a press starts on the close glyph. OnMouseUp hides the panel only while this
        /// is set, and clears it on every release.
        /// </summary>
        private bool IsReadyToClose = false;
               
        /// <summary>
        /// Write-only property that chooses how function names are spelled and rebuilds this
        /// panel's buttons with those names.
        /// </summary>
        public LangType Type
        {
            set
            {                
                // Both tables are static, so only the first panel whose Type is set builds them;
                // later panels reuse them unchanged.
                if (TypeEURO == null)
                {
                    // The Init methods address rows by fixed index, for example 31 for abs and 68
                    // for if, so rows must not be reordered or removed.
                    TypeEURO = new string[69, 3];

                    TypeEURO[0, 0] = "diff"; TypeEURO[0, 1] = ""; TypeEURO[0, 2] = "96";
                    TypeEURO[1, 0] = "graph"; TypeEURO[1, 1] = ""; TypeEURO[1, 2] = "97";
                    TypeEURO[2, 0] = "expand"; TypeEURO[2, 1] = ""; TypeEURO[2, 2] = "98";
                    TypeEURO[3, 0] = "ln"; TypeEURO[3, 1] = ""; TypeEURO[3, 2] = "99";
                    TypeEURO[4, 0] = "sh"; TypeEURO[4, 1] = "4"; TypeEURO[4, 2] = "100";
                    TypeEURO[5, 0] = "ch"; TypeEURO[5, 1] = "4"; TypeEURO[5, 2] = "101";
                    TypeEURO[6, 0] = "th"; TypeEURO[6, 1] = "4"; TypeEURO[6, 2] = "102";
                    TypeEURO[7, 0] = "cth"; TypeEURO[7, 1] = "4"; TypeEURO[7, 2] = "103";
                    TypeEURO[8, 0] = "sech"; TypeEURO[8, 1] = "4"; TypeEURO[8, 2] = "104";
                    TypeEURO[9, 0] = "cosech"; TypeEURO[9, 1] = "4"; TypeEURO[9, 2] = "105";
                    TypeEURO[10, 0] = "arsh"; TypeEURO[10, 1] = "4"; TypeEURO[10, 2] = "106";
                    TypeEURO[11, 0] = "arch"; TypeEURO[11, 1] = "4"; TypeEURO[11, 2] = "107";
                    TypeEURO[12, 0] = "arth"; TypeEURO[12, 1] = "4"; TypeEURO[12, 2] = "108";
                    TypeEURO[13, 0] = "arcth"; TypeEURO[13, 1] = "4"; TypeEURO[13, 2] = "109";
                    TypeEURO[14, 0] = "sign"; TypeEURO[14, 1] = ""; TypeEURO[14, 2] = "110";
                    TypeEURO[15, 0] = "arcsin"; TypeEURO[15, 1] = "3"; TypeEURO[15, 2] = "111";
                    TypeEURO[16, 0] = "arccos"; TypeEURO[16, 1] = "3"; TypeEURO[16, 2] = "112";
                    TypeEURO[17, 0] = "arctg"; TypeEURO[17, 1] = "3"; TypeEURO[17, 2] = "113";
                    TypeEURO[18, 0] = "arcctg"; TypeEURO[18, 1] = "3"; TypeEURO[18, 2] = "114";
                    TypeEURO[19, 0] = "sin"; TypeEURO[19, 1] = "3"; TypeEURO[19, 2] = "115";
                    TypeEURO[20, 0] = "cos"; TypeEURO[20, 1] = "3"; TypeEURO[20, 2] = "116";
                    TypeEURO[21, 0] = "tg"; TypeEURO[21, 1] = "3"; TypeEURO[21, 2] = "117";
                    TypeEURO[22, 0] = "ctg"; TypeEURO[22, 1] = "3"; TypeEURO[22, 2] = "118";
                    TypeEURO[23, 0] = "sec"; TypeEURO[23, 1] = "3"; TypeEURO[23, 2] = "119";
                    TypeEURO[24, 0] = "cosec"; TypeEURO[24, 1] = "3"; TypeEURO[24, 2] = "120";
                    TypeEURO[25, 0] = "lg"; TypeEURO[25, 1] = ""; TypeEURO[25, 2] = "121";
                    TypeEURO[26, 0] = "log"; TypeEURO[26, 1] = ""; TypeEURO[26, 2] = "122";
                    TypeEURO[27, 0] = "perc"; TypeEURO[27, 1] = ""; TypeEURO[27, 2] = "123";
                    TypeEURO[28, 0] = "sqr"; TypeEURO[28, 1] = ""; TypeEURO[28, 2] = "124";
                    TypeEURO[29, 0] = "sqrt"; TypeEURO[29, 1] = ""; TypeEURO[29, 2] = "125";
                    TypeEURO[30, 0] = "tr"; TypeEURO[30, 1] = "1"; TypeEURO[30, 2] = "126";
                    TypeEURO[31, 0] = "abs"; TypeEURO[31, 1] = ""; TypeEURO[31, 2] = "127";
                    TypeEURO[32, 0] = "det"; TypeEURO[32, 1] = "1"; TypeEURO[32, 2] = "128";
                    TypeEURO[33, 0] = "rank"; TypeEURO[33, 1] = "1"; TypeEURO[33, 2] = "129";
                    TypeEURO[34, 0] = "invert"; TypeEURO[34, 1] = "1"; TypeEURO[34, 2] = "130";
                    TypeEURO[35, 0] = "transpose"; TypeEURO[35, 1] = "1"; TypeEURO[35, 2] = "131";
                    TypeEURO[36, 0] = "arg"; TypeEURO[36, 1] = "2"; TypeEURO[36, 2] = "132";
                    TypeEURO[37, 0] = "vminor"; TypeEURO[37, 1] = "1"; TypeEURO[37, 2] = "133";
                    TypeEURO[38, 0] = "minor"; TypeEURO[38, 1] = "1"; TypeEURO[38, 2] = "134";
                    TypeEURO[39, 0] = "alg"; TypeEURO[39, 1] = "1"; TypeEURO[39, 2] = "135";
                    TypeEURO[40, 0] = "mat"; TypeEURO[40, 1] = "1"; TypeEURO[40, 2] = "136";
                    TypeEURO[41, 0] = "sys"; TypeEURO[41, 1] = ""; TypeEURO[41, 2] = "137";
                    TypeEURO[42, 0] = "arcsec"; TypeEURO[42, 1] = "3"; TypeEURO[42, 2] = "138";
                    TypeEURO[43, 0] = "arccosec"; TypeEURO[43, 1] = "3"; TypeEURO[43, 2] = "139";
                    TypeEURO[44, 0] = ""; TypeEURO[44, 1] = ""; TypeEURO[44, 2] = "140";
                    TypeEURO[45, 0] = "a2t"; TypeEURO[45, 1] = "2"; TypeEURO[45, 2] = "141";
                    TypeEURO[46, 0] = "row"; TypeEURO[46, 1] = "1"; TypeEURO[46, 2] = "142";
                    TypeEURO[47, 0] = "col"; TypeEURO[47, 1] = "1"; TypeEURO[47, 2] = "143";
                    TypeEURO[48, 0] = "el"; TypeEURO[48, 1] = "1"; TypeEURO[48, 2] = "144";
                    TypeEURO[49, 0] = "rows"; TypeEURO[49, 1] = "1"; TypeEURO[49, 2] = "145";
                    TypeEURO[50, 0] = "cols"; TypeEURO[50, 1] = "1"; TypeEURO[50, 2] = "146";
                    TypeEURO[51, 0] = "xy2pol"; TypeEURO[51, 1] = "2"; TypeEURO[51, 2] = "147";
                    TypeEURO[52, 0] = "pol2xy"; TypeEURO[52, 1] = "2"; TypeEURO[52, 2] = "148";
                    TypeEURO[53, 0] = "sum"; TypeEURO[53, 1] = ""; TypeEURO[53, 2] = "149";
                    TypeEURO[54, 0] = "product"; TypeEURO[54, 1] = ""; TypeEURO[54, 2] = "150";
                    TypeEURO[55, 0] = "Re"; TypeEURO[55, 1] = "2"; TypeEURO[55, 2] = "151";
                    TypeEURO[56, 0] = "Im"; TypeEURO[56, 1] = "2"; TypeEURO[56, 2] = "152";
                    TypeEURO[57, 0] = "polyroots"; TypeEURO[57, 1] = ""; TypeEURO[57, 2] = "153";
                    TypeEURO[58, 0] = "exp"; TypeEURO[58, 1] = ""; TypeEURO[58, 2] = "154";
                    TypeEURO[59, 0] = "max"; TypeEURO[59, 1] = "1"; TypeEURO[59, 2] = "155";
                    TypeEURO[60, 0] = "min"; TypeEURO[60, 1] = "1"; TypeEURO[60, 2] = "156";
                    TypeEURO[61, 0] = ""; TypeEURO[61, 1] = "1"; TypeEURO[61, 2] = "157";
                    TypeEURO[62, 0] = ""; TypeEURO[62, 1] = "1"; TypeEURO[62, 2] = "158";
                    TypeEURO[63, 0] = "trunc"; TypeEURO[63, 1] = ""; TypeEURO[63, 2] = "159";
                    TypeEURO[64, 0] = "round"; TypeEURO[64, 1] = ""; TypeEURO[64, 2] = "160";
                    TypeEURO[65, 0] = "mod"; TypeEURO[65, 1] = ""; TypeEURO[65, 2] = "188";
                    TypeEURO[66, 0] = "identity"; TypeEURO[66, 1] = "1"; TypeEURO[66, 2] = "189";
                    TypeEURO[67, 0] = "length"; TypeEURO[67, 1] = "1"; TypeEURO[67, 2] = "190";
                    TypeEURO[68, 0] = "if"; TypeEURO[68, 1] = ""; TypeEURO[68, 2] = "193";
                }
                // Same row order as TypeEURO, so index k names the same function in both tables; a
                // spelling with no entry for a row keeps an empty string in column 0.
                if (TypeWORLD == null)
                {
                    TypeWORLD = new string[69, 3];

                    TypeWORLD[0, 0] = "diff"; TypeWORLD[0, 1] = ""; TypeWORLD[0, 2] = "96";
                    TypeWORLD[1, 0] = "graph"; TypeWORLD[1, 1] = ""; TypeWORLD[1, 2] = "97";
                    TypeWORLD[2, 0] = "expand"; TypeWORLD[2, 1] = ""; TypeWORLD[2, 2] = "98";
                    TypeWORLD[3, 0] = "ln"; TypeWORLD[3, 1] = ""; TypeWORLD[3, 2] = "99";
                    TypeWORLD[4, 0] = "sinh"; TypeWORLD[4, 1] = "4"; TypeWORLD[4, 2] = "100";
                    TypeWORLD[5, 0] = "cosh"; TypeWORLD[5, 1] = "4"; TypeWORLD[5, 2] = "101";
                    TypeWORLD[6, 0] = "tanh"; TypeWORLD[6, 1] = "4"; TypeWORLD[6, 2] = "102";
                    TypeWORLD[7, 0] = "coth"; TypeWORLD[7, 1] = "4"; TypeWORLD[7, 2] = "103";
                    TypeWORLD[8, 0] = "sech"; TypeWORLD[8, 1] = "4"; TypeWORLD[8, 2] = "104";
                    TypeWORLD[9, 0] = "csch"; TypeWORLD[9, 1] = "4"; TypeWORLD[9, 2] = "105";
                    TypeWORLD[10, 0] = "asinh"; TypeWORLD[10, 1] = "4"; TypeWORLD[10, 2] = "106";
                    TypeWORLD[11, 0] = "acosh"; TypeWORLD[11, 1] = "4"; TypeWORLD[11, 2] = "107";
                    TypeWORLD[12, 0] = "atanh"; TypeWORLD[12, 1] = "4"; TypeWORLD[12, 2] = "108";
                    TypeWORLD[13, 0] = "acoth"; TypeWORLD[13, 1] = "4"; TypeWORLD[13, 2] = "109";
                    TypeWORLD[14, 0] = "sign"; TypeWORLD[14, 1] = ""; TypeWORLD[14, 2] = "110";
                    TypeWORLD[15, 0] = "asin"; TypeWORLD[15, 1] = "3"; TypeWORLD[15, 2] = "111";
                    TypeWORLD[16, 0] = "acos"; TypeWORLD[16, 1] = "3"; TypeWORLD[16, 2] = "112";
                    TypeWORLD[17, 0] = "atan"; TypeWORLD[17, 1] = "3"; TypeWORLD[17, 2] = "113";
                    TypeWORLD[18, 0] = "acot"; TypeWORLD[18, 1] = "3"; TypeWORLD[18, 2] = "114";
                    TypeWORLD[19, 0] = "sin"; TypeWORLD[19, 1] = "3"; TypeWORLD[19, 2] = "115";
                    TypeWORLD[20, 0] = "cos"; TypeWORLD[20, 1] = "3"; TypeWORLD[20, 2] = "116";
                    TypeWORLD[21, 0] = "tan"; TypeWORLD[21, 1] = "3"; TypeWORLD[21, 2] = "117";
                    TypeWORLD[22, 0] = "cot"; TypeWORLD[22, 1] = "3"; TypeWORLD[22, 2] = "118";
                    TypeWORLD[23, 0] = "sec"; TypeWORLD[23, 1] = "3"; TypeWORLD[23, 2] = "119";
                    TypeWORLD[24, 0] = "csc"; TypeWORLD[24, 1] = "3"; TypeWORLD[24, 2] = "120";
                    TypeWORLD[25, 0] = ""; TypeWORLD[25, 1] = ""; TypeWORLD[25, 2] = "121";
                    TypeWORLD[26, 0] = "log"; TypeWORLD[26, 1] = ""; TypeWORLD[26, 2] = "122";
                    TypeWORLD[27, 0] = "perc"; TypeWORLD[27, 1] = ""; TypeWORLD[27, 2] = "123";
                    TypeWORLD[28, 0] = "sqr"; TypeWORLD[28, 1] = ""; TypeWORLD[28, 2] = "124";
                    TypeWORLD[29, 0] = "sqrt"; TypeWORLD[29, 1] = ""; TypeWORLD[29, 2] = "125";
                    TypeWORLD[30, 0] = "tr"; TypeWORLD[30, 1] = "1"; TypeWORLD[30, 2] = "126";
                    TypeWORLD[31, 0] = "abs"; TypeWORLD[31, 1] = ""; TypeWORLD[31, 2] = "127";
                    TypeWORLD[32, 0] = "det"; TypeWORLD[32, 1] = "1"; TypeWORLD[32, 2] = "128";
                    TypeWORLD[33, 0] = "rank"; TypeWORLD[33, 1] = "1"; TypeWORLD[33, 2] = "129";
                    TypeWORLD[34, 0] = "invert"; TypeWORLD[34, 1] = "1"; TypeWORLD[34, 2] = "130";
                    TypeWORLD[35, 0] = "transpose"; TypeWORLD[35, 1] = "1"; TypeWORLD[35, 2] = "131";
                    TypeWORLD[36, 0] = "arg"; TypeWORLD[36, 1] = "2"; TypeWORLD[36, 2] = "132";
                    TypeWORLD[37, 0] = "vminor"; TypeWORLD[37, 1] = "1"; TypeWORLD[37, 2] = "133";
                    TypeWORLD[38, 0] = "minor"; TypeWORLD[38, 1] = "1"; TypeWORLD[38, 2] = "134";
                    TypeWORLD[39, 0] = "alg"; TypeWORLD[39, 1] = "1"; TypeWORLD[39, 2] = "135";
                    TypeWORLD[40, 0] = "mat"; TypeWORLD[40, 1] = "1"; TypeWORLD[40, 2] = "136";
                    TypeWORLD[41, 0] = "sys"; TypeWORLD[41, 1] = ""; TypeWORLD[41, 2] = "137";
                    TypeWORLD[42, 0] = "arcsec"; TypeWORLD[42, 1] = "3"; TypeWORLD[42, 2] = "138";
                    TypeWORLD[43, 0] = "arccosec"; TypeWORLD[43, 1] = "3"; TypeWORLD[43, 2] = "139";
                    TypeWORLD[44, 0] = ""; TypeWORLD[44, 1] = ""; TypeWORLD[44, 2] = "140";
                    TypeWORLD[45, 0] = "a2t"; TypeWORLD[45, 1] = "2"; TypeWORLD[45, 2] = "141";
                    TypeWORLD[46, 0] = "row"; TypeWORLD[46, 1] = "1"; TypeWORLD[46, 2] = "142";
                    TypeWORLD[47, 0] = "col"; TypeWORLD[47, 1] = "1"; TypeWORLD[47, 2] = "143";
                    TypeWORLD[48, 0] = "el"; TypeWORLD[48, 1] = "1"; TypeWORLD[48, 2] = "144";
                    TypeWORLD[49, 0] = "rows"; TypeWORLD[49, 1] = "1"; TypeWORLD[49, 2] = "145";
                    TypeWORLD[50, 0] = "cols"; TypeWORLD[50, 1] = "1"; TypeWORLD[50, 2] = "146";
                    TypeWORLD[51, 0] = "xy2pol"; TypeWORLD[51, 1] = "2"; TypeWORLD[51, 2] = "147";
                    TypeWORLD[52, 0] = "pol2xy"; TypeWORLD[52, 1] = "2"; TypeWORLD[52, 2] = "148";
                    TypeWORLD[53, 0] = "sum"; TypeWORLD[53, 1] = ""; TypeWORLD[53, 2] = "149";
                    TypeWORLD[54, 0] = "product"; TypeWORLD[54, 1] = ""; TypeWORLD[54, 2] = "150";
                    TypeWORLD[55, 0] = "Re"; TypeWORLD[55, 1] = "2"; TypeWORLD[55, 2] = "151";
                    TypeWORLD[56, 0] = "Im"; TypeWORLD[56, 1] = "2"; TypeWORLD[56, 2] = "152";
                    TypeWORLD[57, 0] = "polyroots"; TypeWORLD[57, 1] = ""; TypeWORLD[57, 2] = "153";
                    TypeWORLD[58, 0] = "exp"; TypeWORLD[58, 1] = ""; TypeWORLD[58, 2] = "154";
                    TypeWORLD[59, 0] = "max"; TypeWORLD[59, 1] = "1"; TypeWORLD[59, 2] = "155";
                    TypeWORLD[60, 0] = "min"; TypeWORLD[60, 1] = "1"; TypeWORLD[60, 2] = "156";
                    TypeWORLD[61, 0] = ""; TypeWORLD[61, 1] = "1"; TypeWORLD[61, 2] = "157";
                    TypeWORLD[62, 0] = ""; TypeWORLD[62, 1] = "1"; TypeWORLD[62, 2] = "158";
                    TypeWORLD[63, 0] = "trunc"; TypeWORLD[63, 1] = ""; TypeWORLD[63, 2] = "159";
                    TypeWORLD[64, 0] = "round"; TypeWORLD[64, 1] = ""; TypeWORLD[64, 2] = "160";
                    TypeWORLD[65, 0] = "mod"; TypeWORLD[65, 1] = ""; TypeWORLD[65, 2] = "188";
                    TypeWORLD[66, 0] = "identity"; TypeWORLD[66, 1] = "1"; TypeWORLD[66, 2] = "189";
                    TypeWORLD[67, 0] = "length"; TypeWORLD[67, 1] = "1"; TypeWORLD[67, 2] = "190";
                    TypeWORLD[68, 0] = "if"; TypeWORLD[68, 1] = ""; TypeWORLD[68, 2] = "193";
                }
                // Any other LangType value leaves type as it was.
                if (value == LangType.Euro) type = TypeEURO;
                else if (value == LangType.World) type = TypeWORLD;                
                // Rebuild with the selected names; a kind other than these six builds nothing.
                if (tt == TabsType.Number) NumInit();
                else if (tt == TabsType.Matrix) MatrixInit();
                else if (tt == TabsType.Symbols) SymbolsInit();
                else if (tt == TabsType.Functions) FunctionsInit();
                else if (tt == TabsType.Systems) SystemsInit();
                else if (tt == TabsType.Boolean) BooleanInit();                
                // Queue a repaint of the panel surface; the Init call already updated the buttons
                // in place.
                base.Invalidate();
            }
        }

        /// <summary>
        /// Builds the digit and operator grid: six columns at x 0 to 75 and five rows at y 12 to
        /// 72. Cells are spaced 15 pixels apart, and with 16 as the first two values their edges
        /// overlap by one pixel. The last cell ends at 75 + 16 = 91 and 72 + 16 = 88, which is the
        /// size set on the first pass.
        /// </summary>
        public void NumInit()
        {
            bdNum = new BB[30];

            // The first row starts at y 12, just below the 12-pixel title strip. No button covers
            // the strip, so clicks there reach this control instead of a child.
            bdNum[0] = new BB(16, 16, 10, 0, 12, "∞", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource61")),
                    null, null, null, null, true);
            bdNum[1] = new BB(16, 16, 10, 15, 12, "π", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource7")),
                    null, null, null, null, true);
            bdNum[2] = new BB(16, 16, 10, 30, 12, "i", "", "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            // The ± cell carries % as its second alternative, and each text has its own image in
            // the matching slot.
            bdNum[3] = new BB(16, 16, 10, 45, 12, "±", "%", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource8")),
                    (System.Drawing.Image)(resources.GetObject("resource40")),
                    null, null, null, true);
            bdNum[4] = new BB(16, 16, 10, 60, 12, "^", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource9")),
                    null, null, null, null, true);
            bdNum[5] = new BB(16, 16, 10, 75, 12, "BACK", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource10")),
                    null, null, null, null, true);
            // Digit cells have no image in the first slot; the second slot holds the superscript
            // form, here ^{7}, together with its image.
            bdNum[6] = new BB(16, 16, 10, 0, 27, "7", "^{7}", "", "", "", false, false, false, false, false,
                    null,
                    (System.Drawing.Image)(resources.GetObject("resource35")),
                    null, null, null, true);
            bdNum[7] = new BB(16, 16, 10, 15, 27, "8", "^{8}", "", "", "", false, false, false, false, false,
                    null,
                    (System.Drawing.Image)(resources.GetObject("resource36")),
                    null, null, null, true);
            bdNum[8] = new BB(16, 16, 10, 30, 27, "9", "^{9}", "", "", "", false, false, false, false, false,
                    null,
                    (System.Drawing.Image)(resources.GetObject("resource37")),
                    null, null, null, true);
            bdNum[9] = new BB(16, 16, 10, 45, 27, "+", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource11")),
                    null, null, null, null, true);
            bdNum[10] = new BB(16, 16, 10, 60, 27, "(", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource12")),
                    null, null, null, null, true);
            // Function-name labels come from the shared type table and have IsFunction set in the
            // first slot; index 31 is abs in both spellings.
            bdNum[11] = new BB(16, 16, 10, 75, 27, type[31, 0], "", "", "", "", true, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource13")),
                    null, null, null, null, true);
            bdNum[12] = new BB(16, 16, 10, 0, 42, "4", "^{4}", "", "", "", false, false, false, false, false,
                    null,
                    (System.Drawing.Image)(resources.GetObject("resource32")),
                    null, null, null, true);
            bdNum[13] = new BB(16, 16, 10, 15, 42, "5", "^{5}", "", "", "", false, false, false, false, false,
                    null,
                    (System.Drawing.Image)(resources.GetObject("resource33")),
                    null, null, null, true);
            bdNum[14] = new BB(16, 16, 10, 30, 42, "6", "^{6}", "", "", "", false, false, false, false, false,
                    null,
                    (System.Drawing.Image)(resources.GetObject("resource34")),
                    null, null, null, true);
            bdNum[15] = new BB(16, 16, 10, 45, 42, "-", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource14")), 
                    null, null, null, null, true);
            // Indices 28 and 29 give sqr and sqrt in either table.
            bdNum[16] = new BB(16, 16, 10, 60, 42, type[28, 0], "", "", "", "", true, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource15")), 
                    null, null, null, null, true);
            bdNum[17] = new BB(16, 16, 10, 75, 42, type[29, 0], "", "", "", "", true, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource16")), 
                    null, null, null, null, true);
            bdNum[18] = new BB(16, 16, 10, 0, 57, "1", "^{1}", "", "", "", false, false, false, false, false,
                    null,
                    (System.Drawing.Image)(resources.GetObject("resource29")),
                    null, null, null, true);
            bdNum[19] = new BB(16, 16, 10, 15, 57, "2", "^{2}", "", "", "", false, false, false, false, false,
                    null,
                    (System.Drawing.Image)(resources.GetObject("resource30")),
                    null, null, null, true);
            bdNum[20] = new BB(16, 16, 10, 30, 57, "3", "^{3}", "", "", "", false, false, false, false, false,
                    null,
                    (System.Drawing.Image)(resources.GetObject("resource31")),
                    null, null, null, true);
            // The * cell carries † as its alternative, with its own image.
            bdNum[21] = new BB(16, 16, 10, 45, 57, "*", "†", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource17")),
                    (System.Drawing.Image)(resources.GetObject("resource42")),
                    null, null, null, true);
            // The text is read from CanvasControl.fun when this table is built, so a later change there
            // appears only after the next rebuild.
            bdNum[22] = new BB(16, 16, 10, 60, 57, BelreRex.CanvasControl.fun.ToString(), "", "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            bdNum[23] = new BB(16, 16, 10, 75, 57, "—", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource52")),
                    null, null, null, null, true);
            // Same for CanvasControl.sep: its value is copied as text at build time.
            bdNum[24] = new BB(16, 16, 10, 0, 72, BelreRex.CanvasControl.sep.ToString(), "", "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            bdNum[25] = new BB(16, 16, 10, 15, 72, "0", "^{0}", "", "", "", false, false, false, false, false,
                    null,
                    (System.Drawing.Image)(resources.GetObject("resource28")),
                    null, null, null, true);
            bdNum[26] = new BB(16, 16, 10, 30, 72, "!", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource18")),
                    null, null, null, null, true);
            bdNum[27] = new BB(16, 16, 10, 45, 72, "/", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource19")),
                    null, null, null, null, true);
            bdNum[28] = new BB(16, 16, 10, 60, 72, ":", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource20")),
                    null, null, null, null, true);
            // Three alternatives on one button: =, =_ and =/, each paired with its own image.
            bdNum[29] = new BB(16, 16, 10, 75, 72, "=", "=_", "=/", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource21")),
                    (System.Drawing.Image)(resources.GetObject("resource72")),
                    (System.Drawing.Image)(resources.GetObject("resource73")),
                    null, null, true);
            // Make this table the current one before copying it onto the buttons.
            bd = bdNum;
            // First pass only: allocate one button per entry (30 here) and size the panel. Later
            // passes keep both the array and the size.
            if (bt == null || bt.Length < 1)
            {
                bt = new BmpButton[bd.GetLength(0)];
                base.Size = new System.Drawing.Size(91, 88);
            }
            // The loop counts over bt rather than bd, so bd must have at least bt.Length entries.
            // For one panel kind, both come from the same method.
            for (int n = 0; n < bt.Length; n++)
            {
                // Buttons are created once and then reused. Only the constructor values width, height and fontSize
                // are fixed at creation; everything assigned below is rewritten on every rebuild.
                if (bt[n] == null) bt[n] = new BmpButton(bd[n].width, bd[n].height, bd[n].fontSize);
                // Fresh arrays are assigned each time, and the five Text, IsFunction and Image
                // slots stay index-aligned with each other.
                bt[n].Text = new String[] { bd[n].textCentre, bd[n].textUp, bd[n].textDown, bd[n].textLeft, bd[n].textRight };
                bt[n].IsFunction = new bool[] { bd[n].isFunctionCentre, bd[n].isFunctionUp, bd[n].isFunctionDown, bd[n].isFunctionLeft, bd[n].isFunctionRight };
                bt[n].Image = new System.Drawing.Image[] { bd[n].imageCentre, bd[n].imageUp, bd[n].imageDown, bd[n].imageLeft, bd[n].imageRight };                
                bt[n].Enabled = bd[n].enabled;
                bt[n].Location = new System.Drawing.Point(bd[n].left, bd[n].top);
                // This check keeps a rebuild from adding the same button to Controls twice.
                if (!Controls.Contains(bt[n])) this.Controls.Add(bt[n]);
            }
        }
        /// <summary>
        /// Builds the letter grid from str: nine columns at x 0 to 120 and three rows, for a panel
        /// 120 + 16 = 136 wide and 42 + 16 = 58 tall. Entries 0 to 25 take lowercase from column 0
        /// and uppercase from column 1, so the row order of strEN and strGR decides where each
        /// letter lands. The 27th cell is a space key.
        /// </summary>
        public void SymbolsInit()
        {
            bdSymbols = new BB[27];

            // The row at y 12 takes str rows 0 to 8, which are q to o in Latin mode and α to ι in
            // Greek.
            bdSymbols[0] = new BB(16, 16, 10, 0, 12, str[0, 0], str[0, 1], "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            bdSymbols[1] = new BB(16, 16, 10, 15, 12, str[1, 0], str[1, 1], "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            bdSymbols[2] = new BB(16, 16, 10, 30, 12, str[2, 0], str[2, 1], "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            bdSymbols[3] = new BB(16, 16, 10, 45, 12, str[3, 0], str[3, 1], "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            bdSymbols[4] = new BB(16, 16, 10, 60, 12, str[4, 0], str[4, 1], "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            bdSymbols[5] = new BB(16, 16, 10, 75, 12, str[5, 0], str[5, 1], "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            bdSymbols[6] = new BB(16, 16, 10, 90, 12, str[6, 0], str[6, 1], "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            bdSymbols[7] = new BB(16, 16, 10, 105, 12, str[7, 0], str[7, 1], "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            bdSymbols[8] = new BB(16, 16, 10, 120, 12, str[8, 0], str[8, 1], "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            // The second row takes str rows 9 to 17: a to l in Latin mode, κ to σ in Greek.
            bdSymbols[9] = new BB(16, 16, 10, 0, 27, str[9, 0], str[9, 1], "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            bdSymbols[10] = new BB(16, 16, 10, 15, 27, str[10, 0], str[10, 1], "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            bdSymbols[11] = new BB(16, 16, 10, 30, 27, str[11, 0], str[11, 1], "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            bdSymbols[12] = new BB(16, 16, 10, 45, 27, str[12, 0], str[12, 1], "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            bdSymbols[13] = new BB(16, 16, 10, 60, 27, str[13, 0], str[13, 1], "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            bdSymbols[14] = new BB(16, 16, 10, 75, 27, str[14, 0], str[14, 1], "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            bdSymbols[15] = new BB(16, 16, 10, 90, 27, str[15, 0], str[15, 1], "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            bdSymbols[16] = new BB(16, 16, 10, 105, 27, str[16, 0], str[16, 1], "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            bdSymbols[17] = new BB(16, 16, 10, 120, 27, str[17, 0], str[17, 1], "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            // The third row takes str rows 18 to 25. In Greek mode, rows 24 and 25 are empty, so
            // the last two letter cells carry empty text.
            bdSymbols[18] = new BB(16, 16, 10, 0, 42, str[18, 0], str[18, 1], "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            bdSymbols[19] = new BB(16, 16, 10, 15, 42, str[19, 0], str[19, 1], "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            bdSymbols[20] = new BB(16, 16, 10, 30, 42, str[20, 0], str[20, 1], "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            bdSymbols[21] = new BB(16, 16, 10, 45, 42, str[21, 0], str[21, 1], "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            bdSymbols[22] = new BB(16, 16, 10, 60, 42, str[22, 0], str[22, 1], "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            bdSymbols[23] = new BB(16, 16, 10, 75, 42, str[23, 0], str[23, 1], "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            bdSymbols[24] = new BB(16, 16, 10, 90, 42, str[24, 0], str[24, 1], "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);
            bdSymbols[25] = new BB(16, 16, 10, 105, 42, str[25, 0], str[25, 1], "", "", "", false, false, false, false, false,
                    null, null, null, null, null, true);

            // Space key: a literal space as text, with its own image, in the last cell of the
            // third row.
            bdSymbols[26] = new BB(16, 16, 10, 120, 42, " ", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource53")),
                    null, null, null, null, true);

            // OnMouseDown calls this again after each toggle; the loop then only rewrites texts on
            // the existing 27 buttons, and the panel size stays 136 by 58.
            bd = bdSymbols;
            if (bt == null || bt.Length < 1)
            {
                bt = new BmpButton[bd.GetLength(0)];
                base.Size = new System.Drawing.Size(136, 58);
            }
            for (int n = 0; n < bt.Length; n++)
            {
                if (bt[n] == null) bt[n] = new BmpButton(bd[n].width, bd[n].height, bd[n].fontSize);
                bt[n].Text = new String[] { bd[n].textCentre, bd[n].textUp, bd[n].textDown, bd[n].textLeft, bd[n].textRight };
                bt[n].IsFunction = new bool[] { bd[n].isFunctionCentre, bd[n].isFunctionUp, bd[n].isFunctionDown, bd[n].isFunctionLeft, bd[n].isFunctionRight };
                bt[n].Image = new System.Drawing.Image[] { bd[n].imageCentre, bd[n].imageUp, bd[n].imageDown, bd[n].imageLeft, bd[n].imageRight };
                bt[n].Enabled = bd[n].enabled;
                bt[n].Location = new System.Drawing.Point(bd[n].left, bd[n].top);
                if (!Controls.Contains(bt[n])) this.Controls.Add(bt[n]);
            }
        }
        /// <summary>
        /// Builds a three-by-three grid of matrix operations at x 0 to 30 and y 12 to 42, for a
        /// panel 30 + 16 = 46 wide and 42 + 16 = 58 tall. Named operations come from type and have
        /// IsFunction set; the inverse and dagger cells carry literal text instead.
        /// </summary>
        public void MatrixInit()
        {
            bdMatrix = new BB[9];

            // Indices 40, 32 and 35 give mat, det and transpose in both spellings.
            bdMatrix[0] = new BB(16, 16, 10, 0, 12, type[40, 0], "", "", "", "", true, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource22")),
                    null, null, null, null, true);
            bdMatrix[1] = new BB(16, 16, 10, 15, 12, type[32, 0], "", "", "", "", true, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource23")),
                    null, null, null, null, true);
            bdMatrix[2] = new BB(16, 16, 10, 30, 12, type[35, 0], "", "", "", "", true, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource24")),
                    null, null, null, null, true);            
            bdMatrix[3] = new BB(16, 16, 10, 0, 27, type[39, 0], "", "", "", "", true, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource25")),
                    null, null, null, null, true);
            bdMatrix[4] = new BB(16, 16, 10, 15, 27, type[38, 0], "", "", "", "", true, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource26")),
                    null, null, null, null, true);
            // The inverse is inserted as the superscript text ^{-1}, not as a function name, and
            // passes 8 as fontSize where its neighbours pass 10.
            bdMatrix[5] = new BB(16, 16, 8, 30, 27, "^{-1}", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource60")),
                    null, null, null, null, true);
            // rank, from row 33, has no image in any slot and passes 7 as fontSize.
            bdMatrix[6] = new BB(16, 16, 7, 0, 42, type[33, 0], "", "", "", "", true, false, false, false, false,
                    null,
                    null, null, null, null, true);
            bdMatrix[7] = new BB(16, 16, 10, 15, 42, "†", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource42")),
                    null, null, null, null, true);
            // tr, from row 30, also has no image.
            bdMatrix[8] = new BB(16, 16, 10, 30, 42, type[30, 0], "", "", "", "", true, false, false, false, false,
                    null,
                    null, null, null, null, true);
            bd = bdMatrix;
            // First pass only: 9 buttons and a 46 by 58 panel.
            if (bt == null || bt.Length < 1)
            {
                bt = new BmpButton[bd.GetLength(0)];
                base.Size = new System.Drawing.Size(46, 58);
            }
            for (int n = 0; n < bt.Length; n++)
            {
                if (bt[n] == null) bt[n] = new BmpButton(bd[n].width, bd[n].height, bd[n].fontSize);
                bt[n].Text = new String[] { bd[n].textCentre, bd[n].textUp, bd[n].textDown, bd[n].textLeft, bd[n].textRight };
                bt[n].IsFunction = new bool[] { bd[n].isFunctionCentre, bd[n].isFunctionUp, bd[n].isFunctionDown, bd[n].isFunctionLeft, bd[n].isFunctionRight };
                bt[n].Image = new System.Drawing.Image[] { bd[n].imageCentre, bd[n].imageUp, bd[n].imageDown, bd[n].imageLeft, bd[n].imageRight };
                bt[n].Enabled = bd[n].enabled;
                bt[n].Location = new System.Drawing.Point(bd[n].left, bd[n].top);
                if (!Controls.Contains(bt[n])) this.Controls.Add(bt[n]);
            }
        }
        /// <summary>
        /// Builds the function grid: six columns at x 0 to 75 and three rows, for a 91 by 58 panel.
        /// Array order differs from screen order: entries 9 to 11 fill the second column, and
        /// entries 12 to 17 fill the last two. A cell's place is therefore set by its left and top,
        /// not by its index.
        /// </summary>
        public void FunctionsInit()
        {
            bdFunction = new BB[18];

            bdFunction[0] = new BB(16, 16, 7, 0, 12, type[26, 0], "", "", "", "", true, false, false, false, false,
                    null, null, null, null, null, true);
            // Trigonometric cells carry several spellings: the function, its inverse, the
            // hyperbolic form, an empty slot and the inverse hyperbolic form. IsFunction is false
            // only for the empty slot. With World names this cell holds sin, asin, sinh, "" and
            // asinh; with Euro names it holds sin, arcsin, sh, "" and arsh.
            bdFunction[1] = new BB(16, 16, 7, 30, 12, type[19, 0], type[15, 0], type[4, 0], "", type[10, 0], true, true, true, false, true,
                    null, null, null, null, null, true);
            bdFunction[2] = new BB(16, 16, 7, 45, 12, type[20, 0], type[16, 0], type[5, 0], "", type[11, 0], true, true, true, false, true,
                    null, null, null, null, null, true);
            bdFunction[3] = new BB(16, 16, 7, 0, 27, type[3, 0], "", "", "", "", true, false, false, false, false,
                    null, null, null, null, null, true);
            // Same pattern for rows 21, 17, 6 and 12: tg, arctg, th and arth with Euro names, or
            // tan, atan, tanh and atanh with World names.
            bdFunction[4] = new BB(16, 16, 7, 30, 27, type[21, 0], type[17, 0], type[6, 0], "", type[12, 0], true, true, true, false, true,
                    null, null, null, null, null, true);
            bdFunction[5] = new BB(16, 16, 7, 45, 27, type[22, 0], type[18, 0], type[7, 0], "", type[13, 0], true, true, true, false, true,
                    null, null, null, null, null, true);
            // Row 25 is lg with Euro names but empty with World names, so this flag is computed:
            // an empty name gives false, and "lg" gives true.
            bdFunction[6] = new BB(16, 16, 7, 0, 42, type[25, 0], "", "", "", "", type[25, 0] != "", false, false, false, false, 
                    null, null, null, null, null, true);
            // The sec and cosec cells hold only two spellings: the function in the first slot and
            // the hyperbolic form (rows 8 and 9) in the third, with flags set to match.
            bdFunction[7] = new BB(16, 16, 7, 30, 42, type[23, 0], "", type[8, 0], "", "", true, false, true, false, false, 
                    null, null, null, null, null, true);
            bdFunction[8] = new BB(16, 16, 6, 45, 42, type[24, 0], "", type[9, 0], "", "", true, false, true, false, false, 
                    null, null, null, null, null, true);
            // From here on, entries fill the column skipped above: sign, arg and sys stack at x
            // 15.
            bdFunction[9] = new BB(16, 16, 7, 15, 12, type[14, 0], "", "", "", "", true, false, false, false, false,
                    null, null, null, null, null, true);
            bdFunction[10] = new BB(16, 16, 7, 15, 27, type[36, 0], "", "", "", "", true, false, false, false, false,
                    null, null, null, null, null, true);
            bdFunction[11] = new BB(16, 16, 6, 15, 42, type[41, 0], "", "", "", "", true, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource38")),
                    null, null, null, null, true);



            // sum, diff and graph stack at x 60; product, perc and if stack at x 75. These six
            // cells come from rows 53, 0, 1, 54, 27 and 68.
            bdFunction[12] = new BB(16, 16, 7, 60, 12, type[53, 0], "", "", "", "", true, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource54")),
                    null, null, null, null, true);
            bdFunction[13] = new BB(16, 16, 7, 60, 27, type[0, 0], "", "", "", "", true, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource51")),
                    null, null, null, null, true);
            bdFunction[14] = new BB(16, 16, 7, 60, 42, type[1, 0], "", "", "", "", true, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource39")),
                    null, null, null, null, true);
            bdFunction[15] = new BB(16, 16, 7, 75, 12, type[54, 0], "", "", "", "", true, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource55")),
                    null, null, null, null, true);
            bdFunction[16] = new BB(16, 16, 7, 75, 27, type[27, 0], "", "", "", "", true, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource50")),
                    null, null, null, null, true);
            bdFunction[17] = new BB(16, 16, 10, 75, 42, type[68, 0], "", "", "", "", true, false, false, false, false,
                    null, null, null, null, null, true);
            bd = bdFunction;
            // First pass only: 18 buttons and a 91 by 58 panel.
            if (bt == null || bt.Length < 1)
            {
                bt = new BmpButton[bd.GetLength(0)];
                base.Size = new System.Drawing.Size(91, 58);
            }
            for (int n = 0; n < bt.Length; n++)
            {
                if (bt[n] == null) bt[n] = new BmpButton(bd[n].width, bd[n].height, bd[n].fontSize);
                bt[n].Text = new String[] { bd[n].textCentre, bd[n].textUp, bd[n].textDown, bd[n].textLeft, bd[n].textRight };
                bt[n].IsFunction = new bool[] { bd[n].isFunctionCentre, bd[n].isFunctionUp, bd[n].isFunctionDown, bd[n].isFunctionLeft, bd[n].isFunctionRight };
                bt[n].Image = new System.Drawing.Image[] { bd[n].imageCentre, bd[n].imageUp, bd[n].imageDown, bd[n].imageLeft, bd[n].imageRight };
                bt[n].Enabled = bd[n].enabled;
                bt[n].Location = new System.Drawing.Point(bd[n].left, bd[n].top);
                if (!Controls.Contains(bt[n])) this.Controls.Add(bt[n]);
            }
        }
        /// <summary>
        /// Builds the cursor and editing keys as text commands (LEFT, UP, RIGHT, BACK, DOWN and a
        /// carriage return), each paired with an image and none flagged as a function.
        /// </summary>
        public void SystemsInit()
        {
            bdSystems = new BB[6];

            bdSystems[0] = new BB(16, 16, 10, 0, 12, "LEFT", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource43")),
                    null, null, null, null, true);
            bdSystems[1] = new BB(16, 16, 10, 15, 12, "UP", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource44")),
                    null, null, null, null, true);
            bdSystems[2] = new BB(16, 16, 10, 30, 12, "RIGHT", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource45")),
                    null, null, null, null, true);
            bdSystems[3] = new BB(16, 31, 10, 0, 27, "BACK", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource46")),
                    null, null, null, null, true);
            bdSystems[4] = new BB(16, 16, 10, 15, 27, "DOWN", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource47")),
                    null, null, null, null, true);

            bdSystems[5] = new BB(31, 31, 8, 15, 27, "\r", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource48")),
                    null, null, null, null, true);

            bd = bdSystems;
            // First pass only: 6 buttons and a 46 by 58 panel.
            if (bt == null || bt.Length < 1)
            {
                bt = new BmpButton[bd.GetLength(0)];
                base.Size = new System.Drawing.Size(46, 58);
            }
            for (int n = 0; n < bt.Length; n++)
            {
                if (bt[n] == null) bt[n] = new BmpButton(bd[n].width, bd[n].height, bd[n].fontSize);
                bt[n].Text = new String[] { bd[n].textCentre, bd[n].textUp, bd[n].textDown, bd[n].textLeft, bd[n].textRight };
                bt[n].IsFunction = new bool[] { bd[n].isFunctionCentre, bd[n].isFunctionUp, bd[n].isFunctionDown, bd[n].isFunctionLeft, bd[n].isFunctionRight };
                bt[n].Image = new System.Drawing.Image[] { bd[n].imageCentre, bd[n].imageUp, bd[n].imageDown, bd[n].imageLeft, bd[n].imageRight };
                bt[n].Enabled = bd[n].enabled;
                bt[n].Location = new System.Drawing.Point(bd[n].left, bd[n].top);
                if (!Controls.Contains(bt[n])) this.Controls.Add(bt[n]);
            }
        }
        /// <summary>
        /// Builds the comparison and logic signs in two rows of five at x 0 to 60 and y 12 and 27,
        /// for a panel 60 + 16 = 76 wide and 27 + 16 = 43 tall. Every cell uses one literal text
        /// with one image and no function flag.
        /// </summary>
        public void BooleanInit()
        {
            bdBoolean = new BB[10];

            bdBoolean[0] = new BB(16, 16, 10, 0, 12, "≡", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource62")),
                    null, null, null, null, true);
            bdBoolean[1] = new BB(16, 16, 10, 15, 12, "<", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource63")),
                    null, null, null, null, true);
            bdBoolean[2] = new BB(16, 16, 10, 30, 12, ">", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource64")),
                    null, null, null, null, true);            
            bdBoolean[3] = new BB(16, 16, 10, 45, 12, "≤", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource65")), 
                    null, null, null, null, true);
            bdBoolean[4] = new BB(16, 16, 10, 60, 12, "≥", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource66")), 
                    null, null, null, null, true);
            bdBoolean[5] = new BB(16, 16, 10, 0, 27, "≠", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource67")),
                    null, null, null, null, true);
            bdBoolean[6] = new BB(16, 16, 10, 15, 27, "~", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource68")),
                    null, null, null, null, true);
            bdBoolean[7] = new BB(16, 16, 10, 30, 27, "&", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource69")),
                    null, null, null, null, true);
            bdBoolean[8] = new BB(16, 16, 10, 45, 27, "|", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource70")),
                    null, null, null, null, true);
            bdBoolean[9] = new BB(16, 16, 10, 60, 27, "¤", "", "", "", "", false, false, false, false, false,
                    (System.Drawing.Image)(resources.GetObject("resource71")),
                    null, null, null, null, true);

            bd = bdBoolean;
            // First pass only: 10 buttons and a 76 by 43 panel.
            if (bt == null || bt.Length < 1)
            {
                bt = new BmpButton[bd.GetLength(0)];
                base.Size = new System.Drawing.Size(76, 43);
            }
            for (int n = 0; n < bt.Length; n++)
            {
                if (bt[n] == null) bt[n] = new BmpButton(bd[n].width, bd[n].height, bd[n].fontSize);
                bt[n].Text = new String[] { bd[n].textCentre, bd[n].textUp, bd[n].textDown, bd[n].textLeft, bd[n].textRight };
                bt[n].IsFunction = new bool[] { bd[n].isFunctionCentre, bd[n].isFunctionUp, bd[n].isFunctionDown, bd[n].isFunctionLeft, bd[n].isFunctionRight };
                bt[n].Image = new System.Drawing.Image[] { bd[n].imageCentre, bd[n].imageUp, bd[n].imageDown, bd[n].imageLeft, bd[n].imageRight };
                bt[n].Enabled = bd[n].enabled;
                bt[n].Location = new System.Drawing.Point(bd[n].left, bd[n].top);
                if (!Controls.Contains(bt[n])) this.Controls.Add(bt[n]);
            }
        }

        /// <summary>
        /// Builds a panel of the given kind. The order matters: drawing objects and resources
        /// first, then the letter tables and str, then tt, and only then Type, whose setter reads
        /// tt, str and resources while building the buttons.
        /// </summary>
        public TabsControl(TabsType value)
        {
            font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            titlefont = new System.Drawing.Font("Microsoft Sans Serif", 7F);
            brush = new SolidBrush(Color.Black);
            titlebrush = new SolidBrush(Color.White);
            titlepen = new Pen(Color.SlateBlue);
            pen = new Pen(Color.Black);

            // All button images and title glyphs are fetched by name from the resources embedded
            // for Form1.
            resources = new System.Resources.ResourceManager(typeof(Form1));

            // Ordered as keyboard rows (q to o, a to l, then z to m followed by p) to fill
            // SymbolsInit's nine-per-row grid.
            strEN = new string[26, 2];
            strEN[0, 0] = "q"; strEN[0, 1] = "Q";
            strEN[1, 0] = "w"; strEN[1, 1] = "W";
            strEN[2, 0] = "e"; strEN[2, 1] = "E";
            strEN[3, 0] = "r"; strEN[3, 1] = "R";
            strEN[4, 0] = "t"; strEN[4, 1] = "T";
            strEN[5, 0] = "y"; strEN[5, 1] = "Y";
            strEN[6, 0] = "u"; strEN[6, 1] = "U";
            strEN[7, 0] = "i"; strEN[7, 1] = "I";
            strEN[8, 0] = "o"; strEN[8, 1] = "O";
            strEN[9, 0] = "a"; strEN[9, 1] = "A";
            strEN[10, 0] = "s"; strEN[10, 1] = "S";
            strEN[11, 0] = "d"; strEN[11, 1] = "D";
            strEN[12, 0] = "f"; strEN[12, 1] = "F";
            strEN[13, 0] = "g"; strEN[13, 1] = "G";
            strEN[14, 0] = "h"; strEN[14, 1] = "H";
            strEN[15, 0] = "j"; strEN[15, 1] = "J";
            strEN[16, 0] = "k"; strEN[16, 1] = "K";
            strEN[17, 0] = "l"; strEN[17, 1] = "L";
            strEN[18, 0] = "z"; strEN[18, 1] = "Z";
            strEN[19, 0] = "x"; strEN[19, 1] = "X";
            strEN[20, 0] = "c"; strEN[20, 1] = "C";
            strEN[21, 0] = "v"; strEN[21, 1] = "V";
            strEN[22, 0] = "b"; strEN[22, 1] = "B";
            strEN[23, 0] = "n"; strEN[23, 1] = "N";
            strEN[24, 0] = "m"; strEN[24, 1] = "M";
            strEN[25, 0] = "p"; strEN[25, 1] = "P";

            // Same shape as strEN, so SymbolsInit can index either table with the same row
            // numbers.
            strGR = new string[26, 2];

            strGR[0, 0] = "α"; strGR[0, 1] = "Α";
            strGR[1, 0] = "β"; strGR[1, 1] = "Β";
            strGR[2, 0] = "γ"; strGR[2, 1] = "Γ";
            strGR[3, 0] = "δ"; strGR[3, 1] = "Δ";
            strGR[4, 0] = "ε"; strGR[4, 1] = "Ε";
            strGR[5, 0] = "ζ"; strGR[5, 1] = "Ζ";
            strGR[6, 0] = "η"; strGR[6, 1] = "Η";
            strGR[7, 0] = "θ"; strGR[7, 1] = "Θ";
            strGR[8, 0] = "ι"; strGR[8, 1] = "Ι";
            strGR[9, 0] = "κ"; strGR[9, 1] = "Κ";
            strGR[10, 0] = "λ"; strGR[10, 1] = "Λ";
            strGR[11, 0] = "μ"; strGR[11, 1] = "Μ";
            strGR[12, 0] = "ν"; strGR[12, 1] = "Ν";
            strGR[13, 0] = "ξ"; strGR[13, 1] = "Ξ";
            strGR[14, 0] = "ο"; strGR[14, 1] = "Ο";
            strGR[15, 0] = "π"; strGR[15, 1] = "Π";
            strGR[16, 0] = "ρ"; strGR[16, 1] = "Ρ";
            strGR[17, 0] = "σ"; strGR[17, 1] = "Σ";
            strGR[18, 0] = "τ"; strGR[18, 1] = "Τ";
            strGR[19, 0] = "υ"; strGR[19, 1] = "Υ";
            strGR[20, 0] = "φ"; strGR[20, 1] = "Φ";
            strGR[21, 0] = "χ"; strGR[21, 1] = "Χ";
            strGR[22, 0] = "ψ"; strGR[22, 1] = "Ψ";
            strGR[23, 0] = "ω"; strGR[23, 1] = "Ω";
            strGR[24, 0] = ""; strGR[24, 1] = "";
            strGR[25, 0] = ""; strGR[25, 1] = "";

            // rasklad still holds its false initializer here, so a new Symbols panel always starts
            // with Latin letters. Other kinds leave str null, and only SymbolsInit reads it.
            if (value == TabsType.Symbols)
                if (rasklad)
                    str = strGR;
                else
                    str = strEN;
            
            // Set before Type, because the setter chooses the Init method from tt.
            tt = value;
            // Builds the shared tables on first use, selects Euro names and builds this panel's
            // buttons for the first time.
            Type = LangType.Euro;
            // Runs the same Init method again. bt already exists, so the panel keeps its size, and
            // the buttons are only refilled, not added twice.
            if (tt == TabsType.Number) NumInit();
            else if (tt == TabsType.Matrix) MatrixInit();
            else if (tt == TabsType.Symbols) SymbolsInit();
            else if (tt == TabsType.Functions) FunctionsInit();
            else if (tt == TabsType.Systems) SystemsInit();
            else if (tt == TabsType.Boolean) BooleanInit();
            // Read after the first Init pass, so it holds the height that pass set.
            hght = this.Size.Height;
        }

        /// <summary>
        /// Paints the title strip and outline on the control's own surface; the buttons are child
        /// controls and paint themselves. Glyphs sit at fixed offsets from the right edge, and the
        /// mouse handlers test against the same offsets: close at Width - 12, the min glyph at
        /// Width - 24 and, on Symbols panels, the letter-set glyph at Width - 38.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {           
            string c="";
            // The caption comes from LangSelection.LanguageCanvas at a fixed index per kind; for any other kind it
            // stays empty.
            if (tt == TabsType.Number) c = ioman.LangSelection.LanguageCanvas[22];
            else if (tt == TabsType.Matrix) c = ioman.LangSelection.LanguageCanvas[24];
            else if (tt == TabsType.Symbols) c = ioman.LangSelection.LanguageCanvas[23];
            else if (tt == TabsType.Functions) c = ioman.LangSelection.LanguageCanvas[25];
            else if (tt == TabsType.Systems) c = ioman.LangSelection.LanguageCanvas[26];
            else if (tt == TabsType.Boolean) c = ioman.LangSelection.LanguageCanvas[192];
            // The strip is 12 pixels tall, matching the y offset of the first button row and the Y
            // range the mouse handlers test.
            e.Graphics.FillRectangle(SystemBrushes.ActiveCaption, 0, 0, base.Width, 12);
            // Width - 1 and Height - 1 keep the outline's right and bottom edges inside the
            // control, because DrawRectangle draws one pixel wider and taller than the size it is
            // given.
            e.Graphics.DrawRectangle(pen, 0, 0, base.Width-1, base.Height-1);
            e.Graphics.DrawString(c, titlefont, titlebrush, 2f, 1f);
            using (System.Drawing.Image glyph = (System.Drawing.Image)resources.GetObject("resource49")) e.Graphics.DrawImage(glyph, base.Width - 12, 1);
            // min selects between the two glyphs in the same spot.
            if (min)
                using (System.Drawing.Image glyph = (System.Drawing.Image)resources.GetObject("resource59")) e.Graphics.DrawImage(glyph, base.Width - 24, 1);
            else using (System.Drawing.Image glyph = (System.Drawing.Image)resources.GetObject("resource58")) e.Graphics.DrawImage(glyph, base.Width - 24, 1);
            // The letter-set glyph reflects the current value of rasklad, which is why OnMouseDown
            // invalidates after toggling.
            if (tt == TabsType.Symbols)
                if (rasklad)
                    using (System.Drawing.Image glyph = (System.Drawing.Image)resources.GetObject("resource57")) e.Graphics.DrawImage(glyph, base.Width - 38, 1);
                else
                    using (System.Drawing.Image glyph = (System.Drawing.Image)resources.GetObject("resource56")) e.Graphics.DrawImage(glyph, base.Width - 38, 1);
                        
            // The base call raises the Paint event for any other handlers.
            base.OnPaint(e);
        }

        /// <summary>
        /// Handles presses on the panel surface. A press that lands on a child button goes to that
        /// button, so the title-strip zones tested here lie above y 12, where no button sits.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Letter-set zone: 0 < Y < 12 and Width - 38 < X < Width - 25. On a 136-wide Symbols
            // panel, that is X from 99 to 110, directly under the glyph painted at Width - 38.
            if ((tt == TabsType.Symbols) &&
                e.Y > 0 && e.Y < 12 && e.X > base.Width-38 && e.X < base.Width-25)
            {
                // Flip the letter set, point str at the matching table and refill the 27 buttons.
                // Invalidate then repaints the strip so the glyph matches.
                rasklad = !rasklad;
                if (rasklad) str = strGR; else str = strEN;
                SymbolsInit();
                base.Invalidate();
            }
            else
             if (e.Y > 0 && e.Y < 12 && e.X > base.Width - 12 && e.X < base.Width)
                IsReadyToClose = true;
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Completes the two-step close begun in OnMouseDown.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Hides the panel only when both the press and the release fall in the close zone.
            // Dragging off the glyph before release cancels the close, and a press elsewhere
            // released on the glyph does nothing. Hide keeps the panel and its buttons, so it can
            // be shown again.
            if (e.Y > 0 && e.Y < 12 && e.X > base.Width - 12 && e.X < base.Width && IsReadyToClose)
                base.Hide();
            // Cleared on every release, so each close needs a fresh press on the glyph.
            IsReadyToClose = false;
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Plain record describing one button; the Init loops copy it onto a BmpButton field by
        /// field. width, height and fontSize go to its constructor, left and top to Location, the five
        /// text fields to Text, the five isFunction fields to IsFunction and the five image fields to
        /// Image, in the key's slot order (centre, up, down, left, right), and enabled to Enabled.
        /// </summary>
        public class BB
        {
            public int width,height,fontSize,left,top;
            public string textCentre,textUp,textDown,textLeft,textRight;
            public bool isFunctionCentre,isFunctionUp,isFunctionDown,isFunctionLeft,isFunctionRight,enabled;
            public System.Drawing.Image imageCentre,imageUp,imageDown,imageLeft,imageRight;
            /// <summary>
            /// Takes the values in field order. The five strings, the five flags and the five
            /// images are index-aligned slots of the same button, so slot k of each belongs
            /// together.
            /// </summary>
            public BB(int width, int height, int fontSize, int left, int top, string textCentre, string textUp, string textDown, string textLeft, string textRight, bool isFunctionCentre, bool isFunctionUp, bool isFunctionDown, bool isFunctionLeft, bool isFunctionRight,
                System.Drawing.Image imageCentre, System.Drawing.Image imageUp, System.Drawing.Image imageDown, System.Drawing.Image imageLeft, System.Drawing.Image imageRight, bool enabled)
            {
                this.width = width; this.height = height; this.fontSize = fontSize; this.left = left; this.top = top; this.textCentre = textCentre;
                this.textUp = textUp; this.textDown = textDown; this.textLeft = textLeft; this.textRight = textRight; this.isFunctionCentre = isFunctionCentre; this.isFunctionUp = isFunctionUp;
                this.isFunctionDown = isFunctionDown; this.isFunctionLeft = isFunctionLeft; this.isFunctionRight = isFunctionRight; this.imageCentre = imageCentre; this.imageUp = imageUp; this.imageDown = imageDown;
                this.imageLeft = imageLeft; this.imageRight = imageRight; this.enabled = enabled;
            }            
        }
    }
}

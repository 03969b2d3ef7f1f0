using System;
using System.Drawing;
using System.IO;
using System.Text;

namespace ioman
{
    /// <summary>
    /// Function names, messages and settings shared by the engine and the worksheet (static only).
    /// </summary>
    public class LangSelection
    {
        // Function names by index, Euro spelling. Rows 0-68 follow the palette table (column 0);
        // 69-75 are read only by the engine.
        static readonly string[] Euro = {
            "diff", "graph", "expand", "ln", "sh", "ch", "th", "cth", "sech", "cosech",                 // 0-9
            "arsh", "arch", "arth", "arcth", "sign", "arcsin", "arccos", "arctg", "arcctg", "sin",      // 10-19
            "cos", "tg", "ctg", "sec", "cosec", "lg", "log", "perc", "sqr", "sqrt",                     // 20-29
            "tr", "abs", "det", "rank", "invert", "transpose", "arg", "vminor", "minor", "alg",         // 30-39
            "mat", "sys", "arcsec", "arccosec", "int", "a2t", "row", "col", "el", "rows",               // 40-49
            "cols", "xy2pol", "pol2xy", "sum", "product", "Re", "Im", "polyroots", "exp", "max",        // 50-59
            "min", "", "", "trunc", "round", "mod", "identity", "length", "if",                         // 60-68
            "rand", "solve", "for", "", "while", "line", "full"                                         // 69-75
        };

        // The same rows, World spelling.
        static readonly string[] World = {
            "diff", "graph", "expand", "ln", "sinh", "cosh", "tanh", "coth", "sech", "csch",            // 0-9
            "asinh", "acosh", "atanh", "acoth", "sign", "asin", "acos", "atan", "acot", "sin",          // 10-19
            "cos", "tan", "cot", "sec", "csc", "", "log", "perc", "sqr", "sqrt",                        // 20-29
            "tr", "abs", "det", "rank", "invert", "transpose", "arg", "vminor", "minor", "alg",         // 30-39
            "mat", "sys", "arcsec", "arccosec", "int", "a2t", "row", "col", "el", "rows",               // 40-49
            "cols", "xy2pol", "pol2xy", "sum", "product", "Re", "Im", "polyroots", "exp", "max",        // 50-59
            "min", "", "", "trunc", "round", "mod", "identity", "length", "if",                         // 60-68
            "rand", "solve", "for", "", "while", "line", "full"                                         // 69-75
        };

        public static string[] Functions = Euro;

        // Messages; index -> text, filled from lang\Text_XX.txt. Unused slots stay "".
        public static string[] LanguageCanvas = Blank(193);

        // Program folder, ending in a directory separator.
        public static string path = WithSeparator(AppDomain.CurrentDomain.BaseDirectory);

        // Handed over by the main window.
        public static string FTitle;
        public static string FVersion = "";

        // text, highlight text, window, highlight
        public static Color[] clr = {
            SystemColors.WindowText, SystemColors.HighlightText, SystemColors.Window, SystemColors.Highlight
        };

        // Settings
        public static int num_ISO = 4;          // digits shown, 0-13
        public static int autorecalc_ISO = 1;   // 1 = recalculate after edits
        public static int fontsize_ISO = 10;
        public static AnswerType ansType_ISO = AnswerType.Standart;
        public static FractionType fraction_ISO = FractionType.None;
        public static SysSettings sysset_ISO = SysSettings.UnRepeatable;
        public static CornerType corner_ISO = CornerType.Rad;
        public static int integral_ISO = 500;   // Simpson sub-intervals
        public static int rootA_ISO = -10, rootB_ISO = 10;  // solve search interval

        /// <summary>"e" selects the Euro spelling, "w" the World one; anything else changes nothing.</summary>
        public static void FunctionsChooser(string type)
        {
            if (type == "e") Functions = Euro;
            else if (type == "w") Functions = World;
        }

        /// <summary>Loads lang\Text_XX.txt for the language code lang (e.g. "ru").</summary>
        public static void LoadLanguage(string lang)
        {
            ReadLanguageFile(path + "lang\\Text_" + lang.ToUpper() + ".txt");
        }

        /// <summary>
        /// Reads one language file (UTF-8, one entry a line: index, TAB, text; "\n" in the text
        /// becomes a line break). Other lines are skipped; a missing file is skipped silently.
        /// </summary>
        public static void ReadLanguageFile(string file)
        {
            file = file.Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(file)) return;
            foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
            {
                int tab = line.IndexOf('\t');
                int index;
                if (tab < 1 || !int.TryParse(line.Substring(0, tab), out index) || index < 0) continue;
                if (index >= LanguageCanvas.Length)
                {
                    string[] more = Blank(index + 1);
                    LanguageCanvas.CopyTo(more, 0);
                    LanguageCanvas = more;
                }
                LanguageCanvas[index] = line.Substring(tab + 1).Replace("\\n", "\n");
            }
        }

        static string[] Blank(int length)
        {
            string[] s = new string[length];
            for (int i = 0; i < length; i++) s[i] = "";
            return s;
        }

        static string WithSeparator(string dir)
        {
            if (dir.EndsWith(Path.DirectorySeparatorChar.ToString()) || dir.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                return dir;
            return dir + Path.DirectorySeparatorChar;
        }
    }
}

/*
 * Defines two numeric value types and a small record for the expression engine. TSystem is a list
 * of alternative values kept as TMatrix entries. Its binary operators combine every pair of
 * entries, its unary functions map each entry, and each result comes back wrapped in a TNumber.
 * TInfinity is a fraction held as num/den that can instead be +∞ or −∞. Its arithmetic, comparison
 * and power operators go through case tables, finite fraction work is handed to TDrob or TNumber,
 * and unsupported combinations throw a localized message from ioman.LangSelection.LanguageCanvas.
 * Parametr pairs an expression string with its rendered answer, a kind tag and variable names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace BelreRex
{
    /// <summary>
    /// Система матриц/чисел
    /// </summary>
    public class TSystem
    {
        public TMatrix[] matrix;

        /// <summary>
        /// Инициализация
        /// </summary>
        /// <param name="matrix">Матрицы</param>
        public TSystem(TMatrix[] matrix)
        {
            // The array reference is stored as passed, so writes made later through the caller's
            // array show up in this system.
            this.matrix = matrix;
        }
        /// <summary>
        /// Each single-value constructor builds a one-element system, with the array initializer
        /// converting the value to TMatrix implicitly.
        /// </summary>
        public TSystem(double value) : this(new TMatrix[] { value }) { }
        public TSystem(TDouble value) : this(new TMatrix[] { value }) { }
        public TSystem(TDrob value) : this(new TMatrix[] { value }) { }
        public TSystem(TInfinity value) : this(new TMatrix[] { value }) { }
        public TSystem(TComplex value) : this(new TMatrix[] { value }) { }
        public TSystem(TMatrix value) : this(new TMatrix[] { value }) { }
        /// <summary>
        /// The new system shares the very same matrix array as value, so writing to an entry of one
        /// changes the other.
        /// </summary>
        public TSystem(TSystem value) : this(value.matrix) { }
        public TSystem(TNumber value) : this(new TMatrix[] { value }) { }

        /// <summary>
        /// Неявные преобразования в класс
        /// </summary>
        static public implicit operator TSystem(double value) { return new TSystem(value); }
        static public implicit operator TSystem(TDouble value) { return new TSystem(value); }
        static public implicit operator TSystem(TDrob value) { return new TSystem(value); }
        static public implicit operator TSystem(TInfinity value) { return new TSystem(value); }
        static public implicit operator TSystem(TComplex value) { return new TSystem(value); }
        static public implicit operator TSystem(TMatrix value) { return new TSystem(value); }
        /// <summary>
        /// Dispatches on the TNumber type tag. A TSystem payload is returned as is, and any other
        /// tag, TInfinity included, throws the LanguageCanvas[6] message.
        /// </summary>
        static public implicit operator TSystem(TNumber value)
        {
            switch (value.type)
            {
                case EquVar.TDouble: return (TSystem)(TDouble)value.obj;
                case EquVar.TDrob: return (TSystem)(TDrob)value.obj;
                case EquVar.TComplex: return (TSystem)(TComplex)value.obj;
                case EquVar.TMatrix: return (TSystem)(TMatrix)value.obj;
                case EquVar.TSystem: return (TSystem)value.obj;
                default: throw new Exception(ioman.LangSelection.LanguageCanvas[6]);
            }
        }

        /// <summary>
        /// Операции суммирования/вычитания/произведения/деления
        /// </summary>
        /// <param name="c1">Первый операнд</param>
        /// <param name="c2">Второй операнд</param>
        /// <returns>Сумма/разность/произведение/частное</returns>
        static public TNumber operator +(TSystem c1, TSystem c2)
        {
            // The result holds one entry per pair. The outer loop runs over c2 and the inner over
            // c1, so c1={a,b} and c2={x,y} give {a+x, b+x, a+y, b+y}. If either side is empty, the
            // result is empty.
            TSystem add = new TSystem(new TMatrix[c1.matrix.Length * c2.matrix.Length]);
            int count = 0;

            for (int j = 0; j < c2.matrix.Length; j++)
            {
                for (int i = 0; i < c1.matrix.Length; i++)
                    add.matrix[count++] = (TMatrix)((TNumber)c1.matrix[i] + (TNumber)c2.matrix[j]);
            }

            return new TNumber(add);
        }
        /// <summary>
        /// Same pairing and ordering as addition, with each entry of c1 minus each entry of c2.
        /// </summary>
        static public TNumber operator -(TSystem c1, TSystem c2)
        {
            TSystem sub = new TSystem(new TMatrix[c1.matrix.Length * c2.matrix.Length]);
            int count = 0;

            for (int j = 0; j < c2.matrix.Length; j++)
            {
                for (int i = 0; i < c1.matrix.Length; i++)
                    sub.matrix[count++] = (TMatrix)((TNumber)c1.matrix[i] - (TNumber)c2.matrix[j]);
            }

            return new TNumber(sub);
        }
        /// <summary>
        /// Same pairing and ordering as addition, so {2,3} * {10} gives {20,30}.
        /// </summary>
        static public TNumber operator *(TSystem c1, TSystem c2)
        {
            TSystem mul = new TSystem(new TMatrix[c1.matrix.Length * c2.matrix.Length]);
            int count = 0;

            for (int j = 0; j < c2.matrix.Length; j++)
            {
                for (int i = 0; i < c1.matrix.Length; i++)
                    mul.matrix[count++] = (TMatrix)((TNumber)c1.matrix[i] * (TNumber)c2.matrix[j]);
            }

            return new TNumber(mul);
        }
        /// <summary>
        /// Same pairing and ordering as addition; how division by a zero entry is handled is left
        /// to the TNumber operator.
        /// </summary>
        static public TNumber operator /(TSystem c1, TSystem c2)
        {
            TSystem div = new TSystem(new TMatrix[c1.matrix.Length * c2.matrix.Length]);
            int count = 0;

            for (int j = 0; j < c2.matrix.Length; j++)
            {
                for (int i = 0; i < c1.matrix.Length; i++)
                    div.matrix[count++] = (TMatrix)((TNumber)c1.matrix[i] / (TNumber)c2.matrix[j]);
            }

            return new TNumber(div);
        }

        /// <summary>
        /// Операции сравнения
        /// </summary>
        /// <param name="c1">Первый аргумент</param>
        /// <param name="c2">Второй аргумент</param>
        /// <returns>Результат сравнения</returns>
        static public bool operator ==(TSystem c1, TSystem c2)
        {
            // Equality is positional, so the same values in a different order, or in different
            // counts, compare unequal.
            if (c1.matrix.Length != c2.matrix.Length) return false;

            for (int i = 0; i < c1.matrix.Length; i++)
                if (c1.matrix[i] != c2.matrix[i]) return false;

            return true;
        }
        /// <summary>
        /// Defined as the negation of ==, so the two operators always agree.
        /// </summary>
        static public bool operator !=(TSystem c1, TSystem c2) { return !(c1 == c2); }

        /// <summary>
        /// Возведение в степень
        /// </summary>
        /// <param name="value">Степень</param>
        /// <returns>Результат возведения в степень</returns>
        public TNumber Power(TSystem value)
        {
            // Every base is raised to every exponent, with exponents in the outer loop. A single
            // power that itself yields a system, such as several roots, is flattened into the
            // stack, so the result length can exceed the product of the two lengths.
            System.Collections.Stack st = new System.Collections.Stack();
            int i, j;
            TNumber a, b, c;
            TSystem t;
            int k;

            for (i = 0; i < value.matrix.Length; i++)
                for (j = 0; j < matrix.Length; j++)
                {
                    a = (TNumber)matrix[j];
                    b = (TNumber)value.matrix[i];
                    c = a.Power(b);

                    // Nested systems are unpacked entry by entry so the result never contains a
                    // system inside a system.
                    if (c.type == EquVar.TSystem)
                    {
                        t = (TSystem)c;
                        for (k = 0; k < t.matrix.Length; k++)
                            st.Push((TNumber)t.matrix[k]);
                    }
                    else st.Push(c);
                }

            // The stack is popped from the top into the last slot downward, which restores push
            // order. For bases {2,3} and exponent {2}, it pushes 4 then 9, places 9 at index 1 and
            // 4 at index 0.
            TSystem res = new TSystem(new TMatrix[st.Count]);
            for (int q = st.Count - 1; q >= 0; q--)
                res.matrix[q] = (TMatrix)((TNumber)st.Pop());

            return new TNumber(res);
        }

        /// <summary>
        /// Нахождение элемента матрицы
        /// </summary>
        /// <param name="col">Столбец</param>
        /// <param name="row">Строка</param>
        /// <returns>Элемент матрицы</returns>
        public TNumber El(int row, int col)
        {
            // The system is treated as a one-column vector with 1-based rows. With three entries,
            // El(3,1) returns matrix[2], while El(0,1), El(4,1) or El(1,2) throw.
            if (matrix.Length < row || 1 != col || row < 1) throw new Exception(ioman.LangSelection.LanguageCanvas[68]);
            return (TNumber)matrix[row - 1];
        }
        /// <summary>
        /// Like the unary functions below, this wraps each entry in a TNumber, applies the same
        /// operation, and stores the result in a new array of equal length, leaving this system
        /// unchanged.
        /// </summary>
        public TNumber Sign()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).Sign();
            return new TNumber(sys);
        }
        public TNumber Factorial()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).Factorial();
            return new TNumber(sys);
        }
        public TNumber Transpose()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).Transpose();
            return new TNumber(sys);
        }
        public TNumber Trace()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).Trace();
            return new TNumber(sys);
        }
        public TNumber Rank()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).Rank();
            return new TNumber(sys);
        }
        public TNumber Determinant()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).Determinant();
            return new TNumber(sys);
        }
        public TNumber Arg()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).Arg();
            return new TNumber(sys);
        }
        public TNumber Abs()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).Abs();
            return new TNumber(sys);
        }
        public TNumber Re()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).Re();
            return new TNumber(sys);
        }
        public TNumber Im()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).Im();
            return new TNumber(sys);
        }
        /// <summary>
        /// Applied to each entry separately: the result is a system of per-entry maxima, not the
        /// largest entry of the system.
        /// </summary>
        public TNumber Max()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).Max();
            return new TNumber(sys);
        }
        /// <summary>
        /// Per-entry, as with Max, so a system of n entries yields n minima.
        /// </summary>
        public TNumber Min()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).Min();
            return new TNumber(sys);
        }
        public TNumber Sin()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).Sin();
            return new TNumber(sys);
        }
        public TNumber Cos()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).Cos();
            return new TNumber(sys);
        }
        public TNumber Tan()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).Tan();
            return new TNumber(sys);
        }
        public TNumber Cot()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).Cot();
            return new TNumber(sys);
        }
        public TNumber ASin()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).ASin();
            return new TNumber(sys);
        }
        public TNumber ACos()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).ACos();
            return new TNumber(sys);
        }
        public TNumber ATan()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).ATan();
            return new TNumber(sys);
        }
        public TNumber ACot()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).ACot();
            return new TNumber(sys);
        }
        public TNumber ASinH()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).ASinH();
            return new TNumber(sys);
        }
        public TNumber ACosH()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).ACosH();
            return new TNumber(sys);
        }
        public TNumber ATanH()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).ATanH();
            return new TNumber(sys);
        }
        public TNumber ACotH()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).ACotH();
            return new TNumber(sys);
        }
        public TNumber SinH()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).SinH();
            return new TNumber(sys);
        }
        public TNumber CosH()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).CosH();
            return new TNumber(sys);
        }
        public TNumber TanH()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).TanH();
            return new TNumber(sys);
        }
        public TNumber CotH()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).CotH();
            return new TNumber(sys);
        }
        public TNumber Ln()
        {
            TSystem sys = new TSystem(new TMatrix[matrix.Length]);
            for (int i = 0; i < matrix.Length; i++)
                sys.matrix[i] = (TMatrix)new TNumber(matrix[i]).Ln();
            return new TNumber(sys);
        }
        /// <summary>
        /// Base goes through the implicit TNumber-to-TSystem conversion, so a base tagged as a kind
        /// not listed there throws. Bases form the outer loop, so values {8,4} with bases {2} give
        /// {3,2} in that order.
        /// </summary>
        public TNumber Log(TNumber Base)
        {
            TSystem _base = (TSystem)Base;
            TSystem sys = new TSystem(new TMatrix[matrix.Length * _base.matrix.Length]);
            int count = 0;

            for (int i = 0; i < _base.matrix.Length; i++)
            {
                for (int j = 0; j < matrix.Length; j++)
                    sys.matrix[count++] = (TMatrix)new TNumber(matrix[j]).Log((TNumber)_base.matrix[i]);
            }

            return new TNumber(sys);
        }

        /// <summary>
        /// An entry counts as repeated when any earlier entry has the identical string form.
        /// Entries that are numerically equal but print differently are both kept. Each call scans
        /// all earlier entries, so checking a whole system is quadratic.
        /// </summary>
        private bool IsRepeated(int index)
        {
            for (int i = 0; i < index; i++)
                if (matrix[i].ToString() == matrix[index].ToString())
                    return true;
            return false;
        }

        /// <summary>
        /// Only a one-entry system has a single double; any other length, empty included, yields
        /// NaN.
        /// </summary>
        public double ToDouble()
        {
            if (matrix.Length == 1)
                return matrix[0].ToDouble();
            return double.NaN;
        }

        /// <summary>
        /// Multi-entry systems are rendered as the images of each kept entry in order, followed by
        /// the kept count, the operand "1", and a "sys" function entry. The sys entry carries
        /// numSys + 2, which is the number of kept entries plus the two operands placed after them.
        /// </summary>
        public EquImage[] ToEI()
        {
            if (matrix.Length == 1)
                return matrix[0].ToEI();
            else
            {
                int numSys = 0;
                System.Collections.Stack st = new System.Collections.Stack();

                for (int i = 0; i < matrix.Length; i++)
                {
                    // Duplicate removal applies only when sysset_ISO is not None; with None, every
                    // entry is emitted, repeats included.
                    if (ioman.LangSelection.sysset_ISO == ioman.SysSettings.None || !IsRepeated(i))
                    {
                        EquImage[] t = matrix[i].ToEI();
                        for (int j = 0; j < t.Length; j++)
                            st.Push(t[j]);
                        numSys++;
                    }
                }

                // The last three slots are reserved for the trailing operands, and popping into
                // descending indices restores the pushed order.
                EquImage[] res = new EquImage[st.Count + 3];
                for (int k = st.Count - 1; k >= 0; k--)
                    res[k] = (EquImage)st.Pop();

                res[res.Length - 3] = new EquImage(numSys.ToString(), EquType.Operand, 0);
                res[res.Length - 2] = new EquImage("1", EquType.Operand, 0);
                res[res.Length - 1] = new EquImage("sys", EquType.Function, numSys + 2);

                return res;
            }
        }

        /// <summary>
        /// Приведение системы в строку
        /// </summary>
        /// <returns>Строка</returns>
        public override string ToString()
        {
            // Joins kept entries with ';' and appends the count and 1. With duplicate removal on,
            // {1,2,1} prints "sys{1;2;2;1}"; with it off, the same entries print "sys{1;2;1;3;1}".
            // An empty system prints "sys{0;1}".
            if (matrix.Length == 1)
                return matrix[0].ToString();
            else
            {
                int numSys = 0;
                String res = "";

                for (int i = 0; i < matrix.Length; i++)
                {
                    if (ioman.LangSelection.sysset_ISO == ioman.SysSettings.None || !IsRepeated(i))
                    {
                        res += matrix[i].ToString() + ";";
                        numSys++;
                    }
                }

                // When duplicate removal leaves a single entry, as with {2,2}, that entry prints
                // bare as "2", without the sys wrapper.
                if (numSys == 1)
                    return res.TrimEnd(';');
                return "sys{" + res + numSys + ";1}";
            }
        }
    }
    /// <summary>
    /// Бесконечность
    /// </summary>
    public class TInfinity
    {
        /// <summary>
        /// num and den form the finite value num/den and are read only when inf is val. Both are
        /// null for the two infinite states.
        /// </summary>
        public TDouble num;
        public TDouble den;
        public InfType inf;
        /// <summary>
        /// Static switch that is shared by every instance. When it is true, an infinity times zero
        /// returns 0; when it is false, that product falls through to the exception.
        /// </summary>
        public static bool multiZero;
        
        public TInfinity(InfType inf)
        {
            num = null;
            den = null;
            this.inf = inf;
        }
        /// <summary>
        /// A double becomes the fraction D/1 in the finite state.
        /// </summary>
        public TInfinity(double D)
        {
            num = D;
            den = new TDouble(1d);
            inf = InfType.val;
        }
        public TInfinity(TDouble value) : this(value.D) { }
        /// <summary>
        /// The numerator and denominator are taken from the fraction as they are, without
        /// reduction.
        /// </summary>
        public TInfinity(TDrob D)
        {
            num = D.num;
            den = D.den;
            inf = InfType.val;
        }
        public TInfinity(TInfinity D)
        {
            num = D.num;
            den = D.den;
            inf = D.inf;
        }

        static public implicit operator TInfinity(double value) { return new TInfinity(value); }
        static public implicit operator TInfinity(TDouble value) { return new TInfinity(value); }
        static public implicit operator TInfinity(TDrob value) { return new TInfinity(value); }
        /// <summary>
        /// Accepts only TDouble, TDrob and TInfinity payloads; any other tag throws the
        /// LanguageCanvas[6] message.
        /// </summary>
        static public implicit operator TInfinity(TNumber value)
        {
            switch (value.type)
            {
                case EquVar.TDouble: return (TInfinity)(TDouble)value.obj;
                case EquVar.TDrob: return (TInfinity)(TDrob)value.obj;
                case EquVar.TInfinity: return (TInfinity)value.obj;
                default: throw new Exception(ioman.LangSelection.LanguageCanvas[6]);
            }
        }

        /// <summary>
        /// Операции суммирования/вычитания/произведения/деления
        /// </summary>
        /// <param name="c1">Первый операнд</param>
        /// <param name="c2">Второй операнд</param>
        /// <returns>Сумма/разность/произведение/частное</returns>
        static public TNumber operator +(TInfinity c1, TInfinity c2)
        {
            // Case table on the two states: ∞ + −∞ in either order throws, an infinity absorbs any
            // finite value, and two finite values are added as TDrob fractions. A state outside
            // the three listed reaches the final throw.
            if (c1.inf == InfType.inf)
            {
                if (c2.inf == InfType.inf) return new TNumber(InfType.inf);
                if (c2.inf == InfType._inf) throw new Exception(ioman.LangSelection.LanguageCanvas[11]);
                if (c2.inf == InfType.val) return new TNumber(InfType.inf);
            }
            else if (c1.inf == InfType._inf)
            {
                if (c2.inf == InfType.inf) throw new Exception(ioman.LangSelection.LanguageCanvas[11]);
                if (c2.inf == InfType._inf) return new TNumber(InfType._inf);
                if (c2.inf == InfType.val) return new TNumber(InfType._inf);
            }
            else if (c1.inf == InfType.val)
            {
                if (c2.inf == InfType.inf) return new TNumber(InfType.inf);
                if (c2.inf == InfType._inf) return new TNumber(InfType._inf);
                if (c2.inf == InfType.val) return new TDrob(c1.num, c1.den) + new TDrob(c2.num, c2.den);
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[11]);
        }
        /// <summary>
        /// ∞ − ∞ and −∞ − (−∞) throw. A finite value minus ∞ gives −∞, while a finite value minus
        /// −∞ gives ∞.
        /// </summary>
        static public TNumber operator -(TInfinity c1, TInfinity c2)
        {
            if (c1.inf == InfType.inf)
            {
                if (c2.inf == InfType.inf) throw new Exception(ioman.LangSelection.LanguageCanvas[11]);
                if (c2.inf == InfType._inf) return new TNumber(InfType.inf);
                if (c2.inf == InfType.val) return new TNumber(InfType.inf);
            }
            else if (c1.inf == InfType._inf)
            {
                if (c2.inf == InfType.inf) return new TNumber(InfType._inf);
                if (c2.inf == InfType._inf) throw new Exception(ioman.LangSelection.LanguageCanvas[11]);
                if (c2.inf == InfType.val) return new TNumber(InfType._inf);
            }
            else if (c1.inf == InfType.val)
            {
                if (c2.inf == InfType.inf) return new TNumber(InfType._inf);
                if (c2.inf == InfType._inf) return new TNumber(InfType.inf);
                if (c2.inf == InfType.val) return new TDrob(c1.num, c1.den) - new TDrob(c2.num, c2.den);
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[11]);
        }
        /// <summary>
        /// Signs multiply, so ∞ * (−3) gives −∞ and −∞ * −∞ gives ∞. An infinity times a zero
        /// numerator returns 0 only when multiZero is set; otherwise control falls out of the
        /// branch to the final throw.
        /// </summary>
        static public TNumber operator *(TInfinity c1, TInfinity c2)
        {
            if (c1.inf == InfType.inf)
            {
                if (c2.inf == InfType.inf) return new TNumber(InfType.inf);
                if (c2.inf == InfType._inf) return new TNumber(InfType._inf);
                if (c2.inf == InfType.val)
                {
                    if (c2.num.D == 0)
                    {
                        if (multiZero) return (TNumber)0d;
                    }
                    else return new TNumber((c2.num.D > 0 ? InfType.inf : InfType._inf));
                }
            }
            else if (c1.inf == InfType._inf)
            {
                if (c2.inf == InfType.inf) return new TNumber(InfType._inf);
                if (c2.inf == InfType._inf) return new TNumber(InfType.inf);
                if (c2.inf == InfType.val)
                {
                    if (c2.num.D == 0)
                    {
                        if (multiZero) return (TNumber)0d;
                    }
                    else return new TNumber((c2.num.D > 0 ? InfType._inf : InfType.inf));
                }
            }
            else if (c1.inf == InfType.val)
            {
                // The unbraced chain pairs each else with the nearest unmatched if. Each
                // sign-selecting return therefore belongs to the zero-numerator test, and the
                // else-if branches continue testing c2.inf.
                if (c2.inf == InfType.inf)
                    if (c1.num.D == 0)
                    {
                        if (multiZero) return (TNumber)0d;
                    }
                    else return new TNumber((c1.num.D > 0 ? InfType.inf : InfType._inf));
                else if (c2.inf == InfType._inf)
                    if (c1.num.D == 0)
                    {
                        if (multiZero) return (TNumber)0d;
                    }
                    else return new TNumber((c1.num.D > 0 ? InfType._inf : InfType.inf));
                else if (c2.inf == InfType.val) return new TDrob(c1.num, c1.den) * new TDrob(c2.num, c2.den);
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[11]);
        }
        /// <summary>
        /// Any infinity divided by any infinity throws. For an infinity over a finite value, only
        /// the sign of c2.num matters and zero counts as positive, so ∞/0 gives ∞ and −∞/(−2) gives
        /// ∞. A finite value over either infinity gives 0.
        /// </summary>
        static public TNumber operator /(TInfinity c1, TInfinity c2)
        {
            if (c1.inf == InfType.inf)
            {
                if (c2.inf == InfType.inf) throw new Exception(ioman.LangSelection.LanguageCanvas[11]);
                if (c2.inf == InfType._inf) throw new Exception(ioman.LangSelection.LanguageCanvas[11]);
                if (c2.inf == InfType.val) return new TNumber((c2.num.D >= 0 ? InfType.inf : InfType._inf));
            }
            else if (c1.inf == InfType._inf)
            {
                if (c2.inf == InfType.inf) throw new Exception(ioman.LangSelection.LanguageCanvas[11]);
                if (c2.inf == InfType._inf) throw new Exception(ioman.LangSelection.LanguageCanvas[11]);
                if (c2.inf == InfType.val) return new TNumber((c2.num.D >= 0 ? InfType._inf : InfType.inf));
            }
            else if (c1.inf == InfType.val)
            {
                if (c2.inf == InfType.inf) return new TNumber((TDouble)0d);
                if (c2.inf == InfType._inf) return new TNumber((TDouble)0d);
                if (c2.inf == InfType.val) return new TDrob(c1.num, c1.den) / new TDrob(c2.num, c2.den);
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[11]);
        }

        /// <summary>
        /// Операции сравнения
        /// </summary>
        /// <param name="c1">Первый аргумент</param>
        /// <param name="c2">Второй аргумент</param>
        /// <returns>Результат сравнения</returns>
        static public bool operator >(TInfinity c1, TInfinity c2)
        {
            // −∞ is greater than nothing, not even −∞, and ∞ > ∞ is false. Finite pairs are
            // compared as TDrob fractions.
            if (c1.inf == InfType.inf)
            {
                if (c2.inf == InfType.inf) return false;
                if (c2.inf == InfType._inf) return true;
                if (c2.inf == InfType.val) return true;
            }
            else if (c1.inf == InfType._inf)
            {
                return false;
            }
            else if (c1.inf == InfType.val)
            {
                if (c2.inf == InfType.inf) return false;
                if (c2.inf == InfType._inf) return true;
                if (c2.inf == InfType.val) return new TDrob(c1.num, c1.den) > new TDrob(c2.num, c2.den);
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[11]);
        }
        static public bool operator <(TInfinity c1, TInfinity c2)
        {
            // ∞ is less than nothing. −∞ < −∞ is false, while −∞ is below ∞ and below every finite
            // value.
            if (c1.inf == InfType.inf)
            {
                return false;
            }
            else if (c1.inf == InfType._inf)
            {
                if (c2.inf == InfType.inf) return true;
                if (c2.inf == InfType._inf) return false;
                if (c2.inf == InfType.val) return true;
            }
            else if (c1.inf == InfType.val)
            {
                if (c2.inf == InfType.inf) return true;
                if (c2.inf == InfType._inf) return false;
                if (c2.inf == InfType.val) return new TDrob(c1.num, c1.den) < new TDrob(c2.num, c2.den);
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[11]);
        }
        static public bool operator ==(TInfinity c1, TInfinity c2)
        {
            // Two infinities of the same sign are equal whatever num and den hold. Finite values
            // compare numerator with numerator and denominator with denominator rather than
            // cross-multiplying.
            if (c1.inf == c2.inf && (c1.inf != InfType.val || c1.num == c2.num && c1.den == c2.den))
                return true;
            else return false;
        }
        static public bool operator !=(TInfinity c1, TInfinity c2) { return !(c1 == c2); }

        /// <summary>
        /// Возведение в степень
        /// </summary>
        /// <param name="value">Степень</param>
        /// <returns>Результат возведения в степень</returns>
        public TNumber Power(TNumber value)
        {
            // Only real exponents are handled here: TInfinity, TDouble or TDrob. Any other
            // exponent kind, and every case not matched below, reaches the final throw.
            if (value.type == EquVar.TInfinity || value.type == EquVar.TDouble || value.type == EquVar.TDrob)
            {
                // Converted with the implicit TNumber-to-TInfinity operator, so a finite exponent
                // arrives as a fraction in t.num and t.den.
                TInfinity t = (TInfinity)value;
                // ∞ to the power 0 gives 1, to a positive or ∞ power gives ∞, and to a negative or
                // −∞ power gives 0.
                if (inf == InfType.inf)
                {
                    if (t.inf == InfType.inf) return new TNumber(InfType.inf);
                    if (t.inf == InfType._inf) return new TNumber((TDouble)0d);
                    if (t.inf == InfType.val)
                    {
                        if (t.num.D == 0) return (TNumber)1d;
                        else if (t.num.D > 0) return new TNumber(InfType.inf);
                        else return new TNumber((TDouble)0d);
                    }
                }
                else if (inf == InfType._inf)
                {
                    // (−∞)^(−∞) gives 0 and exponent 0 gives 1. A positive exponent needs an odd
                    // denominator, and an even numerator then gives ∞: (−∞)^(2/3) is ∞ and
                    // (−∞)^(1/3) is −∞. (−∞)^(1/2) and (−∞)^∞ are not matched and throw.
                    if (t.inf == InfType._inf) return new TNumber((TDouble)0d);
                    if (t.inf == InfType.val)
                    {
                        if (t.num.D == 0) return (TNumber)1d;
                        else if (t.num.D > 0 && t.den.D % 2 == 1) return new TNumber(t.num.D % 2 == 0 ? InfType.inf : InfType._inf);
                        else if (t.num.D < 0) return new TNumber((TDouble)0d);
                    }
                }
                else if (inf == InfType.val)
                {
                    if (t.inf == InfType.inf)
                    {
                        // Compares num against den, so (1/2)^∞ gives 0 and (3/1)^∞ gives ∞, while
                        // 1/1 or −2/1 are not matched and reach the throw.
                        if (Math.Abs(num.D) < den.D) return new TNumber((TDouble)0d);
                        else if (num.D > den.D) return new TNumber(InfType.inf);
                    }
                    if (t.inf == InfType._inf)
                    {
                        // For a −∞ exponent, bases from 0 up to below 1 give ∞, so (1/2)^(−∞) and
                        // 0^(−∞) are ∞. Bases with magnitude above 1 give 0.
                        if (num.D >= 0 && num.D < den.D) return new TNumber(InfType.inf);
                        else if (Math.Abs(num.D) > den.D) return new TNumber((TDouble)0d);
                    }
                    // Two finite values are raised through the general TNumber power on fractions.
                    if (t.inf == InfType.val) return new TNumber(new TDrob(num, den)).Power((TNumber)new TDrob(t.num, t.den));
                }
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[11]);
        }

        /// <summary>
        /// Знак числа
        /// </summary>
        /// <returns>Знак числа</returns>
        public TNumber Sign()
        {
            // Infinities give −1 or 1 directly; finite values are wrapped in TNumber and handled
            // there.
            if (inf == InfType._inf)
                return (TNumber)new TDouble(-1);
            else if (inf == InfType.inf)
                return (TNumber)new TDouble(1);
            return new TNumber(this).Sign();
        }

        /// <summary>
        /// Факториал числа
        /// </summary>
        /// <returns>Факториал числа</returns>
        public TNumber Factorial()
        {
            // −∞! throws and ∞! is ∞; finite values go through TNumber.
            if (inf == InfType._inf)
                throw new Exception(ioman.LangSelection.LanguageCanvas[11]);
            if (inf == InfType.inf)
                return (TNumber)InfType.inf;
            return new TNumber(this).Factorial();
        }

        /// <summary>
        /// Синус числа
        /// </summary>
        /// <returns>Синус числа</returns>
        public TNumber Sin()
        {
            // The circular functions have no value at either infinity, so both states throw.
            if (inf == InfType._inf || inf == InfType.inf)
                throw new Exception(ioman.LangSelection.LanguageCanvas[11]);
            return new TNumber(this).Sin();
        }
        public TNumber Cos()
        {
            if (inf == InfType._inf || inf == InfType.inf)
                throw new Exception(ioman.LangSelection.LanguageCanvas[11]);
            return new TNumber(this).Cos();
        }
        public TNumber Tan()
        {
            if (inf == InfType._inf || inf == InfType.inf)
                throw new Exception(ioman.LangSelection.LanguageCanvas[11]);
            return new TNumber(this).Tan();
        }
        public TNumber Cot()
        {
            if (inf == InfType._inf || inf == InfType.inf)
                throw new Exception(ioman.LangSelection.LanguageCanvas[11]);
            return new TNumber(this).Cot();
        }
        public TNumber SinH()
        {
            // SinH keeps the sign of its infinite argument.
            if (inf == InfType._inf)
                return (TNumber)InfType._inf;
            if (inf == InfType.inf)
                return (TNumber)InfType.inf;
            return new TNumber(this).SinH();
        }
        public TNumber CosH()
        {
            // CosH is ∞ at both ends.
            if (inf == InfType._inf)
                return (TNumber)InfType.inf;
            if (inf == InfType.inf)
                return (TNumber)InfType.inf;
            return new TNumber(this).CosH();
        }
        public TNumber TanH()
        {
            // TanH tends to ±1, so the infinite states return those limits directly.
            if (inf == InfType._inf)
                return (TNumber)new TDouble(-1);
            if (inf == InfType.inf)
                return (TNumber)new TDouble(1);
            return new TNumber(this).TanH();
        }
        public TNumber CotH()
        {
            // CotH likewise returns the limits ±1 for the two infinite states.
            if (inf == InfType._inf)
                return (TNumber)new TDouble(-1);
            if (inf == InfType.inf)
                return (TNumber)new TDouble(1);
            return new TNumber(this).CotH();
        }
        public TNumber Ln()
        {
            // ln(−∞) is returned as a complex value with real part ∞ and imaginary part π, while
            // ln(∞) is ∞.
            if (inf == InfType._inf)
                return (TNumber)new TComplex(new TInfinity(InfType.inf), new TInfinity(Math.PI));
            if (inf == InfType.inf)
                return (TNumber)InfType.inf;
            return new TNumber(this).Ln();
        }
        /// <summary>
        /// Change of base: the natural log of this value divided by the natural log of Base, using
        /// TNumber division.
        /// </summary>
        public TNumber Log(TInfinity Base) { return this.Ln() / Base.Ln(); }

        public double ToDouble(bool control)
        {
            // Builds a TDrob from num and den, passes the flag through, and returns its result.
            return new TDrob(num, den).ToDouble(control);
        }

        public double ToDouble()
        {
            return new TDrob(num, den).ToDouble();
        }

        public EquImage[] ToEI()
        {
            // Infinite states are rendered through TNumber, and finite ones as the TDrob fraction
            // num/den.
            if (inf != InfType.val) return new TNumber(this).ToEI();
            return new TDrob(num, den).ToEI();
        }

        /// <summary>
        /// Приведение числа в строку
        /// </summary>
        /// <returns>Строка</returns>
        public override string ToString()
        {
            // The infinite states print as the symbols −∞ and ∞; finite values print through
            // TDrob.
            if (inf == InfType._inf) return "-∞";
            if (inf == InfType.inf) return "∞";
            return new TDrob(num, den).ToString();
        }
    }
    /// <summary>
    /// Параметры
    /// </summary>
    public class Parametr
    {
        /// <summary>
        /// The expression text stored together with its rendered answer.
        /// </summary>
        public string equ;
        public EquImage[] ans;
        public EquType type;
        public string[] var;
        /// <summary>
        /// Without variable names, the entry is tagged as an operand and var stays null.
        /// </summary>
        public Parametr(string equ, EquImage[] ans)
        {
            this.equ = equ;
            this.ans = ans;
            this.type = EquType.Operand;
            this.var = null;
        }
        /// <summary>
        /// Supplying variable names tags the entry as a function.
        /// </summary>
        public Parametr(string equ, EquImage[] ans, string[] var)
        {
            this.equ = equ;
            this.ans = ans;
            this.type = EquType.Function;
            this.var = var;
        }
        /// <summary>
        /// Lets the caller choose the kind tag explicitly, independent of whether var is given.
        /// </summary>
        public Parametr(string equ, EquImage[] ans, string[] var, EquType type)
        {
            this.equ = equ;
            this.ans = ans;
            this.var = var;
            this.type = type;
        }
    }
}

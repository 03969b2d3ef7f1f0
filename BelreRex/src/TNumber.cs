/*
 * Wraps the program's numeric kinds, TDouble, TDrob, TInfinity, TComplex, TMatrix and TSystem, in
 * one value that keeps the object in obj and an EquVar tag in type, and most methods branch on
 * that tag. The typed constructors narrow as they wrap: a fractional double becomes a power-of-ten
 * fraction, a fraction over 1 becomes a TDouble, a finite TInfinity becomes its number, a complex
 * value with a zero imaginary part becomes its real part, and a one-element matrix or system
 * becomes its element. The arithmetic and equality operators and Power lift both operands to the
 * wider kind, in the order TDouble, TDrob, TInfinity, TComplex, TMatrix, TSystem, and let that
 * type do the work. The other methods either forward to the wrapped type or first lift reals to
 * TComplex. A kind a method has no branch for ends in an Exception whose text is taken from the
 * ioman.LangSelection.LanguageCanvas table by index.
 */
using System;

namespace BelreRex
{
    /// <summary>
    /// Holds one value of any supported kind; obj and type must agree at all times, because members
    /// cast obj to the class named by type and a mismatch would throw InvalidCastException.
    /// </summary>
    public class TNumber
    {
        /// <summary>
        /// Every typed constructor sets it to an instance of the kind named by type;
        /// TNumber(object) leaves both fields at their defaults when the runtime type is not one of
        /// its listed names.
        /// </summary>
        public object obj;
        /// <summary>
        /// Tag read by every dispatching member. EquVar.TNumber is set only by TNumber(object) for
        /// a nested TNumber, and no operator or method here has a branch for it, so such a value
        /// reaches their exception.
        /// </summary>
        public EquVar type;
        /// <summary>
        /// Stores whole values as they are and rewrites a value with a fractional part as an exact
        /// fraction over a power of ten, read from the decimal text. For example 0.25 becomes 25
        /// over 100 and -1.5 becomes -15 over 10, both ending as TDrob; 3.0 skips the rewrite.
        /// </summary>
        public TNumber(TDouble D)
        {
            // Math.Round(x, 0) equals x only when x has no fractional part, so only values such as
            // 0.25 or 2.5 take the text path below.
            if (D.D != Math.Round(D.D, 0))
            {
                // Fixed-point text with 99 decimals; trailing zeros are trimmed first and then a
                // dangling separator. Both ',' and '.' are accepted here and in the split below,
                // so the culture's decimal separator does not change the result.
                string st = D.D.ToString("f99").TrimEnd('0').TrimEnd(',', '.');
                // The temporary wrapper is built through TNumber(double, double), so the
                // TDouble-or-TDrob choice made there is reused.
                TNumber Num;
                // With two parts, all digits joined make the numerator and the denominator is 10
                // raised to the count of fractional digits: "0.25" gives 025, that is 25, over
                // 10^2 = 100. The sign stays on the joined digits, so "-1.5" gives -15 over 10. A
                // single part means no fractional digits survived, and it is passed with
                // denominator 1.
                if (st.Split(',', '.').Length == 2) 
                    Num = new TNumber(Convert.ToDouble(st.Replace(",","").Replace(".","")), Math.Pow(10, st.Split(new char[] { ',', '.' })[1].Length));
                else Num = new TNumber(Convert.ToDouble(st), 1);
                // In the two-part case the denominator is at least 10, so the result is a TDrob;
                // the single-part case passes 1 and ends as a TDouble.
                obj = Num.obj;
                type = Num.type;
            }
            else
            {
                // A whole number keeps the caller's TDouble instance itself rather than a new one.
                obj = D;
                type = EquVar.TDouble;
            }
        }
        /// <summary>
        /// Wraps the double in a TDouble first so the fraction rewrite above applies; for example
        /// 2.5 ends as the TDrob built from 25 and 10.
        /// </summary>
        public TNumber(double D) : this(new TDouble(D)) { }

        /// <summary>
        /// Narrows a fraction only in its trivial form; any other fraction is stored as the same
        /// instance that was passed in.
        /// </summary>
        public TNumber(TDrob D)
        {
            // Only a denominator of exactly 1 collapses, so 7/1 becomes 7; the numerator object
            // itself is stored and tagged TDouble. Every other denominator, -1 included, keeps the
            // fraction as passed.
            if (D.den.D == 1)
            {
                obj = D.num;
                type = EquVar.TDouble;
            }
            else
            {
                obj = D;
                type = EquVar.TDrob;
            }
        }
        /// <summary>
        /// Builds from separate parts without looking at the numerator: a denominator of 1 gives a
        /// new TDouble built from num, and anything else gives a new TDrob over both parts.
        /// </summary>
        public TNumber(TDouble num, TDouble den)
        {
            if (den.D == 1)
            {
                obj = new TDouble(num);
                type = EquVar.TDouble;
            }
            else
            {
                obj = new TDrob(num, den);
                type = EquVar.TDrob;
            }
        }
        /// <summary>
        /// Form used by the fraction rewrite above; each part is wrapped in its own TDouble before
        /// the denominator check runs.
        /// </summary>
        public TNumber(double num, double den) : this(new TDouble(num), new TDouble(den)) { }

        /// <summary>
        /// Builds a TInfinity from the kind alone. Unlike the TInfinity overload below, this runs
        /// no finite check, so even InfType.val stays tagged TInfinity.
        /// </summary>
        public TNumber(InfType D)
        {
            obj = new TInfinity(D);
            type = EquVar.TInfinity;
        }
        /// <summary>
        /// Narrows an infinity value that actually holds an ordinary number.
        /// </summary>
        public TNumber(TInfinity value)
        {
            // A TInfinity whose inf is InfType.val carries a plain value in num and den, so it is
            // rewrapped through the two-part constructor and ends as TDouble or TDrob; every other
            // kind stays a TInfinity.
            if (value.inf == InfType.val)
            {
                TNumber vld = new TNumber(value.num, value.den);
                obj = vld.obj;
                type = vld.type;
            }
            else
            {
                obj = value;
                type = EquVar.TInfinity;
            }
        }

        /// <summary>
        /// Narrows a complex value that has no imaginary part.
        /// </summary>
        public TNumber(TComplex value)
        {
            // Narrows only when the imaginary part is finite and its numerator is zero; the real
            // part is then wrapped by the overload that matches its static type, so 3 + 0i can end
            // as a plain TDouble 3. An infinite imaginary part keeps the value complex even if its
            // numerator is zero.
            if (value.Im.inf == InfType.val && value.Im.num.D == 0)
            {
                TNumber vld = new TNumber(value.Re);
                obj = vld.obj;
                type = vld.type;
            }
            else
            {
                obj = value;
                type = EquVar.TComplex;
            }
        }
        /// <summary>
        /// Goes through the TComplex overload, so the same zero-imaginary narrowing applies to the
        /// pair.
        /// </summary>
        public TNumber(TDrob Re, TDrob Im) : this(new TComplex(Re, Im)) { }

        /// <summary>
        /// Narrows a matrix that holds a single element.
        /// </summary>
        public TNumber(TMatrix value)
        {
            // Length counts every element of the two-dimensional unit array, so only a 1x1 matrix
            // collapses; its element is wrapped again and may narrow further to a real kind. As a
            // result a 1x1 matrix built this way never reaches the matrix-only methods such as
            // Determinant. An empty array stays a TMatrix.
            if (value.unit.Length == 1)
            {
                TNumber vld = new TNumber(value.unit[0, 0]);
                obj = vld.obj;
                type = vld.type;
            }
            else
            {
                obj = value;
                type = EquVar.TMatrix;
            }
        }
        /// <summary>
        /// Narrows a system that holds a single entry.
        /// </summary>
        public TNumber(TSystem value)
        {
            // A system with exactly one entry in matrix collapses to that entry, wrapped by the
            // overload that matches the entry's static type; larger systems are stored as they
            // are.
            if (value.matrix.Length == 1)
            {
                TNumber vld = new TNumber(value.matrix[0]);
                obj = vld.obj;
                type = vld.type;
            }
            else
            {
                obj = value;
                type = EquVar.TSystem;
            }
        }


        /// <summary>
        /// Chooses the tag from the runtime type's full name with the namespace prefix removed and
        /// stores D as it is, with none of the narrowing that the typed overloads do: a TDouble
        /// holding 0.5, passed here, stays a TDouble. Overload resolution picks this constructor
        /// only when no typed overload fits the argument's static type, such as when it is object.
        /// A null D throws from GetType, and an unlisted type leaves obj null and type at its
        /// default.
        /// </summary>
        public TNumber(object D)
        {
            switch (D.GetType().FullName.Replace("BelreRex.", ""))
            {
                // A TNumber passed as object is nested, not unwrapped: obj holds the inner TNumber
                // and the tag becomes EquVar.TNumber, which the TNumber(TNumber) overload below
                // does not do.
                case "TNumber":
                    obj = D;
                    type = EquVar.TNumber;
                    break;
                case "TDouble":
                    obj = D;
                    type = EquVar.TDouble;
                    break;
                case "TDrob":
                    obj = D;
                    type = EquVar.TDrob;
                    break;
                case "TComplex":
                    obj = D;
                    type = EquVar.TComplex;
                    break;
                case "TMatrix":
                    obj = D;
                    type = EquVar.TMatrix;
                    break;
                case "TSystem":
                    obj = D;
                    type = EquVar.TSystem;
                    break;
                case "TInfinity":
                    obj = D;
                    type = EquVar.TInfinity;
                    break;
            }
        }

        /// <summary>
        /// Copies both fields, so the new wrapper refers to the same wrapped object as D rather
        /// than to a copy of it.
        /// </summary>
        public TNumber(TNumber D)
        {
            obj = D.obj;
            type = D.type;
        }
        /// <summary>
        /// Builds a complex number from a real part c1 and an imaginary part c2, each of which may
        /// be TDouble, TDrob or TInfinity. The lower-ranked part is converted to the other's kind
        /// before TComplex is built, so TDouble with TDrob gives two TDrob parts, and any pair that
        /// contains a TInfinity gives two TInfinity parts. Unlike TNumber(TComplex), the result is
        /// tagged TComplex even when c2 is zero.
        /// </summary>
        public TNumber(TNumber c1, TNumber c2)
        {
            if (c1.type == EquVar.TDouble)
            {
                if (c2.type == EquVar.TDouble)
                {
                    TDouble z1 = (TDouble)c1.obj;
                    TDouble z2 = (TDouble)c2.obj;
                    obj = new TComplex(z1, z2);
                }
                else if (c2.type == EquVar.TDrob)
                {
                    TDouble z1 = (TDouble)c1.obj;
                    TDrob z2 = (TDrob)c2.obj;
                    obj = new TComplex((TDrob)z1, z2);
                }
                else if (c2.type == EquVar.TInfinity)
                {
                    TDouble z1 = (TDouble)c1.obj;
                    TInfinity z2 = (TInfinity)c2.obj;
                    obj = new TComplex((TInfinity)z1, z2);
                }
            }
            else if (c1.type == EquVar.TDrob)
            {
                if (c2.type == EquVar.TDouble)
                {
                    TDrob z1 = (TDrob)c1.obj;
                    TDouble z2 = (TDouble)c2.obj;
                    obj = new TComplex(z1, (TDrob)z2);
                }
                else if (c2.type == EquVar.TDrob)
                {
                    TDrob z1 = (TDrob)c1.obj;
                    TDrob z2 = (TDrob)c2.obj;
                    obj = new TComplex(z1, z2);
                }
                else if (c2.type == EquVar.TInfinity)
                {
                    TDrob z1 = (TDrob)c1.obj;
                    TInfinity z2 = (TInfinity)c2.obj;
                    obj = new TComplex((TInfinity)z1, z2);
                }
            }
            else if (c1.type == EquVar.TInfinity)
                if (c2.type == EquVar.TDouble)
                {
                    TInfinity z1 = (TInfinity)c1.obj;
                    TDouble z2 = (TDouble)c2.obj;
                    obj = new TComplex(z1, (TInfinity)z2);
                }
                else if (c2.type == EquVar.TDrob)
                {
                    TInfinity z1 = (TInfinity)c1.obj;
                    TDrob z2 = (TDrob)c2.obj;
                    obj = new TComplex(z1, (TInfinity)z2);
                }
                else if (c2.type == EquVar.TInfinity)
                {
                    TInfinity z1 = (TInfinity)c1.obj;
                    TInfinity z2 = (TInfinity)c2.obj;
                    obj = new TComplex(z1, z2);
                }
            type = EquVar.TComplex;
        }

        /// <summary>
        /// These conversions let raw doubles and typed results mix with TNumber in expressions, as
        /// Polyroots does throughout. Each one goes through the matching constructor, so converting
        /// also narrows: (TNumber)0.75 becomes the TDrob built from 75 and 100, and a 1x1 TMatrix
        /// becomes its element.
        /// </summary>
        public static implicit operator TNumber(double value) => new TNumber(value);
        public static implicit operator TNumber(TDouble value) => new TNumber(value);
        public static implicit operator TNumber(TDrob value) => new TNumber(value);
        public static implicit operator TNumber(TInfinity value) => new TNumber(value);
        /// <summary>
        /// An InfType on its own becomes a TInfinity of that kind, even InfType.val, because the
        /// InfType constructor runs no finite check.
        /// </summary>
        public static implicit operator TNumber(InfType value) => new TNumber(value);
        public static implicit operator TNumber(TComplex value) => new TNumber(value);
        public static implicit operator TNumber(TMatrix value) => new TNumber(value);
        public static implicit operator TNumber(TSystem value) => new TNumber(value);

        /// <summary>
        /// Double dispatch on the two tags: both operands are cast to the higher-ranked of the two
        /// kinds, in the order TDouble, TDrob, TInfinity, TComplex, TMatrix, TSystem, and that
        /// type's + computes the sum. If the typed result is one of the wrapped kinds, the implicit
        /// conversions above wrap it and apply the same narrowing on the way out.
        /// </summary>
        public static TNumber operator +(TNumber c1, TNumber c2)
        {
            if (c1.type == EquVar.TDouble)
            {
                // Casting obj to TDouble first unboxes the stored object; the outer cast then
                // applies the conversion that the target type defines. A direct cast from object
                // to TDrob would not apply a user-defined conversion.
                if (c2.type == EquVar.TDouble) return (TDouble)c1.obj + (TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TDrob)(TDouble)c1.obj + (TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)(TDouble)c1.obj + (TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)(TDouble)c1.obj + (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TDouble)c1.obj + (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TDouble)c1.obj + (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TDrob)
            {
                // With a fraction on the left, the right-hand TDouble is converted up, so c1 stays
                // on the left of the typed +.
                if (c2.type == EquVar.TDouble) return (TDrob)c1.obj + (TDrob)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TDrob)c1.obj + (TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)(TDrob)c1.obj + (TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)(TDrob)c1.obj + (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TDrob)c1.obj + (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TDrob)c1.obj + (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TInfinity)
            {
                // Any infinity pulls a real operand into TInfinity, so TInfinity's + decides
                // results such as 5 plus an infinity.
                if (c2.type == EquVar.TDouble) return (TInfinity)c1.obj + (TInfinity)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TInfinity)c1.obj + (TInfinity)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)c1.obj + (TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)(TInfinity)c1.obj + (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TInfinity)c1.obj + (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TInfinity)c1.obj + (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TComplex)
            {
                if (c2.type == EquVar.TDouble) return (TComplex)c1.obj + (TComplex)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TComplex)c1.obj + (TComplex)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TComplex)c1.obj + (TComplex)(TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)c1.obj + (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TComplex)c1.obj + (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TComplex)c1.obj + (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TMatrix)
            {
                // A matrix with a scalar converts the scalar to TMatrix through the conversion
                // TMatrix defines; how the scalar is placed in that matrix is decided there.
                if (c2.type == EquVar.TDouble) return (TMatrix)c1.obj + (TMatrix)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TMatrix)c1.obj + (TMatrix)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TMatrix)c1.obj + (TMatrix)(TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TMatrix)c1.obj + (TMatrix)(TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)c1.obj + (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TMatrix)c1.obj + (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TSystem)
            {
                if (c2.type == EquVar.TDouble) return (TSystem)c1.obj + (TSystem)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TSystem)c1.obj + (TSystem)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TSystem)c1.obj + (TSystem)(TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TSystem)c1.obj + (TSystem)(TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TSystem)c1.obj + (TSystem)(TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)c1.obj + (TSystem)c2.obj;
            }
            // Reached when either tag is outside the six handled kinds, such as EquVar.TNumber or
            // the default left by TNumber(object). Index 6 of LanguageCanvas is the message the
            // binary operators and several dispatchers here use for an unsupported pairing.
            throw new Exception(ioman.LangSelection.LanguageCanvas[6]);
        }
        /// <summary>
        /// Uses the same promotion table as +. Operand order survives the casts, so c1 stays the
        /// minuend even when c2's kind decides the target type.
        /// </summary>
        public static TNumber operator -(TNumber c1, TNumber c2)
        {
            if (c1.type == EquVar.TDouble)
            {
                if (c2.type == EquVar.TDouble) return (TDouble)c1.obj - (TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TDrob)(TDouble)c1.obj - (TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)(TDouble)c1.obj - (TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)(TDouble)c1.obj - (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TDouble)c1.obj - (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TDouble)c1.obj - (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TDrob)
            {
                if (c2.type == EquVar.TDouble) return (TDrob)c1.obj - (TDrob)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TDrob)c1.obj - (TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)(TDrob)c1.obj - (TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)(TDrob)c1.obj - (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TDrob)c1.obj - (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TDrob)c1.obj - (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TInfinity)
            {
                // An infinity minus any real is worked entirely in TInfinity, including infinity
                // minus infinity, which is left to TInfinity's operator.
                if (c2.type == EquVar.TDouble) return (TInfinity)c1.obj - (TInfinity)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TInfinity)c1.obj - (TInfinity)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)c1.obj - (TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)(TInfinity)c1.obj - (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TInfinity)c1.obj - (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TInfinity)c1.obj - (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TComplex)
            {
                if (c2.type == EquVar.TDouble) return (TComplex)c1.obj - (TComplex)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TComplex)c1.obj - (TComplex)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TComplex)c1.obj - (TComplex)(TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)c1.obj - (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TComplex)c1.obj - (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TComplex)c1.obj - (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TMatrix)
            {
                if (c2.type == EquVar.TDouble) return (TMatrix)c1.obj - (TMatrix)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TMatrix)c1.obj - (TMatrix)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TMatrix)c1.obj - (TMatrix)(TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TMatrix)c1.obj - (TMatrix)(TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)c1.obj - (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TMatrix)c1.obj - (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TSystem)
            {
                if (c2.type == EquVar.TDouble) return (TSystem)c1.obj - (TSystem)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TSystem)c1.obj - (TSystem)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TSystem)c1.obj - (TSystem)(TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TSystem)c1.obj - (TSystem)(TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TSystem)c1.obj - (TSystem)(TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)c1.obj - (TSystem)c2.obj;
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[6]);
        }
        /// <summary>
        /// Uses the same promotion as +. A scalar times a matrix is computed as a TMatrix times a
        /// TMatrix after the scalar is converted, so the product's shape rules belong to TMatrix's
        /// operator and conversion.
        /// </summary>
        public static TNumber operator *(TNumber c1, TNumber c2)
        {
            if (c1.type == EquVar.TDouble)
            {
                if (c2.type == EquVar.TDouble) return (TDouble)c1.obj * (TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TDrob)(TDouble)c1.obj * (TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)(TDouble)c1.obj * (TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)(TDouble)c1.obj * (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TDouble)c1.obj * (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TDouble)c1.obj * (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TDrob)
            {
                if (c2.type == EquVar.TDouble) return (TDrob)c1.obj * (TDrob)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TDrob)c1.obj * (TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)(TDrob)c1.obj * (TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)(TDrob)c1.obj * (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TDrob)c1.obj * (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TDrob)c1.obj * (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TInfinity)
            {
                if (c2.type == EquVar.TDouble) return (TInfinity)c1.obj * (TInfinity)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TInfinity)c1.obj * (TInfinity)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)c1.obj * (TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)(TInfinity)c1.obj * (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TInfinity)c1.obj * (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TInfinity)c1.obj * (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TComplex)
            {
                if (c2.type == EquVar.TDouble) return (TComplex)c1.obj * (TComplex)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TComplex)c1.obj * (TComplex)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TComplex)c1.obj * (TComplex)(TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)c1.obj * (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TComplex)c1.obj * (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TComplex)c1.obj * (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TMatrix)
            {
                // A matrix times a matrix goes straight to TMatrix's *, so size checks for
                // incompatible shapes are made there, if anywhere.
                if (c2.type == EquVar.TDouble) return (TMatrix)c1.obj * (TMatrix)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TMatrix)c1.obj * (TMatrix)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TMatrix)c1.obj * (TMatrix)(TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TMatrix)c1.obj * (TMatrix)(TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)c1.obj * (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TMatrix)c1.obj * (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TSystem)
            {
                if (c2.type == EquVar.TDouble) return (TSystem)c1.obj * (TSystem)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TSystem)c1.obj * (TSystem)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TSystem)c1.obj * (TSystem)(TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TSystem)c1.obj * (TSystem)(TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TSystem)c1.obj * (TSystem)(TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)c1.obj * (TSystem)c2.obj;
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[6]);
        }
        /// <summary>
        /// Uses the same promotion as +. Division by a zero TDouble or TDrob is left to the typed
        /// operator, and TInfinity takes over as soon as either side is an infinity.
        /// </summary>
        public static TNumber operator /(TNumber c1, TNumber c2)
        {
            if (c1.type == EquVar.TDouble)
            {
                if (c2.type == EquVar.TDouble) return (TDouble)c1.obj / (TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TDrob)(TDouble)c1.obj / (TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)(TDouble)c1.obj / (TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)(TDouble)c1.obj / (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TDouble)c1.obj / (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TDouble)c1.obj / (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TDrob)
            {
                if (c2.type == EquVar.TDouble) return (TDrob)c1.obj / (TDrob)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TDrob)c1.obj / (TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)(TDrob)c1.obj / (TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)(TDrob)c1.obj / (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TDrob)c1.obj / (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TDrob)c1.obj / (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TInfinity)
            {
                if (c2.type == EquVar.TDouble) return (TInfinity)c1.obj / (TInfinity)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TInfinity)c1.obj / (TInfinity)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)c1.obj / (TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)(TInfinity)c1.obj / (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TInfinity)c1.obj / (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TInfinity)c1.obj / (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TComplex)
            {
                if (c2.type == EquVar.TDouble) return (TComplex)c1.obj / (TComplex)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TComplex)c1.obj / (TComplex)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TComplex)c1.obj / (TComplex)(TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)c1.obj / (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TComplex)c1.obj / (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TComplex)c1.obj / (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TMatrix)
            {
                // A matrix divided by a scalar turns the scalar into a TMatrix first, so this is
                // always matrix-by-matrix division in TMatrix.
                if (c2.type == EquVar.TDouble) return (TMatrix)c1.obj / (TMatrix)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TMatrix)c1.obj / (TMatrix)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TMatrix)c1.obj / (TMatrix)(TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TMatrix)c1.obj / (TMatrix)(TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)c1.obj / (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TMatrix)c1.obj / (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TSystem)
            {
                if (c2.type == EquVar.TDouble) return (TSystem)c1.obj / (TSystem)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TSystem)c1.obj / (TSystem)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TSystem)c1.obj / (TSystem)(TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TSystem)c1.obj / (TSystem)(TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TSystem)c1.obj / (TSystem)(TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)c1.obj / (TSystem)c2.obj;
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[6]);
        }
        /// <summary>
        /// Ordering is defined only among the real kinds TDouble, TDrob and TInfinity, with the
        /// same promotion as the arithmetic operators; a complex, matrix or system operand on
        /// either side throws with message 6.
        /// </summary>
        public static bool operator >(TNumber c1, TNumber c2)
        {
            if (c1.type == EquVar.TDouble)
            {
                if (c2.type == EquVar.TDouble) return (TDouble)c1.obj > (TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TDrob)(TDouble)c1.obj > (TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)(TDouble)c1.obj > (TInfinity)c2.obj;
            }
            else if (c1.type == EquVar.TDrob)
            {
                if (c2.type == EquVar.TDouble) return (TDrob)c1.obj > (TDrob)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TDrob)c1.obj > (TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)(TDrob)c1.obj > (TInfinity)c2.obj;
            }
            else if (c1.type == EquVar.TInfinity)
            {
                if (c2.type == EquVar.TDouble) return (TInfinity)c1.obj > (TInfinity)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TInfinity)c1.obj > (TInfinity)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)c1.obj > (TInfinity)c2.obj;
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[6]);
        }
        /// <summary>
        /// Mirrors &gt; over the same three kinds. This class declares no &lt;= or &gt;=.
        /// </summary>
        public static bool operator <(TNumber c1, TNumber c2)
        {
            if (c1.type == EquVar.TDouble)
            {
                if (c2.type == EquVar.TDouble) return (TDouble)c1.obj < (TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TDrob)(TDouble)c1.obj < (TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)(TDouble)c1.obj < (TInfinity)c2.obj;
            }
            else if (c1.type == EquVar.TDrob)
            {
                if (c2.type == EquVar.TDouble) return (TDrob)c1.obj < (TDrob)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TDrob)c1.obj < (TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)(TDrob)c1.obj < (TInfinity)c2.obj;
            }
            else if (c1.type == EquVar.TInfinity)
            {
                if (c2.type == EquVar.TDouble) return (TInfinity)c1.obj < (TInfinity)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TInfinity)c1.obj < (TInfinity)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)c1.obj < (TInfinity)c2.obj;
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[6]);
        }
        /// <summary>
        /// Compares two values for equality after null checks and promotion.
        /// </summary>
        public static bool operator ==(TNumber c1, TNumber c2)
        {
            // The casts to object make the null tests plain reference comparisons instead of
            // recursive calls to this operator. Two null references are equal and exactly one null
            // gives false, before any tag is read.
            if ((object)c1 == null || (object)c2 == null) return (!((object)c1 != null) && !((object)c2 != null)); else {
                // Every pairing of the six kinds is accepted and compared in the higher-ranked
                // type, so a TDrob compared with a TComplex is converted to TComplex first. A
                // TInfinity paired with a TComplex, TMatrix or TSystem is likewise lifted into
                // that wider type.
                if (c1.type == EquVar.TDouble)
                {
                    if (c2.type == EquVar.TDouble) return (TDouble)c1.obj == (TDouble)c2.obj;
                    else if (c2.type == EquVar.TDrob) return (TDrob)(TDouble)c1.obj == (TDrob)c2.obj;
                    else if (c2.type == EquVar.TComplex) return (TComplex)(TDouble)c1.obj == (TComplex)c2.obj;
                    else if (c2.type == EquVar.TMatrix) return (TMatrix)(TDouble)c1.obj == (TMatrix)c2.obj;
                    else if (c2.type == EquVar.TSystem) return (TSystem)(TDouble)c1.obj == (TSystem)c2.obj;
                    else if (c2.type == EquVar.TInfinity) return (TInfinity)(TDouble)c1.obj == (TInfinity)c2.obj;
                }
                else if (c1.type == EquVar.TDrob)
                {
                    if (c2.type == EquVar.TDouble) return (TDrob)c1.obj == (TDrob)(TDouble)c2.obj;
                    else if (c2.type == EquVar.TDrob) return (TDrob)c1.obj == (TDrob)c2.obj;
                    else if (c2.type == EquVar.TComplex) return (TComplex)(TDrob)c1.obj == (TComplex)c2.obj;
                    else if (c2.type == EquVar.TMatrix) return (TMatrix)(TDrob)c1.obj == (TMatrix)c2.obj;
                    else if (c2.type == EquVar.TSystem) return (TSystem)(TDrob)c1.obj == (TSystem)c2.obj;
                    else if (c2.type == EquVar.TInfinity) return (TInfinity)(TDrob)c1.obj == (TInfinity)c2.obj;
                }
                else if (c1.type == EquVar.TComplex)
                {
                    if (c2.type == EquVar.TDouble) return (TComplex)c1.obj == (TComplex)(TDouble)c2.obj;
                    else if (c2.type == EquVar.TDrob) return (TComplex)c1.obj == (TComplex)(TDrob)c2.obj;
                    else if (c2.type == EquVar.TComplex) return (TComplex)c1.obj == (TComplex)c2.obj;
                    else if (c2.type == EquVar.TMatrix) return (TMatrix)(TComplex)c1.obj == (TMatrix)c2.obj;
                    else if (c2.type == EquVar.TSystem) return (TSystem)(TComplex)c1.obj == (TSystem)c2.obj;
                    else if (c2.type == EquVar.TInfinity) return (TComplex)c1.obj == (TComplex)(TInfinity)c2.obj;
                }
                else if (c1.type == EquVar.TMatrix)
                {
                    if (c2.type == EquVar.TDouble) return (TMatrix)c1.obj == (TMatrix)(TDouble)c2.obj;
                    else if (c2.type == EquVar.TDrob) return (TMatrix)c1.obj == (TMatrix)(TDrob)c2.obj;
                    else if (c2.type == EquVar.TComplex) return (TMatrix)c1.obj == (TMatrix)(TComplex)c2.obj;
                    else if (c2.type == EquVar.TMatrix) return (TMatrix)c1.obj == (TMatrix)c2.obj;
                    else if (c2.type == EquVar.TSystem) return (TSystem)(TMatrix)c1.obj == (TSystem)c2.obj;
                    else if (c2.type == EquVar.TInfinity) return (TMatrix)c1.obj == (TMatrix)(TInfinity)c2.obj;
                }
                else if (c1.type == EquVar.TSystem)
                {
                    if (c2.type == EquVar.TDouble) return (TSystem)c1.obj == (TSystem)(TDouble)c2.obj;
                    else if (c2.type == EquVar.TDrob) return (TSystem)c1.obj == (TSystem)(TDrob)c2.obj;
                    else if (c2.type == EquVar.TComplex) return (TSystem)c1.obj == (TSystem)(TComplex)c2.obj;
                    else if (c2.type == EquVar.TMatrix) return (TSystem)c1.obj == (TSystem)(TMatrix)c2.obj;
                    else if (c2.type == EquVar.TSystem) return (TSystem)c1.obj == (TSystem)c2.obj;
                    else if (c2.type == EquVar.TInfinity) return (TSystem)c1.obj == (TSystem)(TInfinity)c2.obj;
                }
                else if (c1.type == EquVar.TInfinity)
                {
                    if (c2.type == EquVar.TDouble) return (TInfinity)c1.obj == (TInfinity)(TDouble)c2.obj;
                    else if (c2.type == EquVar.TDrob) return (TInfinity)c1.obj == (TInfinity)(TDrob)c2.obj;
                    else if (c2.type == EquVar.TComplex) return (TComplex)(TInfinity)c1.obj == (TComplex)c2.obj;
                    else if (c2.type == EquVar.TMatrix) return (TMatrix)(TInfinity)c1.obj == (TMatrix)c2.obj;
                    else if (c2.type == EquVar.TSystem) return (TSystem)(TInfinity)c1.obj == (TSystem)c2.obj;
                    else if (c2.type == EquVar.TInfinity) return (TInfinity)c1.obj == (TInfinity)c2.obj;
                }
                // Reached only when a tag is outside the six kinds; neither operand is null by
                // this point.
                throw new Exception(ioman.LangSelection.LanguageCanvas[6]);
            }
        }
        /// <summary>
        /// Defined as the negation of ==, so it throws for the same unsupported tags and treats two
        /// nulls as equal.
        /// </summary>
        public static bool operator !=(TNumber c1, TNumber c2) => !(c1 == c2);


        /// <summary>
        /// Raises this value to the power value, promoting as the operators do. The base is rebuilt
        /// as a new instance of the chosen kind and Power is called on that instance, not on obj.
        /// Some targets take the exponent as a TNumber; TDrob and TSystem receive it cast, through
        /// conversions from TNumber that those types must define, since this class declares none.
        /// </summary>
        public TNumber Power(TNumber value)
        {
            if (type == EquVar.TDouble)
            {
                // With a TDouble base, a TDrob exponent moves the work into TDrob, so 4 raised to
                // 1/2 is computed as a TDrob 4 raised to the TDrob 1/2.
                if (value.type == EquVar.TDouble) return new TDouble((TDouble)obj).Power(value);
                else if (value.type == EquVar.TDrob) return new TDrob((TDrob)(TDouble)obj).Power((TDrob)value);
                else if (value.type == EquVar.TInfinity) return new TInfinity((TDouble)obj).Power(value);
                else if (value.type == EquVar.TComplex) return new TComplex((TComplex)(TDouble)obj).Power(value);
                else if (value.type == EquVar.TMatrix) return new TMatrix((TDouble)obj).Power(value);
                else if (value.type == EquVar.TSystem) return new TSystem((TDouble)obj).Power((TSystem)value);
            }
            else if (type == EquVar.TDrob)
            {
                // A TDrob base uses TDrob.Power for both real exponent kinds; a TDouble exponent
                // reaches it through the (TDrob)value conversion.
                if (value.type == EquVar.TDouble) return new TDrob((TDrob)obj).Power((TDrob)value);
                else if (value.type == EquVar.TDrob) return new TDrob((TDrob)obj).Power((TDrob)value);
                else if (value.type == EquVar.TInfinity) return new TInfinity((TDrob)obj).Power(value);
                else if (value.type == EquVar.TComplex) return new TComplex((TComplex)(TDrob)obj).Power(value);
                else if (value.type == EquVar.TMatrix) return new TMatrix((TDrob)obj).Power(value);
                else if (value.type == EquVar.TSystem) return new TSystem((TDrob)obj).Power((TSystem)value);
            }
            else if (type == EquVar.TInfinity)
            {
                // An infinite base keeps TInfinity.Power for every real or infinite exponent and
                // widens only for complex, matrix or system exponents.
                if (value.type == EquVar.TDouble) return new TInfinity((TInfinity)obj).Power(value);
                else if (value.type == EquVar.TDrob) return new TInfinity((TInfinity)obj).Power(value);
                else if (value.type == EquVar.TInfinity) return new TInfinity((TInfinity)obj).Power(value);
                else if (value.type == EquVar.TComplex) return new TComplex((TComplex)(TInfinity)obj).Power(value);
                else if (value.type == EquVar.TMatrix) return new TMatrix((TInfinity)obj).Power(value);
                else if (value.type == EquVar.TSystem) return new TSystem((TInfinity)obj).Power((TSystem)value);
            }
            else if (type == EquVar.TComplex)
            {
                // A complex base handles every scalar exponent itself and receives the exponent
                // unconverted, as a TNumber.
                if (value.type == EquVar.TDouble) return new TComplex((TComplex)obj).Power(value);
                else if (value.type == EquVar.TDrob) return new TComplex((TComplex)obj).Power(value);
                else if (value.type == EquVar.TInfinity) return new TComplex((TComplex)obj).Power(value);
                else if (value.type == EquVar.TComplex) return new TComplex((TComplex)obj).Power(value);
                else if (value.type == EquVar.TMatrix) return new TMatrix((TComplex)obj).Power(value);
                else if (value.type == EquVar.TSystem) return new TSystem((TComplex)obj).Power((TSystem)value);
            }
            else if (type == EquVar.TMatrix)
            {
                // A matrix base keeps TMatrix.Power for every exponent but a TSystem, so a scalar
                // exponent is handed to TMatrix as it is.
                if (value.type == EquVar.TDouble) return new TMatrix((TMatrix)obj).Power(value);
                else if (value.type == EquVar.TDrob) return new TMatrix((TMatrix)obj).Power(value);
                else if (value.type == EquVar.TInfinity) return new TMatrix((TMatrix)obj).Power(value);
                else if (value.type == EquVar.TComplex) return new TMatrix((TMatrix)obj).Power(value);
                else if (value.type == EquVar.TMatrix) return new TMatrix((TMatrix)obj).Power(value);
                else if (value.type == EquVar.TSystem) return new TSystem((TMatrix)obj).Power((TSystem)value);
            }
            else if (type == EquVar.TSystem)
            {
                // A TSystem base forces the exponent into TSystem whatever its kind.
                if (value.type == EquVar.TDouble) return new TSystem((TSystem)obj).Power((TSystem)value);
                else if (value.type == EquVar.TDrob) return new TSystem((TSystem)obj).Power((TSystem)value);
                else if (value.type == EquVar.TInfinity) return new TSystem((TSystem)obj).Power((TSystem)value);
                else if (value.type == EquVar.TComplex) return new TSystem((TSystem)obj).Power((TSystem)value);
                else if (value.type == EquVar.TMatrix) return new TSystem((TSystem)obj).Power((TSystem)value);
                else if (value.type == EquVar.TSystem) return new TSystem((TSystem)obj).Power((TSystem)value);
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[6]);
        }
        /// <summary>
        /// Defined only for two matrices and left entirely to TMatrix.VMultiplication. Any other
        /// pairing throws with message 63, including a 1x1 matrix that was already narrowed to a
        /// scalar when it was wrapped.
        /// </summary>
        public TNumber VMultiplication(TNumber value)
        {
            if (this.type == EquVar.TMatrix && value.type == EquVar.TMatrix)
            {
                TMatrix z1 = (TMatrix)this.obj;
                TMatrix z2 = (TMatrix)value.obj;
                return (TNumber)z1.VMultiplication(z2);
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[63]);
        }

        /// <summary>
        /// Finds the roots of a polynomial whose coefficients form a single-column matrix, highest
        /// power first, so [2; -6] means 2x - 6. Two to five rows are accepted, which covers
        /// degrees 1 to 4, and each degree uses its closed formula in complex arithmetic. The
        /// result is a column of TComplex roots, narrowed to a scalar when only one root exists.
        /// The quartic path calls this method again for its resolvent cubic and for two quadratics.
        /// </summary>
        public TNumber Polyroots()
        {
            if (this.type == EquVar.TMatrix)
            {
                TMatrix coefs = (TMatrix)this.obj;
                // Shape check: exactly one column and 2 to 5 rows. A row vector or a longer column
                // falls through to the exception at the end.
                if (coefs.unit.GetLength(1) == 1 && coefs.unit.GetLength(0) > 1 && coefs.unit.GetLength(0) < 6)
                {
                    // A leading coefficient whose real and imaginary numerators are both zero is
                    // dropped and the shorter column is solved instead, so [0; 1; -3; 2] is
                    // handled as x^2 - 3x + 2. If dropping leaves a single coefficient, the
                    // TMatrix constructor narrows the 1x1 column to a scalar and the recursive
                    // call throws the final exception.
                    if (coefs.unit[0, 0].Re.num.D == 0 && coefs.unit[0, 0].Im.num.D == 0)
                    {
                        TMatrix roots = new TMatrix(new TComplex[coefs.unit.GetLength(0) - 1, 1]);
                        // Copies rows 1 onward, shifting each up by one.
                        for (int i = 0; i < roots.unit.GetLength(0); i++) roots.unit[i, 0] = coefs.unit[i + 1, 0];
                        return new TNumber(roots).Polyroots();
                    }
                    else if (coefs.unit.GetLength(0) == 2)
                    {
                        TMatrix roots = new TMatrix(new TComplex[1, 1]);
                        // Linear case ax + b: the root is 0 - b/a, so [2; -6] gives 0 - (-6/2) =
                        // 3. The cast to TNumber on return narrows the one-entry matrix to that
                        // scalar.
                        roots.unit[0, 0] = (TComplex)((TNumber)0d - coefs.unit[1, 0] / coefs.unit[0, 0]);
                        return (TNumber)roots;
                    }
                    else if (coefs.unit.GetLength(0) == 3)
                    {
                        TMatrix roots = new TMatrix(new TComplex[2, 1]);
                        // Quadratic discriminant b^2 - 4ac, computed on TNumber values and then
                        // cast to TComplex so that TComplex.Power takes the square root with
                        // exponent 1/2, even when the discriminant has narrowed to a real kind.
                        TComplex rad = (TComplex)new TComplex((TComplex)((TNumber)coefs.unit[1, 0] * (TNumber)coefs.unit[1, 0] - (TNumber)4d * (TNumber)coefs.unit[0, 0] * (TNumber)coefs.unit[2, 0])).Power((TNumber)new TDrob(1, 2));
                        // Quadratic formula (-b ± rad) / 2a. For [1; -3; 2] the discriminant is 9
                        // - 8 = 1, rad is 1, and the roots are (3 + 1)/2 = 2 and (3 - 1)/2 = 1,
                        // stored in that order.
                        roots.unit[0, 0] = (TComplex)(((TNumber)0d - (TNumber)coefs.unit[1, 0] + (TNumber)rad) / ((TNumber)2d * (TNumber)coefs.unit[0, 0]));
                        roots.unit[1, 0] = (TComplex)(((TNumber)0d - (TNumber)coefs.unit[1, 0] - (TNumber)rad) / ((TNumber)2d * (TNumber)coefs.unit[0, 0]));
                        return (TNumber)roots;
                    }
                    else if (coefs.unit.GetLength(0) == 4)
                    {
                        TMatrix roots = new TMatrix(new TComplex[3, 1]);
                        // General cubic with a, b, c, d taken from rows 0 to 3: rad is 3 times
                        // (4ac^3 - b^2c^2 + 27a^2d^2 - 18abcd + 4b^3d), which is -3 times the
                        // cubic discriminant.
                        TComplex rad = new TComplex((TComplex)((TNumber)3d * ((TNumber)4d * (TNumber)coefs.unit[0, 0] * (TNumber)coefs.unit[2, 0] * (TNumber)coefs.unit[2, 0] * (TNumber)coefs.unit[2, 0] - (TNumber)coefs.unit[1, 0] * (TNumber)coefs.unit[1, 0] * (TNumber)coefs.unit[2, 0] * (TNumber)coefs.unit[2, 0] + (TNumber)coefs.unit[0, 0] * (TNumber)coefs.unit[3, 0] * ((TNumber)27d * (TNumber)coefs.unit[0, 0] * (TNumber)coefs.unit[3, 0] - (TNumber)18d * (TNumber)coefs.unit[1, 0] * (TNumber)coefs.unit[2, 0]) + (TNumber)4d * (TNumber)coefs.unit[3, 0] * (TNumber)coefs.unit[1, 0] * (TNumber)coefs.unit[1, 0] * (TNumber)coefs.unit[1, 0])));
                        // rad2 is the cube root of 12a(3bc - 9ad + sqrt(rad)) - 8b^3. With D1 =
                        // 2b^3 - 9abc + 27a^2d and D0 = b^2 - 3ac, that radicand equals -8 times
                        // (D1 - sqrt(D1^2 - 4D0^3))/2, up to the sign of the square root. rad2
                        // therefore plays the part of -2C, where C is the usual cube-root term of
                        // the cubic formula.
                        TComplex rad2 = (TComplex)new TComplex((TComplex)((TNumber)12d * (TNumber)coefs.unit[0, 0] * ((TNumber)3d * (TNumber)coefs.unit[1, 0] * (TNumber)coefs.unit[2, 0] - (TNumber)9d * (TNumber)coefs.unit[0, 0] * (TNumber)coefs.unit[3, 0] + rad.Power((TNumber)new TDrob(1, 2))) - (TNumber)8d * (TNumber)coefs.unit[1, 0] * (TNumber)coefs.unit[1, 0] * (TNumber)coefs.unit[1, 0])).Power((TNumber)new TDrob(1, 3));
                        // q = (rad2/2 + 2·D0/rad2 - b) / 3a; substituting rad2 = -2C gives -(b + C
                        // + D0/C) / 3a, the first root of the cubic.
                        TComplex q = (TComplex)((rad2 / (TComplex)2d - (TNumber)2d * ((TNumber)3d * (TNumber)coefs.unit[2, 0] * (TNumber)coefs.unit[0, 0] - (TNumber)coefs.unit[1, 0] * (TNumber)coefs.unit[1, 0]) / (TNumber)rad2 - (TNumber)coefs.unit[1, 0]) / ((TNumber)3d * (TNumber)coefs.unit[0, 0]));
                        // The other two roots come from deflating by q. With p = b + aq they solve
                        // ax^2 + px - d/q = 0, whose constant follows from the product of all
                        // three roots being -d/a; that gives the discriminant p^2 + 4ad/q used
                        // next.
                        TComplex p = (TComplex)((TNumber)coefs.unit[1, 0] + (TNumber)coefs.unit[0, 0] * (TNumber)q);
                        TComplex rad3 = (TComplex)new TComplex((TComplex)(p * p + (TNumber)4d * (TNumber)coefs.unit[0, 0] * (TNumber)coefs.unit[3, 0] / (TNumber)q)).Power((TNumber)new TDrob(1, 2));
                        roots.unit[0, 0] = q;
                        // For [1; -6; 11; -6], if q comes out as 1, then p is -5, rad3 is sqrt(25
                        // - 24) = 1, and these two roots are (5 + 1)/2 = 3 and (5 - 1)/2 = 2.
                        roots.unit[1, 0] = (TComplex)(((TNumber)0d - (TNumber)p + (TNumber)rad3) / ((TNumber)2d * (TNumber)coefs.unit[0, 0]));
                        roots.unit[2, 0] = (TComplex)(((TNumber)0d - (TNumber)p - (TNumber)rad3) / ((TNumber)2d * (TNumber)coefs.unit[0, 0]));
                        return (TNumber)roots;
                    }
                    else if (coefs.unit.GetLength(0) == 5)
                    {
                        // Quartic: dividing by the leading coefficient gives x^4 + ax^3 + bx^2 +
                        // cx + d, and substituting x = y - a/4 removes the cubic term. That leaves
                        // y^4 = py^2 + qy + r, with p, q and r computed next.
                        TComplex a = (TComplex)(coefs.unit[1, 0] / coefs.unit[0, 0]);
                        TComplex b = (TComplex)(coefs.unit[2, 0] / coefs.unit[0, 0]);
                        TComplex c = (TComplex)(coefs.unit[3, 0] / coefs.unit[0, 0]);
                        TComplex d = (TComplex)(coefs.unit[4, 0] / coefs.unit[0, 0]);
                        // For x^4 - 5x^2 + 4, a and c are 0, b is -5 and d is 4, so p = 5, q = 0
                        // and r = -4.
                        TComplex p = (TComplex)((TNumber)3d * (TNumber)a * (TNumber)a / (TNumber)8d - (TNumber)b);
                        TComplex q = (TComplex)((TNumber)b * (TNumber)a / (TNumber)2d - (TNumber)c - (TNumber)a * (TNumber)a * (TNumber)a / (TNumber)8d);
                        TComplex r = (TComplex)((TNumber)3d * (TNumber)a * (TNumber)a * (TNumber)a * (TNumber)a / (TNumber)256d - (TNumber)d + (TNumber)c * (TNumber)a / (TNumber)4d - (TNumber)b * (TNumber)a * (TNumber)a / (TNumber)16d);
                        // Resolvent cubic 8z^3 + 4pz^2 + 8rz + (4pr - q^2) = 0. For one of its
                        // roots z, the right side of (y^2 + z)^2 = (p + 2z)y^2 + qy + z^2 + r is a
                        // perfect square. In the example it reads 8z^3 + 20z^2 - 32z - 80, with
                        // roots 2, -2 and -5/2. The leading 8 keeps it on the cubic branch, so
                        // three roots come back.
                        TMatrix y = (TMatrix)new TNumber(new TMatrix(new TComplex[,]
                        {
                            {
                                (TComplex)8d
                            },
                            {
                                (TComplex)((TComplex)4d * p)
                            },
                            {
                                (TComplex)((TComplex)8d * r)
                            },
                            {
                                (TComplex)((TNumber)4d * (TNumber)p * (TNumber)r - (TNumber)q * (TNumber)q)
                            }
                        })).Polyroots();
                        TComplex z = null;
                        // halfa2 is -p/2, the one value z must not take: there p + 2z is zero and
                        // cv1 below would be a zero divisor. In the example -5/2 is skipped and 2
                        // or -2 is taken, whichever the cubic branch listed first.
                        TComplex halfa2 = (TComplex)((TNumber)0d - p / (TComplex)2d);
                        for (int i = 0; i < 3; i++)
                        {
                            // The comparison is exact, on the numerators and denominators of both
                            // parts, so a root that differs from -p/2 only by rounding counts as
                            // usable.
                            if (y.unit[i, 0].Re.num.D != halfa2.Re.num.D || y.unit[i, 0].Re.den.D != halfa2.Re.den.D ||
                                y.unit[i, 0].Im.num.D != halfa2.Im.num.D || y.unit[i, 0].Im.den.D != halfa2.Im.den.D)
                            {
                                z = y.unit[i, 0];
                                break;
                            }
                        }
                        // A triple resolvent root at -p/2 leaves z null and ends here with message
                        // 57.
                        if ((object)z == null) throw new Exception(ioman.LangSelection.LanguageCanvas[57]);
                        // cv1 = sqrt(p + 2z), which makes the right side (cv1·y + q/(2·cv1))^2;
                        // with z = 2 in the example, cv1 is 3.
                        TComplex cv1 = (TComplex)new TNumber((TNumber)p + (TNumber)2d * (TNumber)z).Power((TNumber)new TDrob(1, 2));
                        TMatrix tm;
                        // Taking both signs of that square root gives two quadratics. As written
                        // here their roots are w = -y, so each result has a/4 added and is then
                        // subtracted from zero, giving x = -(w + a/4) = y - a/4. This one is w^2 -
                        // cv1·w + z + q/(2·cv1); in the example w^2 - 3w + 2 gives w = 1 and 2, so
                        // x = -1 and -2.
                        tm = (TMatrix)((TNumber)0d - (new TNumber(new TMatrix(new TComplex[,]
                        {
                            {
                                (TComplex)1d
                            },
                            {
                                (TComplex)((TComplex)0d - cv1)
                            },
                            {
                                (TComplex)((TNumber)q / ((TComplex)2d * cv1) + (TNumber)z)
                            }
                        })).Polyroots() + a / (TComplex)4d));
                        TMatrix tm2;
                        // The other sign, w^2 + cv1·w + z - q/(2·cv1); in the example w^2 + 3w + 2
                        // gives w = -1 and -2, so x = 1 and 2, completing the roots ±1 and ±2.
                        tm2 = (TMatrix)((TNumber)0d - (new TNumber(new TMatrix(new TComplex[,]
                        {
                            {
                                (TComplex)1d
                            },
                            {
                                cv1
                            },
                            {
                                (TComplex)((TNumber)z - (TNumber)q / ((TComplex)2d * cv1))
                            }
                        })).Polyroots() + a / (TComplex)4d));
                        // Each inner call had leading coefficient 1, so it took the quadratic
                        // branch and returned two rows; the two pairs are stacked, the tm pair
                        // first and then the tm2 pair.
                        return (TNumber)new TMatrix(new TComplex[,]
                        {
                            {
                                tm.unit[0, 0]
                            },
                            {
                                tm.unit[1, 0]
                            },
                            {
                                tm2.unit[0, 0]
                            },
                            {
                                tm2.unit[1, 0]
                            }
                        });
                    }
                }
            }
            // Any kind or shape outside the cases above ends here with messages 64 and 68 joined
            // by a space, including a scalar and a column reduced to a constant.
            throw new Exception(ioman.LangSelection.LanguageCanvas[64] + " " + ioman.LangSelection.LanguageCanvas[68]);
        }

        /// <summary>
        /// A real value is turned into a complex number with a zero imaginary part and converted by
        /// TComplex.xy2pol. Infinities, matrices and systems throw with message 4.
        /// </summary>
        public TNumber xy2pol()
        {
            if (this.type == EquVar.TDouble)
            {
                TDouble z = (TDouble)this.obj;
                return new TComplex(z, (TDouble)0d).xy2pol();
            }
            else if (this.type == EquVar.TDrob)
            {
                TDrob z = (TDrob)this.obj;
                return new TComplex(z, (TDrob)0d).xy2pol();
            }
            else if (this.type == EquVar.TComplex)
            {
                TComplex z = (TComplex)this.obj;
                return z.xy2pol();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[4]);
        }
        /// <summary>
        /// Two-argument form: both arguments are lifted to TComplex whatever their real or complex
        /// kind, using the TNumber-to-TComplex conversion for value. Infinities, matrices and
        /// systems are not accepted and end with message 6.
        /// </summary>
        public TNumber xy2pol(TNumber value)
        {
            if (type == EquVar.TDouble)
            {
                if (value.type == EquVar.TDouble) return new TComplex((TComplex)(TDouble)obj).xy2pol((TComplex)value);
                else if (value.type == EquVar.TDrob) return new TComplex((TComplex)(TDouble)obj).xy2pol((TComplex)value);
                else if (value.type == EquVar.TComplex) return new TComplex((TComplex)(TDouble)obj).xy2pol((TComplex)value);
            }
            else if (type == EquVar.TDrob)
            {
                if (value.type == EquVar.TDouble) return new TComplex((TComplex)(TDrob)obj).xy2pol((TComplex)value);
                else if (value.type == EquVar.TDrob) return new TComplex((TComplex)(TDrob)obj).xy2pol((TComplex)value);
                else if (value.type == EquVar.TComplex) return new TComplex((TComplex)(TDrob)obj).xy2pol((TComplex)value);
            }
            else if (type == EquVar.TComplex)
            {
                if (value.type == EquVar.TDouble) return new TComplex((TComplex)obj).xy2pol((TComplex)value);
                else if (value.type == EquVar.TDrob) return new TComplex((TComplex)obj).xy2pol((TComplex)value);
                else if (value.type == EquVar.TComplex) return new TComplex((TComplex)obj).xy2pol((TComplex)value);
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[6]);
        }
        /// <summary>
        /// Mirror of the two-argument xy2pol; the same lifted pair goes to TComplex.pol2xy.
        /// </summary>
        public TNumber pol2xy(TNumber value)
        {
            if (type == EquVar.TDouble)
            {
                if (value.type == EquVar.TDouble) return new TComplex((TComplex)(TDouble)obj).pol2xy((TComplex)value);
                else if (value.type == EquVar.TDrob) return new TComplex((TComplex)(TDouble)obj).pol2xy((TComplex)value);
                else if (value.type == EquVar.TComplex) return new TComplex((TComplex)(TDouble)obj).pol2xy((TComplex)value);
            }
            else if (type == EquVar.TDrob)
            {
                if (value.type == EquVar.TDouble) return new TComplex((TComplex)(TDrob)obj).pol2xy((TComplex)value);
                else if (value.type == EquVar.TDrob) return new TComplex((TComplex)(TDrob)obj).pol2xy((TComplex)value);
                else if (value.type == EquVar.TComplex) return new TComplex((TComplex)(TDrob)obj).pol2xy((TComplex)value);
            }
            else if (type == EquVar.TComplex)
            {
                if (value.type == EquVar.TDouble) return new TComplex((TComplex)obj).pol2xy((TComplex)value);
                else if (value.type == EquVar.TDrob) return new TComplex((TComplex)obj).pol2xy((TComplex)value);
                else if (value.type == EquVar.TComplex) return new TComplex((TComplex)obj).pol2xy((TComplex)value);
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[6]);
        }

        public TNumber Sin()
        {
            if (this.type == EquVar.TDouble)
            {
                TDouble z = (TDouble)this.obj;
                return z.Sin();
            }
            else if (this.type == EquVar.TDrob)
            {
                TDrob z = (TDrob)this.obj;
                return new TDouble(z.ToDouble(false)).Sin();
            }
            else if (this.type == EquVar.TInfinity)
            {
                TInfinity z = (TInfinity)this.obj;
                return z.Sin();
            }
            else if (this.type == EquVar.TComplex)
            {
                TComplex z = (TComplex)this.obj;
                return z.Sin();
            }
            else if (this.type == EquVar.TSystem)
            {
                TSystem z = (TSystem)this.obj;
                return z.Sin();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[4]);
        }
        /// <summary>
        /// Same dispatch as Sin: fractions go through their double, and matrices are rejected with
        /// message 4.
        /// </summary>
        public TNumber Cos()
        {
            if (this.type == EquVar.TDouble)
            {
                TDouble z = (TDouble)this.obj;
                return z.Cos();
            }
            else if (this.type == EquVar.TDrob)
            {
                TDrob z = (TDrob)this.obj;
                return new TDouble(z.ToDouble(false)).Cos();
            }
            else if (this.type == EquVar.TInfinity)
            {
                TInfinity z = (TInfinity)this.obj;
                return z.Cos();
            }
            else if (this.type == EquVar.TComplex)
            {
                TComplex z = (TComplex)this.obj;
                return z.Cos();
            }
            else if (this.type == EquVar.TSystem)
            {
                TSystem z = (TSystem)this.obj;
                return z.Cos();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[4]);
        }
        /// <summary>
        /// Same dispatch as Sin; poles of the tangent are left to each type's Tan.
        /// </summary>
        public TNumber Tan()
        {
            if (this.type == EquVar.TDouble)
            {
                TDouble z = (TDouble)this.obj;
                return z.Tan();
            }
            else if (this.type == EquVar.TDrob)
            {
                TDrob z = (TDrob)this.obj;
                return new TDouble(z.ToDouble(false)).Tan();
            }
            else if (this.type == EquVar.TInfinity)
            {
                TInfinity z = (TInfinity)this.obj;
                return z.Tan();
            }
            else if (this.type == EquVar.TComplex)
            {
                TComplex z = (TComplex)this.obj;
                return z.Tan();
            }
            else if (this.type == EquVar.TSystem)
            {
                TSystem z = (TSystem)this.obj;
                return z.Tan();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[4]);
        }
        /// <summary>
        /// Same dispatch as Sin; a zero argument is left to each type's Cot.
        /// </summary>
        public TNumber Cot()
        {
            if (this.type == EquVar.TDouble)
            {
                TDouble z = (TDouble)this.obj;
                return z.Cot();
            }
            else if (this.type == EquVar.TDrob)
            {
                TDrob z = (TDrob)this.obj;
                return new TDouble(z.ToDouble(false)).Cot();
            }
            else if (this.type == EquVar.TInfinity)
            {
                TInfinity z = (TInfinity)this.obj;
                return z.Cot();
            }
            else if (this.type == EquVar.TComplex)
            {
                TComplex z = (TComplex)this.obj;
                return z.Cot();
            }
            else if (this.type == EquVar.TSystem)
            {
                TSystem z = (TSystem)this.obj;
                return z.Cot();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[4]);
        }

        /// <summary>
        /// Real arguments are cast up to TComplex before the call, so the complex implementation
        /// handles every real input. TInfinity and TMatrix have no branch and throw with message 4.
        /// </summary>
        public TNumber ASin()
        {
            if (this.type == EquVar.TDouble)
            {
                TComplex z = (TComplex)(TDouble)this.obj;
                return z.ASin();
            }
            else if (this.type == EquVar.TDrob)
            {
                TComplex z = (TComplex)(TDrob)this.obj;
                return z.ASin();
            }
            else if (this.type == EquVar.TComplex)
            {
                TComplex z = (TComplex)this.obj;
                return z.ASin();
            }
            else if (this.type == EquVar.TSystem)
            {
                TSystem z = (TSystem)this.obj;
                return z.ASin();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[4]);
        }
        /// <summary>
        /// Same lifting as ASin: reals become TComplex first, so TComplex.ACos handles every real
        /// input.
        /// </summary>
        public TNumber ACos()
        {
            if (this.type == EquVar.TDouble)
            {
                TComplex z = (TComplex)(TDouble)this.obj;
                return z.ACos();
            }
            else if (this.type == EquVar.TDrob)
            {
                TComplex z = (TComplex)(TDrob)this.obj;
                return z.ACos();
            }
            else if (this.type == EquVar.TComplex)
            {
                TComplex z = (TComplex)this.obj;
                return z.ACos();
            }
            else if (this.type == EquVar.TSystem)
            {
                TSystem z = (TSystem)this.obj;
                return z.ACos();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[4]);
        }
        /// <summary>
        /// Same lifting as ASin; infinities have no branch here even though Tan accepts them.
        /// </summary>
        public TNumber ATan()
        {
            if (this.type == EquVar.TDouble)
            {
                TComplex z = (TComplex)(TDouble)this.obj;
                return z.ATan();
            }
            else if (this.type == EquVar.TDrob)
            {
                TComplex z = (TComplex)(TDrob)this.obj;
                return z.ATan();
            }
            else if (this.type == EquVar.TComplex)
            {
                TComplex z = (TComplex)this.obj;
                return z.ATan();
            }
            else if (this.type == EquVar.TSystem)
            {
                TSystem z = (TSystem)this.obj;
                return z.ATan();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[4]);
        }
        /// <summary>
        /// Same lifting as ASin, with infinities and matrices rejected with message 4.
        /// </summary>
        public TNumber ACot()
        {
            if (this.type == EquVar.TDouble)
            {
                TComplex z = (TComplex)(TDouble)this.obj;
                return z.ACot();
            }
            else if (this.type == EquVar.TDrob)
            {
                TComplex z = (TComplex)(TDrob)this.obj;
                return z.ACot();
            }
            else if (this.type == EquVar.TComplex)
            {
                TComplex z = (TComplex)this.obj;
                return z.ACot();
            }
            else if (this.type == EquVar.TSystem)
            {
                TSystem z = (TSystem)this.obj;
                return z.ACot();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[4]);
        }

        /// <summary>
        /// Real arguments become a TComplex with a zero imaginary part, built by the two-part
        /// TComplex constructor rather than a cast, and the complex version runs. TInfinity and
        /// TMatrix throw with message 4.
        /// </summary>
        public TNumber ASinH()
        {
            if (this.type == EquVar.TDouble)
            {
                TDouble z = (TDouble)this.obj;
                return new TComplex(z, (TDouble)0d).ASinH();
            }
            else if (this.type == EquVar.TDrob)
            {
                TDrob z = (TDrob)this.obj;
                return new TComplex(z, (TDrob)0d).ASinH();
            }
            else if (this.type == EquVar.TComplex)
            {
                TComplex z = (TComplex)this.obj;
                return z.ASinH();
            }
            else if (this.type == EquVar.TSystem)
            {
                TSystem z = (TSystem)this.obj;
                return z.ASinH();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[4]);
        }
        /// <summary>
        /// Same lifting as ASinH, so real inputs of every size go to TComplex.ACosH.
        /// </summary>
        public TNumber ACosH()
        {
            if (this.type == EquVar.TDouble)
            {
                TDouble z = (TDouble)this.obj;
                return new TComplex(z, (TDouble)0d).ACosH();
            }
            else if (this.type == EquVar.TDrob)
            {
                TDrob z = (TDrob)this.obj;
                return new TComplex(z, (TDrob)0d).ACosH();
            }
            else if (this.type == EquVar.TComplex)
            {
                TComplex z = (TComplex)this.obj;
                return z.ACosH();
            }
            else if (this.type == EquVar.TSystem)
            {
                TSystem z = (TSystem)this.obj;
                return z.ACosH();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[4]);
        }
        /// <summary>
        /// Same lifting as ASinH; what TComplex.ATanH returns at 1 or -1 is decided there.
        /// </summary>
        public TNumber ATanH()
        {
            if (this.type == EquVar.TDouble)
            {
                TDouble z = (TDouble)this.obj;
                return new TComplex(z, (TDouble)0d).ATanH();
            }
            else if (this.type == EquVar.TDrob)
            {
                TDrob z = (TDrob)this.obj;
                return new TComplex(z, (TDrob)0d).ATanH();
            }
            else if (this.type == EquVar.TComplex)
            {
                TComplex z = (TComplex)this.obj;
                return z.ATanH();
            }
            else if (this.type == EquVar.TSystem)
            {
                TSystem z = (TSystem)this.obj;
                return z.ATanH();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[4]);
        }
        /// <summary>
        /// Same lifting as ASinH, with infinities and matrices rejected.
        /// </summary>
        public TNumber ACotH()
        {
            if (this.type == EquVar.TDouble)
            {
                TDouble z = (TDouble)this.obj;
                return new TComplex(z, (TDouble)0d).ACotH();
            }
            else if (this.type == EquVar.TDrob)
            {
                TDrob z = (TDrob)this.obj;
                return new TComplex(z, (TDrob)0d).ACotH();
            }
            else if (this.type == EquVar.TComplex)
            {
                TComplex z = (TComplex)this.obj;
                return z.ACotH();
            }
            else if (this.type == EquVar.TSystem)
            {
                TSystem z = (TSystem)this.obj;
                return z.ACotH();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[4]);
        }

        /// <summary>
        /// Real arguments are cast to TComplex and passed through the TComplex(TComplex)
        /// constructor before SinH runs. Infinities and matrices throw with message 4.
        /// </summary>
        public TNumber SinH()
        {
            if (this.type == EquVar.TDouble)
            {
                TDouble z = (TDouble)this.obj;
                return new TComplex((TComplex)z).SinH();
            }
            else if (this.type == EquVar.TDrob)
            {
                TDrob z = (TDrob)this.obj;
                return new TComplex((TComplex)z).SinH();
            }
            else if (this.type == EquVar.TComplex)
            {
                TComplex z = (TComplex)this.obj;
                return z.SinH();
            }
            else if (this.type == EquVar.TSystem)
            {
                TSystem z = (TSystem)this.obj;
                return z.SinH();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[4]);
        }
        /// <summary>
        /// Same lifting as SinH; real inputs are always answered by TComplex.CosH.
        /// </summary>
        public TNumber CosH()
        {
            if (this.type == EquVar.TDouble)
            {
                TDouble z = (TDouble)this.obj;
                return new TComplex((TComplex)z).CosH();
            }
            else if (this.type == EquVar.TDrob)
            {
                TDrob z = (TDrob)this.obj;
                return new TComplex((TComplex)z).CosH();
            }
            else if (this.type == EquVar.TComplex)
            {
                TComplex z = (TComplex)this.obj;
                return z.CosH();
            }
            else if (this.type == EquVar.TSystem)
            {
                TSystem z = (TSystem)this.obj;
                return z.CosH();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[4]);
        }
        /// <summary>
        /// Same lifting as SinH, with no branch for infinities.
        /// </summary>
        public TNumber TanH()
        {
            if (this.type == EquVar.TDouble)
            {
                TDouble z = (TDouble)this.obj;
                return new TComplex((TComplex)z).TanH();
            }
            else if (this.type == EquVar.TDrob)
            {
                TDrob z = (TDrob)this.obj;
                return new TComplex((TComplex)z).TanH();
            }
            else if (this.type == EquVar.TComplex)
            {
                TComplex z = (TComplex)this.obj;
                return z.TanH();
            }
            else if (this.type == EquVar.TSystem)
            {
                TSystem z = (TSystem)this.obj;
                return z.TanH();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[4]);
        }
        /// <summary>
        /// Same lifting as SinH; a zero argument is left to TComplex.CotH.
        /// </summary>
        public TNumber CotH()
        {
            if (this.type == EquVar.TDouble)
            {
                TDouble z = (TDouble)this.obj;
                return new TComplex((TComplex)z).CotH();
            }
            else if (this.type == EquVar.TDrob)
            {
                TDrob z = (TDrob)this.obj;
                return new TComplex((TComplex)z).CotH();
            }
            else if (this.type == EquVar.TComplex)
            {
                TComplex z = (TComplex)this.obj;
                return z.CotH();
            }
            else if (this.type == EquVar.TSystem)
            {
                TSystem z = (TSystem)this.obj;
                return z.CotH();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[4]);
        }

        /// <summary>
        /// Reals are measured as complex numbers with a zero imaginary part, and the TComplex.Abs
        /// result is wrapped and narrowed. Infinities and matrices throw with message 4.
        /// </summary>
        public TNumber Abs()
        {
            if (type == EquVar.TDouble)
            {
                TDouble x = (TDouble)obj;
                return (TNumber)new TComplex(x, (TDouble)0d).Abs();
            }
            else if (type == EquVar.TDrob)
            {
                TDrob x = (TDrob)obj;
                return (TNumber)new TComplex(x, (TDrob)0d).Abs();
            }
            else if (type == EquVar.TComplex)
            {
                TComplex x = (TComplex)obj;
                return (TNumber)x.Abs();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem x = (TSystem)obj;
                return x.Abs();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[4]);
        }
        /// <summary>
        /// Reals go through TComplex.Arg as points on the real axis, so negative and positive reals
        /// are told apart there. Infinities and matrices throw.
        /// </summary>
        public TNumber Arg()
        {
            if (type == EquVar.TDouble)
            {
                TDouble x = (TDouble)obj;
                return (TNumber)new TComplex(x, (TDouble)0d).Arg();
            }
            else if (type == EquVar.TDrob)
            {
                TDrob x = (TDrob)obj;
                return (TNumber)new TComplex(x, (TDrob)0d).Arg();
            }
            else if (type == EquVar.TComplex)
            {
                TComplex x = (TComplex)obj;
                return (TNumber)x.Arg();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem x = (TSystem)obj;
                return x.Arg();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[4]);
        }
        /// <summary>
        /// Reals are lifted to complex as in Abs, so the logarithm of a negative real comes from
        /// TComplex.Ln; a TInfinity has its own Ln here.
        /// </summary>
        public TNumber Ln()
        {
            if (type == EquVar.TDouble)
            {
                TDouble x = (TDouble)obj;
                return (TNumber)new TComplex(x, (TDouble)0d).Ln();
            }
            else if (type == EquVar.TDrob)
            {
                TDrob x = (TDrob)obj;
                return (TNumber)new TComplex(x, (TDrob)0d).Ln();
            }
            else if (type == EquVar.TInfinity)
            {
                TInfinity x = (TInfinity)obj;
                return x.Ln();
            }
            else if (type == EquVar.TComplex)
            {
                TComplex x = (TComplex)obj;
                return (TNumber)x.Ln();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem x = (TSystem)obj;
                return x.Ln();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[4]);
        }
        /// <summary>
        /// Logarithm of this value in the given Base. Real and complex pairs are lifted to
        /// TComplex, an infinity paired with a real stays in TInfinity, and a TSystem on either
        /// side moves the work into TSystem with the other side passed as a TNumber. A TMatrix on
        /// either side has no branch and throws with message 4.
        /// </summary>
        public TNumber Log(TNumber Base)
        {
            if (type == EquVar.TDouble)
            {
                if (Base.type == EquVar.TDouble) return (TNumber)new TComplex((TComplex)(TDouble)obj).Log((TComplex)(TDouble)Base.obj);
                else if (Base.type == EquVar.TDrob) return (TNumber)new TComplex((TComplex)(TDouble)obj).Log((TComplex)(TDrob)Base.obj);
                else if (Base.type == EquVar.TInfinity) return new TInfinity((TDouble)obj).Log((TInfinity)Base.obj);
                else if (Base.type == EquVar.TComplex) return (TNumber)new TComplex((TComplex)(TDouble)obj).Log((TComplex)Base.obj);
                else if (Base.type == EquVar.TSystem) return new TSystem((TDouble)obj).Log((TNumber)(TSystem)Base.obj);
            }
            else if (type == EquVar.TDrob)
            {
                if (Base.type == EquVar.TDouble) return (TNumber)new TComplex((TComplex)(TDrob)obj).Log((TComplex)(TDouble)Base.obj);
                else if (Base.type == EquVar.TDrob) return (TNumber)new TComplex((TComplex)(TDrob)obj).Log((TComplex)(TDrob)Base.obj);
                else if (Base.type == EquVar.TInfinity) return new TInfinity((TDrob)obj).Log((TInfinity)Base.obj);
                else if (Base.type == EquVar.TComplex) return (TNumber)new TComplex((TComplex)(TDrob)obj).Log((TComplex)Base.obj);
                else if (Base.type == EquVar.TSystem) return new TSystem((TDrob)obj).Log((TNumber)(TSystem)Base.obj);
            }
            else if (type == EquVar.TInfinity)
            {
                if (Base.type == EquVar.TDouble) return new TInfinity((TInfinity)obj).Log((TInfinity)(TDouble)Base.obj);
                else if (Base.type == EquVar.TDrob) return new TInfinity((TInfinity)obj).Log((TInfinity)(TDrob)Base.obj);
                else if (Base.type == EquVar.TInfinity) return new TInfinity((TInfinity)obj).Log((TInfinity)Base.obj);
                else if (Base.type == EquVar.TComplex) return (TNumber)new TComplex((TComplex)(TInfinity)obj).Log((TComplex)Base.obj);
                else if (Base.type == EquVar.TSystem) return new TSystem((TInfinity)obj).Log((TNumber)(TSystem)Base.obj);
            }
            else if (type == EquVar.TComplex)
            {
                if (Base.type == EquVar.TDouble) return (TNumber)new TComplex((TComplex)obj).Log((TComplex)(TDouble)Base.obj);
                else if (Base.type == EquVar.TDrob) return (TNumber)new TComplex((TComplex)obj).Log((TComplex)(TDrob)Base.obj);
                else if (Base.type == EquVar.TInfinity) return (TNumber)new TComplex((TComplex)obj).Log((TComplex)(TInfinity)Base.obj);
                else if (Base.type == EquVar.TComplex) return (TNumber)new TComplex((TComplex)obj).Log((TComplex)Base.obj);
                else if (Base.type == EquVar.TSystem) return new TSystem((TComplex)obj).Log((TNumber)(TSystem)Base.obj);
            }
            else if (type == EquVar.TSystem)
            {
                if (Base.type == EquVar.TDouble) return new TSystem((TSystem)obj).Log((TNumber)(TDouble)Base.obj);
                else if (Base.type == EquVar.TDrob) return new TSystem((TSystem)obj).Log((TNumber)(TDrob)Base.obj);
                else if (Base.type == EquVar.TInfinity) return new TSystem((TSystem)obj).Log((TNumber)(TInfinity)Base.obj);
                else if (Base.type == EquVar.TComplex) return new TSystem((TSystem)obj).Log((TNumber)(TComplex)Base.obj);
                else if (Base.type == EquVar.TSystem) return new TSystem((TSystem)obj).Log((TNumber)(TSystem)Base.obj);
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[4]);
        }

        /// <summary>
        /// A single real or complex value is its own maximum, so the same instance is returned.
        /// Matrices and systems defer to their Max, and TInfinity throws with message 6.
        /// </summary>
        public TNumber Max()
        {
            if (this.type == EquVar.TDouble) return this;
            else if (this.type == EquVar.TDrob) return this;
            else if (this.type == EquVar.TComplex) return this;
            else if (this.type == EquVar.TMatrix)
            {
                TMatrix z = (TMatrix)this.obj;
                return z.Max();
            }
            else if (this.type == EquVar.TSystem)
            {
                TSystem z = (TSystem)this.obj;
                return z.Max();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[6]);
        }
        /// <summary>
        /// Mirrors Max: scalars return this, and an infinity throws with message 6.
        /// </summary>
        public TNumber Min()
        {
            if (this.type == EquVar.TDouble) return this;
            else if (this.type == EquVar.TDrob) return this;
            else if (this.type == EquVar.TComplex) return this;
            else if (this.type == EquVar.TMatrix)
            {
                TMatrix z = (TMatrix)this.obj;
                return z.Min();
            }
            else if (this.type == EquVar.TSystem)
            {
                TSystem z = (TSystem)this.obj;
                return z.Min();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[6]);
        }

        /// <summary>
        /// A real is placed in a TComplex with a zero imaginary part, and its Re member is wrapped,
        /// so the result has the number's own kind after narrowing. Matrices and systems use their
        /// Re methods, and TInfinity throws with message 6.
        /// </summary>
        public TNumber Re()
        {
            if (type == EquVar.TDouble)
            {
                TDouble x = (TDouble)obj;
                return (TNumber)new TComplex(x, (TDouble)0d).Re;
            }
            else if (type == EquVar.TDrob)
            {
                TDrob x = (TDrob)obj;
                return (TNumber)new TComplex(x, (TDrob)0d).Re;
            }
            else if (type == EquVar.TComplex)
            {
                TComplex x = (TComplex)obj;
                return (TNumber)x.Re;
            }
            else if (type == EquVar.TMatrix)
            {
                TMatrix x = (TMatrix)obj;
                return (TNumber)x.Re();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem x = (TSystem)obj;
                return x.Re();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[6]);
        }
        /// <summary>
        /// For a real value the result is the zero imaginary part supplied here, wrapped as a
        /// TNumber. Matrices and systems use their Im methods, and an infinity throws with message
        /// 6.
        /// </summary>
        public TNumber Im()
        {
            if (type == EquVar.TDouble)
            {
                TDouble x = (TDouble)obj;
                return (TNumber)new TComplex(x, (TDouble)0d).Im;
            }
            else if (type == EquVar.TDrob)
            {
                TDrob x = (TDrob)obj;
                return (TNumber)new TComplex(x, (TDrob)0d).Im;
            }
            else if (type == EquVar.TComplex)
            {
                TComplex x = (TComplex)obj;
                return (TNumber)x.Im;
            }
            else if (type == EquVar.TMatrix)
            {
                TMatrix x = (TMatrix)obj;
                return (TNumber)x.Im();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem x = (TSystem)obj;
                return x.Im();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[6]);
        }

        public TNumber Sign()
        {
            if (this.type == EquVar.TDouble)
            {
                TDouble z = (TDouble)this.obj;
                return (TNumber)z.Sign();
            }
            else if (this.type == EquVar.TDrob)
            {
                TDrob z = (TDrob)this.obj;
                return (TNumber)new TDouble(z.ToDouble(false)).Sign();
            }
            else if (this.type == EquVar.TInfinity)
            {
                TInfinity z = (TInfinity)this.obj;
                return z.Sign();
            }
            else if (this.type == EquVar.TSystem)
            {
                TSystem z = (TSystem)this.obj;
                return z.Sign();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[4] + " " + ioman.LangSelection.LanguageCanvas[59]);
        }
        /// <summary>
        /// Only a TDouble is accepted. A fractional double was already turned into a TDrob on
        /// wrapping, so 2.5 built through TNumber(double) throws here.
        /// </summary>
        public TNumber Identity()
        {
            if (this.type == EquVar.TDouble)
            {
                TDouble z = (TDouble)this.obj;
                return (TNumber)z.Identity();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[4] + " " + ioman.LangSelection.LanguageCanvas[59]);
        }
        /// <summary>
        /// Both values must be TDouble, so arguments built from doubles must have been whole
        /// numbers to get past the narrowing constructors; what the two numbers mean is decided by
        /// TDouble.Matrix.
        /// </summary>
        public TNumber Matrix(TNumber value)
        {
            if (this.type == EquVar.TDouble && value.type == EquVar.TDouble)
            {
                TDouble z1 = (TDouble)this.obj;
                return (TNumber)z1.Matrix((TDouble)value.obj);
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[4] + " " + ioman.LangSelection.LanguageCanvas[59]);
        }

        /// <summary>
        /// TDouble, TInfinity and TSystem are handled. A TDrob, which is what a fractional double
        /// becomes on wrapping, throws with message 66, as do complex and matrix values, so 2.5
        /// built through TNumber(double) throws here.
        /// </summary>
        public TNumber Factorial()
        {
            if (this.type == EquVar.TDouble)
            {
                TDouble z = (TDouble)this.obj;
                return (TNumber)z.Factorial();
            }
            else if (this.type == EquVar.TInfinity)
            {
                TInfinity z = (TInfinity)this.obj;
                return z.Factorial();
            }
            else if (this.type == EquVar.TSystem)
            {
                TSystem z = (TSystem)this.obj;
                return z.Factorial();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[66]);
        }

        /// <summary>
        /// Accepts only matrices and systems. A 1x1 matrix was narrowed to a scalar on wrapping, so
        /// it throws here with message 69 like any scalar.
        /// </summary>
        public TNumber Transpose()
        {
            if (this.type == EquVar.TMatrix)
            {
                TMatrix z = (TMatrix)this.obj;
                return (TNumber)z.Transpose();
            }
            else if (this.type == EquVar.TSystem)
            {
                TSystem z = (TSystem)this.obj;
                return z.Transpose();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[69]);
        }
        /// <summary>
        /// Same matrix-or-system rule as Transpose; a scalar, a narrowed 1x1 matrix included,
        /// throws with message 69.
        /// </summary>
        public TNumber Trace()
        {
            if (this.type == EquVar.TMatrix)
            {
                TMatrix z = (TMatrix)this.obj;
                return (TNumber)z.Trace();
            }
            else if (this.type == EquVar.TSystem)
            {
                TSystem z = (TSystem)this.obj;
                return z.Trace();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[69]);
        }
        /// <summary>
        /// Same matrix-or-system rule as Transpose.
        /// </summary>
        public TNumber Rank()
        {
            if (this.type == EquVar.TMatrix)
            {
                TMatrix z = (TMatrix)this.obj;
                return (TNumber)z.Rank();
            }
            else if (this.type == EquVar.TSystem)
            {
                TSystem z = (TSystem)this.obj;
                return z.Rank();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[69]);
        }
        /// <summary>
        /// Same matrix-or-system rule as Transpose, so the determinant of a 1x1 matrix built
        /// through TNumber(TMatrix) cannot be taken here.
        /// </summary>
        public TNumber Determinant()
        {
            if (this.type == EquVar.TMatrix)
            {
                TMatrix z = (TMatrix)this.obj;
                return (TNumber)z.Determinant();
            }
            else if (this.type == EquVar.TSystem)
            {
                TSystem z = (TSystem)this.obj;
                return z.Determinant();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[69]);
        }
        /// <summary>
        /// Accepts only a TMatrix; unlike El, a TSystem is refused. The index goes to TMatrix.Row
        /// unchecked.
        /// </summary>
        public TNumber Row(int value)
        {
            if (this.type == EquVar.TMatrix)
            {
                TMatrix z = (TMatrix)this.obj;
                return (TNumber)z.Row(value);
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[69]);
        }
        /// <summary>
        /// Like Row: matrix only, with the index passed unchecked to TMatrix.Col.
        /// </summary>
        public TNumber Col(int value)
        {
            if (this.type == EquVar.TMatrix)
            {
                TMatrix z = (TMatrix)this.obj;
                return (TNumber)z.Col(value);
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[69]);
        }
        /// <summary>
        /// Counts the rows of unit with GetLength(0) and wraps the count as a double, so a 3x2
        /// matrix gives the TDouble 3.
        /// </summary>
        public TNumber Rows()
        {
            if (this.type == EquVar.TMatrix)
            {
                TMatrix z = (TMatrix)this.obj;
                return (TNumber)(double)z.unit.GetLength(0);
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[69]);
        }
        /// <summary>
        /// GetLength(1) gives the column count, so a 3x2 matrix gives 2.
        /// </summary>
        public TNumber Cols()
        {
            if (this.type == EquVar.TMatrix)
            {
                TMatrix z = (TMatrix)this.obj;
                return (TNumber)(double)z.unit.GetLength(1);
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[69]);
        }
        /// <summary>
        /// Uses TMatrix's own Length method, not the element count of unit that the TMatrix
        /// constructor checks.
        /// </summary>
        public TNumber Length()
        {
            if (this.type == EquVar.TMatrix)
            {
                TMatrix z = (TMatrix)this.obj;
                return (TNumber)z.Length();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[69]);
        }
        /// <summary>
        /// Reads one element by row and column from a matrix or a system; index ranges are checked,
        /// if at all, by those types.
        /// </summary>
        public TNumber El(int row, int col)
        {
            if (this.type == EquVar.TMatrix)
            {
                TMatrix z = (TMatrix)this.obj;
                return (TNumber)z.El(row, col);
            }
            else if (this.type == EquVar.TSystem)
            {
                TSystem z = (TSystem)this.obj;
                return z.El(row, col);
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[69]);
        }
        /// <summary>
        /// Matrix only; the row and column go to TMatrix.VMinor as given.
        /// </summary>
        public TNumber VMinor(int row, int col)
        {
            if (this.type == EquVar.TMatrix)
            {
                TMatrix z = (TMatrix)this.obj;
                return (TNumber)z.VMinor(row, col);
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[69]);
        }
        /// <summary>
        /// Matrix only; the row and column go to TMatrix.Minor as given.
        /// </summary>
        public TNumber Minor(int row, int col)
        {
            if (this.type == EquVar.TMatrix)
            {
                TMatrix z = (TMatrix)this.obj;
                return (TNumber)z.Minor(row, col);
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[69]);
        }
        /// <summary>
        /// Matrix only; the row and column go to TMatrix.Alg as given.
        /// </summary>
        public TNumber Alg(int row, int col)
        {
            if (this.type == EquVar.TMatrix)
            {
                TMatrix z = (TMatrix)this.obj;
                return (TNumber)z.Alg(row, col);
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[69]);
        }

        public TNumber Mod(TNumber value)
        {
            if (type == EquVar.TDouble)
            {
                TDouble x = (TDouble)obj;
                if (value.type == EquVar.TDouble) return x.Mod((TDouble)value.obj);
                else if (value.type == EquVar.TDrob) return x.Mod(new TDouble(new TDrob((TDrob)value.obj).ToDouble(false)));
            }
            else if (type == EquVar.TDrob)
            {
                TDrob x = (TDrob)obj;
                if (value.type == EquVar.TDouble) return new TDouble(x.ToDouble(false)).Mod((TDouble)value.obj);
                else if (value.type == EquVar.TDrob) return new TDouble(x.ToDouble(false)).Mod(new TDouble(new TDrob((TDrob)value.obj).ToDouble(false)));
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[59] + " " + ioman.LangSelection.LanguageCanvas[4]);
        }
        /// <summary>
        /// Only a TDouble is accepted; what the value controls is left to TDouble.Random.
        /// </summary>
        public TNumber Random()
        {
            if (type == EquVar.TDouble)
            {
                TDouble x = (TDouble)obj;
                return (TNumber)x.Random();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[59] + " " + ioman.LangSelection.LanguageCanvas[4]);
        }
        public TNumber Trunc()
        {
            if (type == EquVar.TDouble)
            {
                TDouble x = (TDouble)obj;
                return (TNumber)x.Trunc();
            }
            else if (type == EquVar.TDrob)
            {
                TDrob x = (TDrob)obj;
                return (TNumber)new TDouble(x.ToDouble(false)).Trunc();
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[59] + " " + ioman.LangSelection.LanguageCanvas[4]);
        }
        /// <summary>
        /// The value and its argument may each be TDouble or TDrob; each TDrob is turned into a
        /// double first, and the rounding itself is TDouble.Round's.
        /// </summary>
        public TNumber Round(TNumber value)
        {
            if (type == EquVar.TDouble)
            {
                TDouble x = (TDouble)obj;
                if (value.type == EquVar.TDouble) return x.Round((TDouble)value.obj);
                else if (value.type == EquVar.TDrob) return x.Round(new TDouble(new TDrob((TDrob)value.obj).ToDouble(false)));
            }
            else if (type == EquVar.TDrob)
            {
                TDrob x = (TDrob)obj;
                if (value.type == EquVar.TDouble) return new TDouble(x.ToDouble(false)).Round((TDouble)value.obj);
                else if (value.type == EquVar.TDrob) return new TDouble(x.ToDouble(false)).Round(new TDouble(new TDrob((TDrob)value.obj).ToDouble(false)));
            }
            throw new Exception(ioman.LangSelection.LanguageCanvas[59] + " " + ioman.LangSelection.LanguageCanvas[4]);
        }

        public double ToDouble()
        {
            switch (this.type)
            {
                case EquVar.TDouble:
                    TDouble z1 = (TDouble)this.obj;
                    return z1.ToDouble();
                case EquVar.TDrob:
                    TDrob z2 = (TDrob)this.obj;
                    return z2.ToDouble();
                case EquVar.TComplex:
                    TComplex z3 = (TComplex)this.obj;
                    return z3.ToDouble();
                case EquVar.TMatrix:
                    TMatrix z4 = (TMatrix)this.obj;
                    return z4.ToDouble();
                case EquVar.TSystem:
                    TSystem z5 = (TSystem)this.obj;
                    return z5.ToDouble();
                default: throw new Exception(ioman.LangSelection.LanguageCanvas[6]);
            }
        }
        /// <summary>
        /// Builds the EquImage array for this value, with every kind but TInfinity supplying its
        /// own. An infinity becomes a single EquImage that holds this whole TNumber as an Operand,
        /// with 0 as the last argument.
        /// </summary>
        public EquImage[] ToEI()
        {
            switch (this.type)
            {
                case EquVar.TDouble:
                    TDouble z1 = (TDouble)this.obj;
                    return z1.ToEI();
                case EquVar.TDrob:
                    TDrob z2 = (TDrob)this.obj;
                    return z2.ToEI();
                case EquVar.TComplex:
                    TComplex z3 = (TComplex)this.obj;
                    return z3.ToEI();
                case EquVar.TMatrix:
                    TMatrix z4 = (TMatrix)this.obj;
                    return z4.ToEI();
                case EquVar.TSystem:
                    TSystem z5 = (TSystem)this.obj;
                    return z5.ToEI();
                case EquVar.TInfinity:
                    return new EquImage[] { new EquImage(this, EquType.Operand, 0) };
                default: throw new Exception(ioman.LangSelection.LanguageCanvas[6]);
            }
        }
        /// <summary>
        /// All six kinds use their own ToString. EquVar.TNumber and the default tag throw with
        /// message 6, so this override can throw.
        /// </summary>
        public override string ToString()
        {
            switch (this.type)
            {
                case EquVar.TDouble:
                    TDouble z1 = (TDouble)this.obj;
                    return z1.ToString();
                case EquVar.TDrob:
                    TDrob z2 = (TDrob)this.obj;
                    return z2.ToString();
                case EquVar.TComplex:
                    TComplex z3 = (TComplex)this.obj;
                    return z3.ToString();
                case EquVar.TMatrix:
                    TMatrix z4 = (TMatrix)this.obj;
                    return z4.ToString();
                case EquVar.TSystem:
                    TSystem z5 = (TSystem)this.obj;
                    return z5.ToString();
                case EquVar.TInfinity:
                    TInfinity z6 = (TInfinity)this.obj;
                    return z6.ToString();
                default: throw new Exception(ioman.LangSelection.LanguageCanvas[6]);
            }
        }
    }
}

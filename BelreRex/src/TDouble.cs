/*
 * Implements a real number that can never be NaN or infinite: every constructor, and every result
 * wrapped in a new TDouble, throws a localized message on such values. Arithmetic and most
 * functions return TNumber, so a result can come back as another numeric kind. Division gives a
 * reduced TDrob fraction instead of a decimal. Trigonometry reads the global angle mode, and text
 * output reads the global digit setting, so output depends on LangSelection state at call time.
 */
using System;
using ioman;

namespace BelreRex {
    public class TDouble {
        public double D;
        public TDouble(double D) {
            // NaN and infinity are rejected here, so every later operation may assume D is finite.
            if (Double.IsNaN(D) || Double.IsInfinity(D)) {
                throw new Exception(LangSelection.LanguageCanvas[43]);
            }
            this.D = D;
        }
        public TDouble(TDouble D) {
            if (Double.IsNaN(D.D) || Double.IsInfinity(D.D)) {
                throw new Exception(LangSelection.LanguageCanvas[43]);
            }
            this.D = D.D;
        }
        public static implicit operator TDouble(double value) {
            return new TDouble(value);
        }
        /// <summary>
        /// Only a TNumber that already holds a TDouble converts; any other stored kind throws.
        /// </summary>
        public static implicit operator TDouble(TNumber value) {
            switch (value.type) {
                case EquVar.TDouble: {
                    return (TDouble)value.obj;
                }
            }
            throw new Exception(LangSelection.LanguageCanvas[6]);
        }
        public static TNumber operator +(TDouble c1, TDouble c2) {
            return c1.D + c2.D;
        }
        public static TNumber operator -(TDouble c1, TDouble c2) {
            return c1.D - c2.D;
        }
        public static TNumber operator *(TDouble c1, TDouble c2) {
            return c1.D * c2.D;
        }
        /// <summary>
        /// Division builds an exact fraction, so 6 / 4 becomes the TDrob 3/2 rather than 1.5.
        /// </summary>
        public static TNumber operator /(TDouble c1, TDouble c2) {
            return new TNumber(new TDrob(new TDouble(c1), new TDouble(c2)));
        }
        public static bool operator >(TDouble c1, TDouble c2) {
            return c1.D > c2.D;
        }
        public static bool operator <(TDouble c1, TDouble c2) {
            return c1.D < c2.D;
        }
        public static bool operator ==(TDouble c1, TDouble c2) {
            return c1.D == c2.D;
        }
        public static bool operator !=(TDouble c1, TDouble c2) {
            return !(c1 == c2);
        }
        public TNumber Power(TNumber value) {
            // Only a TDouble exponent is accepted; zero raised to a negative power is rejected
            // before Math.Pow can return infinity.
            if (value.type == EquVar.TDouble) {
                TDouble tvalue = (TDouble)value;
                if (D == 0 && tvalue.D < 0) {
                    throw new Exception(LangSelection.LanguageCanvas[57]);
                }
                // Wrapping the Math.Pow result in TDouble makes a NaN result throw, e.g. a
                // negative base with the exponent 0.5; the value is then rounded to 12 decimals.
                return new TDouble(Math.Pow(D, tvalue.D)).ToDouble();
            } else {
                throw new Exception(LangSelection.LanguageCanvas[64]);
            }
        }
        public TNumber Sin() {
            // In degree mode the angle is multiplied by the factor read from Decision.cp before
            // Math.Sin; in any other mode D is passed as is.
            double x = LangSelection.corner_ISO == CornerType.Deg ? new TDouble(D * Decision.cp.ToDouble(false)).D : D;
            return Math.Sin(x);
        }
        public TNumber Cos() {
            double x = LangSelection.corner_ISO == CornerType.Deg ? new TDouble(D * Decision.cp.ToDouble(false)).D : D;
            return Math.Cos(x);
        }
        public TNumber Tan() {
            double x = LangSelection.corner_ISO == CornerType.Deg ? new TDouble(D * Decision.cp.ToDouble(false)).D : D;
            return Math.Tan(x);
        }
        public TNumber Cot() {
            double x = LangSelection.corner_ISO == CornerType.Deg ? new TDouble(D * Decision.cp.ToDouble(false)).D : D;
            return 1 / Math.Tan(x);
        }
        public TDouble Sign() {
            if (D == 0) {
                return new TDouble(0);
            } else if (D < 0) {
                return new TDouble(-1);
            } else {
                return new TDouble(1);
            }
        }
        public TMatrix Identity() {
            // The size must be a whole number; a fractional size throws instead of being truncated
            // by the int cast.
            if (Math.Round(D, 0) != D) {
                throw new Exception(LangSelection.LanguageCanvas[12]);
            }
            TMatrix f = new TMatrix(new TComplex[
                (int)D,
                (int)D
            ]);
            // Fills a D-by-D grid with 1 on the diagonal and 0 elsewhere, e.g. D = 2 gives
            // [[1,0],[0,1]].
            for (int i = 0; i < D; i++) {
                for (int j = 0; j < D; j++) {
                    if (j == i) {
                        f.unit[
                            j,
                            i
                        ] = 1;
                    } else {
                        f.unit[
                            j,
                            i
                        ] = 0;
                    }
                }
            }
            return f;
        }
        public TMatrix Matrix(TDouble value) {
            // Both dimensions must be whole numbers; D is the row count and value the column count
            // of the all-zero matrix.
            if (Math.Round(D, 0) != D || Math.Round(value.D, 0) != value.D) {
                throw new Exception(LangSelection.LanguageCanvas[12]);
            }
            TMatrix f = new TMatrix(new TComplex[
                (int)D,
                (int)value.D
            ]);
            for (int i = 0; i < value.D; i++) {
                for (int j = 0; j < D; j++) {
                    f.unit[
                        j,
                        i
                    ] = 0;
                }
            }
            return f;
        }
        public TDouble Factorial() {
            // Only non-negative whole numbers are allowed; 0 gives 1 because the loop does not
            // run, and 5 gives 120.
            if (Math.Round(D) == D && D >= 0) {
                double f = 1;
                // The product runs in double, so from 171 on it overflows to infinity and the
                // TDouble constructor throws.
                for (double i = 1; i <= D; i += 1) {
                    f *= i;
                }
                return new TDouble(f);
            } else {
                throw new Exception(LangSelection.LanguageCanvas[66]);
            }
        }
        public TNumber Mod(TDouble value) {
            // The C# remainder keeps the sign of the dividend, e.g. -7 mod 3 gives -1.
            return D % value.D;
        }
        public TNumber Round(TDouble value) {
            // Math.Round accepts only 0 to 15 decimal places, so the digit count is checked to be
            // a whole number in that range first.
            if (Math.Round(
                value.D, 0
            ) == value.D && value.D >= 0 && value.D <= 15) {
                return Math.Round(D, (int)value.D);
            } else {
                throw new Exception(LangSelection.LanguageCanvas[68] + " " + LangSelection.LanguageCanvas[12] + " " + LangSelection.LanguageCanvas[13]);
            }
        }
        public TDouble Random() {
            // Random.Next returns a value from 0 up to one less than the truncated D, e.g. D = 6
            // gives 0 to 5.
            return new TDouble(Decision.random.Next((int)D));
        }
        public TDouble Trunc() {
            return new TDouble(Math.Truncate(D));
        }
        public double ToDouble() {
            // Rounding to 12 decimals removes binary noise, e.g. 0.1 + 0.2 gives 0.3 instead of
            // 0.30000000000000004.
            return Math.Round(
                D, 12
                );
        }
        public EquImage[] ToEI() {
            // A negative value is written as 0 minus its absolute value, with the operator after
            // its two operands; a non-negative value is a single operand.
            return D < 0 ? new EquImage[]{
                new EquImage(0, EquType.Operand, 0),
                new EquImage(-D, EquType.Operand, 0),
                new EquImage("-", EquType.Operator, 2),} : new EquImage[]{
                new EquImage(D, EquType.Operand, 0),
            };
        }
        public override string ToString() {
            int preAccuracy = 14;
            // Scientific format with num_ISO digits after the point, split at 'E' into coefficient
            // and signed exponent text such as "+003".
            string[] parts = (D.ToString("E" + LangSelection.num_ISO)).Split('E');

            string coefficient = IsNumber.LongNumber(parts[0]);
            string exponent = Convert.ToInt32(parts[1]).ToString();
            // Values whose magnitude rounds to zero at 14 decimals are printed as "0".
            if (coefficient == "0" || Math.Round(Math.Abs(D), preAccuracy) == 0)
                return "0";
            // Example with num_ISO = 6: 1234.5 has exponent 3 and prints as a plain number, while
            // 1e-7 has exponent -7 and prints as coefficient*{10}^{-7}.
            if ((Math.Abs(Convert.ToInt32(exponent)) < LangSelection.num_ISO && Convert.ToInt32(exponent) < 0) || (Math.Abs(Convert.ToInt32(exponent)) < (LangSelection.num_ISO + 1) && Convert.ToInt32(exponent) >= 0))
                return IsNumber.LongNumber(Math.Round(D, LangSelection.num_ISO));
            else
                return coefficient + "*{10}^{" + exponent + "}";
        }
    }
}

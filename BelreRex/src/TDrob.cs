/*
 * Represents a fraction of two TDouble parts that is normalized as it is built: a zero numerator
 * gets denominator 1, the sign moves to the numerator, and common factors are divided out. Because
 * every instance is built in this normalized form, equality compares the two parts directly.
 * Arithmetic cross-multiplies the parts and passes the unreduced numerator and denominator to
 * TNumber. Text output either keeps the fraction or falls back to a decimal, depending on the
 * global fraction mode and digit setting.
 */
using System;
using ioman;

namespace BelreRex {
    public class TDrob {
        public TDouble num, den;
        public TDrob(TDouble num, TDouble den) {
            if (den.D == 0) {
                throw new Exception(LangSelection.LanguageCanvas[57]);
            }
            // A zero numerator forces denominator 1, so every zero fraction is stored as 0/1.
            if (num.D == 0) {
                den = new TDouble(1);
            } else {
                // Moving the sign to the numerator keeps the denominator positive, e.g. 3/-4
                // becomes -3/4.
                if (den.D < 0) {
                    num = new TDouble(-num.D);
                    den = new TDouble(-den.D);
                }
                if (den.D != 1 && num.D != 1) {
                    double a = Math.Abs(num.D);
                    double b = Math.Abs(den.D);
                    // Euclid's algorithm by remainders on the absolute values; when it ends one of
                    // a and b is zero, so a + b is the common divisor, e.g. 6/4 leaves 2 and gives
                    // 3/2.
                    while (a != 0 && b != 0) {
                        if (a > b) {
                            a %= b;
                        } else {
                            b %= a;
                        }
                    }
                    num.D /= (a + b);
                    den.D /= (a + b);
                }
            }
            this.num = num;
            this.den = den;
        }
        public TDrob(double num, double den) : this(new TDouble(num), new TDouble(den)) {
        }
        public TDrob(TDrob value) : this(value.num, value.den) {
        }
        public static implicit operator TDrob(double value) {
            return new TDrob(value, 1);
        }
        public static implicit operator TDrob(TDouble value) {
            return new TDrob(value, new TDouble(1));
        }
        public static implicit operator TDrob(TNumber value) {
            switch (value.type) {
                case EquVar.TDouble: {
                    return (TDouble)value.obj;
                }
                case EquVar.TDrob: {
                    return (TDrob)value.obj;
                }
            }
            throw new Exception(LangSelection.LanguageCanvas[6]);
        }
        public static TNumber operator +(TDrob c1, TDrob c2) {
            // Cross-multiplication, e.g. 1/2 + 1/3 gives 5/6.
            return new TNumber(c1.num.D * c2.den.D + c2.num.D * c1.den.D, c1.den.D * c2.den.D);
        }
        public static TNumber operator -(TDrob c1, TDrob c2) {
            return new TNumber(c1.num.D * c2.den.D - c2.num.D * c1.den.D, c1.den.D * c2.den.D);
        }
        public static TNumber operator *(TDrob c1, TDrob c2) {
            return new TNumber(c1.num.D * c2.num.D, c1.den.D * c2.den.D);
        }
        public static TNumber operator /(TDrob c1, TDrob c2) {
            return new TNumber(c1.num.D * c2.den.D, c2.num.D * c1.den.D);
        }
        public static bool operator >(TDrob c1, TDrob c2) {
            // Ordering uses the unrounded quotient, while equality compares the stored parts.
            return c1.ToDouble(false) > c2.ToDouble(false);
        }
        public static bool operator <(TDrob c1, TDrob c2) {
            return c1.ToDouble(false) < c2.ToDouble(false);
        }
        public static bool operator ==(TDrob c1, TDrob c2) {
            // Exact part comparison works because the constructor reduces, so 2/4 and 1/2 are both
            // stored as 1/2.
            return c1.num.D == c2.num.D && c1.den.D == c2.den.D;
        }
        public static bool operator !=(TDrob c1, TDrob c2) {
            return !(c1 == c2);
        }
        public TNumber Power(TDrob value) {
            // Both fractions are turned into complex numbers and the power is computed there.
            return new TComplex((TComplex)this).Power((TNumber)new TComplex((TComplex)value));
        }
        public double ToDouble(bool control) {
            if (!control) {
                return num.D / den.D;
            } else {
                return ToDouble();
            }
        }
        public double ToDouble() {
            return new TDouble(num.D / den.D).ToDouble();
        }
        public EquImage[] ToEI() {
            if (den.D == 1) {
                return num.ToEI();
            } else if (num.D < 0) {
                return new EquImage[]{
                    new EquImage(0, EquType.Operand, 0),
                    new TDouble(-num.D).ToEI()[0],
                    den.ToEI()[0],
                    new EquImage("/", EquType.Operator, 2),
                    new EquImage("-", EquType.Operator, 2),
                };
            } else {
                return new EquImage[]{
                    num.ToEI()[0],
                    den.ToEI()[0],
                    new EquImage("/", EquType.Operator, 2),
                };
            }
        }
        public override string ToString() {
            if (num.D == 0 || den.D == 1) {
                return num.ToString();
            } else {
                bool RationalOut = false;
                bool OutWithoutTransformation = false;
                // In Auto mode, short parts are printed as they are; otherwise the quotient is
                // rounded to num_ISO + 2 decimals and turned back into a fraction, and if either
                // part of that is short enough it is printed as a fraction.
                if (LangSelection.fraction_ISO == FractionType.Auto) {
                    // Example with num_ISO = 6: 1/3 has texts of length 1, so it prints as
                    // {1}/{3}, and -1/3 prints as -{1}/{3}.
                    if (num.D.ToString().Length < LangSelection.num_ISO && den.D.ToString().Length < LangSelection.num_ISO) {
                        OutWithoutTransformation = true;
                    } else {
                        TDrob v = new TNumber(Math.Round(num.D / den.D, LangSelection.num_ISO + 2));
                        if (v.num.D.ToString().Length < LangSelection.num_ISO || v.den.D.ToString().Length < LangSelection.num_ISO) {
                            RationalOut = true;
                        }
                    }
                }
                if (OutWithoutTransformation) {
                    // Ausgabe ohne jegliche Rundung oder Ratsio
                    return (num.D < 0 ? "-" : "") + "{" + num.ToString().TrimStart('-') + "}/{" + den.ToString() + "}";
                } else {
                    if (LangSelection.fraction_ISO == FractionType.Fraction || RationalOut) {
                        // The quotient is rounded to num_ISO decimals and turned back into a
                        // number; the stored fraction is kept when the rebuilt one has a longer
                        // part.
                        TNumber out_value = new TNumber(Math.Round(num.D / den.D, LangSelection.num_ISO));
                        if (out_value.type == EquVar.TDrob) {
                            TDrob value = (TDrob)out_value.obj;
                            if (value.num.D.ToString().Length > num.D.ToString().Length || value.den.D.ToString().Length > den.D.ToString().Length) {
                                return (num.D < 0 ? "-" : "") + "{" + num.ToString().TrimStart('-') + "}/{" + den.ToString() + "}";
                            } else {
                                return (value.num.D < 0 ? "-" : "") + "{" + value.num.ToString().TrimStart('-') + "}/{" + value.den.ToString() + "}";
                            }
                        } else if (out_value.type == EquVar.TDouble) {
                            TDouble value = (TDouble)out_value.obj;
                            return value.ToString();
                        } else {
                            throw new Exception(LangSelection.LanguageCanvas[6]);
                        }
                    } else {
                        // Fallback for Auto mode when no short fraction was found, and for any
                        // other mode: print the decimal quotient.
                        return new TDouble(num.D / den.D).ToString();
                    }
                }
            }
        }
    }
}

/*
 * Represents a complex number as two TInfinity parts and supplies its conversions, arithmetic,
 * powers, trigonometric and hyperbolic functions, logarithms, polar conversion and rendering. The
 * arithmetic operators cast each part to TNumber and combine them with TNumber arithmetic,
 * returning a TNumber rather than a TComplex. Multiplication and division switch the shared static
 * TInfinity.multiZero flag on for their computation and off afterwards. Trigonometric and
 * hyperbolic functions are built on Power, and the inverse ones on Ln. Results depend on the
 * global LangSelection.corner_ISO (angle unit) and LangSelection.ansType_ISO (which roots Power
 * keeps), and errors are thrown with messages from LangSelection.LanguageCanvas.
 */
using System;
using System.Collections;
using ioman;

namespace BelreRex
{
    public class TComplex
    {
        /// <summary>
        /// Each part holds num and den values, and the code reads num.D / den.D as the part's
        /// value. The inf field says whether the part is a plain value (InfType.val).
        /// </summary>
        public TInfinity Re;
        public TInfinity Im;

        /// <summary>
        /// The doubles reach the TInfinity fields through implicit conversions. The overloads below
        /// do the same for TDouble and TDrob.
        /// </summary>
        public TComplex(double Re, double Im)
        {
            this.Re = Re;
            this.Im = Im;
        }
        public TComplex(TDouble Re, TDouble Im)
        {
            this.Re = Re;
            this.Im = Im;
        }
        public TComplex(TDrob Re, TDrob Im)
        {
            this.Re = Re;
            this.Im = Im;
        }
        public TComplex(TInfinity Re, TInfinity Im)
        {
            this.Re = Re;
            this.Im = Im;
        }
        /// <summary>
        /// Takes the two parts of value.
        /// </summary>
        public TComplex(TComplex value)
        {
            Re = value.Re;
            Im = value.Im;
        }
        public static implicit operator TComplex(double value)
        { return new TComplex(value, 0); }
        public static implicit operator TComplex(TDouble value)
        { return new TComplex(value, 0); }
        public static implicit operator TComplex(TDrob value)
        { return new TComplex(value, 0); }
        public static implicit operator TComplex(TInfinity value)
        { return new TComplex(value, 0); }
        /// <summary>
        /// Dispatches on value.type. Each case casts obj to its concrete type, and the matching
        /// implicit conversion then gives a TComplex with imaginary part 0. A TComplex is returned
        /// as it is, and any other type throws message 6.
        /// </summary>
        public static implicit operator TComplex(TNumber value)
        {
            switch (value.type)
            {
                case EquVar.TDouble: return (TDouble)value.obj;
                case EquVar.TDrob: return (TDrob)value.obj;
                case EquVar.TInfinity: return (TInfinity)value.obj;
                case EquVar.TComplex: return (TComplex)value.obj;
                default: throw new Exception(LangSelection.LanguageCanvas[6]);
            }
        }
        /// <summary>
        /// Each part is lifted to TNumber so that the part sums use TNumber arithmetic.
        /// </summary>
        public static TNumber operator +(TComplex c1, TComplex c2)
        { return new TNumber((TNumber)c1.Re + (TNumber)c2.Re, (TNumber)c1.Im + (TNumber)c2.Im); }
        public static TNumber operator -(TComplex c1, TComplex c2)
        { return new TNumber((TNumber)c1.Re - (TNumber)c2.Re, (TNumber)c1.Im - (TNumber)c2.Im); }
        /// <summary>
        /// Uses (a+bi)(c+di) = (ac−bd) + (ad+bc)i, with multiZero raised only while the products
        /// are formed.
        /// </summary>
        public static TNumber operator *(TComplex c1, TComplex c2)
        {
            TInfinity.multiZero = true;
            TNumber r = new TNumber((TNumber)c1.Re * (TNumber)c2.Re - (TNumber)c1.Im * (TNumber)c2.Im, (TNumber)c1.Re * (TNumber)c2.Im + (TNumber)c2.Re * (TNumber)c1.Im);
            TInfinity.multiZero = false;
            return r;
        }
        /// <summary>
        /// Uses ((ac+bd) + (bc−ad)i)/(c²+d²). For example, (1+2i)/(3+4i) gives denominator 25, real
        /// part (3+8)/25 = 11/25 and imaginary part (6−4)/25 = 2/25.
        /// </summary>
        public static TNumber operator /(TComplex c1, TComplex c2)
        {
            TInfinity.multiZero = true;
            TNumber r = new TNumber(
                ((TNumber)c1.Re * (TNumber)c2.Re + (TNumber)c1.Im * (TNumber)c2.Im) / ((TNumber)c2.Re * (TNumber)c2.Re + (TNumber)c2.Im * (TNumber)c2.Im),
                ((TNumber)c2.Re * (TNumber)c1.Im - (TNumber)c1.Re * (TNumber)c2.Im) / ((TNumber)c2.Re * (TNumber)c2.Re + (TNumber)c2.Im * (TNumber)c2.Im));
            TInfinity.multiZero = false;
            return r;
        }
        /// <summary>
        /// Compares the parts with TInfinity's own equality.
        /// </summary>
        public static bool operator ==(TComplex c1, TComplex c2)
        { return (c1.Re == c2.Re) && (c1.Im == c2.Im); }
        public static bool operator !=(TComplex c1, TComplex c2)
        { return !(c1 == c2); }
        /// <summary>
        /// Computes this^value as exp(b·(ln|z| + i(arg + 2πk₁))), possibly for several branches k₁.
        /// Only TComplex, TDouble and TDrob exponents are accepted, and any other type throws
        /// message 64.
        /// </summary>
        public TNumber Power(TNumber value)
        {
            if (value.type == EquVar.TComplex || value.type == EquVar.TDouble || value.type == EquVar.TDrob)
            {
                TComplex b = (TComplex)value;
                // A zero base with a negative real exponent throws message 57.
                if (Re.num.D == 0 && Im.num.D == 0 && b.Re.num.D < 0) throw new Exception(LangSelection.LanguageCanvas[57]);
                // A zero base with a nonzero exponent gives 0. Zero to the power zero falls
                // through to the next line and gives 1.
                if (Re.num.D == 0 && Im.num.D == 0) if (b.Re.num.D != 0 || b.Im.num.D != 0) return 0.0;
                if (b.Re.num.D == 0 && b.Im.num.D == 0) return 1.0;
                {
                    double bRe = b.Re.ToDouble(false); // Real part of b
                    double bIm = b.Im.ToDouble(false); // Imaginary part of b
                    double lnAbs = Math.Log(this.Abs().ToDouble(false)); // Logarithm of abs
                    double k = 0; // Correction of Arg
                    // Adds 2π when both numerators are negative. When the denominators are
                    // positive, the −2π of k below applies in the same case, and the two shifts
                    // cancel.
                    double arg = this.Arg().ToDouble(false) + (Re.num.D < 0 && Im.num.D < 0 ? 2 * Math.PI : 0);
                    int n1 = 1, n2 = 1;
                    // For a real exponent whose denominator is below 100, that denominator sets
                    // how many branches are computed. For example, an exponent of 1/3 yields three
                    // roots. Otherwise only one branch is computed.
                    if (bIm == 0 && b.Re.den.D < 100) n1 = n2 = Convert.ToInt32(b.Re.den.D);
                    if (Re.num.D / Re.den.D < 0 && Math.Round(Im.num.D / Im.den.D, 10) < 0) k = -2 * Math.PI;
                    TSystem sys_result = new TSystem(new TMatrix[n2]);
                    for (int k_1 = 0; k_1 < n1; k_1++)
                    {
                        // Modulus is exp(bRe·ln|z| − bIm·θ) and angle is bIm·ln|z| + bRe·θ, where
                        // θ = arg + k + 2πk₁. For 8^(1/3): at k₁=0 the modulus is exp(ln8/3) = 2
                        // and the angle is 0, giving 2. At k₁=1 the angle is 2π/3, giving about
                        // −1+1.732i.
                        double modulus = Math.Exp(bRe * lnAbs - bIm * (arg + k + 2 * Math.PI * k_1));
                        double angle = bIm * lnAbs + bRe * (arg + k) + bRe * 2 * Math.PI * k_1;
                        sys_result.matrix[k_1] = new TComplex((TDrob)new TNumber(modulus * Math.Cos(angle)), (TDrob)new TNumber(modulus * Math.Sin(angle)));
                        // In Single mode the first branch is returned as soon as it is computed.
                        if (LangSelection.ansType_ISO == AnswerType.Single) return (TNumber)sys_result.matrix[0];
                        // In Standart mode the first branch with zero imaginary part is returned
                        // as its real part. If no branch has one, the first branch is returned
                        // after the last branch is computed, so this mode never leaves the loop.
                        if (LangSelection.ansType_ISO == AnswerType.Standart)
                        {
                            if (sys_result.matrix[k_1].unit[0, 0].Im.ToDouble() == 0) return (TNumber)sys_result.matrix[k_1].unit[0, 0].Re;
                            if (k_1 == (n1 - 1)) return (TNumber)sys_result.matrix[0];
                        }
                    }
                    // Only modes other than Single and Standart reach this point. Real keeps the
                    // real parts of the real branches, and Imaginary keeps the branches with a
                    // nonzero imaginary part. Any other mode returns all branches unfiltered.
                    System.Collections.Stack col_tmp = new System.Collections.Stack();
                    if (LangSelection.ansType_ISO == AnswerType.Real)
                    {
                        for (int k_1 = 0; k_1 < sys_result.matrix.Length; k_1++)
                            if (sys_result.matrix[k_1].unit[0, 0].Im.ToDouble() == 0)
                                col_tmp.Push(sys_result.matrix[k_1].unit[0, 0].Re);
                        sys_result = new TSystem(new TMatrix[col_tmp.Count]);
                        // The stack is filled front to back and popped into slots back to front,
                        // so the kept branches stay in their original order.
                        for (int k_1 = sys_result.matrix.Length - 1; k_1 >= 0; k_1--)
                            sys_result.matrix[k_1] = (TInfinity)col_tmp.Pop();
                    }
                    else if (LangSelection.ansType_ISO == AnswerType.Imaginary)
                    {
                        for (int k_1 = 0; k_1 < sys_result.matrix.Length; k_1++)
                            if (sys_result.matrix[k_1].unit[0, 0].Im.ToDouble() != 0)
                                col_tmp.Push(sys_result.matrix[k_1]);
                        sys_result = new TSystem(new TMatrix[col_tmp.Count]);
                        for (int k_1 = sys_result.matrix.Length - 1; k_1 >= 0; k_1--)
                            sys_result.matrix[k_1] = (TMatrix)col_tmp.Pop();
                    }
                    // A filter that keeps nothing throws message 70.
                    if (sys_result.matrix.Length == 0) throw new Exception(LangSelection.LanguageCanvas[70]);
                    return sys_result;
                }
            }
            else throw new Exception(LangSelection.LanguageCanvas[64]);
        }
        public TNumber xy2pol()
        {
            // Uses the real part as x and the imaginary part as y.
            return ((TComplex)this.Re).xy2pol((TComplex)this.Im);
        }
        public TNumber xy2pol(TComplex value)
        {
            // Both x and y must be real, or message 59 is thrown. The result is a TSystem of
            // modulus and angle, and in degree mode the angle is multiplied by 1/Decision.cp.
            if (this.Im.num.D != 0 || value.Im.num.D != 0) throw new Exception(LangSelection.LanguageCanvas[59]);
            TComplex vector = new TComplex(this.Re, value.Re);
            TMatrix[] mt = new TMatrix[2];
            mt[0] = vector.Abs();
            mt[1] = (TNumber)vector.Arg() * (LangSelection.corner_ISO == CornerType.Deg ? (TDrob)1 / Decision.cp : (TNumber)1);
            return new TSystem(mt);
        }
        public TNumber pol2xy(TComplex value)
        {
            // Here this is the radius and value is the angle. Cos and Sin apply the degree
            // conversion themselves.
            if (this.Im.num.D != 0 || value.Im.num.D != 0) throw new Exception(LangSelection.LanguageCanvas[59]);
            TMatrix[] mt = new TMatrix[2];
            mt[0] = (TNumber)this * value.Cos();
            mt[1] = (TNumber)this * value.Sin();
            return new TSystem(mt);
        }
        public TNumber Sin()
        {
            // Requires a plain imaginary part, or message 11 is thrown. In degree mode the
            // argument is first multiplied by Decision.cp.
            if (this.Im.inf != InfType.val) throw new Exception(LangSelection.LanguageCanvas[11]);
            TComplex arg = this;
            if (LangSelection.corner_ISO == CornerType.Deg) arg = (TComplex)(arg * (TComplex)Decision.cp);
            // With w = Decision.ei raised to the argument, the result is (w − 1/w)/(2i).
            TComplex e_pow_i_x = (TComplex)(Decision.ei.Power(arg));
            return (e_pow_i_x - (TComplex)(1 / e_pow_i_x)) / (2 * new TComplex(0, 1));
        }
        public TNumber Cos()
        {
            if (this.Im.inf != InfType.val) throw new Exception(LangSelection.LanguageCanvas[11]);
            TComplex arg = this;
            if (LangSelection.corner_ISO == CornerType.Deg) arg = (TComplex)(arg * (TComplex)Decision.cp);
            TComplex e_pow_i_x = (TComplex)(Decision.ei.Power(arg));
            // Returns (w + 1/w)/2, where w is built as in Sin.
            return (e_pow_i_x + (TComplex)(1 / e_pow_i_x)) / (TNumber)2;
        }
        public TNumber Tan()
        {
            if (this.Im.inf != InfType.val) throw new Exception(LangSelection.LanguageCanvas[11]);
            TComplex arg = this;
            if (LangSelection.corner_ISO == CornerType.Deg) arg = (TComplex)(arg * (TComplex)Decision.cp);
            TComplex e_pow_i_x = (TComplex)(Decision.ei.Power(arg));
            // Returns (w²−1)/(i(w²+1)).
            return (TNumber)(e_pow_i_x * e_pow_i_x - 1) / (new TComplex(0, 1) * (TComplex)((TComplex)(e_pow_i_x * e_pow_i_x) + (TComplex)1));
        }
        public TNumber Cot()
        {
            if (this.Im.inf != InfType.val) throw new Exception(LangSelection.LanguageCanvas[11]);
            TComplex arg = this;
            if (LangSelection.corner_ISO == CornerType.Deg) arg = (TComplex)(arg * (TComplex)Decision.cp);
            TComplex e_pow_i_x = (TComplex)(Decision.ei.Power(arg));
            // Returns i(1 + 2/(w²−1)).
            return new TComplex(0, 1) * (TComplex)(1 + 2 / (e_pow_i_x * e_pow_i_x - 1));
        }
        public TNumber ASin()
        {
            // Computes −i·ln(iz + √(1−z²)). The square root goes through Power with exponent 1/2,
            // so the branch used follows ansType_ISO. In degree mode the result is multiplied by
            // Decision.cpr.
            TComplex ln = (TComplex)(new TComplex(0, 1) * this + new TComplex(1 - this * this).Power(new TDrob(1, 2)));
            TComplex val = LangSelection.corner_ISO == CornerType.Deg ? Decision.cpr : new TComplex(1, 0);
            return (TNumber)new TComplex(0, -1) * (TNumber)ln.Ln() * (TNumber)val;
        }
        public TNumber ACos()
        {
            // Computes −i·ln(z + i√(1−z²)), with the same square-root and degree rules as ASin.
            TComplex ln = (TComplex)((TNumber)this + (TNumber)new TComplex(0, 1) * new TComplex(1 - this * this).Power(new TDrob(1, 2)));
            TComplex val = LangSelection.corner_ISO == CornerType.Deg ? Decision.cpr : new TComplex(1, 0);
            return (TNumber)new TComplex(0, -1) * (TNumber)ln.Ln() * (TNumber)val;
        }
        public TNumber ATan()
        {
            // Computes (−i/2)·ln((1+iz)/(1−iz)).
            TComplex ln = (TComplex)(((TNumber)1 + new TComplex(0, 1) * this) / ((TNumber)1 - new TComplex(0, 1) * this));
            TComplex val = LangSelection.corner_ISO == CornerType.Deg ? Decision.cpr : (TComplex)1;
            return (TNumber)new TComplex((TDrob)0, new TDrob(-1, 2)) * (TNumber)ln.Ln() * (TNumber)val;
        }
        public TNumber ACot()
        { return (LangSelection.corner_ISO == CornerType.Deg ? 90 : Math.PI / 2) - this.ATan(); }
        public TNumber SinH()
        {
            // w = e^z comes from Power with base Math.E, and the result is (w − 1/w)/2. The next
            // three methods reuse w the same way.
            TComplex e_pow_x = new TNumber(Math.E).Power(this);
            return (e_pow_x - (TComplex)(1 / e_pow_x)) / (TNumber)2;
        }
        public TNumber CosH()
        {
            TComplex e_pow_x = new TNumber(Math.E).Power(this);
            return (e_pow_x + (TComplex)(1 / e_pow_x)) / (TNumber)2;
        }
        public TNumber TanH()
        {
            TComplex e_pow_x = new TNumber(Math.E).Power(this);
            return (e_pow_x - (TComplex)(1 / e_pow_x)) / (e_pow_x + (TComplex)(1 / e_pow_x));
        }
        public TNumber CotH()
        {
            TComplex e_pow_x = new TNumber(Math.E).Power(this);
            return (e_pow_x + (TComplex)(1 / e_pow_x)) / (e_pow_x - (TComplex)(1 / e_pow_x));
        }
        public TNumber ASinH()
        {
            // ln(z + √(z²+1)), with the square root taken through Power.
            TComplex ln = (TComplex)((TNumber)this + new TComplex(this * this + 1).Power(new TDrob(1, 2)));
            return (TNumber)ln.Ln();
        }
        public TNumber ACosH()
        {
            // ln(z + √(z²−1)).
            TComplex ln = (TComplex)((TNumber)this + new TComplex(this * this - 1).Power(new TDrob(1, 2)));
            return (TNumber)ln.Ln();
        }
        public TNumber ATanH()
        {
            // (1/2)·ln((1+z)/(1−z)).
            TComplex ln = (TComplex)((1 + this) / (1 - this));
            return (TNumber)new TDrob(1, 2) * (TNumber)ln.Ln();
        }
        public TNumber ACotH()
        {
            // (1/2)·ln((z+1)/(z−1)).
            TComplex ln = (TComplex)((this + 1) / (this - 1));
            return (TNumber)new TDrob(1, 2) * (TNumber)ln.Ln();
        }
        public TDrob Abs()
        {
            // With parts a/b and c/d, returns √(a²d² + c²b²) over √(b²d²), which avoids dividing
            // first. For example, 1/2 + (1/3)i gives √13 over 6, about 0.601.
            return new TDrob(
                Math.Sqrt(Re.num.D * Re.num.D * Im.den.D * Im.den.D + Im.num.D * Im.num.D * Re.den.D * Re.den.D),
                Math.Sqrt(Re.den.D * Re.den.D * Im.den.D * Im.den.D));
        }
        public TDrob Arg()
        {
            // The argument of zero throws message 7. The quadrant is chosen from the signs of the
            // numerators alone, and the result lies in (−π, π]. For example, −1+i takes the
            // negative-real branch: π + atan(1/−1) = 3π/4.
            if (Re.num.D == 0 && Im.num.D == 0) throw new Exception(LangSelection.LanguageCanvas[7]);
            double rad = 0;
            if (Re.num.D == 0) rad = Math.Sign(Im.num.D) * Math.PI / 2;
            else if (Re.num.D > 0) rad = Math.Atan2(Im.num.D * Re.den.D, Im.den.D * Re.num.D);
            else if (Re.num.D < 0)
                if (Im.num.D >= 0) rad = Math.PI + Math.Atan(Im.num.D * Re.den.D / (Im.den.D * Re.num.D));
                else rad = Math.Atan(Im.num.D * Re.den.D / (Im.den.D * Re.num.D)) - Math.PI;
            return new TDrob(rad, 1);
        }
        public TComplex Ln()
        {
            // A non-plain imaginary part throws message 11. An infinite real part is handed to
            // Re.Ln(). Zero gives a real part built from InfType._inf. Any other value gives ln|z|
            // + i·arg.
            if (this.Im.inf != InfType.val) throw new Exception(LangSelection.LanguageCanvas[11]);
            if (this.Re.inf != InfType.val) return (TComplex)(this.Re.Ln());
            else if (this.Re.num.D == 0 && this.Im.num.D == 0) return new TComplex(new TInfinity(InfType._inf), 0);
            else
            {
                TDrob abs = Abs(), arg = Arg();
                return new TComplex(Math.Log(abs.num.D / abs.den.D), arg.num.D / arg.den.D);
            }
        }
        /// <summary>
        /// Logarithm in any base, as the ratio of natural logarithms.
        /// </summary>
        public TComplex Log(TComplex Base) { return (TComplex)(this.Ln() / Base.Ln()); }
        public double ToDouble()
        {
            // A number with a nonzero imaginary part has no double value, so NaN is returned.
            if (Im.ToDouble() != 0) return double.NaN;
            return Re.ToDouble();
        }
        /// <summary>
        /// Builds a postfix image in which operands precede the operator that joins them, such as
        /// Re, Im, i, *, +. The patterns for 0, 1 and [0, 1, -] (minus one) are special-cased so
        /// that no "*1" or "+0" terms appear.
        /// </summary>
        public EquImage[] ToEI()
        {
            EquImage[] Re_im = Re.ToEI();
            EquImage[] Im_im = Im.ToEI();

            // A zero real part is left out entirely, leaving only the imaginary term.
            if (Re_im.Length == 1 && Re_im[0].num == 0)
                if (Im_im.Length == 1 && Im_im[0].num == 0) return Re_im;
                else if (Im_im.Length == 1 && Im_im[0].num == 1) return new EquImage[] { new EquImage(new TComplex(0, 1), EquType.Operand, 0) };
                else if (Im_im.Length == 3 && Im_im[0].num == 0 && Im_im[1].num == 1 && Im_im[2].equ == "-")
                    return new EquImage[] { new EquImage(0, EquType.Operand, 0), new EquImage(new TComplex(0, 1), EquType.Operand, 0), new EquImage("-", EquType.Operator, 2) };
                else
                {
                    EquImage[] ans = new EquImage[Im_im.Length + 2];
                    int k = 0;
                    for (int i = 0; i < (Im_im).Length; i++) ans[k++] = Im_im[i];
                    ans[k++] = new EquImage(new TComplex(0, 1), EquType.Operand, 0);
                    ans[k++] = new EquImage("*", EquType.Operator, 2);
                    return ans;
                }
            else if (Im_im.Length == 1 && Im_im[0].num == 0) return Re_im;
            else if (Im_im.Length == 1 && Im_im[0].num == 1)
            {
                EquImage[] ans = new EquImage[Re_im.Length + 2];
                int k = 0;
                for (int i = 0; i < Re_im.Length; i++) ans[k++] = Re_im[i];
                ans[k++] = new EquImage(new TComplex(0, 1), EquType.Operand, 0);
                ans[k++] = new EquImage("+", EquType.Operator, 2);
                return ans;
            }
            else if (Im_im.Length == 3 && Im_im[0].num == 0 && Im_im[1].num == 1 && Im_im[2].equ == "-")
            {
                EquImage[] ans = new EquImage[Re_im.Length + 2];
                int k = 0;
                for (int i = 0; i < Re_im.Length; i++) ans[k++] = Re_im[i];
                ans[k++] = new EquImage(new TComplex(0, 1), EquType.Operand, 0);
                ans[k++] = new EquImage("-", EquType.Operator, 2);
                return ans;
            }
            else if (Im_im[0].num == 0 && Im_im[Im_im.Length - 1].equ == "-")
            {
                EquImage[] ans = new EquImage[Re_im.Length + Im_im.Length + 1];
                int k = 0;
                for (int i = 0; i < Re_im.Length; i++) ans[k++] = Re_im[i];
                for (int i = 1; i < Im_im.Length - 1; i++) ans[k++] = Im_im[i];
                ans[k++] = new EquImage(new TComplex(0, 1), EquType.Operand, 0);
                ans[k++] = new EquImage("*", EquType.Operator, 2);
                ans[k++] = new EquImage("-", EquType.Operator, 2);
                return ans;
            }
            else
            {
                EquImage[] ans = new EquImage[Re_im.Length + Im_im.Length + 3];
                int k = 0;
                for (int i = 0; i < Re_im.Length; i++) ans[k++] = Re_im[i];
                for (int i = 0; i < Im_im.Length; i++) ans[k++] = Im_im[i];
                ans[k++] = new EquImage(new TComplex(0, 1), EquType.Operand, 0);
                ans[k++] = new EquImage("*", EquType.Operator, 2);
                ans[k++] = new EquImage("+", EquType.Operator, 2);
                return ans;
            }
        }
        public override string ToString()
        {
            string re = Re.ToString();
            string im = Im.ToString();
            // For example, Re "2" with Im "-3" gives "2-3*i", Im "1" gives "2+i", a zero real part
            // with Im "-1" gives "-i", and both parts zero give "0".
            if (re != "0" && im != "0") if (im == "-1") return re + "-i"; else if (im == "1") return re + "+i"; else if (im.StartsWith("-")) return re + "" + im + "*i"; else return re + "+" + im + "*i";
            else if (re == "0" && im != "0") if (im == "-1") return "-i"; else if (im == "1") return "i"; else return im + "*i";
            else if (im == "0" && re != "0") return re;
            else return "0";
        }

    }
}

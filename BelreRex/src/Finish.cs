/*
 * Pairs a symbolic expression with its derivative with respect to the variable named by param, so
 * that an expression built with these operators and methods carries its derivative along through
 * the chain, product and quotient rules. A leaf gets its derivative lazily from Diff: 1 when equ
 * is a single element equal to param, and 0 otherwise, including for a null equ. Every result
 * keeps the param of its left or only operand. Function names come from LangSelection.Functions by
 * index, for example 3 is ln, 19 is sin and 20 is cos.
 */
using ioman;
namespace BelreRex
{
	public class Finish
	{
		protected OPZAlg Equ;
		protected OPZAlg Dif;
		protected string param;
		public OPZAlg equ { get => Equ; set => Equ = value; }
		/// <summary>
		/// Computed on first read when the constructor got a null dif, then cached.
		/// </summary>
		public OPZAlg dif { get { if (Dif == null) return Dif = Diff(); else return Dif; } set => Dif = value; }

		public Finish(OPZAlg equ, OPZAlg dif, string param)
		{
			Equ = equ;
			Dif = dif;
			this.param = param;
		}
		
		//Factor_Operators
		public static Finish operator +(Finish c1, Finish c2) => new Finish(c1.equ + c2.equ, c1.dif + c2.dif, c1.param);
		public static Finish operator -(Finish c1, Finish c2) => new Finish(c1.equ - c2.equ, c1.dif - c2.dif, c1.param);
		/// <summary>
		/// Product rule (uv)' = u'v + uv'; the quotient below uses (u'v − uv')/v².
		/// </summary>
		public static Finish operator *(Finish c1, Finish c2) => new Finish(c1.equ * c2.equ, c1.dif * c2.equ + c1.equ * c2.dif, c1.param);
		public static Finish operator /(Finish c1, Finish c2) => new Finish(c1.equ / c2.equ, (c1.dif * c2.equ - c1.equ * c2.dif) / (c2.equ ^ (OPZAlg)2), c1.param);
		public static Finish operator ^(Finish c1, Finish c2)
		{
			// A numeric exponent uses n·u^(n−1)·u', and because C# gives ^ lower precedence than
			// −, c1.equ ^ c2.equ − 1 groups as u^(n−1). Any other exponent uses u^v·(v'·ln u +
			// u'·v/u).
			if (c2.equ.arr.Length == 1 && IsNumber.IsNumeral(c2.equ.arr[0].equ)) return new Finish(c1.equ ^ c2.equ, c1.dif * c2.equ * (c1.equ ^ c2.equ - (OPZAlg)1), c1.param);
			else return new Finish(c1.equ ^ c2.equ, (c1.equ ^ c2.equ) * (c2.dif * c1.equ.Function(LangSelection.Functions[3]) + c1.dif * c2.equ / c1.equ), c1.param);
		}
	    /// <summary>
	    /// The derivative of |u| is u'·|u|/u.
	    /// </summary>
	    public Finish Abs() => new Finish(equ.Function(LangSelection.Functions[31]), dif * equ.Function(LangSelection.Functions[31]) / equ, param);

	    //Factor_Factor_exponentials_and_logarithms
		public Finish Ln() => new Finish(equ.Function(LangSelection.Functions[3]),dif / equ,param);
		/// <summary>
		/// The derivative of lg u is u'/(u·ln 10).
		/// </summary>
		public Finish Lg() => new Finish(equ.Function(LangSelection.Functions[25]), dif / (equ * new OPZAlg((OPZAlg)10).Function(LangSelection.Functions[3])), param);
		/// <summary>
		/// Value and derivative follow ln(u)/ln(c1), so both u and the base c1 may vary.
		/// </summary>
		public Finish Log(Finish c1) => new Finish(equ.Function2(c1.equ, LangSelection.Functions[26]), (c1.equ * dif * c1.equ.Function(LangSelection.Functions[3]) - equ * c1.dif * equ.Function(LangSelection.Functions[3])) / (equ * c1.equ * (c1.equ.Function(LangSelection.Functions[3]) ^ (OPZAlg)2)), param);
		
		//Factor_Factor_trigonometric_functions
		public Finish Sin()=>new Finish(equ.Function(LangSelection.Functions[19]), dif * equ.Function(LangSelection.Functions[20]),param);
		public Finish Cos()=>new Finish(equ.Function(LangSelection.Functions[20]),-dif * equ.Function(LangSelection.Functions[19]),param);
		/// <summary>
		/// The derivative is u'/(2·f(u)), where f is function 28.
		/// </summary>
		public Finish Sqr()=>new Finish(equ.Function(LangSelection.Functions[28]),dif/((OPZAlg)2 * equ.Function(LangSelection.Functions[28])),param);
		/// <summary>
		/// The derivative is f·(c1·u'/u − ln u·c1')/c1², which is the derivative of u^(1/c1), so
		/// both the radicand and the degree may vary.
		/// </summary>
		public Finish Sqrt(Finish c1) => new Finish(equ.Function2(c1.equ, LangSelection.Functions[29]), equ.Function2(c1.equ, LangSelection.Functions[29]) * (c1.equ * dif / equ - equ.Function(LangSelection.Functions[3]) * c1.dif) / (c1.equ ^ (OPZAlg)2), param);
		public Finish Tan()=>new Finish(equ.Function(LangSelection.Functions[21]),dif/(equ.Function(LangSelection.Functions[20])^(OPZAlg)2),param);
		public Finish Cot()=>new Finish(equ.Function(LangSelection.Functions[22]),-dif/(equ.Function(LangSelection.Functions[19])^(OPZAlg)2),param);
		public Finish Sec()=>new Finish(equ.Function(LangSelection.Functions[23]),dif*equ.Function(LangSelection.Functions[23])*equ.Function(LangSelection.Functions[21]),param);
		public Finish Cosec()=>new Finish(equ.Function(LangSelection.Functions[24]),-dif*equ.Function(LangSelection.Functions[24])*equ.Function(LangSelection.Functions[22]),param);
		
		//Factor_Factor_hyperbolic_functions
		public Finish Sinh()=>new Finish(equ.Function(LangSelection.Functions[4]),dif*equ.Function(LangSelection.Functions[5]),param);
		public Finish Cosh()=>new Finish(equ.Function(LangSelection.Functions[5]),dif*equ.Function(LangSelection.Functions[4]),param);
		public Finish Tanh()=>new Finish(equ.Function(LangSelection.Functions[6]),dif/(equ.Function(LangSelection.Functions[5])^(OPZAlg)2),param);
		public Finish Coth()=>new Finish(equ.Function(LangSelection.Functions[7]),-dif/(equ.Function(LangSelection.Functions[4])^(OPZAlg)2),param);
		
		//Factor_Factor_anti-trigonometric_functions
		public Finish Asin() => new Finish(equ.Function(LangSelection.Functions[15]), dif / new OPZAlg((OPZAlg)1 - (equ ^ (OPZAlg)2)).Function(LangSelection.Functions[28]),param);
		/// <summary>
		/// Same as arcsin with the sign flipped: −u'/f(1 − u²), where f is function 28.
		/// </summary>
		public Finish Acos() => new Finish(equ.Function(LangSelection.Functions[16]), -dif /new OPZAlg((OPZAlg)1 - (equ ^ (OPZAlg)2)).Function(LangSelection.Functions[28]), param);
		public Finish Atan() => new Finish(equ.Function(LangSelection.Functions[17]),dif/((OPZAlg)1 + (equ ^ (OPZAlg)2)),param);
		public Finish Acot() => new Finish(equ.Function(LangSelection.Functions[18]),-dif/((OPZAlg)1 + (equ ^ (OPZAlg)2)),param);
		/// <summary>
		/// The derivative is u'/(u·f(u² − 1)) with function 28; arccosec below negates it.
		/// </summary>
		public Finish Asec()=>new Finish(equ.Function(LangSelection.Functions[42]), dif / (equ * new OPZAlg((equ ^ (OPZAlg)2) - (OPZAlg)1).Function(LangSelection.Functions[28])), param);
		public Finish Acsc()=>new Finish(equ.Function(LangSelection.Functions[43]), -dif / (equ * new OPZAlg((equ ^ (OPZAlg)2) - (OPZAlg)1).Function(LangSelection.Functions[28])), param);
		
		//Factor_Other_methods
		protected OPZAlg Diff() => equ != null ? equ.arr.Length == 1 && equ.arr[0].equ == param ? (OPZAlg)1 : (OPZAlg)0 : (OPZAlg)0;
	}
}

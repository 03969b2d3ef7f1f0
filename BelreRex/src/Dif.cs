/*
 * Carries out worksheet functions whose arguments arrive as an OPZAlg array: expression, variable,
 * then limits. Most methods copy the expression tokens with the variable replaced and evaluate the
 * copy through Decision, Equ or OPZAlg. DifDec walks the postfix tokens as a stack of Finish
 * values. NumericIntegration and NumericSolve sample the expression at numbers through EvaluateAt.
 * SymbolIteration builds one long postfix expression for a sum or product. Failures are exceptions
 * carrying LangSelection.LanguageCanvas texts, and DifDec's working stack lives in fields that
 * each call overwrites.
 */
using System;
using System.Collections;
using ioman;
namespace BelreRex
{
	public class Dif
	{
		private EquImage[] image;
		/// <summary>
		/// finish is DifDec's operand stack, and finishNum counts its filled slots.
		/// </summary>
		private Finish[] finish;
		private int finishNum;
		private int i;
		private string prm = "";
		/// <summary>
		/// dec is reused by every EvaluateAt call on this instance.
		/// </summary>
		private Decision dec = new Decision();
		
		public Dif() {}
		
		/// <summary>
		/// Applies one operator or function to the top of the finish stack in place. Two-argument
		/// forms write into the second slot and leave dropping the top to the caller; one-argument
		/// forms replace the top.
		/// </summary>
		private void DifPostfix(EquImage value)
		{
			if (value.type == EquType.Operator)
			{
				if (value.equ == "+") finish[finishNum - 2] += finish[finishNum - 1];
				else if (value.equ == "-") finish[finishNum - 2] -= finish[finishNum - 1];
				else if (value.equ == "*") finish[finishNum - 2] *= finish[finishNum - 1];
				else if (value.equ == "/") finish[finishNum - 2] /= finish[finishNum - 1];
				else if (value.equ == "^") finish[finishNum - 2] ^= finish[finishNum - 1];
				else if (value.equ == "$") throw new Exception(LangSelection.LanguageCanvas[1]);
			}
	    	else if (value.type == EquType.Function)
		    {
		    	// Function names are compared with entries of LangSelection.Functions, so the
		    	// match follows the selected language's spelling. Log and Sqrt take two stack
		    	// values, and an unmatched name throws.
		    	if (value.equ == LangSelection.Functions[31]) finish[finishNum - 1] = finish[finishNum - 1].Abs();
				else if (value.equ == LangSelection.Functions[3]) finish[finishNum - 1] = finish[finishNum - 1].Ln();
				else if (value.equ == LangSelection.Functions[25]) finish[finishNum - 1] = finish[finishNum - 1].Lg();
				else if (value.equ == LangSelection.Functions[26]) finish[finishNum - 2] = finish[finishNum - 2].Log(finish[finishNum - 1]);
				else if (value.equ == LangSelection.Functions[19]) finish[finishNum - 1] = finish[finishNum - 1].Sin();
				else if (value.equ == LangSelection.Functions[20]) finish[finishNum - 1] = finish[finishNum - 1].Cos();
				else if (value.equ == LangSelection.Functions[21]) finish[finishNum - 1] = finish[finishNum - 1].Tan();
				else if (value.equ == LangSelection.Functions[22]) finish[finishNum - 1] = finish[finishNum - 1].Cot();
				else if (value.equ == LangSelection.Functions[23]) finish[finishNum - 1] = finish[finishNum - 1].Sec();
				else if (value.equ == LangSelection.Functions[24]) finish[finishNum - 1] = finish[finishNum - 1].Cosec();
				else if (value.equ == LangSelection.Functions[4]) finish[finishNum - 1] = finish[finishNum - 1].Sinh();
				else if (value.equ == LangSelection.Functions[5]) finish[finishNum - 1] = finish[finishNum - 1].Cosh();
				else if (value.equ == LangSelection.Functions[6]) finish[finishNum - 1] = finish[finishNum - 1].Tanh();
				else if (value.equ == LangSelection.Functions[7]) finish[finishNum - 1] = finish[finishNum - 1].Coth();
				else if (value.equ == LangSelection.Functions[15]) finish[finishNum - 1] = finish[finishNum - 1].Asin();
				else if (value.equ == LangSelection.Functions[16]) finish[finishNum - 1] = finish[finishNum - 1].Acos();
				else if (value.equ == LangSelection.Functions[17]) finish[finishNum - 1] = finish[finishNum - 1].Atan();
				else if (value.equ == LangSelection.Functions[18]) finish[finishNum - 1] = finish[finishNum - 1].Acot();
				else if (value.equ == LangSelection.Functions[42]) finish[finishNum - 1] = finish[finishNum - 1].Asec();
				else if (value.equ == LangSelection.Functions[43]) finish[finishNum - 1] = finish[finishNum - 1].Acsc();
				else if (value.equ == LangSelection.Functions[28]) finish[finishNum - 1] = finish[finishNum - 1].Sqr();
				else if (value.equ == LangSelection.Functions[29]) finish[finishNum - 2] = finish[finishNum - 2].Sqrt(finish[finishNum - 1]);
				else throw new Exception(value.equ + LangSelection.LanguageCanvas[42]);
		    }
		}
		
		//Symbolic differentiation
		public Finish DifDec(OPZAlg[] value)
		{
			// The expression is value[0] as numbered tokens; the variable is the first token of
			// value[1].
			image = value[0].ToNumEI();
			finish = new Finish[image.Length];
			finishNum = 0;
			i = 0;
			//Параметр дифференцирования
			prm = value[1].arr[0].equ;
			if(prm == "#") throw new Exception(LangSelection.LanguageCanvas[0]);
			// The variable must be a non-numeric operand.
			if(IsNumber.IsNumeral(prm) || value[1].arr[0].type != EquType.Operand) throw new Exception(LangSelection.LanguageCanvas[84]);
			//Дифференцирование
			for (i = 0; i < image.Length; i++)
			{
				if (image[i].type == EquType.Operand)
				{
					if(image[i].equ == "#") throw new Exception(LangSelection.LanguageCanvas[0]);
					if(image[i].equ == "$") throw new Exception(LangSelection.LanguageCanvas[1]);
					finish[finishNum++] = new Finish(new OPZAlg(new EquImage(image[i].equ, image[i].num, image[i].type, image[i].rev)),null, prm);
				}
				else
				{
					DifPostfix(image[i]);
					// rev is the token's operand count. In x x *, the two operands make finishNum
					// 2, * combines them into slot 0, and 2−1 drops finishNum to 1; a one-argument
					// function leaves it unchanged.
					finishNum -= image[i].rev - 1;
				}
			}
			return finish[0];
		}
		
		public TNumber EvaluateAt(EquImage[] value, EquImage equ, EquImage par)
		{
			EquImage[] input = new EquImage[value.Length];
			// Each token matching equ in text and type becomes a copy of par; the others are
			// copied as they are, so value is not modified.
			for (int i = 0; i < value.Length; i++) if (value[i].equ == equ.equ && value[i].type == equ.type) input[i] = new EquImage(par.equ, par.num, par.type, par.rev); else input[i] = new EquImage(value[i].equ, value[i].num, value[i].type, value[i].rev);
			return dec.NumberIntegral(input);
		}		
		//Численное интегрирование
		public TNumber NumericIntegration(OPZAlg[] value)
		{
			// The variable must be one non-numeric token.
			if(value[1].arr.Length > 1 || IsNumber.IsNumeral(value[1].arr[0].equ)) throw new Exception(LangSelection.LanguageCanvas[14]);
			
			Equ e = new Equ();
			double a, b;
			try
			{
				// Any failure evaluating either limit is reported as the same single message.
				a = e.EquDecisionTN(value[2].arr).ToDouble();
				b = e.EquDecisionTN(value[3].arr).ToDouble();
			}
			catch
			{
				throw new Exception(LangSelection.LanguageCanvas[15]);
			}
			
			// Reversed limits are swapped and the result's sign is flipped.
			bool change = false;
			if(b < a)
			{
				double c = b;
				b = a;
				a = c;
				change = true;
			}
			
			double n = LangSelection.integral_ISO;//количество разбиений
			// Composite Simpson's rule over n = integral_ISO strips. x sums the n−1 inner grid
			// points, and x2 sums the n midpoints, since x0 + i·h = a + (i−½)h. Then
			// h/3·((f(a)+f(b))/2 + x + 2·x2) equals h/6·(f(a)+f(b)+2x+4·x2). With a=0, b=2 and
			// n=2: h=1, the grid point is 1, and the midpoints are 0.5 and 1.5.
			double h = (b - a)/n;
			double x0 = a - h/2;
			TNumber x = 0, x2 = 0;
			for (int i = 1; i < n; i++)
			{
				x += EvaluateAt(value[0].arr, value[1].arr[0], new EquImage(a + i*h, EquType.Operand));
			}
			for (int i = 1; i <= n; i++)
				x2 += EvaluateAt(value[0].arr, value[1].arr[0], new EquImage(x0 + i*h, EquType.Operand));
			
			return (change ? -1 : 1) * (h/3 * (((EvaluateAt(value[0].arr, value[1].arr[0], new EquImage(a, EquType.Operand))) + (EvaluateAt(value[0].arr, value[1].arr[0], new EquImage(b, EquType.Operand))))/2 + x + 2*x2));
		}
		//Численное решение уравнения
		public TNumber NumericSolve(OPZAlg[] value)
		{
			if(value[1].arr.Length > 1 || IsNumber.IsNumeral(value[1].arr[0].equ)) throw new Exception(LangSelection.LanguageCanvas[84]);
			
			int a = LangSelection.rootA_ISO, b = LangSelection.rootB_ISO;
			// paramByOne is samples per unit, by integer division. rootA=-10 and rootB=10 give 10
			// per unit, so k=200 samples at a step of 0.1.
			int paramByOne = 200 / (b - a);//количество проверяемых значений на отрезок
			int k = (b - a)*paramByOne;
			bool nonNegative = false, prevNonNegative = false;
			EquImage par = value[1].arr[0];
			System.Collections.Stack roots = new System.Collections.Stack();
			double y;
			bool rootFound = false;
			string lastOp = value[0].arr[value[0].arr.Length - 1].equ;
			if(lastOp == "<" || lastOp == ">" || lastOp == "≤" || lastOp == "≥" || lastOp == "≠") throw new Exception(LangSelection.LanguageCanvas[17]);
			// ≡ becomes subtraction, so the scan looks for zeros of left side minus right side;
			// inequality operators are refused.
			if(lastOp == "≡") value[0].arr[value[0].arr.Length - 1].equ = "-";
			// Refinement stops once a step is smaller than 10 to the power of minus num_ISO.
			double eps = Math.Pow(10, -LangSelection.num_ISO);
			
			for (int i = 0; i < k; i++)
			{
				try
				{
					double x = Math.Round(a + (double)i/paramByOne, 14);
					y = EvaluateAt(value[0].arr, par, new EquImage(new TNumber(x), EquType.Operand, 0)).ToDouble();
					nonNegative = y >= 0; 
					if (!rootFound)
					{
						// An exact zero is pushed directly. rootFound makes the next sample skip
						// the sign test, and continue leaves prevNonNegative as it was.
						if (y == 0)
						{
							roots.Push(x);
							rootFound = true;
							continue;
						}
						// A sign change between the previous sample and x brackets a root.
						if (i > 0 && ((nonNegative && !prevNonNegative) || (!nonNegative && prevNonNegative)))
						{
							double x1 = x;
							double x0 = x1 - (double)1/paramByOne;
							double xPrev = 0;
							// Up to 100 secant steps move x0 while x1 stays at the sample after
							// the change. They stop on NaN or on a step below eps.
							for(int j = 0; j < 100; j++)
							{
								xPrev = x0;
								double f0 = EvaluateAt(value[0].arr, par, new EquImage(new TNumber(x0), EquType.Operand, 0)).ToDouble();
								x0 -= (x1 - x0) * f0 / (EvaluateAt(value[0].arr, par, new EquImage(new TNumber(x1), EquType.Operand, 0)).ToDouble() - f0);
								if(double.IsNaN(x0) || Math.Abs(x0 - xPrev) < eps) break;
							}
							
							// A NaN result, or an x0 that never left its start, is not a root; the
							// sign is still recorded.
							if(double.IsNaN(x0) || x0 == x1 - (double)1/paramByOne) { prevNonNegative = nonNegative; continue; }
							bool isNew = true;
							// A root exactly equal to one already found is not added again.
							for(int j = 0; j < roots.ToArray().Length; j++)
							if((double)roots.ToArray()[j] == x0)
							{
								isNew = false;
								break;
							}
							if(isNew) roots.Push(x0);
						}
					}
					rootFound = false;
					prevNonNegative = nonNegative;
				}
				catch
				{
					// A sample whose evaluation throws is skipped, and the sign last assigned to
					// nonNegative carries on.
					prevNonNegative = nonNegative;
				}
			}
			if (roots.ToArray().Length == 0) throw new Exception(LangSelection.LanguageCanvas[16]);
			double[] rootValues = new double[roots.Count];
			// Pop yields roots in reverse order of finding, which becomes the row order of the
			// single-column result matrix.
			for(int i = 0; i < rootValues.Length; i++) rootValues[i] = ((double)roots.Pop());
			TMatrix matr = new TMatrix(new TComplex[rootValues.Length, 1]);
			for(int i = 0; i < rootValues.Length; i++) matr.unit[i, 0] = (TComplex)rootValues[i];
			return new TNumber(matr);
		}
		//Произведение или сумма из i = a до b
		public EquImage[] SymbolIteration(OPZAlg[] value, bool sum)
		{
			Equ e = new Equ();
			double a, b;
			try
			{
				a = e.EquDecisionTN(value[2].arr).ToDouble();
				b = e.EquDecisionTN(value[3].arr).ToDouble();
				if (b != (int)b || a != (int)a) throw new Exception();
			}
			catch
			{
				throw new Exception(LangSelection.LanguageCanvas[5]);
			}
			if (b < a) throw new Exception(LangSelection.LanguageCanvas[68]);
			// The size is each copy plus one operator, minus one. For a=1, b=3 and body i i * (3
			// tokens), 3·4−1 = 11 tokens: 1 1 * 2 2 * + 3 3 * +.
			EquImage[] input = new EquImage[((int)(b - a) + 1) * (value[0].arr.Length + 1) - 1];
			string mod = sum ? "+" : "*";
			int i = 0, inputNum = 0;
			int ai = (int)a;
			
			while (i < Math.Abs(b - a) + 1)
			{
				// A token is replaced only when it matches the variable in text, type and rev.
				for (int j = 0; j < value[0].arr.Length; j++)
					if (value[1].arr[0].equ == value[0].arr[j].equ && value[1].arr[0].type == value[0].arr[j].type && value[1].arr[0].rev == value[0].arr[j].rev)
						input[inputNum++] = new EquImage(new TNumber(ai), EquType.Operand);
					else
						input[inputNum++] = new EquImage(value[0].arr[j].equ, value[0].arr[j].num, value[0].arr[j].type, value[0].arr[j].rev);
				// Every copy after the first is followed by + or *, which chains the copies into
				// one postfix expression.
				if (i > 0) input[inputNum++] = new EquImage(mod, EquType.Operator, 2);
				i++;
				ai++;
			}
			
			return new OPZAlg(input).ToNumEI();
		}
		public EquImage[] IfFunction(OPZAlg[] value)
		{
			try
			{
				// A condition equal to zero selects value[2], and any other value selects
				// value[1]. The rethrow keeps only the message.
				if (new Equ().EquDecisionTN(value[0].arr) == 0) return value[2].arr;
				return value[1].arr;
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message);
			}
		}
		public EquImage[] SymbDif(OPZAlg[] value)
		{
			return null;
		}
		public string Simplify(EquImage[] value)
		{
			return new OPZAlg(value).ToString();
		}
		public EquImage[] SymbolSimplify(EquImage[] value)
		{
		    return new OPZAlg(value).ToNumEI();
		}
	}
}

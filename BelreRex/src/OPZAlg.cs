/*
 * Builds expressions in postfix order as arrays of EquImage entries, simplifies them, and renders
 * them back as infix text. The arithmetic operators and Function/Function2 each concatenate their
 * operand arrays into a new array and append the operator, with its argument count in rev. ToSymEI
 * parses numerals through ToNumEI, then runs OldSimplify, Simplify and OldSimplify again. ToString
 * renders the simplified array with a stack kept in the finish and finishNum fields. ToNumEI
 * allocates and resets that stack, so it must run before rendering, which ToString ensures by
 * calling ToSymEI first.
 */
using System;
using ioman;

namespace BelreRex
{
	public class OPZAlg
	{

		/// <summary>
		/// Postfix sequence: each operator or function follows the entries of its arguments, and
		/// its rev gives how many arguments it takes.
		/// </summary>
		public EquImage[] arr;

		/// <summary>
		/// Keeps the given array itself, not a copy.
		/// </summary>
		public OPZAlg(EquImage[] arr)
		{
			this.arr=arr;
		}

		public OPZAlg(EquImage value)
			: this(new EquImage[] { value })
		{
		}

		/// <summary>
		/// Shares the same array instead of copying it, so a write into an element through one
		/// object is seen by the other.
		/// </summary>
		public OPZAlg(OPZAlg value)
		{
			arr = value.arr;
		}

		/// <summary>
		/// Wraps the number as a single operand with rev 0, so literals mix freely with expressions
		/// in the operators below.
		/// </summary>
		public static implicit operator OPZAlg(int value)
		{
			return new OPZAlg(new EquImage[1]{new EquImage((TNumber)value,EquType.Operand,0)});
		}

		/// <summary>
		/// A string becomes a single symbolic operand with rev 0.
		/// </summary>
		public static implicit operator OPZAlg(string value)
		{
			return new OPZAlg(new EquImage[1]{new EquImage(value,EquType.Operand,0)});
		}

		/// <summary>
		/// Concatenates the left operand, then the right, and appends "+" with rev 2; the inputs
		/// are not modified. For a+b the result is [a, b, +], and (a+b)*c gives [a, b, +, c, *].
		/// </summary>
		public static OPZAlg operator+(OPZAlg c1, OPZAlg c2)
		{
			EquImage[] arr=new EquImage[c1.arr.Length+c2.arr.Length+1];
			int j=0;
			for(int i=0; i<c1.arr.Length; i++,j++)
			{arr[j]=c1.arr[i];}
			for(int i=0; i<c2.arr.Length; i++,j++)
			{arr[j]=c2.arr[i];}
			arr[j]=new EquImage("+",EquType.Operator,2);
			return new OPZAlg(arr);
		}

		/// <summary>
		/// Left operand stays first, so a-b is [a, b, -].
		/// </summary>
		public static OPZAlg operator-(OPZAlg c1, OPZAlg c2)
		{
			EquImage[] arr=new EquImage[c1.arr.Length+c2.arr.Length+1];
			int j=0;
			for(int i=0; i<c1.arr.Length; i++,j++)
			{arr[j]=c1.arr[i];}
			for(int i=0; i<c2.arr.Length; i++,j++)
			{arr[j]=c2.arr[i];}
			arr[j]=new EquImage("-",EquType.Operator,2);
			return new OPZAlg(arr);
		}

		/// <summary>
		/// Builds negation as 0 minus the operand, so -x becomes [0, x, -]; OldSimplify later
		/// handles that zero left operand.
		/// </summary>
		public static OPZAlg operator-(OPZAlg c1)
		{
			EquImage[] arr=new EquImage[1];
			arr[0]=new EquImage((TNumber)0,EquType.Operand,0);
			return new OPZAlg(arr)-c1;
		}

		public static OPZAlg operator*(OPZAlg c1, OPZAlg c2)
		{
			EquImage[] arr=new EquImage[c1.arr.Length+c2.arr.Length+1];
			int j=0;
			for(int i=0; i<c1.arr.Length; i++,j++)
			{arr[j]=c1.arr[i];}
			for(int i=0; i<c2.arr.Length; i++,j++)
			{arr[j]=c2.arr[i];}
			arr[j]=new EquImage("*",EquType.Operator,2);
			return new OPZAlg(arr);
		}

		public static OPZAlg operator/(OPZAlg c1, OPZAlg c2)
		{
			EquImage[] arr=new EquImage[c1.arr.Length+c2.arr.Length+1];
			int j=0;
			for(int i=0; i<c1.arr.Length; i++,j++)
			{arr[j]=c1.arr[i];}
			for(int i=0; i<c2.arr.Length; i++,j++)
			{arr[j]=c2.arr[i];}
			arr[j]=new EquImage("/",EquType.Operator,2);
			return new OPZAlg(arr);
		}

		public static OPZAlg operator^(OPZAlg c1, OPZAlg c2)
		{
			EquImage[] arr=new EquImage[c1.arr.Length+c2.arr.Length+1];
			int j=0;
			for(int i=0; i<c1.arr.Length; i++,j++)
			{arr[j]=c1.arr[i];}
			for(int i=0; i<c2.arr.Length; i++,j++)
			{arr[j]=c2.arr[i];}
			arr[j]=new EquImage("^",EquType.Operator,2);
			return new OPZAlg(arr);
		}

		/// <summary>
		/// Applies a one-argument function to this expression: [x] with "sin" becomes [x, sin],
		/// which ToStringPostfix renders as sin{x}.
		/// </summary>
		public OPZAlg Function(string str)
		{
			EquImage[] arr=new EquImage[this.arr.Length+1];
			int i=0;
			for(i=0; i<this.arr.Length; i++)
			{arr[i]=this.arr[i];}
			arr[i]=new EquImage(str,EquType.Function,1);
			return new OPZAlg(arr);
		}

		/// <summary>
		/// Two-argument function: this expression is the first argument and c1 the second;
		/// ToStringPostfix renders it as name{first;second}.
		/// </summary>
		public OPZAlg Function2(OPZAlg c1, string str)
		{
			EquImage[] arr=new EquImage[this.arr.Length+c1.arr.Length+1];
			int i=0;
			int j;
			for(i=0; i<this.arr.Length; i++)
			{arr[i]=this.arr[i];}
			for(j=0; j<c1.arr.Length; j++,i++)
			{arr[i]=c1.arr[j];}
			arr[i]=new EquImage(str,EquType.Function,2);
			return new OPZAlg(arr);
		}

		/// <summary>
		/// Applies rules for neutral and absorbing operands, and folds operators whose two operands
		/// are numbers, scanning left to right. Removed entries are first set to null, and imax
		/// counts the entries that remain. At the top of the next pass the array is compacted to
		/// imax entries. Stepping i back after a rewrite makes the scan revisit the new operand, so
		/// rewrites can cascade.
		/// </summary>
		public EquImage[] OldSimplify(EquImage[] value)
		{
			int imax=value.Length;
			// djump is cleared after a splice, which already yields a compact array, so the next
			// pass skips compaction.
			bool djump=true;

			for(int i=0;i<value.Length;i++)
			{
				// Drops the nulled entries, keeping order, before any index is read again.
				if(djump && imax!=value.Length)
				{
					EquImage[] str_=new EquImage[imax];
					int ii=0;
					for(int ij=0; ii<imax; ij++)
					{if(value[ij]!=null){str_[ii++]=value[ij];}}

					value=str_;
				}

				if(i>=value.Length)
				{
					break;
				}

				djump=true;
				int Num1=1;
				int Num2=1;

				// Num2 ends up as the entry count of the right operand, and Num1 as that of both
				// operands together. Walking left, each entry adds rev-1, so an operand subtracts
				// 1 and a binary operator adds 1; a span closes when its counter hits 0. For [a,
				// b, +] at i=2: j=1 gives Num2=0, so Num2=1; j=0 gives Num1=0, so Num1=2. Num2==1
				// means a single right entry, and Num1-Num2==1 a single left entry.
				if(i-2>=0 && value[i].type!=EquType.Operand)
				{
					bool n1=false;
					bool n2=false;


					for(int j=i-1; j>=0; j--)
					{
						if(!n2)
						{
							Num2+=value[j].rev-1;

							if(Num2==0)
							{n2=true;Num2=i-j;}
						}
						else if(!n1)
						{
							Num1+=value[j].rev-1;

							if(Num1==0)
							{n1=true;Num1=i-j;break;}
						}
					}

					// + : 0+0 becomes 0, two numbers are folded, and x+0 or 0+x drops the zero and
					// the operator.
					if(value[i].equ=="+")
					{
						if(Num2==1 && Num1-Num2==1)
						{


							if(value[i-1].num==0 && value[i-2].num==0)
							{
								value[i-2]=new EquImage((TNumber)0,EquType.Operand,0);
								value[i-1]=null;
								value[i]=null;

								imax-=2;
								i-=2;

								continue;
							}
							else if((value[i-1].num!=null || value[i-1].num!=null)
								&& (value[i-2].num!=null || value[i-2].num!=null))
							{
								// Folds the triple through Equ.EquDecisionEI; the result is
								// spliced in only when it differs from the input triple, otherwise
								// the array stays as it was.
								EquImage[] str_=new Equ().EquDecisionEI(new EquImage[3]{
									value[i-2],
									value[i-1],
									value[i]});

								if(str_.Length!=3 ||
									!(value[i-2].equ==str_[0].equ) ||
									!(value[i-1].equ==str_[1].equ) ||
									!(value[i-2].num==str_[0].num) ||
									!(value[i-1].num==str_[1].num) ||
									!(value[i].equ==str_[2].equ))
								{
									// Replaces the three entries at i-2..i with the result. For a
									// single-entry result the array shrinks by two and i moves
									// back by two, so the loop's i++ lands on the entry right
									// after the result.
									EquImage[] value_=new EquImage[value.Length+str_.Length-3];

									int x=0;
									for(int ix=0; ix<i-2; ix++)
									{value_[x++]=value[ix];}
									for(int ix=0; ix<str_.Length; ix++)
									{value_[x++]=str_[ix];}
									for(int ix=i+1; ix<value.Length; ix++)
									{value_[x++]=value[ix];}

									value=value_;

									imax-=(3-str_.Length);
									i-=(3-str_.Length);

									djump=false;
								}
								// Continues even when nothing was folded, so the x+0 rules below
								// are not reached for two single operands.
								continue;
							}
						}

						// x+0: nulls the zero and the operator, leaving x in place.
						if(Num2==1 && value[i-1].num==0)
						{
							value[i-1]=null;
							value[i]=null;
							imax-=2;
							i-=2;
						}
						else if(Num1-Num2==1 && value[i-Num1].num==0)
						{
							// 0+x: the left zero sits at i-Num1; removing it and the operator
							// leaves x.
							value[i-Num1]=null;
							value[i]=null;
							imax-=2;
							i-=2;
						}
					}
					else if(value[i].equ=="-")
					{
						// - : 0-0 gives 0, x-0 drops the zero, a lone zero left operand is renamed
						// "@", two numbers are folded, and x-x gives 0.
						if(Num2==1 && Num1-Num2==1 && value[i-1].num==0 && value[i-2].num==0)
						{
							value[i-2]=new EquImage((TNumber)0,EquType.Operand,0);
							value[i-1]=null;
							value[i]=null;

							imax-=2;
							i-=2;
						}
						else if(Num2==1 && value[i-1].num==0)
						{
							value[i-1]=null;
							value[i]=null;
							imax-=2;
							i-=2;
						}
						else if(Num1-Num2==1 && value[i-Num1].num==0)
						{
							// Nothing is removed here, so imax and i stay as they are.
							value[i-Num1].equ="@";
						}
						else if(Num2==1 && Num1-Num2==1 && value[i-1].num!=null && value[i-2].num!=null)
						{
							EquImage[] str_=new Equ().EquDecisionEI(new EquImage[3]{
								value[i-2],
								value[i-1],
								value[i]});

							if(str_.Length!=3 ||
								!(value[i-2].equ==str_[0].equ) ||
								!(value[i-1].equ==str_[1].equ) ||
								!(value[i-2].num==str_[0].num) ||
								!(value[i-1].num==str_[1].num) ||
								!(value[i].equ==str_[2].equ))
							{
								EquImage[] value_=new EquImage[value.Length+str_.Length-3];

								int x=0;
								for(int ix=0; ix<i-2; ix++)
								{value_[x++]=value[ix];}
								for(int ix=0; ix<str_.Length; ix++)
								{value_[x++]=str_[ix];}
								for(int ix=i+1; ix<value.Length; ix++)
								{value_[x++]=value[ix];}

								value=value_;

								imax-=(3-str_.Length);
								i-=(3-str_.Length);

								djump=false;
							}
						}
						else if(Num2==Num1-Num2)
						{
							// When both operands have the same length, they are compared entry by
							// entry on equ and num; if all match, the whole subexpression becomes
							// 0. For [a, a, -] at i=2, Num1=2 and Num2=1, so value[0] is checked
							// against value[1].
							bool test=false;
							for(int j=i-Num1; j<i-Num2; j++)
							{
								if(value[j].equ!=value[j+Num2].equ || value[j].num!=value[j+Num2].num)
								{test=true;break;}
							}
							if(test)
							{
								continue;
							}
							
							int imax2=0;
							int equcount2=0;

							for(imax2=i-Num1; imax2<i; equcount2++,imax2++)
							{
								// Nulls the Num1 operand entries; the loop leaves imax2 at i,
								// where the operator is overwritten by the result.
								value[imax2]=null;
							}

							value[imax2]=new EquImage((TNumber)0,EquType.Operand,0);

							// Only the Num1 nulled entries are dropped, so i steps back by Num1.
							imax-=equcount2;
							i-=equcount2;
						}
					}
					else if(value[i].equ=="*")
					{
						// * : a zero on either side turns the whole product into 0, a one on
						// either side is dropped, and two numbers are folded.
						if(Num2==1)
						{
							if(value[i-Num2].num==0)
							{
								int imax2=0;
								int equcount2=0;

								for(imax2=i-Num1; imax2<i; equcount2++,imax2++)
								{
									value[imax2]=null;
								}

								value[imax2]=new EquImage((TNumber)0,EquType.Operand,0);

								imax-=equcount2;
								i-=equcount2;

								continue;
							}
							// x*1: removes the 1 and the operator.
							if(value[i-Num2].num==1)
							{
								value[i-1]=null;
								value[i]=null;

								imax-=2;
								i-=2;

								continue;
							}
						}

						if(Num1-Num2==1)
						{
							if(value[i-Num1].num==0)
							{
								int imax2=0;
								int equcount2=0;

								for(imax2=i-Num1; imax2<i; equcount2++,imax2++)
								{
									value[imax2]=null;
								}

								value[imax2]=new EquImage((TNumber)0,EquType.Operand,0);

								imax-=equcount2;
								i-=equcount2;

								continue;
							}
							// 1*x: removes the leading 1 and the operator, leaving x.
							if(value[i-Num1].num==1)
							{
								value[i-Num1]=null;
								value[i]=null;

								imax-=2;
								i-=2;

								continue;
							}
						}

						if(Num2==1 && Num1-Num2==1 && value[i-1].num!=null && value[i-2].num!=null)
						{
							EquImage[] str_=new Equ().EquDecisionEI(new EquImage[3]{
								value[i-2],
								value[i-1],
								value[i]});

							if(str_.Length!=3 ||
								!(value[i-2].equ==str_[0].equ) ||
								!(value[i-1].equ==str_[1].equ) ||
								!(value[i-2].num==str_[0].num) ||
								!(value[i-1].num==str_[1].num) ||
								!(value[i].equ==str_[2].equ))
							{
								EquImage[] value_=new EquImage[value.Length+str_.Length-3];

								int x=0;
								for(int ix=0; ix<i-2; ix++)
								{value_[x++]=value[ix];}
								for(int ix=0; ix<str_.Length; ix++)
								{value_[x++]=str_[ix];}
								for(int ix=i+1; ix<value.Length; ix++)
								{value_[x++]=value[ix];}

								value=value_;

								imax-=(3-str_.Length);
								i-=(3-str_.Length);

								djump=false;
							}
						}
					}
					else if(value[i].equ=="/")
					{
						// / : a zero divisor throws, x/1 drops the divisor, 0/x gives 0, two
						// numbers are folded, and identical operands give 1.
						if(Num2==1 && value[i-Num2].num==0)
						{
							throw new Exception(LangSelection.LanguageCanvas[57]);
						}
						else if(Num2==1 && value[i-Num2].num==1)
						{
							value[i-1]=null;
							value[i]=null;

							imax-=2;
							i-=2;
						}
						else if(Num1-Num2==1 && value[i-Num1].num==0)
						{
							int imax2=0;
							int equcount2=0;

							for(imax2=i-Num1; imax2<i; equcount2++,imax2++)
							{
								value[imax2]=null;
							}

							value[imax2]=new EquImage((TNumber)0,EquType.Operand,0);

							imax-=equcount2;
							i-=equcount2;
						}
						else if(Num2==1 && Num1-Num2==1 && value[i-1].num!=null && value[i-2].num!=null)
						{
							EquImage[] str_=new Equ().EquDecisionEI(new EquImage[3]{
								value[i-2],
								value[i-1],
								value[i]});

							if(str_.Length!=3 ||
								!(value[i-2].equ==str_[0].equ) ||
								!(value[i-1].equ==str_[1].equ) ||
								!(value[i-2].num==str_[0].num) ||
								!(value[i-1].num==str_[1].num) ||
								!(value[i].equ==str_[2].equ))
							{
								EquImage[] value_=new EquImage[value.Length+str_.Length-3];

								int x=0;
								for(int ix=0; ix<i-2; ix++)
								{value_[x++]=value[ix];}
								for(int ix=0; ix<str_.Length; ix++)
								{value_[x++]=str_[ix];}
								for(int ix=i+1; ix<value.Length; ix++)
								{value_[x++]=value[ix];}

								value=value_;

								imax-=(3-str_.Length);
								i-=(3-str_.Length);

								djump=false;
							}
						}
						else if(Num2==Num1-Num2)
						{
							bool test=false;
							for(int j=i-Num1; j<i-Num2; j++)
							{
								if(value[j].equ!=value[j+Num2].equ || value[j].num!=value[j+Num2].num)
								{test=true;break;}
							}
							if(test)
							{
								continue;
							}

							int imax2=0;
							int equcount2=0;

							for(imax2=i-Num1; imax2<i; equcount2++,imax2++)
							{
								value[imax2]=null;
							}

							// Both operands are nulled, and 1 is written where the operator stood.
							value[imax2]=new EquImage((TNumber)1,EquType.Operand,0);

							imax-=equcount2;
							i-=equcount2;
						}
					}
					else if(value[i].equ=="^")
					{
						// ^ : x^0 gives 1, x^1 drops the exponent, 0^x gives 0 and 1^x gives 1.
						// The exponent is tested first, so 0^0 yields 1.
						if(Num2==1)
						{
							if(value[i-Num2].num==0)
							{
								int imax2=0;
								int equcount2=0;

								for(imax2=i-Num1; imax2<i; equcount2++,imax2++)
								{
									value[imax2]=null;
								}

								value[imax2]=new EquImage((TNumber)1,EquType.Operand,0);

								imax-=equcount2;
								i-=equcount2;

								continue;
							}
							if(value[i-Num2].num==1)
							{
								value[i-1]=null;
								value[i]=null;

								imax-=2;
								i-=2;

								continue;
							}
						}

						if(Num1-Num2==1)
						{
							if(value[i-Num1].num==0)
							{
								int imax2=0;
								int equcount2=0;

								for(imax2=i-Num1; imax2<i; equcount2++,imax2++)
								{
									value[imax2]=null;
								}

								value[imax2]=new EquImage((TNumber)0,EquType.Operand,0);

								imax-=equcount2;
								i-=equcount2;

								continue;
							}
							if(value[i-Num1].num==1)
							{
								int imax2=0;
								int equcount2=0;

								for(imax2=i-Num1; imax2<i; equcount2++,imax2++)
								{
									value[imax2]=null;
								}

								value[imax2]=new EquImage((TNumber)1,EquType.Operand,0);

								imax-=equcount2;
								i-=equcount2;

								continue;
							}
						}

						// Folds when both preceding entries carry numbers.
						if(value[i-1].num!=null && value[i-2].num!=null)
						{
							EquImage[] str_=new Equ().EquDecisionEI(new EquImage[3]{
								value[i-2],
								value[i-1],
								value[i]});

							if(str_.Length!=3 ||
								!(value[i-2].equ==str_[0].equ) ||
								!(value[i-1].equ==str_[1].equ) ||
								!(value[i-2].num==str_[0].num) ||
								!(value[i-1].num==str_[1].num) ||
								!(value[i].equ==str_[2].equ))
							{
								EquImage[] value_=new EquImage[value.Length+str_.Length-3];

								int x=0;
								for(int ix=0; ix<i-2; ix++)
								{value_[x++]=value[ix];}
								for(int ix=0; ix<str_.Length; ix++)
								{value_[x++]=str_[ix];}
								for(int ix=i+1; ix<value.Length; ix++)
								{value_[x++]=value[ix];}

								value=value_;

								imax-=(3-str_.Length);
								i-=(3-str_.Length);

								djump=false;
							}
						}
					}
				}
			}

			return value;
		}
		
		/// <summary>
		/// Reworks products and quotients, scanning from the right. At each * or / it splits the
		/// subexpression ending there into numerator factors fin1 and denominator factors fin2 via
		/// CanvasControl.Localize, flattens nested products and quotients, cancels and folds
		/// factors, and splices the rebuilt form back. After a splice, i is reset so the scan
		/// restarts from the end.
		/// </summary>
		public EquImage[] Simplify(EquImage[] value)
		{
			for(int i=value.Length-1;i>=0;i--)
			{
				if(i-2>=0 && value[i].type!=EquType.Operand)
				{
					if(value[i].equ=="*")
					{
						// djump records whether any step changed the factors; if none did, the
						// original entries are kept.
						bool djump=false;

						#region

						EquFinImage decis=new EquFinImage(new EquArr[0],new EquArr[0]);
						decis.Add(CanvasControl.Localize(value,i),null);

						// Number of entries the subexpression ending at i spans, read before any
						// rewrite; the splice below replaces exactly that many.
						int ilength=decis.FullLength();

						// убираем скобки
						for(int j=0; j<decis.fin1.Length; j++)
						{
							// A factor that is itself a product is replaced by its own factors; j
							// steps back so the first of them is checked too.
							if(decis.fin1[j].ea[decis.fin1[j].ea.Length-1].equ=="*")
							{
								decis.Replace(j,CanvasControl.Localize(decis.fin1[j].ea,decis.fin1[j].ea.Length-1),-1,null);
								--j;
							}
						}
						// раскрываем /
						for(int j=0; j<decis.fin1.Length; j++)
						{
							// A factor ending in / is replaced by its numerator factors, and its
							// denominator factors join fin2, so a*(b/c) becomes a*b over c.
							if(decis.fin1[j].ea[decis.fin1[j].ea.Length-1].equ=="/")
							{
								EquFinImage decis2=CanvasControl.Localize(decis.fin1[j].ea,decis.fin1[j].ea.Length-1);
								decis.Replace(j,decis2.fin1,-1,null);

								decis.Add(null,decis2.fin2);

								j--;djump=true;
							}
						}

						// сокращаем элементы
						for(int j=0; j<decis.fin1.Length; j++)
						{
							for(int j1=0; j1<decis.fin1.Length; j1++)
							{
								if(j1!=j)
								{
									// Two single numeric factors are multiplied. The result counts
									// as new only if it differs from the pair in both orders, so
									// an unevaluated a*b or b*a is not taken as a change.
									if(decis.fin1[j].ea.Length==1 && decis.fin1[j1].ea.Length==1
										&& IsNumber.IsNumeral(decis.fin1[j].ea[0].equ) && IsNumber.IsNumeral(decis.fin1[j1].ea[0].equ))
									{
										EquImage[] result=new Equ().EquDecisionEI(new EquImage[]{decis.fin1[j].ea[0],decis.fin1[j1].ea[0],new EquImage("*",EquType.Operator,2)});

										if(result.Length!=3 ||
											!(decis.fin1[j].ea[0].equ==result[0].equ) ||
											!(decis.fin1[j1].ea[0].equ==result[1].equ) ||
											!(decis.fin1[j].ea[0].num==result[0].num) ||
											!(decis.fin1[j1].ea[0].num==result[1].num) ||
											!(new EquImage("*",EquType.Operator,2).equ==result[2].equ))
										{
											if(result.Length!=3 ||
												!(decis.fin1[j].ea[0].equ==result[1].equ) ||
												!(decis.fin1[j1].ea[0].equ==result[0].equ) ||
												!(new EquImage("*",EquType.Operator,2).equ==result[2].equ))
											{
												decis.Replace(j,new EquArr[]{new EquArr(result)},-1,null);
												decis.Remove(j1,-1);
												// Restarts the scan: j is set to -1 and the break
												// exits the inner loop, so the outer j++ begins
												// again at 0.
												j=-1;
												j1=-1;
												djump=true;
												break;
											}
										}
									}
								}
							}
						}

						if(!djump)
						{continue;}

						EquImage[] value_;

						// ToEI joins the factors with the given * and / entries; an empty factor
						// list means everything cancelled, which is written as 1.
						if(decis.FullLength()>0)
						{value_=decis.ToEI(new EquImage("*",EquType.Operator,2),new EquImage("/",EquType.Operator,2));}

						else
						{value_=new EquImage[1]{new EquImage((TNumber)1,EquType.Operand,0)};}

						// Keeps the entries before the subexpression's first entry at i-ilength+1,
						// inserts the rebuilt entries, then the rest after i. For 5 entries ending
						// at i=7, value[0..2] are kept and value[3..7] are replaced.
						EquImage[] valueTmp=new EquImage[value.Length-ilength+value_.Length];

						int z1=0;
						for(int z=0; z<i-ilength+1; z++)
						{valueTmp[z1++]=value[z];}
						for(int z=0; z<value_.Length; z++)
						{valueTmp[z1++]=value_[z];}
						for(int z=i+1; z<value.Length; z++)
						{valueTmp[z1++]=value[z];}

						value=valueTmp;

						// The loop decrements before the next check, so the scan resumes at the
						// new last entry.
						i=value.Length;

						#endregion
					}
					else if(value[i].equ=="/")
					{
						bool djump=false;

						#region

						// Here the localized form is used directly, with both fin1 and fin2 filled
						// from the quotient.
						EquFinImage decis1=CanvasControl.Localize(value,i);

						int ilength=decis1.FullLength();

						// раскрываем /
						for(int j=0; j<decis1.fin1.Length; j++)
						{
							// A numerator factor ending in / contributes its numerator to fin1 and
							// its denominator to fin2.
							if(decis1.fin1[j].ea[decis1.fin1[j].ea.Length-1].equ=="/")
							{
								EquFinImage decis2=CanvasControl.Localize(decis1.fin1[j].ea,decis1.fin1[j].ea.Length-1);
								decis1.Replace(j,decis2.fin1,-1,null);

								decis1.Add(null,decis2.fin2);

								j--;djump=true;
							}
						}
						for(int j=0; j<decis1.fin2.Length; j++)
						{
							// A denominator factor ending in / sends its own denominator to fin1,
							// since dividing by b/c multiplies by c.
							if(decis1.fin2[j].ea[decis1.fin2[j].ea.Length-1].equ=="/")
							{
								EquFinImage decis2=CanvasControl.Localize(decis1.fin2[j].ea,decis1.fin2[j].ea.Length-1);
								decis1.Replace(-1,null,j,decis2.fin1);

								decis1.Add(decis2.fin2,null);

								j--;djump=true;
							}
						}

						// убираем скобки
						for(int j=0; j<decis1.fin1.Length; j++)
						{
							// Products on either side are flattened into single factors before
							// cancelling.
							if(decis1.fin1[j].ea[decis1.fin1[j].ea.Length-1].equ=="*")
							{
								decis1.Replace(j,CanvasControl.Localize(decis1.fin1[j].ea,decis1.fin1[j].ea.Length-1),-1,null);
								--j;
							}
						}
						for(int j=0; j<decis1.fin2.Length; j++)
						{
							if(decis1.fin2[j].ea[decis1.fin2[j].ea.Length-1].equ=="*")
							{
								decis1.Replace(-1,null,j,CanvasControl.Localize(decis1.fin2[j].ea,decis1.fin2[j].ea.Length-1));
								--j;
							}
						}

						// сокращаем множители
						for(int j=0; j<decis1.fin1.Length; j++)
						{
							// Identical factors, compared with EquArr ==, are removed from both
							// sides, and the scan restarts from the first numerator factor.
							for(int j1=0; j1<decis1.fin2.Length; j1++)
							{
								if(decis1.fin1[j]==decis1.fin2[j1])
								{
									decis1.Remove(j,j1);
									j=-1;
									j1=-1;
									djump=true;
									break;
								}
							}
						}

						// сокращаем цифровые элементы
						for(int j=0; j<decis1.fin1.Length; j++)
						{
							for(int j1=0; j1<decis1.fin2.Length; j1++)
							{
								// Divides a single numeric numerator factor by a single numeric
								// denominator factor other than 1. Unlike the loops above, this
								// one does not restart after a change.
								if(decis1.fin1[j].ea.Length==1 && decis1.fin2[j1].ea.Length==1
									&& decis1.fin1[j].ea[0].num!=null && decis1.fin2[j1].ea[0].num!=null
									&& decis1.fin2[j1].ea[0].num!=1)
								{
									EquImage[] result=new Equ().EquDecisionEI(new EquImage[]{decis1.fin1[j].ea[0],decis1.fin2[j1].ea[0],new EquImage("/",EquType.Operator,2)});

									if(result.Length!=3 ||
										!(decis1.fin1[j].ea[0].equ==result[0].equ) ||
										!(decis1.fin2[j1].ea[0].equ==result[1].equ) ||
										!(decis1.fin1[j].ea[0].num==result[0].num) ||
										!(decis1.fin2[j1].ea[0].num==result[1].num) ||
										!(new EquImage("/",EquType.Operator,2).equ==result[2].equ))
									{
										// A result ending in * is not taken; otherwise it is
										// localized, and its numerator and denominator replace the
										// two factors.
										if(result.Length<=0 ||
											!(new EquImage("*",EquType.Operator,2).equ==result[result.Length-1].equ))
										{
											EquFinImage loc=CanvasControl.Localize(result,result.Length-1);
											decis1.Replace(j,loc.fin1,j1,loc.fin2);

											djump=true;
										}
									}
								}
							}
						}

						if(!djump)
						{continue;}

						EquImage[] value_;

						if(decis1.FullLength()>0)
						{value_=decis1.ToEI(new EquImage("*",EquType.Operator,2),new EquImage("/",EquType.Operator,2));}

						else
						{value_=new EquImage[1]{new EquImage((TNumber)1,EquType.Operand,0)};}

						// Same splice as for products: the ilength old entries ending at i give
						// way to the rebuilt quotient.
						EquImage[] valueTmp=new EquImage[value.Length-ilength+value_.Length];

						int z1=0;
						for(int z=0; z<i-ilength+1; z++)
						{valueTmp[z1++]=value[z];}
						for(int z=0; z<value_.Length; z++)
						{valueTmp[z1++]=value_[z];}
						for(int z=i+1; z<value.Length; z++)
						{valueTmp[z1++]=value[z];}

						value=valueTmp;

						i=value.Length;

						#endregion
					}
				}
			}

			return value;
		}

		/// <summary>
		/// Renders one operator or function onto the text stack finish, whose top is
		/// finish[finishNum-1]. FinImage's boolean argument marks text that a neighbouring * or a
		/// right operand of + or - must wrap in parentheses; it is set for sums, differences and
		/// the relational-style operators. Binary operators write their result into
		/// finish[finishNum-2], and ToString then frees the slot. For a stack a, b, "+" gives
		/// flagged "a+b"; then pushing c and applying "*" gives "(a+b)*c".
		/// </summary>
		public void ToStringPostfix(EquImage value)
		{
			if(value.type==EquType.Operator)
			{
				if(value.equ=="="
					||value.equ=="±"
					||value.equ=="%"
					||value.equ=="≡"
					||value.equ=="<"
					||value.equ==">"
					||value.equ=="≤"
					||value.equ=="≥"
					||value.equ=="≠"
					||value.equ=="&"
					||value.equ=="|"
					||value.equ=="¤"
					||value.equ=="←")
				{
					finish[finishNum-2]=new FinImage(finish[finishNum-2].equ+value.equ+finish[finishNum-1].equ,true);
				}
				else if(value.equ=="+" || value.equ=="-")
				{
					// Keeps grouping on the right, so a-(b+c) is not printed as a-b+c.
					if(finish[finishNum-1].scob)
					{
						finish[finishNum-2]=new FinImage(finish[finishNum-2].equ+value.equ+"("+finish[finishNum-1].equ+")",true);
					}
					else
					{
						finish[finishNum-2]=new FinImage(finish[finishNum-2].equ+value.equ+finish[finishNum-1].equ,true);
					}
				}
				else if(value.equ=="*")
				{
					if(finish[finishNum-1].scob && finish[finishNum-2].scob)
					{
						finish[finishNum-2]=new FinImage("("+finish[finishNum-2].equ+")*("+finish[finishNum-1].equ+")",false);
					}
					else if(finish[finishNum-1].scob)
					{
						finish[finishNum-2]=new FinImage(finish[finishNum-2].equ+"*("+finish[finishNum-1].equ+")",false);
					}
					else if(finish[finishNum-2].scob)
					{
						finish[finishNum-2]=new FinImage("("+finish[finishNum-2].equ+")*"+finish[finishNum-1].equ,false);
					}
					else
					{
						finish[finishNum-2]=new FinImage(finish[finishNum-2].equ+"*"+finish[finishNum-1].equ,false);
					}
				}
				else if(value.equ=="/")
				{
					// Both sides of a quotient go in braces, so no parentheses are needed.
					finish[finishNum-2]=new FinImage("{"+finish[finishNum-2].equ+"}"+"/"+"{"+finish[finishNum-1].equ+"}",false);
				}
				else if(value.equ=="~")
				{
					// ~ and ! wrap their operand when it is flagged or contains /, * or ^.
					finish[finishNum-1]=new FinImage("~"+(finish[finishNum-1].scob || finish[finishNum-1].equ.IndexOfAny(new char[]{'/','*','^'})>-1 ? "("+finish[finishNum-1].equ+")" : finish[finishNum-1].equ),false);
				}
				else if(value.equ=="!")
				{
					finish[finishNum-1]=new FinImage((finish[finishNum-1].scob || finish[finishNum-1].equ.IndexOfAny(new char[]{'/','*','^'})>-1 ? "("+finish[finishNum-1].equ+")" : finish[finishNum-1].equ)+"!",false);
				}
				else if(value.equ=="†")
				{
					finish[finishNum-2]=new FinImage((finish[finishNum-2].scob ? "("+finish[finishNum-2].equ+")" : finish[finishNum-2].equ)+"†"+(finish[finishNum-1].scob || finish[finishNum-1].equ.IndexOf('*')>-1 ? "("+finish[finishNum-1].equ+")" : finish[finishNum-1].equ),true);
				}
				else if(value.equ=="^")
				{
					// A base that is flagged or contains /, * or ^ gets parentheses, otherwise
					// braces; the exponent always gets braces.
					if(finish[finishNum-2].scob || finish[finishNum-2].equ.IndexOfAny(new char[]{'/','*','^'})>-1)
					{
						finish[finishNum-2]=new FinImage("("+finish[finishNum-2].equ+")"+"^"+"{"+finish[finishNum-1].equ+"}",false);
					}
					else
					{
						finish[finishNum-2]=new FinImage("{"+finish[finishNum-2].equ+"}"+"^"+"{"+finish[finishNum-1].equ+"}",false);
					}
				}
				else if(value.equ=="$")
				{throw new Exception(LangSelection.LanguageCanvas[1]);}
			}
			else if(value.type==EquType.Function)
			{
				// Arguments are the top rev stack entries, in order, joined with ';'; sin with the
				// one argument x gives sin{x}.
				string bFinish = value.equ + "{" + finish[finishNum-value.rev].equ;

				for(int j = 1; j < value.rev; j++)
				{
					bFinish += ";" + finish[finishNum-value.rev+j].equ;
				}

				finish[finishNum-value.rev]=new FinImage(bFinish + "}",false);
			}
		}

		/// <summary>
		/// Text stack used by ToString and ToStringPostfix; ToNumEI allocates it with one slot per
		/// entry of arr and resets finishNum, the count of occupied slots.
		/// </summary>
		protected FinImage[] finish;
		protected int finishNum;

		/// <summary>
		/// Copies arr into a new array, replacing each numeral string with an operand carrying its
		/// value from Decision.Number; a "#" entry throws. arr itself is left unchanged.
		/// </summary>
		public EquImage[] ToNumEI()
		{
			finish=new FinImage[arr.Length];
			finishNum=0;

			EquImage[] value=new EquImage[arr.Length];

			Decision Decis=new Decision();

			for(int i=0;i<value.Length;i++)
			{
				if(arr[i].equ!=null && IsNumber.IsNumeral(arr[i].equ))
				{value[i]=new EquImage(Decis.Number(new EquImage[]{arr[i]}),arr[i].type,arr[i].rev);}
				else
				{
					if(arr[i].equ=="#")
					{throw new Exception(LangSelection.LanguageCanvas[0]);}
					value[i]=new EquImage(arr[i].equ,arr[i].num,arr[i].type,arr[i].rev);
				}
			}
			return value;
		}
		
		public EquImage[] ToSymEI()
		{
			// OldSimplify runs both before and after Simplify, so rules such as x*1 or 0+x also
			// reach the factors Simplify rebuilds.
			return OldSimplify(Simplify(OldSimplify(ToNumEI())));
		}

		public override string ToString()
		{
			EquImage[] value=ToSymEI();

			for(int i=0;i<value.Length;i++)
			{
				// Operands are pushed; each operator or function combines its top rev entries in
				// place.
				if(value[i].type==EquType.Operand)
				{
					if(value[i].equ=="#")
					{throw new Exception(LangSelection.LanguageCanvas[0]);}
					else
					{finish[finishNum++]=new FinImage(value[i].equ,value[i].num,value[i].type,value[i].rev,false);}
				}
				else
				{
					ToStringPostfix(value[i]);
					// Freeing rev-1 slots leaves the combined text on top; for a binary operator
					// one slot is freed.
					finishNum-=value[i].rev-1;
				}
			}
			// When the final entry has no text, its num is printed instead.
			return finish[0].equ!=null ? finish[0].equ : finish[0].num.ToString();
		}
	}
}

/*
 * Holds a matrix of TComplex values and implements its arithmetic; a 1×1 matrix acts as a scalar
 * and is broadcast over the other operand. Element arithmetic goes through TNumber casts.
 * Determinant, inverse, rank, minors and cofactors all run through MatDec, a fraction-free
 * Gaussian elimination that calls Gauss for each row step and leaves the determinant in the det
 * field. Callers that need the determinant read det right after calling MatDec, so that call order
 * must be kept. Errors throw with texts taken from LangSelection.LanguageCanvas.
 */
using System;
using System.Collections.Generic;
using ioman;
using System.Collections;
using System.Runtime.CompilerServices;


namespace BelreRex
{
	public partial class TMatrix
	{
        /// <summary>
        /// Indexed [row, column].
        /// </summary>
        public TComplex[,] unit;
        /// <summary>
        /// Scratch state of MatDec and Gauss, reset at every MatDec call: detDivisor collects the
        /// scale factors and sign flips that elimination introduces, det receives the determinant,
        /// and rank receives the count of non-zero rows for "rank".
        /// </summary>
        private TComplex detDivisor = 1;
        private TComplex det = 1;
        private int rank = 1;
        public TMatrix(TComplex[,] unit)
		{
			this.unit = unit;
		}
		/// <summary>
		/// Shares value's array instead of copying it, so a change made through either object shows
		/// in both.
		/// </summary>
		public TMatrix(TMatrix value)
			: this(value.unit)
		{
		}
		public TMatrix(TComplex value)
			: this(new TComplex[,] { { value } })
		{
		}
		public static implicit operator TMatrix(double value)
		{
			return new TMatrix(value);
		}
		public static implicit operator TMatrix(TDouble value)
		{
			return new TMatrix(value);
		}
		public static implicit operator TMatrix(TDrob value)
		{
			return new TMatrix(value);
		}
		public static implicit operator TMatrix(TInfinity value)
		{
			return new TMatrix(value);
		}
		/// <summary>
		/// A TComplex becomes a 1×1 matrix, which the operators below broadcast.
		/// </summary>
		public static implicit operator TMatrix(TComplex value)
		{
			return new TMatrix(value);
		}
		/// <summary>
		/// Unwraps the value by its type tag; the TSystem and TNumber tags fall to the default
		/// branch and throw message 6.
		/// </summary>
		public static implicit operator TMatrix(TNumber value)
		{
			switch (value.type)
			{
				case EquVar.TDouble:
					return (TDouble)value.obj;
				case EquVar.TDrob:
					return (TDrob)value.obj;
				case EquVar.TInfinity:
					return (TInfinity)value.obj;
				case EquVar.TComplex:
					return (TComplex)value.obj;
				case EquVar.TMatrix:
					return (TMatrix)value.obj;
				default:
					throw new Exception(LangSelection.LanguageCanvas[6]);

			}
		}
		/// <summary>
		/// The result takes the larger size in each dimension, which fits both broadcast cases.
		/// Equal shapes other than 1×1 add element by element, a 1×1 operand is added to every
		/// element of the other, and any other pair throws message 60. Subtraction below follows
		/// the same rules.
		/// </summary>
		public static TNumber operator +(TMatrix c1, TMatrix c2)
		{
			TMatrix c3 = new TMatrix(new TComplex[Math.Max(c1.unit.GetLength(0), c2.unit.GetLength(0)), Math.Max(c1.unit.GetLength(1), c2.unit.GetLength(1))]);

			if (c1.unit.GetLength(0) == c2.unit.GetLength(0) && c1.unit.GetLength(1) == c2.unit.GetLength(1) && (c1.unit.GetLength(0) != 1 || c1.unit.GetLength(1) != 1))
			{
				for (int j = 0; j < c3.unit.GetLength(1); j++)
                {
					for (int i = 0; i < c3.unit.GetLength(0); i++)
						c3.unit[i, j] = (TComplex)((TNumber)c1.unit[i, j] + (TNumber)c2.unit[i, j]);
				}
			}
			else if (c1.unit.GetLength(0) * c1.unit.GetLength(1) == 1 && c2.unit.GetLength(0)* c2.unit.GetLength(1) != 1)
			{
                for (int j = 0; j < c3.unit.GetLength(1); j++)
                {
                    for (int i = 0; i < c3.unit.GetLength(0); i++)
                        c3.unit[i, j] = (TComplex)((TNumber)c1.unit[0, 0] + (TNumber)c2.unit[i, j]);
                }
            }
			else if (c2.unit.GetLength(0) * c2.unit.GetLength(1) == 1 && c1.unit.GetLength(0) * c1.unit.GetLength(1) != 1)
			{
                for (int j = 0; j < c3.unit.GetLength(1); j++)
                {
                    for (int i = 0; i < c3.unit.GetLength(0); i++)
                        c3.unit[i, j] = (TComplex)((TNumber)c1.unit[i, j] + (TNumber)c2.unit[0, 0]);
                }
            }
			else throw new Exception(LangSelection.LanguageCanvas[60]);
			return new TNumber(c3);
		}
		public static TNumber operator -(TMatrix c1, TMatrix c2)
		{
			TMatrix c3 = new TMatrix(new TComplex[Math.Max(c1.unit.GetLength(0), c2.unit.GetLength(0)), Math.Max(c1.unit.GetLength(1), c2.unit.GetLength(1))]);

            if (c1.unit.GetLength(0) == c2.unit.GetLength(0) && c1.unit.GetLength(1) == c2.unit.GetLength(1) && (c1.unit.GetLength(0) != 1 || c1.unit.GetLength(1) != 1))
            {
                for (int j = 0; j < c3.unit.GetLength(1); j++)
                {
                    for (int i = 0; i < c3.unit.GetLength(0); i++)
                        c3.unit[i, j] = (TComplex)((TNumber)c1.unit[i, j] - (TNumber)c2.unit[i, j]);
                }
            }
            else if (c1.unit.GetLength(0) * c1.unit.GetLength(1) == 1 && c2.unit.GetLength(0) * c2.unit.GetLength(1) != 1)
            {
                for (int j = 0; j < c3.unit.GetLength(1); j++)
                {
                    for (int i = 0; i < c3.unit.GetLength(0); i++)
                        c3.unit[i, j] = (TComplex)((TNumber)c1.unit[0, 0] - (TNumber)c2.unit[i, j]);
                }
            }
            else if (c2.unit.GetLength(0) * c2.unit.GetLength(1) == 1 && c1.unit.GetLength(0) * c1.unit.GetLength(1) != 1)
            {
                for (int j = 0; j < c3.unit.GetLength(1); j++)
                {
                    for (int i = 0; i < c3.unit.GetLength(0); i++)
                        c3.unit[i, j] = (TComplex)((TNumber)c1.unit[i, j] - (TNumber)c2.unit[0, 0]);
                }
            }
            else throw new Exception(LangSelection.LanguageCanvas[60]);
            return new TNumber(c3);
		}
		/// <summary>
		/// c3 starts at the larger dimensions for the broadcast cases and is replaced by a
		/// rows(c1)×cols(c2) array for a true product. For example, 2×3 times 3×4 gives 2×4, with
		/// each entry (i,j) summed over the 3 shared indexes.
		/// </summary>
		public static TNumber operator *(TMatrix c1, TMatrix c2)
		{
			TMatrix c3 = new TMatrix(new TComplex[Math.Max(c1.unit.GetLength(0), c2.unit.GetLength(0)), Math.Max(c1.unit.GetLength(1), c2.unit.GetLength(1))]);

			if (c1.unit.GetLength(1) == c2.unit.GetLength(0) && (c1.unit.GetLength(0) != 1 || c1.unit.GetLength(1) != 1))
			{
				c3 = new TMatrix(new TComplex[c1.unit.GetLength(0), c2.unit.GetLength(1)]);
                for (int j = 0; j < c3.unit.GetLength(1); j++)
                {
                    for (int i = 0; i < c3.unit.GetLength(0); i++)
                    {
                        c3.unit[i, j] = new TComplex(0, 0);
                        for (int f = 0; f < c1.unit.GetLength(1); f++)
                            c3.unit[i, j] = (TComplex)((TNumber)c3.unit[i, j] + (TNumber)c1.unit[i, f] * (TNumber)c2.unit[f, j]);
                    }
                }
            }
			else if (c1.unit.Length == 1 && c2.unit.Length != 1)
			{
                // The broadcast cases test unit.Length, the total element count.
                for (int j = 0; j < c3.unit.GetLength(1); j++)
                {
                    for (int i = 0; i < c3.unit.GetLength(0); i++)
                        c3.unit[i, j] = (TComplex)((TNumber)c1.unit[0, 0] * (TNumber)c2.unit[i, j]);
                }
            }
			else if (c2.unit.Length == 1 && c1.unit.Length != 1)
			{
                for (int j = 0; j < c3.unit.GetLength(1); j++)
                {
                    for (int i = 0; i < c3.unit.GetLength(0); i++)
                        c3.unit[i, j] = (TComplex)((TNumber)c1.unit[i, j] * (TNumber)c2.unit[0, 0]);
                }
            }
			else if (c2.unit.GetLength(1) == 1 && c1.unit.GetLength(1) == 1 && c2.unit.GetLength(0) == c1.unit.GetLength(0))
			{
				// Two equal-length column vectors longer than one reach this branch because their
				// column count 1 differs from the other's row count. They give their dot product
				// as a scalar: (1,2,3) and (4,5,6) give 32.
				TComplex sum = new TComplex(0,0);
                for (int i = 0; i < c3.unit.GetLength(0); i++)
					sum = (TComplex)((TNumber)sum + (TNumber)c1.unit[i, 0] * (TNumber)c2.unit[i, 0]);
                return new TNumber(sum);
			}
			else throw new Exception(LangSelection.LanguageCanvas[61]);
			return new TNumber(c3);
		}
		/// <summary>
		/// Equal shapes, or a scalar divided by a matrix, multiply c1 by the inverse of c2; a
		/// non-square c2 makes MatDec throw message 65 and a singular one throws message 67. Any
		/// other shapes throw message 61 when c2 is square and message 62 otherwise.
		/// </summary>
		public static TNumber operator /(TMatrix c1, TMatrix c2)
		{
			TMatrix c3 = new TMatrix(new TComplex[Math.Max(c1.unit.GetLength(0), c2.unit.GetLength(0)), Math.Max(c1.unit.GetLength(1), c2.unit.GetLength(1))]);

			if (c1.unit.GetLength(0) == c2.unit.GetLength(0) && c1.unit.GetLength(1) == c2.unit.GetLength(1) && (c1.unit.GetLength(0) != 1 || c1.unit.GetLength(1) != 1) || (c1.unit.GetLength(0) * c1.unit.GetLength(1) == 1 && c2.unit.GetLength(0) * c2.unit.GetLength(1) != 1))
				c3 = (TNumber)c1 * (TNumber)c2.MatDec("obr", 0, 0);
			else if (c2.unit.Length == 1 && c1.unit.Length != 1)
			{
				// A matrix divided by a scalar divides every element.
				for (int j = 0; j < c3.unit.GetLength(1); j++)
                {
                    for (int i = 0; i < c3.unit.GetLength(0); i++)
						c3.unit[i, j] = (TComplex)((TNumber)c1.unit[i, j] / (TNumber)c2.unit[0, 0]);
                }
            }
			else if (c2.unit.GetLength(0) == c2.unit.GetLength(1)) throw new Exception(LangSelection.LanguageCanvas[61]);
			else throw new Exception(LangSelection.LanguageCanvas[62]);
			return new TNumber(c3);
		}
		/// <summary>
		/// Two matrices are equal only when they have the same shape and no element pair differs
		/// under TComplex's != operator.
		/// </summary>
		public static bool operator ==(TMatrix c1, TMatrix c2)
		{
			if (c1.unit.GetLength(0) != c2.unit.GetLength(0) || c1.unit.GetLength(1) != c2.unit.GetLength(1)) return false;
            for (int j = 0; j < c1.unit.GetLength(1); j++)
                for (int i = 0; i < c1.unit.GetLength(0); i++)
                    if (c1.unit[i, j] != c2.unit[i, j]) return false;
            return true;
		}
		public static bool operator !=(TMatrix c1, TMatrix c2)
		{
			return !(c1 == c2);
		}
		/// <summary>
		/// Only TDouble exponents are accepted; anything else throws message 64. A negative
		/// exponent starts from the inverse and zero starts from an identity of the same shape. The
		/// loop then multiplies |n|−1 more times, so 3 gives A·A·A, −2 gives A⁻¹·A⁻¹, and 0 leaves
		/// the identity.
		/// </summary>
		public TNumber Power(TNumber value)
		{
			if (value.type == EquVar.TDouble)
			{
				TDouble exponent = (TDouble)value.obj;
				TMatrix factor = new TMatrix(unit);
				if (exponent.D < 0)
					factor.unit = new TMatrix(unit).MatDec("obr", 0, 0).unit;
				else if (exponent.D == 0)
				{
					factor.unit = new TComplex[unit.GetLength(0), unit.GetLength(1)];
					for (int i = 0; i < unit.GetLength(1); i++)
						for (int j = 0; j < unit.GetLength(0); j++)
							if (i == j) factor.unit[j, i] = 1;
							else factor.unit[j, i] = 0;
				}
				TMatrix res = new TMatrix(factor.unit);
				for (int i = 1; i < Math.Abs(exponent.D); i++)
					res = res * factor;
				return res;
			}
			else throw new Exception(LangSelection.LanguageCanvas[64]);
		}
		/// <summary>
		/// type picks the job. "det", "minor" and "alg" leave the determinant in det, "vminor"
		/// returns the reduced matrix, "obr" returns the inverse, and "rank" returns the rank as a
		/// 1×1 matrix. row and col are 1-based and used only by the minor kinds.
		/// </summary>
		private TMatrix MatDec(string type, int row, int col)
		{
            // The reset keeps factors from an earlier call out of this call's determinant.
            detDivisor = 1;
            det = 1;
            rank = 1;
            if (type == "det" || type == "alg" || type == "vminor" || type == "minor" || type == "obr")
				if (unit.GetLength(0) != unit.GetLength(1)) throw new Exception(LangSelection.LanguageCanvas[65]);

			int unitlength = unit.GetLength(0);
			int revlength = unit.GetLength(1);
			// The inverse works on [A | I], which is twice as wide; the minor kinds drop one row
			// and one column.
			if (type == "obr") revlength = unit.GetLength(1)*2;
            if (type == "vminor" || type == "minor" || type == "alg")
            {
				revlength--;
				unitlength--;
            }
			// rev is the working matrix and rev2 a snapshot of it; rev2 is read while rev is
			// rewritten, so each row step uses the values from before that step.
			TComplex[,] rev = new TComplex[unitlength,revlength], rev2 = new TComplex[unitlength,revlength], res = new TComplex[1, 1];
			if (type == "vminor" || type == "minor" || type == "alg")
			{
				// The cofactor sign (−1)^(row+col) seeds det, so the later diagonal product comes
				// out as the signed minor.
				if (type == "alg") det = new TComplex(Math.Pow(-1, row + col), 0);

				int j = 0,i = 0;
                // Every source column except col and every source row except row is copied; for a
                // 3×3 matrix with row 1 and col 2, rows 2–3 and columns 1 and 3 remain.
                for (int srcCol = 0; srcCol < revlength + 1; srcCol++)
                {
					j = 0;
                    if (srcCol == col - 1) continue;
                    for (int srcRow = 0; srcRow < unitlength + 1; srcRow++)
                    {
                        if (srcRow == row - 1) continue;
                        rev[j, i] = rev2[j, i] = unit[srcRow, srcCol];
                        j++;
                    }
                    i++;
                }
                if (type == "vminor")
					return new TMatrix(rev);
                // Minors and cofactors continue as the determinant of the reduced matrix.
                type = "det";
			}
			else if (type == "rank")
			{
				for (int i = 0; i < revlength; i++)
					for (int j = 0; j < unitlength; j++)
						rev[j, i] = rev2[j, i] = unit[j, i];
			}
            else
            {
                // For "obr", column n+j holds 1 on row j and 0 elsewhere, which places the
                // identity on the right; for "det", revlength equals n, so only the copy runs.
                for (int i = 0; i < revlength; i++)
                    for (int j = 0; j < unitlength; j++)
                        if (i < unitlength) rev[j, i] = rev2[j, i] = unit[j, i];
                        else if (i == unitlength + j) rev[j, i] = rev2[j, i] = 1;
                        else rev[j, i] = rev2[j, i] = 0;               
			}
			// Forward elimination: for each pivot column i, every lower row with a non-zero entry
			// in that column is reduced against row i. Zero tests compare ToString() with "0".
			for (int i = 0; i < unitlength; i++)
			{
				// rank: a column with no pivot left below row i changes place with a later one
				for (int c = revlength - 1; type == "rank" && c > i; c--)
				{
					// Column swaps leave the rank unchanged; the scan starts at the last column
					// and stops once column i has a non-zero entry at or below row i.
					bool empty = true;
					for (int r = i; r < unitlength; r++) if (rev[r, i].ToString() != "0") empty = false;
					if (!empty) break;
					for (int r = 0; r < unitlength; r++)
					{
						TComplex t = rev[r, i];
						rev[r, i] = rev2[r, i] = rev[r, c];
						rev[r, c] = rev2[r, c] = t;
					}
				}
				for (int j = i + 1; j < unitlength; j++)
				{
					if (rev2[j,i].ToString() == "0") continue;
					// A zero pivot is swapped with the lowest row whose entry in column i is
					// non-zero. j−− repeats the current row after the swap, rev2 is resynced, and
					// detDivisor changes sign because a row swap negates the determinant.
					if (rev[i,i].ToString() == "0")
					{
						for (int d = 0; d < unitlength - i; d++)
							if (rev[unitlength - 1 - d, i].ToString() != "0")
							{
                                for (int k = 0; k < revlength; k++)
                                {
                                    rev[i,k] = rev2[unitlength - 1 - d,k];
                                    rev[unitlength - 1 - d, k] = rev2[i,k];
                                }
                                j--;
								for (int jj = 0; jj < revlength; jj++)
                                    for (int ii = 0; ii < unitlength; ii++)
                                        rev2[ii,jj] = rev[ii,jj];                             
                                detDivisor = (TComplex)(detDivisor * (TComplex)(-1));
                                break;
                            }
					}
					else rev = Gauss(rev, rev2, j, i, revlength, unitlength, i).unit;
				}
			}
		
			// det is the product of the diagonal divided by detDivisor. For [[2,1],[4,3]], Gauss
			// turns row 2 into 2·(4,3) − 4·(2,1) = (0,2) and sets detDivisor to 2, so det = 2·2/2
			// = 2.
			for (int i = 0; i < unitlength; i++)
				det = (TComplex)((TNumber)det * (TNumber)rev[i,i]);
			det = (TComplex)((TNumber)det / (TNumber)detDivisor);
			if (type == "obr" || type == "rank")
			{
				if (det.ToString() == "0" && type == "obr") throw new Exception(LangSelection.LanguageCanvas[67]);	
				// Back elimination clears the entries above each pivot; Gauss writes into rev in
				// place, so its return value isn't needed here.
				for (int i = unitlength - 1; i >= 0; i--)
                {
					for (int j = i - 1; j >= 0; j--)
					{
						if (rev2[j,i].ToString() == "0" || rev[i,i].ToString() == "0") continue;
						Gauss(rev, rev2, j, i, revlength, unitlength, 0);
					}
				}
                // Each row is divided by its pivot as held in rev2, which keeps the old value
                // while rev[i,i] turns into 1 during the division. Rows whose pivot is already 1
                // or is 0 are left alone.
                for (int i = unitlength - 1; i >= 0; i--)
                {
                    if (rev[i,i].ToString() == "1") continue;
                    if (rev2[i,i].ToString() == "1" || rev2[i, i].ToString() == "0") continue;
                    for (int j = i; j < revlength; j++)
                        rev[i, j] = (TComplex)((TNumber)rev[i, j] / (TNumber)rev2[i, i]);
                }
				if (type == "obr")
				{
					// The right half of [A | I] now holds the inverse.
					res = new TComplex[unitlength, revlength / 2];
					for (int i = 0; i < revlength; i++)
						for (int j = 0; j < unitlength; j++)
							if (i >= revlength / 2) res[j, i - revlength / 2] = rev[j, i];
				}
				else if (type == "rank")
				{
					// Counts the rows that still hold any non-zero entry after elimination.
					rank = 0;
					for (int i = 0; i < unitlength; i++)
						for (int j = 0; j < revlength; j++)
							if (rev[i, j].ToString() != "0")
							{
								rank++;
								break;
							}
					return new TMatrix((double)rank);
				}
            }
			else res = rev;
			return new TMatrix(res);
		}
		/// <summary>
		/// One fraction-free row step: row becomes rev[pivot,pivot]·row − row[pivot]·(pivot row)
		/// for columns from `from` onward, which needs no division. detDivisor absorbs the factor
		/// the row was scaled by, and rev2 is then resynced with rev. The returned matrix wraps the
		/// same rev array.
		/// </summary>
		private TMatrix Gauss(TComplex[,] rev, TComplex[,] rev2, int row, int pivot, int cols, int rows, int from)
		{
			for (int i = from; i < cols; i++)
                rev[row,i] = (TComplex)((TNumber)rev[pivot,pivot] * (TNumber)rev2[row,i] - (TNumber)rev2[row,pivot] * (TNumber)rev[pivot, i]);
			detDivisor = (TComplex)((TNumber)detDivisor * (TNumber)rev[pivot,pivot]);
			for (int i = 0; i < cols; i++)
				for (int j = 0; j < rows; j++)
					rev2[j, i] = rev[j, i];
			return new TMatrix(rev);
		}
        public TMatrix Transpose()
		{
			TMatrix res = new TMatrix(new TComplex[unit.GetLength(1),unit.GetLength(0)]);
            for (int i = 0; i < unit.GetLength(1); i++)
                for (int j = 0; j < unit.GetLength(0); j++)
                    res.unit[i, j] = unit[j, i];			
			return res;
		}
		/// <summary>
		/// Cross product of two 3×1 columns, for example (1,0,0)×(0,1,0) = (0,0,1); any other shape
		/// throws message 63.
		/// </summary>
		public TMatrix VMultiplication(TMatrix value)
		{
			if (unit.GetLength(0) == 3 && unit.GetLength(1) == 1 && value.unit.GetLength(0) == 3 && value.unit.GetLength(1) == 1)
			{
				TComplex[,] res = new TComplex[3, 1];
				res[0, 0] = unit[1, 0] * value.unit[2, 0] - unit[2, 0] * value.unit[1, 0];
				res[1, 0] = unit[2, 0] * value.unit[0, 0] - unit[0, 0] * value.unit[2, 0];
				res[2, 0] = unit[0, 0] * value.unit[1, 0] - unit[1, 0] * value.unit[0, 0];
				return new TMatrix(res);
			}
			else throw new Exception(LangSelection.LanguageCanvas[63]);
		}
		/// <summary>
		/// Sum of the diagonal; a non-square matrix throws message 65.
		/// </summary>
		public TComplex Trace()
		{
            if (unit.GetLength(0) == unit.GetLength(1))
            {
                TComplex sum = new TComplex(0,0);
                for (int i = 0; i < unit.GetLength(1); i++)
                    sum = sum + unit[i, i];
                return sum;
            }
            else throw new Exception(LangSelection.LanguageCanvas[65]);
		}
		/// <summary>
		/// Elimination takes one pivot per row and reads rev[i,i], so more rows than columns would
		/// index past the last column. Transposing first avoids that and leaves the rank the same.
		/// </summary>
		public TDouble Rank()
		{
			if (unit.GetLength(0) > unit.GetLength(1))
				return Transpose().MatDec("rank", 0, 0).unit[0,0].Re.num;  //rank <= min(rows, columns)
            else return MatDec("rank", 0, 0).unit[0, 0].Re.num; 
		}
		/// <summary>
		/// Reads det, which the MatDec call has just filled; a non-square matrix throws message 65.
		/// </summary>
		public TComplex Determinant()
		{
			MatDec("det", 0, 0);
			return det;
		}
		/// <summary>
		/// The largest real part and the largest imaginary part are taken separately and may come
		/// from different elements: 1+5i and 3 give 3+5i.
		/// </summary>
		public TNumber Max()
		{
			TComplex maxw = new TComplex(unit[0,0]);
			for (int j = 0; j < unit.GetLength(1); j++)
				for (int i = 0; i < unit.GetLength(0); i++)
				{
					if (unit[i, j].Re > maxw.Re) maxw.Re = unit[i, j].Re;
					if (unit[i, j].Im > maxw.Im) maxw.Im = unit[i, j].Im;
				}
			return maxw;
		}
		/// <summary>
		/// Works like Max, keeping the smallest real and imaginary parts.
		/// </summary>
		public TNumber Min()
		{
			TComplex minw = new TComplex(unit[0, 0]);
			for (int j = 0; j < unit.GetLength(1); j++)
				for (int i = 0; i < unit.GetLength(0); i++)
				{
					if (unit[i, j].Re < minw.Re) minw.Re = unit[i, j].Re;
					if (unit[i, j].Im < minw.Im) minw.Im = unit[i, j].Im;
				}
			return minw;
		}
        public TMatrix Re()
        {
            TMatrix res = new TMatrix(new TComplex[unit.GetLength(0), unit.GetLength(1)]);
            for (int j = 0; j < unit.GetLength(1); j++)
                for (int i = 0; i < unit.GetLength(0); i++)
                    res.unit[i, j] = unit[i, j].Re;
            return res;
        }
        public TMatrix Im()
        {
            TMatrix res = new TMatrix(new TComplex[unit.GetLength(0), unit.GetLength(1)]);
            for (int j = 0; j < unit.GetLength(1); j++)
                for (int i = 0; i < unit.GetLength(0); i++)
                    res.unit[i, j] = unit[i, j].Im;
            return res;
        }
		/// <summary>
		/// The row index is 1-based; an out-of-range index throws message 68, and the row comes
		/// back as a 1×cols matrix.
		/// </summary>
		public TMatrix Row(int value)
		{
			if (unit.GetLength(0) < value || value < 1)
				throw new Exception(LangSelection.LanguageCanvas[68]);
			TMatrix res = new TMatrix(new TComplex[1, unit.GetLength(1)]);
			for (int i = 0; i < unit.GetLength(1); i++) res.unit[0, i] = unit[value - 1, i];
			return res;
		}
		public TMatrix Col(int value)
		{
			if (unit.GetLength(1) < value || value < 1)
				throw new Exception(LangSelection.LanguageCanvas[68]);
			TMatrix res = new TMatrix(new TComplex[unit.GetLength(0), 1]);
			for (int i = 0; i < unit.GetLength(0); i++) res.unit[i, 0] = unit[i, value - 1];
			return res;
		}
		/// <summary>
		/// Both indexes are 1-based and checked like Row and Col.
		/// </summary>
		public TComplex El(int row, int col)
		{
			if (unit.GetLength(0) < row || unit.GetLength(1) < col || row < 1 || col < 1)
				throw new Exception(LangSelection.LanguageCanvas[68]);
			return unit[row - 1, col - 1];
		}
		/// <summary>
		/// A 1×1 matrix has no minor and throws message 69; other non-square shapes reach MatDec
		/// and throw message 65.
		/// </summary>
		public TMatrix VMinor(int row, int col)
		{
			if (unit.GetLength(0) < row || unit.GetLength(1) < col || row < 1 || col < 1)
				throw new Exception(LangSelection.LanguageCanvas[68]);
			if (unit.GetLength(0) < 2 && unit.GetLength(1) < 2)
				throw new Exception(LangSelection.LanguageCanvas[69]);
			return MatDec("vminor", row, col);
		}
		/// <summary>
		/// The minor is the determinant that MatDec leaves in det, read right after the call.
		/// </summary>
		public TComplex Minor(int row, int col)
		{
			if (unit.GetLength(0) < row || unit.GetLength(1) < col || row < 1 || col < 1)
				throw new Exception(LangSelection.LanguageCanvas[68]);
			if (unit.GetLength(0) < 2 && unit.GetLength(1) < 2)
				throw new Exception(LangSelection.LanguageCanvas[69]);
			MatDec("minor", row, col);
			return det;
		}
		/// <summary>
		/// Same as Minor, with the sign (−1)^(row+col) applied through MatDec.
		/// </summary>
		public TComplex Alg(int row, int col)
		{
			if (unit.GetLength(0) < row || unit.GetLength(1) < col || row < 1 || col < 1)
				throw new Exception(LangSelection.LanguageCanvas[68]);
			if (unit.GetLength(0) < 2 && unit.GetLength(1) < 2)
				throw new Exception(LangSelection.LanguageCanvas[69]);
			MatDec("alg", row, col);
			return det;
		}
		
		public double Length()
		{
			return unit.Length;
        }
		/// <summary>
		/// Only a 1×1 matrix has a numeric value; every other shape gives NaN.
		/// </summary>
		public double ToDouble()
		{
			if (unit.Length == 1) return unit[0,0].ToDouble();
			else return double.NaN;
		}

        /// <summary>
        /// A larger matrix becomes the images of all elements in row-major order, then the row
        /// count, the column count, and a "mat" function whose count is the element count plus two.
        /// A 2×2 of single-image elements yields a, b, c, d, 2, 2, mat with count 6.
        /// </summary>
        public EquImage[] ToEI()
        {
            if (unit.Length == 1) return unit[0,0].ToEI();
			else
			{
                System.Collections.Stack st = new System.Collections.Stack();
                for (int i = 0; i < unit.GetLength(0); i++)
					for (int j = 0; j < unit.GetLength(1); j++)
                    {
                        EquImage[] s = unit[i, j].ToEI();
                        for (int k = 0; k < s.Length; k++)
                            st.Push(s[k]);
                    }
                EquImage[] ee = new EquImage[st.Count + 3];

                // Popping fills the array from the top index down, which restores push order; the
                // start index is evaluated once, before Count shrinks.
                for (int i = st.Count - 1; i >= 0; i--)
                    ee[i] = (EquImage)st.Pop();
                ee[ee.Length - 3] = new EquImage(unit.GetLength(0).ToString(), EquType.Operand, 0);
                ee[ee.Length - 2] = new EquImage(unit.GetLength(1).ToString(), EquType.Operand, 0);
                ee[ee.Length - 1] = new EquImage("mat", EquType.Function, unit.Length + 2);

                return ee;
            }
        }
		/// <summary>
		/// The text form mat{…} lists elements row by row, each followed by ';', and ends with
		/// rows;cols, so a 2×1 of a and b gives mat{a;b;2;1}.
		/// </summary>
		public override string ToString()
		{
			if (unit.GetLength(0)*unit.GetLength(1) == 1)
				return unit[0,0].ToString();
			string str = "mat{";
            for (int i = 0; i < unit.GetLength(0); i++)
                for (int j = 0; j < unit.GetLength(1); j++)
					str += unit[i,j].ToString() + ";";
			return str + unit.GetLength(0) + ";" + unit.GetLength(1) + "}";
		}

    }
}

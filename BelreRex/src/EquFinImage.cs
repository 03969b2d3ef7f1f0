/*
 * Keeps an expression as two sides, each a list of token groups, and flattens them into one token
 * sequence. ToEI writes every group of the first side, then enough copies of the inner operator to
 * join those groups, then does the same for the second side. It ends with the outer operator only
 * when both sides hold groups. FullLength computes exactly that size, so the two must change
 * together. The Remove, Replace and Add methods replace fin1 and fin2 with rebuilt arrays.
 */
namespace BelreRex
{
	public class EquFinImage
	{
		public EquArr[] fin1;
		public EquArr[] fin2;
		
		public EquFinImage(EquArr[] fin1, EquArr[] fin2)
		{
			this.fin1 = fin1;
			this.fin2 = fin2;
		}
		
		/// <summary>
		/// Each single group is wrapped in a one-element array; a group with no tokens gives an
		/// empty side instead, which ToEI and FullLength then skip.
		/// </summary>
		public EquFinImage(EquArr fin1, EquArr fin2)
		{
			if(fin1.ea.Length > 0) this.fin1 = new EquArr[]{fin1};
			else this.fin1 = new EquArr[0];
			if(fin2.ea.Length > 0) this.fin2 = new EquArr[]{fin2};
			else this.fin2 = new EquArr[0];
		}
		
		/// <summary>
		/// Example: fin1 groups [a b] and [c] with fin2 group [d] give a, b, c, opin, d, opout,
		/// which is six tokens, the same as FullLength.
		/// </summary>
		public EquImage[] ToEI(EquImage opin, EquImage opout)
		{
			if(this != null)
			{
				EquImage[] output = new EquImage[FullLength()];
				
				int i = 0;
				if(fin1 != null)
				{
					for(int j = 0; j < fin1.Length; j++)
					{
						for(int k = 0; k < fin1[j].ea.Length; k++) output[i++] = new EquImage(fin1[j].ea[k]);
					}
					for (int j = 0; j < fin1.Length - 1; j++) output[i++] = new EquImage(opin);
				}
				if(fin2 != null)
				{
					for(int j = 0; j < fin2.Length; j++)
					{
						for(int k = 0; k < fin2[j].ea.Length; k++) output[i++] = new EquImage(fin2[j].ea[k]);
					}
					for (int j = 0; j < fin2.Length - 1; j++) output[i++] = new EquImage(opin);
				}
				
				// n groups on a side need n−1 joining operators; the outer operator fills the last
				// slot only when both sides are non-empty.
				if(fin1 != null && fin1.Length > 0 && fin2 != null && fin2.Length > 0) output[i] = new EquImage(opout);
				
				return output;
			}
			return null;
		}
		
		/// <summary>
		/// This must match what ToEI writes, because ToEI indexes into an array of this size.
		/// </summary>
		public int FullLength()
		{
			int i = 0;
			if(fin1 != null && fin1.Length > 0)
			{
				for(int j = 0; j < fin1.Length; j++) i += fin1[j].ea.Length;
				i += fin1.Length - 1;
			}
			if(fin2 != null && fin2.Length > 0)
			{
				for(int j = 0; j < fin2.Length; j++) i += fin2[j].ea.Length;
				i += fin2.Length - 1;
			}
			if(fin1 != null && fin1.Length > 0 && fin2 != null && fin2.Length > 0) i++;
			return i;
		}
		
		/// <summary>
		/// Counts the tokens of all groups on both sides and subtracts one, so 3 and 2 tokens give
		/// 4; both fin1 and fin2 must be non-null.
		/// </summary>
		public int Length()
		{
			int output = 0;
			for(int i = 0; i < fin1.Length; i++) output += fin1[i].ea.Length;
			for(int i = 0; i < fin2.Length; i++) output += fin2[i].ea.Length;
			return output - 1;
		}
		/// <summary>
		/// Drops group i1 from fin1 and group i2 from fin2; −1 leaves that side unchanged, and any
		/// other index must name an existing group.
		/// </summary>
		public void Remove(int i1, int i2)
		{
			bool b1 = false, b2 = false;
			if(i1 != -1 && fin1 != null && fin1.Length > 0)
			{
				// Removing the only group of fin1 leaves the constant operand 1 rather than an
				// empty side, while fin2 in the same case becomes empty.
				if(fin1.Length == 1)
				{
					fin1 = new EquArr[1] { new EquArr(new EquImage(1, EquType.Operand)) };
					b1 = true;
				}
				else
				{
					EquArr[] output1 = new EquArr[fin1.Length - 1];
					
					int ie1 = 0;
					for(int j = 0; j < fin1.Length; j++) if(j != i1) output1[ie1++] = fin1[j];
					fin1 = output1;
				}
			}
			if(i2 != -1 && fin2 != null && fin2.Length > 0)
			{
				if(fin2.Length == 1) b2 = true;
				EquArr[] output2 = new EquArr[fin2.Length - 1];
				
				int ie2 = 0;
				for(int j = 0; j < fin2.Length; j++) if(j != i2) output2[ie2++] = fin2[j];
				fin2 = output2;
			}
			if(b1 && b2) fin2 = new EquArr[0];
		}
		
		/// <summary>
		/// Puts c1[0] in place of group i1 and c2[0] in place of group i2, ignoring any later
		/// entries; a null or empty replacement removes the group through Remove instead.
		/// </summary>
		public void Replace(int i1, EquArr[] c1, int i2, EquArr[] c2)
		{
			if(i1 != -1 && c1 != null && c1.Length > 0)
			{
				EquArr[] output1 = new EquArr[fin1.Length];
				
				int k1 = 0;
				for(int j = 0; j < i1; j++) output1[k1++] = fin1[j];
				output1[k1++] = c1[0];
				for(int j = i1 + 1; j < fin1.Length; j++) output1[k1++] = fin1[j];
				fin1 = output1;
			}
			else if(i1 != -1) Remove(i1, -1);
			if(i2 != -1 && c2 != null && c2.Length > 0)
			{
				EquArr[] output2 = new EquArr[fin2.Length];
				
				int k2 = 0;
				for(int j = 0; j < i2; j++) output2[k2++] = fin2[j];
				output2[k2++] = c2[0];
				for(int j = i2 + 1; j < fin2.Length; j++) output2[k2++] = fin2[j];
				fin2 = output2;
			}
			else if(i2 != -1) Remove(-1, i2);
		}
		/// <summary>
		/// The group at i1 is replaced by two groups, the first group of each side of c1, so fin1
		/// grows by one. If either side of c1 is missing or empty, fin1 stays as it was; i2, c2 and
		/// fin2 follow the same rule.
		/// </summary>
		public void Replace(int i1, EquFinImage c1, int i2, EquFinImage c2)
		{
			if(i1 != -1 && c1 != null && c1.fin1 != null && c1.fin2 != null && c1.fin1.Length > 0 && c1.fin2.Length > 0)
			{
				EquArr[] output1 = new EquArr[fin1.Length + 1];
				
				int k1 = 0;
				for(int j = 0; j < i1; j++) output1[k1++] = fin1[j];
				output1[k1++] = c1.fin1[0];
				output1[k1++] = c1.fin2[0];
				for(int j = i1 + 1; j < fin1.Length; j++) output1[k1++] = fin1[j];
				fin1 = output1;
			}
			if(i2 != -1 && c2 != null && c2.fin1 != null && c2.fin2 != null && c2.fin1.Length > 0 && c2.fin2.Length > 0)
			{
				EquArr[] output2 = new EquArr[fin2.Length + 1];
				
				int k2 = 0;
				for(int j = 0; j < i2; j++) output2[k2++] = fin2[j];
				output2[k2++] = c2.fin1[0];
				output2[k2++] = c2.fin2[0];
				for(int j = i2 + 1; j < fin2.Length; j++) output2[k2++] = fin2[j];
				fin2 = output2;
			}
		}
		/// <summary>
		/// Appends c1[0] to fin1 and c2[0] to fin2; a null argument leaves its side unchanged.
		/// </summary>
		public void Add(EquArr[] c1, EquArr[] c2)
		{
			if(c1 != null)
			{
				EquArr[] output1 = new EquArr[fin1.Length + 1];
				
				int k1 = 0;
				for(int j = 0; j < fin1.Length; j++,k1++) output1[k1] = fin1[j];
				output1[k1++] = c1[0];
				fin1 = output1;
			}
			if(c2 != null)
			{
				EquArr[] output2 = new EquArr[fin2.Length + 1];
				
				int k2 = 0;
				for(int j = 0; j < fin2.Length; j++,k2++) output2[k2] = fin2[j];
				output2[k2++] = c2[0];
				fin2 = output2;
			}
		}
		
		/// <summary>
		/// Appends the first group of each side of c1 to fin1, adding two groups, and does the same
		/// with c2 and fin2.
		/// </summary>
		public void Add(EquFinImage c1, EquFinImage c2)
		{
			if(c1 != null)
			{
				EquArr[] output1 = new EquArr[fin1.Length + 2];
				
				int k1 = 0;
				for(int j = 0; j < fin1.Length; j++,k1++) output1[k1] = fin1[j];
				output1[k1++] = c1.fin1[0];
				output1[k1++] = c1.fin2[0];
				fin1 = output1;
			}
			if(c2 != null)
			{
				EquArr[] output2 = new EquArr[fin2.Length + 2];
				
				int k2 = 0;
				for(int j = 0; j < fin2.Length; j++,k2++) output2[k2] = fin2[j];
				output2[k2++] = c2.fin1[0];
				output2[k2++] = c2.fin2[0];
				fin2 = output2;
			}
		}
	}
}

/*
 * Wraps an array of EquImage entries and defines equality as equal length with matching equ and
 * num at each position, which Simplify uses to cancel identical factors.
 */
namespace BelreRex
{
	public class EquArr
	{
		public EquImage[] ea;

		public EquArr(EquImage[] ea)
		{
			this.ea=ea;
		}

		public EquArr(EquImage ea)
		{
			this.ea=new EquImage[]{ea};
		}

		public static bool operator==(EquArr c1, EquArr c2)
		{
			if(c1.ea.Length!=c2.ea.Length)
			{
				return false;
			}
			else
			{
				for(int i=0; i<c1.ea.Length; i++)
				{
					if(c1.ea[i].equ!=c2.ea[i].equ || c1.ea[i].num!=c2.ea[i].num)
					{return false;}
				}
				return true;
			}
		}

		public static bool operator!=(EquArr c1, EquArr c2)
		{
			return !(c1==c2);
		}
	}
}

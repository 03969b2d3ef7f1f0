using System;

namespace BelreRex
{
	public partial class Visual
	{
		// provisional: the equation editor's layout
		private void NewVis(EquImage value, int num)
		{
			throw new NotImplementedException();
		}
	}
}

using System;

namespace BelreRex
{
	public partial class Visual
	{
		// provisional: the equation editor's key handling
		private void InsertManager(string insert)
		{
			throw new NotImplementedException();
		}
	}
}

using System;

namespace Brareza.NS.ResourceManagement.DelayLoad
{
	// A row of the security procedures that list it; no caller reads its columns.
	[Serializable]
	public class DelayLoadAccountSlim
	{
	}
}

using System;

namespace Brareza.NS.Security
{
	/// <summary>
	/// Summary description for ContextScope.
	/// </summary>
	[Flags, Serializable]
	public enum ContextScope
	{
		/// <summary>
		/// Zero means no scope, since Flags values combine by OR.
		/// </summary>
		Unknown = 0,
		Local = 1,
		Web = 2
	}
}

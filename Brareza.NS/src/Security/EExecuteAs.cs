using System;

namespace Brareza.NS.Security
{
	/// <summary>
	/// Summary description for ExecuteAs.
	/// </summary>
	[Flags]
	internal enum EExecuteAs
	{
		/// <summary>
		/// Zero means no mode is set; the values are single bits so they can be combined.
		/// </summary>
		Unknown = 0,
		Trustee = 1,
		TrusteeName = 2,
		Account = 4,
		Identity = 8,
		AppIdentity = 16,
		Owner = 32,

		/// <summary>
		/// Set far above the other bits, so it can be added to any identity choice without
		/// overlapping it.
		/// </summary>
		ImpersonateAsSvc = 4096
	}
}

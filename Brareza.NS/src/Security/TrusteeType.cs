namespace Brareza.NS.Security
{
	using System;
	
	/// <summary>
	/// Summary description for enumLocalTrustee.
	/// </summary>
	[Serializable]
	public enum TrusteeType
	{
		/// <summary>
		/// Zero is the default, so an unset trustee reads as Unknown.
		/// </summary>
		Unknown = 0,
		Windows = 1,
		User = 2,
		Group = 3
	}
}

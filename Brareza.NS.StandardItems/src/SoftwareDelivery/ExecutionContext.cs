using System;

namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	/// <summary>
	/// The account a program runs under.
	/// </summary>
	[Serializable]
	public enum ExecutionContext
	{
		/// <summary>
		/// Numbering starts at 1; zero is not a defined value.
		/// </summary>
		SystemAccount=1,
		LoggedInAccount=2,
		SpecifiedAccount=3
	}
}

using System;

namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	/// <summary>
	/// Indicates when a program is allowed to run.
	/// </summary>
	[Serializable]
	public enum RunRestriction
	{
		/// <summary>
		/// Numbering starts at 1; zero is not a defined value.
		/// </summary>
		None=1,
		UserIsLoggedOn=2,
		UserIsNotLoggedOn=3,
		/// <summary>
		/// Run only when the software is new or has changed (the software delivery policies' default).
		/// </summary>
		NewOrChanged=4
	}
}

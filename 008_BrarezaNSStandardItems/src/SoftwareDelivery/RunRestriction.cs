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
		Both = None,
		UserLoggedOn = UserIsLoggedOn,
		OnlyWhenUserIsLoggedOn = UserIsLoggedOn,
		User = UserIsLoggedOn,
		UserRequired = None,
		NewOrChanged = UserIsLoggedOn
	}
}

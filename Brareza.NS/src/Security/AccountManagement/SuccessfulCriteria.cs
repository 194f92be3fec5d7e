/*
 * Two explicit values, 0 and 1, choosing All or Any criteria.
 */
namespace Brareza.NS.Security.AccountManagement
{
	#region enum SuccessfulCriteria

	public enum SuccessfulCriteria
	{
		All = 0,
		Any = 1,
	}

	#endregion
}

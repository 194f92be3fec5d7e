/*
 * Two explicit values, 0 and 1, telling Member from NonMember.
 */
namespace Brareza.NS.Security.AccountManagement
{
	#region enum MemberType

	public enum MemberType
	{
		Member = 0,
		NonMember = 1,
	}

	#endregion
}

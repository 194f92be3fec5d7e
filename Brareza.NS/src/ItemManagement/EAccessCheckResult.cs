namespace Brareza.NS.ItemManagement
{
	/// <exclude />
	public enum EAccessCheckResult
	{
		/// <exclude />
		Neutral = 0,

		/// <exclude />
		Granted = 1,

		/// <exclude />
		Denied = 2
	}
}

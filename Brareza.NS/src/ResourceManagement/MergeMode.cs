namespace Brareza.NS.ResourceManagement
{
	/// <summary>
	/// Summary description for MergeMode.
	/// </summary>
	public enum MergeMode 
	{
		/// <summary>
		/// Default is zero, so an unset mode does not merge.
		/// </summary>
		Default=0,
		Merge=1
	}
}

namespace Brareza.Resource
{
	#region enum EDuplicateMode

	/// <summary>
	/// Summary description for EDuplicateMode.
	/// </summary>
	internal enum HierarchyReplicationMode
	{
		/// <summary>
		/// Replicate is 0 and so is the default.
		/// </summary>
		Replicate=0,
		Skip=1,
		SkipHierarchy=2
	}

	#endregion
	
}

namespace Brareza.Resource
{
	#region enum EImportMode

	/// <summary>
	/// Summary description for EAssYmportMode.
	/// </summary>
	public enum AssociationImportMode
	{
		/// <summary>
		/// Add is 0 and so is the default import mode.
		/// </summary>
		Add = 0,
		Overwrite = 1
	}

	#endregion
	
}

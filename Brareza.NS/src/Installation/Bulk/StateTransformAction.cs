namespace Brareza.NS.Installation.Bulk
{
	/// <summary>
	/// Values are persisted numbers; Lowercase and Uppercase are distinct actions, not combinable
	/// flags.
	/// </summary>
	public enum StateTransformAction
	{
		None		= 0,
		/// <summary>
		/// Add
		/// </summary>
		Add			= 1,
		Remove		= 2,
		Lowercase	= 3,
		/// <summary>
		/// upercase all value
		/// </summary>
		Uppercase	= 4,
		Replace		= 5
	}

	/// <summary>
	/// Says where a Replace action gets its replacement, either a literal value or an XPath result.
	/// </summary>
	public enum StateTransformReplaceAction
	{
		None		= 0,
		Value		= 1,
		XPath		= 2
	}
}

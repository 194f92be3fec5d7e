namespace Brareza.NS.Security
{
	/// <summary>
	/// Summary description for TrusteeSchemaClass.
	/// </summary>
	internal enum TrusteeSchemaClass
	{
		/// <summary>
		/// With no explicit values, Unknown is 0 and is the default.
		/// </summary>
		Unknown,
		User,
		Group
	}
}

using System;



namespace Brareza.Database.DataAccessLayer.Attributes
{
	/// <summary>
	/// Tells the data layer how a procedure call's return value is to be filled.
	/// </summary>
	public enum ReturnValueType
	{
		/// <summary>
		/// Indicates that we will lookup the method and determine it through inspection or whatever
		/// other options it has to determine.
		/// </summary>
		Default,

		/// <summary>
		/// The return value is set to the number of rows affected from the specified procedure.
		/// </summary>
		RowsAffected,

		/// <summary>
		/// The return value is set to the first scalar value returning from the procedure, the first
		/// column value in the first row.  If no rows are returned then DBNull.Value is returned.
		/// </summary>
		Scalar,

		ReturnValue = Default,

		NumericResult = Default,

		String = Scalar,

		ScalarResult = Scalar,

		AffectedRowCount = RowsAffected,

		FirstResultRow = Scalar,
		ExecuteScalar = Scalar,
		AffectedRows = RowsAffected,
		ReturnCode = Default,
		Return = Default,
		FirstIntOutput = Default
	}
}

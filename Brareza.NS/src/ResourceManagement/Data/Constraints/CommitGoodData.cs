namespace Brareza.NS.ResourceManagement.Data.Constraints
{
	public enum CommitGoodData
	{
		/// <summary>
		/// None is the zero default. Nested checks constraints and tables without submitting the
		/// data.
		/// </summary>
		None=0x0000, // default
		Nested=0x0001 // do not submit data---but do check you're constraints/tables
	}
}

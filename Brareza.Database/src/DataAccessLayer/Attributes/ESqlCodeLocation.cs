namespace Brareza.Database.DataAccessLayer.Attributes
{
	// Where the SQL of a data access method lives.
	public enum ESqlCodeLocation
	{
		StoredProcedure = 0,
		InLine = 1
	}
}

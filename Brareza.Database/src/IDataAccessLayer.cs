namespace Brareza.Database
{
	/// <summary>
	/// Marks an abstract data access layer whose stored procedure calls the generator implements.
	/// </summary>
	public interface IDataAccessLayer
	{
	}
}

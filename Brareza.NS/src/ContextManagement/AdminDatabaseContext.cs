namespace Brareza.NS.ContextManagement
{
	/// <summary>
	/// The product's database context.
	/// </summary>
	public class AdminDatabaseContext : NSDatabaseContext<AdminDatabaseContext>
	{
		/// <summary>
		/// Gets a context to hold open around calls that reach the database, so that they share
		/// its connection.
		/// </summary>
		public static AdminDatabaseContext GetTopContext()
		{
			return GetContext();
		}
	}
}

namespace Brareza.NS.ContextManagement
{
	/// <summary>
	/// The general database context of server code: a connection from the product's database setting, as AdminDatabaseContext,
	/// with a context stack of its own.
	/// </summary>
	public class DatabaseContext : NSDatabaseContext<DatabaseContext>
	{
	}
}

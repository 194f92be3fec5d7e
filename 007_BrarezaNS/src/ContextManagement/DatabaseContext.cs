using System.Data;

namespace Brareza.NS.ContextManagement
{
	/// <summary>
	/// The general database context of server code: a connection from the product's database setting, as AdminDatabaseContext,
	/// with a context stack of its own.
	/// </summary>
	public class DatabaseContext : NSDatabaseContext<DatabaseContext>
	{
		/// <summary>
		/// The context for an identity: reporting work reads in a context of its own, outside the caller's transaction.
		/// </summary>
		public static DatabaseContext GetContext(ContextIdentity identity)
		{
			return identity == ContextIdentity.Reporting ? GetContext(false, IsolationLevel.ReadCommitted, true) : GetContext();
		}
	}
}

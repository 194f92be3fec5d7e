using System.Data;

namespace Brareza.NS.ContextManagement
{
	// The general database context of server code: a connection from the product's database setting, as AdminDatabaseContext, with a context stack of its own.
	public class DatabaseContext : NSDatabaseContext<DatabaseContext>
	{
		// The context for an identity: reporting work reads in a context of its own, outside the caller's transaction.
		public static DatabaseContext GetContext(ContextIdentity identity)
		{
			return identity == ContextIdentity.Reporting ? GetContext(false, IsolationLevel.ReadCommitted, true) : GetContext();
		}
	}
}

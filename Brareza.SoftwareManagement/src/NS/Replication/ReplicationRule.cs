namespace Brareza.NS.Replication
{
	/// <summary>
	/// One unit of work a replication job carries out for a destination server.
	/// </summary>
	public abstract class ReplicationRule
	{
	}
}

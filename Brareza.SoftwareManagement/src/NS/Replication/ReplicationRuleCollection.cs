using System.Collections.Generic;

namespace Brareza.NS.Replication
{
	public class ReplicationRuleCollection : List<ReplicationRule>
	{
	}
}

using System;
using Brareza.Common.Collections.Generic;

namespace Brareza.NS.Replication
{
	/// <summary>
	/// Applies one task to a set of items or folders.
	/// </summary>
	public class StandardReplicationRule : ReplicationRule
	{
		public StandardReplicationRule(Guid guid, ReplicationRuleType type, ReplicationRuleTask task, Set<Guid> guids)
		{
			Guid = guid;
			Type = type;
			Task = task;
			Guids = guids ?? new Set<Guid>(0);
		}

		public Guid Guid { get; private set; }
		public ReplicationRuleType Type { get; private set; }
		public ReplicationRuleTask Task { get; private set; }
		public Set<Guid> Guids { get; private set; }
	}
}

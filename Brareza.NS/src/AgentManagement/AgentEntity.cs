using System;

namespace Brareza.NS.AgentManagement
{
	// A computer known to agent push, with the OS version its push status reports.
	[Serializable]
	public class AgentEntity
	{
		public AgentEntity(Guid guid, string name, string osVersion)
		{
			Guid = guid;
			Name = name;
			OSVersion = osVersion;
		}

		public Guid Guid { get; private set; }

		public string Name { get; private set; }

		public string OSVersion { get; private set; }
	}
}

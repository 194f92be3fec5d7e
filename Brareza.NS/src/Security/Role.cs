using System;

namespace Brareza.NS.Security
{
	// A security role and the trustee that stands for it in permissions and memberships.
	[Serializable]
	public class Role
	{
		public Role( Guid identifier, string name, string description, Trustee trustee )
		{
			Identifier = identifier;
			Name = name;
			Description = description;
			Trustee = trustee;
		}

		public Guid Identifier { get; private set; }

		public string Name { get; private set; }

		public string Description { get; private set; }

		public Trustee Trustee { get; private set; }

		public override string ToString()
		{
			return Name;
		}
	}
}

using System;

namespace Brareza.NS.Security
{
	[Serializable]
	public class Privilege
	{
		public Privilege()
		{
		}

		public Privilege( Guid identifier, string name )
		{
			Identifier = identifier;
			Name = name;
		}

		public Guid Identifier { get; set; }

		public string Name { get; set; }

		public string Description { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}
}

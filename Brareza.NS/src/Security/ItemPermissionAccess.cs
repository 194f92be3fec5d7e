using System;

namespace Brareza.NS.Security
{
	/// <summary>
	/// A permission that can be granted on items of a class.
	/// </summary>
	[Serializable]
	public class ItemPermissionAccess
	{
		public ItemPermissionAccess( Guid identifier, string name )
			: this( identifier, name, string.Empty, Guid.Empty, Guid.Empty )
		{
		}

		public ItemPermissionAccess( Guid identifier, string name, string description, Guid itemClass, Guid displayGroupGuid )
		{
			Identifier = identifier;
			Name = name;
			Description = description;
			ItemClass = itemClass;
			DisplayGroupGuid = displayGroupGuid;
		}

		public Guid Identifier { get; private set; }

		public string Name { get; private set; }

		public string Description { get; private set; }

		public Guid ItemClass { get; private set; }

		public Guid DisplayGroupGuid { get; private set; }

		public override bool Equals( object obj )
		{
			ItemPermissionAccess other = obj as ItemPermissionAccess;
			return other != null && other.Identifier == Identifier;
		}

		public override int GetHashCode()
		{
			return Identifier.GetHashCode();
		}

		public override string ToString()
		{
			return Name;
		}
	}
}

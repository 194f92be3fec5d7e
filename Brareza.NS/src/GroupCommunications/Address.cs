using System;

namespace Brareza.GroupCommunications
{
	// The address of one member (a server) of a channel's group; equal when the names are equal.
	[Serializable]
	public sealed class Address : IEquatable<Address>
	{
		private readonly string _name;

		public Address(string name)
		{
			_name = name ?? string.Empty;
		}

		public string Name
		{
			get { return _name; }
		}

		public bool Equals(Address other)
		{
			return other != null && string.Equals(_name, other._name, StringComparison.OrdinalIgnoreCase);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as Address);
		}

		public override int GetHashCode()
		{
			return StringComparer.OrdinalIgnoreCase.GetHashCode(_name);
		}

		public override string ToString()
		{
			return _name;
		}
	}
}

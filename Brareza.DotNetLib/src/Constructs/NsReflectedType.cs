using System;

namespace Brareza.DotNetLib.Constructs
{
	/// <summary>
	/// A server type named by its assembly-qualified name, bound late on first use.
	/// </summary>
	public class NsReflectedType
	{
		private readonly string _typeName;
		private Type _type;

		public NsReflectedType(string typeName)
		{
			_typeName = typeName;
		}

		/// <summary>
		/// The type, or null when it does not load in this process and throwOnError is false.
		/// </summary>
		public Type Bind(bool throwOnError)
		{
			Type type = _type;
			if (type == null)
			{
				type = Type.GetType(_typeName, throwOnError);
				_type = type;
			}
			return type;
		}
	}
}

using System;

namespace Brareza.Database.DataAccessLayer.Attributes
{
	// Constructor arguments (as code text, e.g. an initial capacity "16") for the collection a
	// data access method returns.
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ReturnValueConstructorAttribute : Attribute
	{
		public ReturnValueConstructorAttribute(string arguments)
		{
			Arguments = arguments;
		}

		public string Arguments { get; private set; }
	}
}

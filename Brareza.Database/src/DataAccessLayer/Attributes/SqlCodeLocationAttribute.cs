using System;

namespace Brareza.Database.DataAccessLayer.Attributes
{
	// Gives a data access method its SQL text in place of a stored procedure of the method's name.
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class SqlCodeLocationAttribute : Attribute
	{
		public SqlCodeLocationAttribute(string sqlCode)
			: this(ESqlCodeLocation.InLine, sqlCode)
		{
		}

		public SqlCodeLocationAttribute(ESqlCodeLocation location, string sqlCode)
		{
			Location = location;
			SqlCode = sqlCode;
		}

		public ESqlCodeLocation Location { get; private set; }

		public string SqlCode { get; private set; }
	}
}

using System;

namespace Brareza.Database.DataAccessLayer.Attributes
{
	// The string read into this row field is interned, for columns that repeat few values.
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class StringInternAttribute : Attribute
	{
	}
}

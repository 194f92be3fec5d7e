using System;

namespace Brareza.Database.DataAccessLayer.Attributes
{
	/// <summary>
	/// Marks a list field of a row class that takes one result set of a multi-result call, in field order.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class ResultContainerAttribute : Attribute
	{
	}
}

using System;

namespace Brareza.Database.DataAccessLayer.Attributes
{
	/// <summary>
	/// Marks a returned row class whose ResultContainer fields each take one result set of the call.
	/// </summary>
	[AttributeUsage(AttributeTargets.ReturnValue | AttributeTargets.Method)]
	public sealed class MultiResultContainerAttribute : Attribute
	{
	}
}

using System;

namespace Brareza.Database.DataAccessLayer.Attributes
{
	// Marks the parameter that receives the results and is returned, in place of a new
	// collection.
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class ReturnValueParameterAttribute : Attribute
	{
	}
}

using System;

namespace Brareza.NS.UI
{
	/// <summary>
	/// Marks a StaticStrings class whose loaded strings may be cached.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	internal sealed class CacheableAttribute : Attribute
	{
	}
}

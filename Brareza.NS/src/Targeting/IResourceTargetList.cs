using System;

using Brareza.NS.Scoping;

namespace Brareza.NS.Targeting
{
	/// <summary>
	/// The resource targets of a scope consumer, loaded when first used.
	/// </summary>
	public interface IResourceTargetList : IDelayLoadCollection< IResourceTarget >
	{
	}
}

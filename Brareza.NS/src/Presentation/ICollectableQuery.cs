using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.Presentation
{
	/// <summary>
	/// ICollectableQuery provides an interface for an 
	/// IReport to return to the Collector so that it can 
	/// list it for supported collectables.
	/// </summary>
	[Guid("4CB0E8EE-F57D-4137-B6DF-6D0F4E6972AE")]
	public interface ICollectableQuery
	{
		/// <summary>
		/// ResolvedQueryString returns a query formatted to be 
		/// run for collection of results with collector base
		/// objects.
		/// </summary>
		string ResolvedQueryString { get;}
	}
}

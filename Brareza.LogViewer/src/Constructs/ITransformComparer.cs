using System;
using System.Collections.Generic;
using Brareza.LogViewer.Interfaces;

namespace Brareza.LogViewer.Constructs
{
	/// <summary>
	/// Describes extended comparer interface
	/// </summary>
	public interface ITransformComparer : IComparer<Guid>
	{
		/// <summary>
		/// Store in which the compared Guids can be looked up through Retrieve(Guid).
		/// </summary>
		ILogDataStore Transform { get; set;}
	}
}

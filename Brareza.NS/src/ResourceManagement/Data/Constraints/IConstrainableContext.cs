/*
 * Context read during constraint checking: ConstraintSettings supplies an IEnumConfig, and Results
 * exposes an IConstraintErrorInfo. The row and SQL variants add data-ready events.
 */
using System;
using System.Runtime.InteropServices;

using Brareza.NS.ResourceManagement.Data.Constraints.Exceptions;

namespace Brareza.NS.ResourceManagement.Data.Constraints
{
	/// <summary>
	/// Summary description for IConstrainableContext.
	/// </summary>
	[Guid("fece5b2f-c92a-4439-8ea2-9c2a94afdb8b")]
	public interface IConstrainableContext
	{
		IEnumConfig ConstraintSettings
		{
			get;
		}
		
		IConstraintErrorInfo Results
		{
			get;
		}
	}
}

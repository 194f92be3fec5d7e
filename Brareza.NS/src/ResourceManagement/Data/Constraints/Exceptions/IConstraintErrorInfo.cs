/*
 * Constraint failure results: a DataTable of rows plus a set of resource Guids.
 */
using System;
using System.Data;

using Brareza.Common.Collections.Generic;

namespace Brareza.NS.ResourceManagement.Data.Constraints.Exceptions
{
	public interface IConstraintErrorInfo
	{
		DataTable Results
		{
			get;
		}
		 
		ISet<Guid> Resources
		{
			get;
		}	
	}
}

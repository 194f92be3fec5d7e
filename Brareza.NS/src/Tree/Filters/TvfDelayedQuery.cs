using System;
using System.Collections.Generic;

using Brareza.Database.DataAccessLayer;


namespace Brareza.NS.Tree.Filters
{
	/// <summary>
	/// Summary description for TvfDelayedQuery.
	/// </summary>
	public delegate TypedRecordset<Guid> DelayedQueryFilter( IList<Guid> guids );
}

using System;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.Configuration.DataAccessLayer
{
	/// <summary>
	/// A report and a data source it reads.
	/// </summary>
	[Serializable]
	public class ReportDataSourceRow
	{
		[ColumnNumber(0)] public Guid ReportGuid;
		[ColumnNumber(1)] public Guid DataSourceGuid;
	}
}

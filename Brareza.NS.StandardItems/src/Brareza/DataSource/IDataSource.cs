using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Xml;

using Brareza.Parameters;

namespace Brareza.DataSource
{
	/// <summary>
	/// A source of report data: it takes parameters, runs, and holds its results as a DataSet.
	/// </summary>
	public interface IDataSource
	{
		IDataSourceManagementItem ManagementItem { get; set; }
		ParameterCollection Parameters { get; }

		/// <summary>
		/// Values given for this run, by parameter name; they win over the parameters' own values.
		/// </summary>
		IDictionary ParameterValues { get; }

		List<string> ScopingFields { get; set; }
		bool CanRun { get; }
		bool TestMode { get; set; }
		bool LimitRowCount { get; set; }
		DateTime LastRunDateTime { get; }
		bool HasResults { get; }
		DataSet Results { get; }

		void Run();
		void RunSchema();
		void Clear();
		void ToXml(XmlTextWriter xmlBuilder, string nodeName);
		void FromXml(XmlNode node);
	}
}

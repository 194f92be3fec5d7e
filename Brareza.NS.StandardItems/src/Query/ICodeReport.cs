using System.Data;
using Brareza.NS.Logging;
using Microsoft.Win32;
using System;

using Brareza.NS.StandardItems.Collection.Scoping;


namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Needed interface if you would like the front end to call your report
	/// </summary>
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public interface ICodeReport
	{
		/// <summary>
		/// The report writes its output into the DataSet passed in by the caller.
		/// </summary>
		void GenerateReport(object[] parameters, DataSet results);
	}
}

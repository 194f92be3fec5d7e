using System;
using System.Runtime.InteropServices;
using System.Data;

namespace Brareza.NS.Presentation
{
	/// <summary>
	/// Summary description for IReport.
	/// </summary>
	[Guid("38EFF524-A2C5-4e4f-A565-C3D3EB519391")]
	public interface IReport
	{
		/// <summary>
		/// Check HaveResults before reading LastResults.
		/// </summary>
		bool HaveResults { get;}
		DataTable LastResults { get;}
	}
}

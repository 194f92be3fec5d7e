/*
 * Declares a data table for one resource, loaded by resource guid, saved or deleted, and read from
 * or written to XML.
 */
using System.Runtime.InteropServices;
using System.Xml;

namespace Brareza.Resource
{
	/// <summary>
	/// Summary description for ICmDataClass.
	/// </summary>
	[GuidAttribute("6AF070F4-695B-4bcb-8E1A-84FB3A07CC3C")]
	public interface IResourceDataTable
	{
		void Load( System.Guid resourceGuid );
		void Save();
		void Delete();

		void Import( XmlNode dataTableNode );
		void Export( XmlTextWriter xmlBuilder );
	}
}

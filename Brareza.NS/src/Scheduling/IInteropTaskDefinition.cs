/*
 * Settable task definition holding a Guid, a name and an XML string.
 */
using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.Scheduling
{
	/// <summary>
	/// Summary description for IInteropTaskDefinition.
	/// </summary>
	[ Guid("2F2E9E69-971D-4bc2-9D59-4D5D057480EE") ]
	public interface IInteropTaskDefinition
	{
		Guid Guid
		{
			set;
			get;
		}

		String Name
		{
			set;
			get;
		}

		String Xml
		{
			set;
			get;
		}
	}
}

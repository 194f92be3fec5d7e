using System;
using System.Runtime.InteropServices;

using Brareza.NS.ItemManagement;

namespace Brareza.NS.Versioning
{
	/// <summary>
	/// Summary description for IVersionedItem.
	/// </summary>
	[GuidAttribute("164501F5-6C06-4910-8CFB-C56ADD19BE96")]
	public interface IVersionedItem : IItem
	{
		/// <summary>
		/// This is a System.Version, not a string as in ISmpVersion.
		/// </summary>
		Version Version	{ get;}
	}
}

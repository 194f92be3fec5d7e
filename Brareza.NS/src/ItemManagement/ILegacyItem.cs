using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Summary description for ILegacyItem.
	/// </summary>
	[Guid("3C1A1C1A-933B-48f0-8D26-7DC10F90A68B"), Obsolete("5_5 item xml is no longer supported.")]
	public interface ILegacyItem
	{
		/// <summary>
		/// Item state in the retired 5_5 xml layout, kept only for reading old items.
		/// </summary>
		string LegacyXml{get;}
	}
}

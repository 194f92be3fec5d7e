using System;
using System.Xml.Serialization;


namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// <listheader>
	/// This object holds item hash string and date created - internal replication mechanism for IPM services
	/// </listheader>
	/// <item></item>
	/// </summary>
	[Serializable]
	public struct ItemHash
	{
		/// <summary>
		/// Item Guid
		/// </summary>
		public Guid Guid;

		/// <summary>
		/// Hash string
		/// </summary>
		public string HashString;

		/// <summary>
		/// Date when item last change.
		/// </summary>
		public DateTime DateChanged;
	}

}

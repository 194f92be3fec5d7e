using System;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.ItemManagement.DataAccessLayer
{
	/// <summary>
	/// What is known of an item before it is loaded: its guid, name, class and attributes.
	/// </summary>
	[Serializable]
	public class DelayLoadItemRecord
	{
		[ColumnNumber(0)] public Guid Guid;
		[ColumnNumber(1)] public string Name;
		[ColumnNumber(2)] public Guid ClassGuid;
		[ColumnNumber(3)] public int Attributes;
	}
}

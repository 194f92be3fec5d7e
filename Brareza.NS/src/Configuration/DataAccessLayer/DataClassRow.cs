using System;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.Configuration.DataAccessLayer
{
	/// <summary>
	/// A data class and its depth in the data class hierarchy.
	/// </summary>
	[Serializable]
	public class DataClassRow
	{
		[ColumnNumber(0)] public Guid Guid;
		[ColumnNumber(1)] public string Name;
		[ColumnNumber(2)] public int Depth;
	}
}

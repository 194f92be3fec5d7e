using System;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.Configuration.DataAccessLayer
{
	/// <summary>
	/// A data class and the class above it in the data class tree.
	/// </summary>
	[Serializable]
	public class DataClassTreeRow
	{
		[ColumnNumber(0)] public Guid Guid;
		[ColumnNumber(1)] public Guid ParentGuid;
		[ColumnNumber(2)] public string Name;
	}
}

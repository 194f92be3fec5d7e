using System;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.ResourceManagement.DataAccessLayer
{
	/// <summary>
	/// A row of a guid and its (localized) name.
	/// </summary>
	[Serializable]
	public class GuidNameRow
	{
		[ColumnNumber(0)] public Guid Guid;
		[ColumnNumber(1)] public string Name;
	}
}

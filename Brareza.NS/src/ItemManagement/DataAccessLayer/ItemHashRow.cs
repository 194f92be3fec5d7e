/*
 * Maps a two-column result row: column 0 to an item Guid and column 1 to a hash string.
 */
using System;
using Brareza.Database;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.ItemManagement.DataAccessLayer
{
	internal struct ItemHashRow
	{
		[ColumnNumber( 0 )]	public Guid ItemGuid;
		[ColumnNumber( 1 )]	public string Hash;
	}
}

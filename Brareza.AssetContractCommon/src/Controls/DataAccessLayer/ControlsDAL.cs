/*
 * Declares the data calls the controls make and the row types their results are read into. The
 * calls are abstract members of a DataAccessLayer subclass, and each row class tags its fields
 * with the result column it is filled from.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

using Brareza.NS.DataAccessLayer;
using Brareza.Common;
using Brareza.NS.Utilities;
using Brareza.Database.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;

using Brareza.NS;

namespace Brareza.AssetContractCommon.Controls.DataAccessLayer
{
	public abstract class ControlsDAL : DataAccessLayer<ControlsDAL>
	{
		[CallingConventionByDelimitedList(100)]
		public abstract TypedRecordset<ItemNameRow> spCMDB_GetItemNames(List<Guid> ItemGuidList);
		
		public abstract void spCMDB_GetGlobalUserGuid(string UserName, out Guid UserGuid);

		[CallingConventionByDelimitedList(100)]
		public abstract TypedRecordset<ItemNameRow> spCMDB_GetLocalisedItemNames(List<Guid> ItemGuidList, string Culture);

		public abstract UserRow spContract_Inv_Global_Windows_Users_GetGuid(string UserName);
	}

	/// <summary>
	/// Guid is read from column 0 and Name from column 1, so a result set used with this type must
	/// put its columns in that order.
	/// </summary>
	public class ItemNameRow
	{
		[ColumnNumber( 0 )]
		public Guid Guid;
		[ColumnNumber( 1 )]
		public string Name;
	}

	/// <summary>
	/// EventTime and UserGuid are nullable, so a row with no value in those columns can still be
	/// read into this type.
	/// </summary>
	public class CommentRow
	{
		[ColumnNumber( 0 )]
		public string Comment;
		[ColumnNumber( 1 )]
		public DateTime? EventTime;
		[ColumnNumber( 2 )]
		public string UserName;
		[ColumnNumber( 3 )]
		public Guid? UserGuid;
	}

	public class UserRow
	{

		[ColumnNumber( 0 )]
		public Guid _ResourceGuid;

	}

}

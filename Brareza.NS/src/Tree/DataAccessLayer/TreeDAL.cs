/*
 * Declares row shapes and abstract stored-procedure methods for reading item trees, tree overrides
 * and class-filtered item sets. Each row field is bound to a result column by its ColumnNumber
 * ordinal. The abstract methods carry attributes that name the procedure, fix extra parameters and
 * set how the Guid list is passed.
 */
using System;
using System.Collections.Generic;
using Brareza.Database.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.Tree.DataAccessLayer
{
	/// <summary>
	/// One tree node per result row, read by column position rather than by name.
	/// </summary>
	public class QueryItemTreeRow
	{
		[ColumnNumber(0)]
		public Guid RootItemGuid;
		[ColumnNumber(1)]
		public Guid ItemGuid;
		[ColumnNumber(2)]
		public Guid ParentFolderGuid;
		[ColumnNumber(3)]
		[StringIntern]
		public string ImageUrl;
		[ColumnNumber(4)]
		public int Attributes;
		[ColumnNumber(5)]
		public bool IsFolder;
		[ColumnNumber(6)]
		public bool SupportsDownLevelBrowser;
		/// <summary>
		/// Nullable, so a NULL in this column can be held.
		/// </summary>
		[ColumnNumber(7)]
		public Guid? SecurityGuid;
		[ColumnNumber(8)]
		public int Depth;
		[ColumnNumber(9)]
		public Guid BaseGuid;
	}

	/// <summary>
	/// Numbering goes on from 10, so the result must still return the ten base columns first, in
	/// the same order.
	/// </summary>
	public class QueryItemDetailsTreeRow : QueryItemTreeRow
	{
		[ColumnNumber(10)]
		public string Description;
		[ColumnNumber(11)]
		[StringIntern]
		public string ModifiedBy;
		[ColumnNumber(12)]
		public DateTime ModifiedTime;
		[ColumnNumber(13)]
		public Guid ClassGuid;
	}

	public class TreeOverrideRow
	{
		[ColumnNumber(0)]
		public Guid OverrideNode;
		[ColumnNumber(1)]
		public Guid OverrideTarget;
	}

	public abstract class TreeDAL : Brareza.NS.DataAccessLayer.DataAccessLayer<TreeDAL>
	{
		[CallingConventionByDelimitedList(Int32.MaxValue, ResultCountRatio = 1.0)]
		public abstract TypedRecordset<QueryItemTreeRow> spGetTree3(IList<Guid> Guids, Int32 MaxDepth, bool ExcludeResources);
		/// <summary>
		/// Calls the same spGetTree3 procedure with IncludeExtraDetails fixed at 1, and reads the
		/// wider details row.
		/// </summary>
		[ProcedureName("spGetTree3")]
		[DefineParameter("IncludeExtraDetails", 1)]
		[CallingConventionByDelimitedList(Int32.MaxValue, ResultCountRatio = 1.0)]
		public abstract TypedRecordset<QueryItemDetailsTreeRow> spGetTree3WithDetails(IList<Guid> Guids, Int32 MaxDepth, bool ExcludeResources);
		[CallingConventionByDelimitedList(Int32.MaxValue, ResultCountRatio = 1.0)]
		public abstract TypedRecordset<QueryItemTreeRow> spGetTree4(IList<Guid> Guids, Int32 MaxDepth, bool ExcludeResources);
		[DefineParameter("IncludeExtraDetails", 1)]
		[ProcedureName("spGetTree4")]
		[CallingConventionByDelimitedList(Int32.MaxValue, ResultCountRatio = 1.0)]
		public abstract TypedRecordset<QueryItemDetailsTreeRow> spGetTree4WithDetails(IList<Guid> Guids, Int32 MaxDepth, bool ExcludeResources);
		public abstract TypedRecordset<TreeOverrideRow> spTreeOverrideGet(Guid TreeGuid);
	}

	public abstract class ItemClassTreeDAL : Brareza.NS.DataAccessLayer.DataAccessLayer<ItemClassTreeDAL>
	{
		[CallingConventionByDelimitedList(Int32.MaxValue, ResultCountRatio = 1.0)]
		public abstract TypedRecordset<Guid> spItemClassTreeFilter(IList<Guid> guids, Guid classBaseClass);
		/// <summary>
		/// Calls the same filter procedure but returns a List and accepts any ICollection.
		/// </summary>
		[ProcedureName("spItemClassTreeFilter")]
		[CallingConventionByDelimitedList(Int32.MaxValue, ResultCountRatio = 1.0)]
		public abstract List<Guid> spItemClassTreeFilterAsList(ICollection<Guid> guids, Guid classBaseClass);
	}
}

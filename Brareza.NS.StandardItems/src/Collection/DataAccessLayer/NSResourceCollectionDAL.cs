/*
 * Declares the resource-collection data access as abstract methods named after stored procedures,
 * plus small row classes whose fields are bound to result columns by ordinal. Collection code
 * reaches it through DataAccessLayer<NSResourceCollectionDAL>.Instance to clear, insert and read
 * membership and include/exclude lists.
 */
using System;
using System.Data;
using System.Collections.Generic;

using Brareza.NS.Logging; // EventLog
using Brareza.NS; // SystemRight
using Brareza.Database;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS.DataAccessLayer;
using Brareza.Common.Collections;

namespace Brareza.NS.StandardItems.Collection.DataAccessLayer
{
public abstract class NSResourceCollectionDAL : DataAccessLayer<NSResourceCollectionDAL>
{

	#region NSResourceCollectionBase

	public abstract void spNSResourceCollectionBaseSave(
		Guid	CollectionGuid
		, DateTime	LastUpdate
		, DateTime	LastUpdateEventDate
		);

	public abstract System.Collections.Generic.List<CollectionDBRow> spNSResourceCollectionBaseLoad(
		Guid	CollectionGuid
		);

	public abstract void spNSResourceCollectionBaseDelete(
		Guid	CollectionGuid
		);

	#endregion // NSResourceCollectionBase
	public abstract List<CollectionMembershipRow> spCollectionMembershipGet(
		Guid	CollectionGuid
		);

	/// <summary>
	/// Runs the same procedure as the list-returning overload above; the attribute supplies the
	/// procedure name because this method's name differs, and the rows come back as a raw DataTable
	/// instead of mapped objects.
	/// </summary>
	[ProcedureName("spCollectionMembershipGet")]
	public abstract DataTable spCollectionMembershipGetAsDataTable(
		Guid CollectionGuid
		);

	/// <summary>
	/// ResourceGuidList is one string, not a list: the full-update path builds it as braced GUIDs
	/// joined by commas, so two members arrive as one string with a single comma and none trailing,
	/// and an empty set arrives as an empty string.
	/// </summary>
	public abstract int spCollectionMembershipInsert(
		Guid	CollectionGuid
		, string	ResourceGuidList
		, DateTime	MembershipUpdateDate
		);

	public abstract void spCollectionMembershipDelete(
		Guid	CollectionGuid
		);

	public abstract void spCollectionExcludesCollectionInsert(
		Guid	CollectionGuid
		, string	CollectionGuidList
		, bool	cleanImport
		);

	public abstract void spCollectionExcludesResourceInsert(
		Guid	CollectionGuid
		, string	ResourceGuidList
		, bool	cleanImport
		);

	public abstract void spCollectionIncludesCollectionInsert(
		Guid	CollectionGuid
		, string	CollectionGuidList
		, bool	cleanImport
		);

	public abstract void spCollectionIncludesResourceInsert(
		Guid	CollectionGuid
		, string	ResourceGuidList
		, bool	cleanImport
		);

	public abstract List<CollectionIncludeExcludeCollectionRow> spCollectionExcludeCollectionGet(
		Guid	CollectionGuid
		);

	public abstract List<CollectionIncludeExcludeResourceRow> spCollectionExcludeResourceGet(
		Guid	CollectionGuid
		);

	public abstract List<CollectionIncludeExcludeCollectionRow> spCollectionIncludeCollectionGet(
		Guid	CollectionGuid
		);

	public abstract List<CollectionIncludeExcludeResourceRow> spCollectionIncludeResourceGet(
		Guid	CollectionGuid
		);

	public abstract void spCollectionIncludesDelete(
		Guid	CollectionGuid
		);

	public abstract void spCollectionExcludesDelete(
		Guid	CollectionGuid
		);

	public abstract void spCollectionIncludeExcludeDelete(
		Guid	CollectionGuid
		);

	public abstract List<CollectionSubCollectionRow> spCollectionSubCollectionGet(
		Guid	CollectionGuid
		);
	/// <summary>
	/// The full update uses this database clock as the membership time when a collection has no
	/// data source, so stored times stay on the server's clock.
	/// </summary>
	public abstract System.DateTime spGetCurrentDateTime();
	}
	
	
	public class CollectionDBRow 
	{
		/// <summary>
		/// Columns are bound by position, so reordering the procedure's result set remaps the
		/// fields; the two update times are nullable because they may be missing, while the created
		/// and modified dates are not.
		/// </summary>
		[ColumnNumber( 0 )]
		public DateTime? LastUpdated; 		[ColumnNumber( 1 )]
		public DateTime? LastUpdateEventDate; 		[ColumnNumber( 2 )]
		public DateTime CreatedDate; 		[ColumnNumber( 3 )]
		public DateTime ModifiedDate; }
	
	
	public class CollectionMembershipRow 
	{
		[ColumnNumber( 0 )]
		public Guid ResourceGuid; }
	
	
	public class CollectionIncludeExcludeResourceRow 
	{
		[ColumnNumber( 0 )]
		public Guid ResourceGuid; }
	
	
	public class CollectionIncludeExcludeCollectionRow 
	{
		[ColumnNumber( 0 )]
		public Guid SubCollectionGuid; }
	
	
	public class CollectionSubCollectionRow 
	{
		[ColumnNumber( 0 )]
		public Guid SubCollectionGuid; }
}

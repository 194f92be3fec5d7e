using System;
using System.Data.SqlClient;

using Brareza.Database.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS.DataAccessLayer;

namespace Brareza.Resource.StandardResources.DataAccessLayer
{
	#region row column layout
	
	/// <summary>
	/// Column numbers give the position of each field in the stored procedure's result rows, so the
	/// order of the returned columns must match them.
	/// </summary>
	public class SiteRow
	{
		[ColumnNumber(0)] public Guid SiteId;
	}

	public class SubnetRow
	{
		[ColumnNumber(0)] public Guid SubnetId;
		/// <summary>
		/// The subnet address and mask come back as strings, not as numeric or IP address types.
		/// </summary>
		[ColumnNumber(1)] public string SubnetIP;
		[ColumnNumber(2)] public string SubnetMask;
	}

	/// <summary>
	/// One row per site and subnet pairing; the pair of guids links rows from the two lists above.
	/// </summary>
	public class SiteSubnetMapRow
	{
		[ColumnNumber(0)] public Guid SiteId;
		[ColumnNumber(1)] public Guid SubnetId;
	}
	#endregion

	/// <summary>
	/// Abstract, so the stored procedure calls are supplied by the data access layer from these
	/// signatures; the method names must stay as the procedure names.
	/// </summary>
	public abstract class SiteSubnetDAL : DataAccessLayer<SiteSubnetDAL>
	{
        /// <summary>
        /// Returns a numbered list of RecordSets->Records->Columns
        /// </summary>
        /// <returns>A typed Recordset(SiteRow) </returns>
        /// <example>
        ///    SiteRow row = siteTable.Recordset&lt;SiteRow&gt;()[0];
        /// </example>
        public abstract TypedRecordset<SiteRow> spSWDGetSites();

        /// <summary>
        /// Returns a numbered list of RecordSets->Records->Columns
        /// </summary>
        /// <returns>A typed Recordset(SubnetRow) </returns>
        /// <example>
        ///    SubnetRow row = subnetTable.Recordset&lt;SubnetRow&gt;()[0];
        /// </example>
        public abstract TypedRecordset<SubnetRow> spGetSubnets();

        /// <summary>
        /// Returns a numbered list of RecordSets->Records->Columns
        /// </summary>
        /// <returns>A typed Recordset(SiteSubnetMapRow) </returns>
        /// <example>
        ///    SiteSubnetMapRow row = siteSubnetMapTable.Recordset&lt;SiteSubnetMapRow&gt;()[0];
        /// </example>
        public abstract TypedRecordset<SiteSubnetMapRow> spGetSiteSubnetMap();
	}
}

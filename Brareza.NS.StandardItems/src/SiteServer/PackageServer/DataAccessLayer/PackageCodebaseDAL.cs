/*
 * Row shapes and abstract stored-procedure calls for package codebase and package summary data.
 * Each public field is filled from the result column whose number its ColumnNumber attribute
 * gives, and each abstract method on PackageCodebaseDAL returns a recordset typed to one of these
 * rows.
 */
using System;
using System.Collections.Generic;
using Brareza.Database.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.StandardItems.SiteServer.PackageServer.DataAccessLayer
{
	public class PackageCodebaseRow
	{
		/// <summary>
		/// Column numbers must follow the order the procedure returns its columns, or values land
		/// in the wrong fields.
		/// </summary>
		[ColumnNumber(0)]
		public string Url;

		[ColumnNumber(1)]
		public Guid? PackageServerId;

		[ColumnNumber(2)]
		public string Snapshot;

        [ColumnNumber(3)]
        public Guid PackageId;
	}

    public class PackageStatisticsRow
    {
        [ColumnNumber(0)]
        public Guid PackageServerId;

        [ColumnNumber(1)]
        public string Name;

        [ColumnNumber(2)]
        public string Domain;

        [ColumnNumber(3)]
        public int Ready;

        [ColumnNumber(4)]
        public int Invalid;

        [ColumnNumber(5)]
        public int NotReady;

        /// <summary>
        /// Nullable, so a summary row may carry no primary flag.
        /// </summary>
        [ColumnNumber(6)]
        public bool? IsPrimary;
    }

    public abstract class PackageCodebaseDAL : DataAccessLayer<PackageCodebaseDAL>
	{
		public abstract TypedRecordset<PackageCodebaseRow> spGetPackageCodebasesByPackageAndPackageServer(Guid packageId, Guid packageServerId);

        public abstract TypedRecordset<PackageCodebaseRow> spGetPackageCodebasesByPackage(Guid packageId);
        
		public abstract TypedRecordset<PackageCodebaseRow> spGetPackageCodebasesByPackageServer(Guid packageServerId);

        /// <summary>
        /// The attribute marks that the Guid list is passed as a delimited list, not as a single
        /// value.
        /// </summary>
        [CallingConventionByDelimitedList(20)]
        public abstract TypedRecordset<PackageStatisticsRow> spGetPackageSummary(IList<Guid> packageServerGuidList);
    }
}

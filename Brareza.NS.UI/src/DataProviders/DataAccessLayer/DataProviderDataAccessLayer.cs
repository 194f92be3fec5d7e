/*
 * Declares row types whose public fields are bound to result columns by position through
 * ColumnNumber, and an abstract data access class. Its methods are named after stored procedures
 * and each returns a list of one of those row types.
 */
using System;
using System.Collections.Generic;
using Brareza.NS.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.UI.DataProviders.DataAccessLayer
{
	/// <summary>
	/// Columns 0 to 4 fill, in order, the Guid, name, domain, IP address and MAC address of one
	/// computer.
	/// </summary>
	public class ComputerSelectorRecord
	{
		[ColumnNumber(0)]
		public Guid Guid;
		[ColumnNumber(1)]
		public string Name;
		[ColumnNumber(2)]
		public string Domain;
		[ColumnNumber(3)]
		public string IPAddress;
        [ColumnNumber(4)]
		public string MacAddress;
	}
	public class ResourceSelectorRecord
	{
		[ColumnNumber(0)]
		public Guid Guid;
		[ColumnNumber(1)]
		public string Name;
		[ColumnNumber(2)]
		public string Type;
	}
	/// <summary>
	/// Each row holds two Guids, an item Guid and an interface Guid, followed by a name and an
	/// image URL.
	/// </summary>
	public class QuickApplyResult
	{
		[ColumnNumber(0)]
		public Guid Guid;
		[ColumnNumber(1)]
		public Guid InterfaceGuid;
		[ColumnNumber(2)]
		public string Name;
		[ColumnNumber(3)]
		public string ImageUrl;
	}
	/// <summary>
	/// One row per container Guid, with its member count.
	/// </summary>
	public class ContainerMemberCount
	{
		[ColumnNumber(0)]
		public Guid ContainerGuid;
		[ColumnNumber(1)]
		public int Count;
	}

    public class SearchResult
    {
        [ColumnNumber( 0 )]
        public Guid Guid;

        [ColumnNumber( 1 )]
        public string Name;

    }

	public abstract class DataProviderDataAccessLayer : DataAccessLayer<DataProviderDataAccessLayer>
	{
		#region Abstract Methods
		/// <summary>
		/// The attribute gives ',' as the delimiter, so the Guid list is passed as one delimited
		/// value rather than one call per Guid.
		/// </summary>
		[CallingConventionByDelimitedList(',', "!<!NULL!>!", 100000)]
		public abstract List<ComputerSelectorRecord> spGetComputerSelectorDetails(List<Guid> computerGuids);

		[CallingConventionByDelimitedList(',', "!<!NULL!>!", 100000)]
		public abstract List<ResourceSelectorRecord> spGetResourceSelectorDetails(List<Guid> resourceGuids, string culture);

		/// <summary>
		/// interfaceGuids is a plain string here, not a List&lt;Guid&gt;, so callers must format it
		/// themselves.
		/// </summary>
		public abstract List<QuickApplyResult> spResourceTargetViewQuickApplySearch(string searchString, int maxResults, string culture, string interfaceGuids);

		/// <summary>
		/// Each of the three overloads adds parameters to the previous one: first trustees, then a
		/// user SID, a collection filter and an unmanaged-computers flag.
		/// </summary>
		public abstract List<ContainerMemberCount> spGetContainerMemberCounts(string guids, int type);
		public abstract List<ContainerMemberCount> spGetContainerMemberCounts(string guids, int type, string trustees);
		public abstract List<ContainerMemberCount> spGetContainerMemberCounts(string guids, int type, string trustees, string userSid, string filterCollections, bool quickApplyUnmanagedComputers);

		/// <summary>
		/// All three searches return SearchResult rows and share the same leading parameters. They
		/// differ only in the last filter: resource type, interface Guids or class Guids.
		/// </summary>
		public abstract List<SearchResult> spResourceSearchSelectProviderByResourceType(
			string searchString,
			string culture,
			int maxResults,
			string trustees,
			string resourceType
			);

        public abstract List<SearchResult> spItemSearchSelectProviderByInterface(
            string searchString,
            string culture,
            int maxResults,
            string trustees,
            string interfaceGuids
        );

        public abstract List<SearchResult> spItemSearchSelectProviderByClass(
            string searchString,
            string culture,
            int maxResults,
            string trustees,
            string classGuids
        );
		#endregion
	}
}

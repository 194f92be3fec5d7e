using System;
using System.Collections.Generic;

using Brareza.NS.DataAccessLayer;
using Brareza.Database.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.Database.DataAccessLayer.Batching;

namespace Brareza.NS.Configuration.DataAccessLayer
{
	/// <summary>
	/// The data access layer interface for the database objects associated with 
	/// the NS configuration package.
	/// </summary>
	public abstract class ConfigurationDataAccessLayer : DataAccessLayer<ConfigurationDataAccessLayer>
	{
		/// <summary>
		/// Inserts or updates a message filter.
		/// </summary>
		/// <param name="FilterGuid">
		/// The identifier of the filter.
		/// </param>
		/// <param name="NSMessageTypeGuid">
		/// The message type guid to filter.
		/// </param>
		/// <param name="NSMessageSource">
		/// The message source to filter.
		/// </param>
		/// <returns>
		/// Returns 1 on success, otherwise 0.
		/// </returns>
		[return: ReturnValue(ReturnValueType.NumericResult)]
		public abstract int spNSMessageFilterInsUpd3(Guid FilterGuid, Guid NSMessageTypeGuid, string NSMessageSource);

		/// <summary>
		/// Fetches information on all registered data-classes.
		/// </summary>
		/// <param name="Culture">
		/// The locale to report the data-classes in.
		/// </param>
		/// <returns>
		/// A list of each data-class and its depth in the hierarchy.
		/// </returns>
		public abstract List<DataClassRow> spGetDataClasses(string Culture);

		/// <summary>
		/// Retrieves the data class tree for the given culture.
		/// </summary>
		/// <param name="culture">
		/// The culture to display data class names with.
		/// </param>
		/// <returns>
		/// A set of rows containing data class information.
		/// </returns>
		public abstract List<DataClassTreeRow> spGetDataClassTree(string culture);

		/// <summary>
		/// Verifies the site servers determining which do not have a server
		/// with global settings access.
		/// </summary>
		/// <param name="siteServerGuids">
		/// The site server guids.
		/// </param>
		/// <returns>
		/// A delimited list of products that were missing a valid server.
		/// </returns>
		[CallingConventionByDelimitedList(int.MaxValue)]
		public abstract List<string> spVerifySiteServersPrerequisite(ICollection<Guid> siteServerGuids);

		/// <summary>
		/// Verifies the site servers returning the first product that was missing.
		/// </summary>
		/// <param name="siteServerGuids">
		/// The site server guids.
		/// </param>
		/// <returns>
		/// The first product that was missing a valid server.
		/// </returns>
		[CallingConventionByDelimitedList(int.MaxValue)]
		[ProcedureName("spVerifySiteServersPrerequisite")]
		[ReturnValue(ReturnValueType.ScalarResult)]
		public abstract string spVerifySiteServersPrerequisiteFirst(ICollection<Guid> siteServerGuids);

		/// <summary>
		/// Fetches the purge settings for all data-classes in a given data-class class.
		/// </summary>
		/// <param name="DataClassClassGuid">
		/// The guid of the class to fetch category settings for.
		/// </param>
		/// <param name="Culture">
		/// The locale to report the data-classes in.
		/// </param>
		/// <returns>
		/// Returns a list of purge setting containing the purge settings for each
		/// data-class in the operated category.
		/// </returns>
		public abstract List<DataClassPurgeRow> spGetPurgeSettingsForDataClasses(
			Guid DataClassClassGuid, string Culture);

		/// <summary>
		/// Fetches the purge settings for the given data-classes.
		/// </summary>
		/// <param name="DataClassClassGuid">
		/// If guids is emtpy, all rows of this class are returned, otherwise this is ignored.
		/// </param>
		/// <param name="Culture">
		/// The locale to report the data-classes in.
		/// </param>
		/// <param name="DataClassGuids">
		/// The collection of data-class guids to fetch.
		/// </param>
		/// <returns>
		/// Returns a list of purge setting containing the purge settings for each
		/// data-class in the operated category.
		/// </returns>
		[CallingConventionByDelimitedList(int.MaxValue)]
		public abstract List<DataClassPurgeRow> spGetPurgeSettingsForDataClasses(
			Guid DataClassClassGuid, string Culture, ICollection<Guid> DataClassGuids);

		/// <summary>
		/// Disables purging for all data classes of a specific class.
		/// </summary>
		/// <param name="DataClassClassGuid">
		/// The class to disable puring for.
		/// </param>
		/// <returns>
		/// A list of PurgeSettingRows indicating which data classes were
		/// updated and their new purge settings.
		/// </returns>
		public abstract List<DataClassPurgeRow> spSetNoPurgeForDataClasses(Guid DataClassClassGuid);

		/// <summary>
		/// Updates the purge settings for a specific data class.
		/// </summary>
		/// <param name="DataClassGuid">
		/// The data class to update.
		/// </param>
		/// <param name="PurgeData">
		/// Whether to purge the data class or not.
		/// </param>
		/// <param name="PurgeKeepDays">
		/// The number of days to keep the data class or zero for no day based purging.
		/// </param>
		/// <param name="PurgeMaxRows">
		/// The maximum number of rows to keep in the data class or zero for no row based
		/// purging.
		/// </param>
		public abstract void spSetPurgeSettingsForDataClass(Guid DataClassGuid, bool PurgeData, int PurgeKeepDays, int PurgeMaxRows);

		/// <summary>
		/// Updates the purge settings for specific data classes.
		/// </summary>
		/// <param name="DataClassGuids">
		/// The data classes to update.
		/// </param>
		/// <param name="PurgeData">
		/// Whether to purge the data class or not.
		/// </param>
		/// <param name="PurgeKeepDays">
		/// The number of days to keep the data class or zero for no day based purging.
		/// </param>
		/// <param name="PurgeMaxRows">
		/// The maximum number of rows to keep in the data class or zero for no row based
		/// purging.
		/// </param>
		[CallingConventionByDelimitedList(int.MaxValue)]
		public abstract void spSetPurgeSettingsForDataClasses(
			ICollection<Guid> DataClassGuids, bool PurgeData, int PurgeKeepDays, int PurgeMaxRows);

		/// <summary>
		/// Performs a bulk update of data source purge settings.
		/// </summary>
		/// <param name="rows">
		/// A collection of rows containing the data source purge definitions.
		/// </param>
		[CallingConventionByDelimitedList(int.MaxValue)]
		public abstract void spSetPurgeSettingsForDataClassesBulk(IEnumerable<DataClassPurgeRowSet> rows);

		/// <summary>
		/// Performs a bulk update of data source purge settings.
		/// </summary>
		/// <param name="rows">
		/// A collection of rows containing the data source purge definitions.
		/// </param>
		[CallingConventionByDelimitedList(int.MaxValue)]
		public abstract void spSetPurgeSettingsForDataSourcesBulk(IEnumerable<DataSourcePurgeRow> rows);

		/// <summary>
		/// Gets the complete data source list for all reports.
		/// </summary>
		/// <returns>
		/// Returns a list of rows defining the report to data source relationships.
		/// </returns>
		public abstract List<ReportDataSourceRow> spGetReportDataSources();

		/// <summary>
		/// Gets the data source list for the given reports.
		/// </summary>
		/// <param name="ReportGuids">The reports to fetch for.</param>
		/// <returns>
		/// Returns a list of rows defining the report to data source relationships.
		/// </returns>
		[CallingConventionByDelimitedList(int.MaxValue)]
		public abstract List<ReportDataSourceRow> spGetReportDataSources(ICollection<Guid> ReportGuids);

		/// <summary>
		/// Gets the complete report purge settings.
		/// </summary>
		/// <returns>
		/// Returns the report purge settings.
		/// </returns>
		public abstract List<ReportPurgeRow> spGetReportPurgeSettings();

		/// <summary>
		/// Gets the report purge settings for some given reports.
		/// </summary>
		/// <param name="ReportGuids">The reports to fetch (empty for no match).</param>
		/// <returns>
		/// Returns the report purge settings.
		/// </returns>
		[CallingConventionByDelimitedList(int.MaxValue)]
		public abstract List<ReportPurgeRow> spGetReportPurgeSettings(IList<Guid> ReportGuids);

		/// <summary>
		/// Gets a set of all data classes that may have history enabled (inventory
		/// data classes) and determines whether they currently have history enabled.
		/// </summary>
		/// <param name="Culture">
		/// The culture to display the data class names with.
		/// </param>
		/// <returns>
		/// Returns a list of history settings for all of the inventory data classes.
		/// </returns>
		public abstract List<HistoryRow> spGetInventoryDataClassesHistoryInfo(string Culture);

		/// <summary>
		/// Gets a list of all the data classes that data resource (data item content)
		/// history may be enabled for.
		/// </summary>
		/// <param name="Culture">
		/// The culture to report class names in.
		/// </param>
		/// <returns>
		/// Returns a mapping object that contains the retrieved history information.
		/// </returns>
		[ReturnValueConstructor("100")]
		[ProcedureName("spGetInventoryDataClassesHistoryInfo")]
		[return: DataProcessor(RowType = typeof(HistoryRowEx), Add = true)]
		public abstract HistoryRowExMap<HistoryRowEx> spGetInventoryDataClassesHistoryInfoEx(string Culture);

		/// <summary>
		/// Gets a list of rows that indicate which associations may have history enabled
		/// and whether they currently have history enabled.
		/// </summary>
		/// <param name="Culture">
		/// The culture to display class names in.
		/// </param>
		/// <returns>
		/// Returns a list of history settings for all of the updatable associations.
		/// </returns>
		public abstract List<HistoryRow> spGetAssociationsHistoryInfo(string Culture);

		/// <summary>
		/// Gets the complete set of updatable associations.
		/// </summary>
		/// <returns>
		/// A set containing the updatable assocations and their guids.
		/// </returns>
		public abstract List<KeepHistoryInfo> spGetUpdatableAssociations();

		/// <summary>
		/// Gets the complete set of updatable data-classes.
		/// </summary>
		/// <returns>
		/// A set containing the updatable data-classes and their guids.
		/// </returns>
		public abstract List<KeepHistoryInfo> spGetUpdatableDataClasses();

		/// <summary>
		/// Updates the given set of association history options.
		/// </summary>
		/// <param name="associations">The associations to update.</param>
		[CallingConventionByDelimitedList(int.MaxValue)]
		public abstract void spSetUpdatableAssociations(IEnumerable<KeepHistoryInfo> associations);

		/// <summary>
		/// Updates the given set of inventory data-class history options.
		/// </summary>
		/// <param name="dataClasses">The data-classes to update.</param>
		/// <returns>Returns the set of updated data classess.</returns>
		[CallingConventionByDelimitedList(int.MaxValue)]
		public abstract Common.Collections.Generic.Set<KeepHistoryInfo> spSetUpdatableDataClasses(IEnumerable<KeepHistoryInfo> dataClasses);
	}
}

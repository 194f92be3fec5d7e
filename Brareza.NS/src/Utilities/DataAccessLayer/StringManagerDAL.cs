using System;
using System.Collections.Generic;
using System.Collections;
using Brareza.Common;
using Attributes = Brareza.Database.DataAccessLayer.Attributes;
using Batching = Brareza.Database.DataAccessLayer.Batching;

namespace Brareza.NS.Utilities.DataAccessLayer
{
	public abstract class StringManagerDAL : Brareza.NS.DataAccessLayer.DataAccessLayer<StringManagerDAL>
	{
		/// <summary>
		/// Get a String by its stable ID ( base guid) and StringRef
		/// </summary>
		/// <param name="Culture"> current culture </param>
		/// <param name="StringRef"> Localised string reference </param>
		/// <param name="BaseGuid"> Stable ID for the object this string belongs to. This should usually be a column of its instance table, such as StandardSoftware.base_guid. </param>
		/// <param name="String"> Returns culture specific version of a string/returns null if there is no recorded string for the given criteria </param>
		public abstract void spGetLocalisedString(string Culture, string StringRef, Guid BaseGuid, out string String);

		/// <summary>
		/// Used for merged lookups.  Not something you should be using unless you are doing expert level optimization
		/// Specifically for taking in an arbitrary list of various string requests
		/// </summary>
		/// <param name="Strings">
		/// All input parameters are combined into instances in the list to take full advantage of sql impedance. As such the input parameters are strictly for
		/// input of values of the same pairing. This means each instance in the collection/list must have a distinct pairing of all three parameters combined.
		/// </param>
		/// <returns>
		/// For each input parameters combination, returned separately, only 1 database record may be returned. This is because there is a merge command
		/// run on all the input to remove redundancies. If you need the raw output from all the strings you'll have to run them individually so change
		/// the cultures or add the stringref to them, or select a certain record from the returned collection which would be useless because the culture
		/// result would be the same as the request because of the built-in cultural fallback processing.
		/// If you somehow have a requirement for culture-agnostic lookups for a large set of distinct parameter triplets you'll need to design your own
		/// sql function to do this.
		/// </returns>
		[Attributes.RetryOnDeadlock]
		[Attributes.CallingConventionByDelimitedList(int.MaxValue, ResultCountRatio = 1.0)]
		public abstract List<BrarezaString> spGetLocalisedStrings(ICollection<DalStringLookup> Strings);

		/// <summary>
		/// Shares the spGetLocalisedStrings procedure but serializes the BaseGuids, StringRefs and
		/// Cultures fields of each lookup through the BrarezaString processor.
		/// </summary>
		[Attributes.RetryOnDeadlock]
		[Attributes.CallingConventionByDelimitedList(int.MaxValue, ResultCountRatio = 1.0, IsForcedReplace = true)]
		[Attributes.ProcedureName(nameof(spGetLocalisedStrings))]
		public abstract List<BrarezaString> spLookupLocalisedStrings([Batching.DataProcessor(
			 StaticProcessor = typeof(BrarezaString), 
			 EnclosedFieldNames = nameof(DalStringSet.BaseGuids) + "," + nameof(DalStringSet.StringRefs) + "," + nameof(DalStringSet.Cultures),
			 FullParameterGlue = true, Append = true)] ICollection<IBrarezaStringLookup> Strings);

		/// <summary>
		/// Both overloads build their results through the same return-value constructor; keep the
		/// two attributes in step.
		/// </summary>
		[Attributes.ReturnValueConstructor("16")]
		[Attributes.RetryOnDeadlock]
		public abstract List<BrarezaString> spGetLocalisedStringsByGuid(Guid BaseGuid, string Culture);

		[Attributes.RetryOnDeadlock]
		[Attributes.ReturnValueConstructor("16")]
		public abstract List<BrarezaString> spGetLocalisedStringsByGuid(Guid BaseGuid);

		/// <summary>
		/// Retries on primary-key violation as well as deadlock, so concurrent inserts of the same
		/// key are repeated rather than failing.
		/// </summary>
		[Attributes.CallingConventionByDelimitedList(int.MaxValue)]
		[Attributes.RetryOnPKViolation]
		[Attributes.RetryOnDeadlock]
		public abstract void spSetStringBulk(Guid itemGuid, ICollection<DalString> strings);

		[Attributes.CallingConventionByDelimitedList(int.MaxValue)]
		[Attributes.RetryOnDeadlock]
		public abstract void spSetStrings(ICollection<DalStringSet> Strings);

		/// <summary>
		/// Gives the ability for clearer method overload call resolution.
		/// Allowing specialization of the method call used by templates for common types.
		/// </summary>
		[Attributes.CallingConventionByDelimitedList(int.MaxValue)]
		[Attributes.RetryOnDeadlock]
		[Attributes.ProcedureName(nameof(spSetStrings))]
		public abstract void spSetStringsGeneric(ICollection<DalStringSet> Strings);

		/// <summary>
		/// If you use this method your input <paramref name="Strings"/> <b>MUST BE UNIQUE</b>
		/// </summary>
		[Attributes.RetryOnDeadlock]
		[Attributes.CallingConventionByDelimitedList(int.MaxValue)]
		[Attributes.ProcedureName(nameof(spSetStrings))]
		public abstract void spSetStringsUnique([Batching.DataProcessor(StaticProcessor = typeof(UniqueDalStringSetList),
			EnclosedFieldNames = nameof(DalStringSet.BaseGuids) + "," + nameof(DalStringSet.StringRefs) + "," + nameof(DalStringSet.Cultures) + "," + nameof(DalStringSet.Strings), 
			FullParameterGlue = true, Append = true)] ICollection<IBrarezaStringContent> Strings);

		[Attributes.RetryOnDeadlock]
		public abstract void spSetString(Guid BaseGuid, string StringRef, string Culture, string StringValue);

		[Attributes.RetryOnDeadlock]
		public abstract void spStringDelete(Guid BaseGuid, string StringRef, string Culture);

		[Attributes.RetryOnDeadlock]
		public abstract void spStringDelete(Guid BaseGuid, string StringRef);

		[Attributes.RetryOnDeadlock]
		public abstract void spStringDeleteRefLike(Guid BaseGuid, string StringRefLike);

		/// <summary>
		/// Removes every string of the item for one culture, whatever its StringRef.
		/// </summary>
		[Attributes.RetryOnDeadlock]
		public abstract void spStringDeleteByCulture(Guid BaseGuid, string Culture);

		/// <summary>
		/// Removes all strings attached to the item, across every reference and culture.
		/// </summary>
		[Attributes.RetryOnDeadlock]
		public abstract void spStringDelete(Guid BaseGuid);

		[Attributes.RetryOnDeadlock]
		public abstract void spImportStaticStrings(string xmlDocument);

		/// <summary>
		/// returns data based on a pattern like such: if param = 'x-hello' result = {x-hello, x, '&lt;culture neutral, empty string from db&gt;'}
		/// </summary>
		public abstract List<String> spGetBaseCultures(System.String Culture);
		
		/// <summary>
		/// Copies every string of the old item onto the new item's guid.
		/// </summary>
		[Attributes.RetryOnDeadlock]
		public abstract void spCloneItemStrings(Guid oldItemGuid, Guid newItemGuid);

		[Attributes.RetryOnDeadlock]
		[Attributes.CallingConventionByDelimitedList(int.MaxValue, ResultCountRatio=1.0)]
		public abstract List<StringRow> spGetLocalisedItemStrings(IList<Guid> BaseGuids, string StringRef, string Culture);

		//ICO = Implicit Cross Overload.
		//Currently we cannot use IList overrides that serialize as the same as a ICollection override.
		[Attributes.CallingConventionByDelimitedList(int.MaxValue, ResultCountRatio = 1.0)]
		[Attributes.RetryOnDeadlock]
		[Attributes.ProcedureName("spGetLocalisedItemStrings")]
		public abstract List<StringRow> spGetLocalisedItemStringsICO(ICollection<Guid> BaseGuids, string StringRef, string Culture);
		
		[Attributes.RetryOnDeadlock]
		[Attributes.CallingConventionByDelimitedList(int.MaxValue, ResultCountRatio = 1.0)]
		public abstract List<BrarezaString> spGetLocalisedItemStrings2(IList<Guid> BaseGuids, string StringRef, string Culture);

		/// <summary>
		/// Exposed for bulk item string gets. Do not use unless you need this to optimize something for performance.
		/// </summary>
		[Attributes.RetryOnDeadlock]
		[Attributes.ProcedureName(nameof(spGetLocalisedItemStrings2))]
		[Attributes.CallingConventionByDelimitedList(int.MaxValue, ResultCountRatio = 1.0)]
		public abstract LocalizedItemStringMap<SimpleBrarezaString> spGetLocalisedItemStrings2AsSimpleMap(ICollection<Guid> BaseGuids, string StringRef, string Culture);

		/// <summary>
		/// Runs two queries in one batch; the first result fills Search and the second fills
		/// Localization, in that order.
		/// </summary>
		[Attributes.SqlCodeLocation(
			"select * from fnGetBaseCultures(@culture) select * from fnGetLocalizationCultures(@culture)"
		)]
		[return: Attributes.MultiResultContainer]
		public abstract CultureChainRow spGetCultureChainEntry(string culture);
	}

	public class CultureChainRow
	{
		/// <summary>
		/// Order of the result-container fields must match the order of the select statements.
		/// </summary>
		[Attributes.ResultContainer]
		public List<string> Search;

		[Attributes.ResultContainer]
		public List<string> Localization;
	}
	public class SimpleBrarezaString
	{
		[Attributes.ColumnNumber(0)] public Guid BaseGuid;
		/// <summary>
		/// Column 3 is read by position, so the procedure's fourth column must hold the string
		/// text.
		/// </summary>
		[Attributes.ColumnNumber(3)] public string String;
	}
	public class LocalizedItemStringMap<T> : Common.Collections.Generic.NullableDictionary<Guid, string> where T : SimpleBrarezaString
	{
		/// <summary>
		/// Starts with room for 128 entries so typical bulk lookups avoid early resizing.
		/// </summary>
		public LocalizedItemStringMap() : base(128)
		{

		}
		public LocalizedItemStringMap(int capacity) : base(capacity)
		{

		}
		public void Add(T v)
		{
			// The indexer overwrites, so a repeated BaseGuid keeps the last string seen rather
			// than throwing.
			this[v.BaseGuid] = v.String;
		}

		public void AddRange(LocalizedItemStringMap<T> col)
		{
			foreach (var v in col)
			{
				// Entries from col replace existing values for the same guid.
				this[v.Key] = v.Value;
			}
		}
	}
}

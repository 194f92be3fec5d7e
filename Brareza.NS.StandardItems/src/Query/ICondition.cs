using System;
using System.Xml;
using System.Collections.Specialized;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Interface to Create a new Condition
	/// </summary>
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public interface ICondition
	{
		/// <summary>
		/// Passes the Xml node of "conditionInstance" as defined by Criteria.xsd
		/// </summary>
		/// <param name="node"></param>
		void FromXml(XmlNode node);

		/// <summary>
		/// This function converts the filter to the Sql equivalent for use in our reporting summarizer
		/// </summary>
		string ToSql(NameValueCollection tableAliases);

		/// <summary>
		/// This function is used to pass the Xml document that will be returned to our reporting provider
		/// </summary>
		void ToXml(XmlWriter xw);

		/// <summary>
		/// This function is used to pass a human readable condition
		/// This should be formatted exactly the way you would like to see it
		/// </summary>
		/// <remarks>You may use $TableAlias$.$[ColumnName]$ to specify a column within a table.  The Brareza Package provider will add the correct alias when calling ToSQL() </remarks>
		string ToString();

		/// <summary>
		/// Returns the table names that are going to be used in the from part of an sql statement
		/// These table names should be Brareza Package Provider tables only, not really used
		/// for other data sources
		/// </summary>
		StringCollection Tables { get;}
	}
}

using System;
using System.Xml;

using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Provides raw sql query capabilities
	/// </summary>
	[Serializable()]
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public class RawSqlQuery : SqlQueryBase
	{
		/// <summary>
		/// Written as the type attribute of the query element, so it identifies this query kind in
		/// stored XML.
		/// </summary>
		public const string XmlTypeString = "rawSqlQuery";

		protected string queryString;
		#region Constructors
		/// <summary>
		/// Creates a query from a string that contains a raw Sql Query
		/// </summary>
		/// <param name="query"> Raw sql query</param>
		public RawSqlQuery(string query)
		{
			queryString = query;
		}

		/// <summary>
		/// Creates a <see cref="RawSqlQuery"/> from a <see cref="System.Xml.XmlNode"/>.
		/// The <see cref="System.Xml.XmlNode"/> should be an result of a call to
		/// <see cref="ToXml"/> on some other <see cref="RawSqlQuery"/>.
		/// </summary>
		/// <param name="node"> node </param>
		public RawSqlQuery(XmlNode node)
		{
			// Expects the node produced by ToXml; throws when no child query element is present.
			FromXml(node);
		}
		#endregion Constructors

		#region public Properties
		/// <summary>
		/// The raw text is used whole as the select string, so no separate where clause is added.
		/// </summary>
		protected override bool HasWhere { get {return false;} }
		protected override string SelectString { get {return queryString; } }
		protected override string WhereString { get {return "";} }
		public override string Query
		{
			get { return queryString;}
		}
		#endregion public Properties

		#region Private Methods
		protected string GetXmlTypeString()
		{
			return XmlTypeString;
		}
		#endregion Private Methods

		#region public methods
		public override void ToXml(XmlWriter xw)
		{
			xw.WriteStartElement("query");
			xw.WriteAttributeString("type", GetXmlTypeString());
			ToXmlContent(xw);
			xw.WriteEndElement();
		}


		/// <summary>
		/// The first child named "query" supplies the SQL; its inner text also includes CDATA
		/// content.
		/// </summary>
		public override void FromXml(XmlNode node)
		{
			base.FromXml(node); 
			// Get the xml for the various fields
			XmlNode work;
			work = node.SelectSingleNode("query");
			if (work != null)
			{
				queryString = work.InnerText;
			}
			else
			{
				throw new BrireRenException("RawSqlQuery with invalid xml, missing query node."); 
			}
		}

		public override void ToXmlContent(XmlWriter xw)
		{
			// Base content is written first, then the query element that FromXml reads back.
			base.ToXmlContent(xw);
			xw.WriteStartElement("query");
			// Text containing the sequence "]]>" is split by WriteCData into several CDATA
			// sections, and InnerText rejoins them.
			xw.WriteCData(queryString); //put the query into CDATA to avoid unnecessary escapes
			xw.WriteEndElement();
		}


		#endregion public methods
	}
}

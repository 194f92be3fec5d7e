/*
 * Builds a SQL filter fragment by filling the %table%, %field%, %operator% and %value%
 * placeholders of a template. Value produces the fragment, and SubstituteValue hands the input to
 * the base substitution around a marker that is then turned back into the parameter's name. The
 * overload with a prefix operator temporarily rewrites a leading "and" or "or" in the template.
 * ToXmlContent and FromXml persist each field as an optional CDATA element, except the template,
 * which is required.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Data;
using System.Data.Common;
using System.Runtime.InteropServices;
using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.Query
{
	[Serializable()]
	[Guid("57721462-AD00-458f-BDFE-2F0B6C63EF2D")]
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public class FilterParameter : Parameter
	{
		private string m_template;
		private string m_table;
		private string m_field;
		private string m_operator;
		/// <summary>
		/// New instances default to NVarChar. FromXml instead falls back to Variant when the
		/// element is absent, and ToXmlContent omits the element only for Variant.
		/// </summary>
		private SqlDbType m_filterValueType = SqlDbType.NVarChar;

		public SqlDbType FilterValueType
		{
			get { return m_filterValueType; }
			set { m_filterValueType = value; }
		}
		public string Field
		{
			get { return m_field; }
			set { m_field = value; }
		}

		public FilterParameter():base() 
		{ 
			m_isSubstituted = true;
			m_valueType = SqlDbType.Variant;
		}

		/// <summary>
		/// Typical usage would be to pass this value of the filter column.
		/// </summary>
		/// <param name="table"></param>
		/// <param name="field"></param>
		/// <param name="operatorString"></param>
		/// <param name="valueString"></param>
		public FilterParameter ( 
			string name,
			string template,
			string table,
			string field,			
			string operatorString,
			string valueString ) : base (name)
		{
			// A template is required because Value and ToXmlContent both use it.
			if (template == null) throw new BrireRenException("Template can not be null in a FilterParameter.");

			m_template = template;
			m_table = table;
			m_field = field;
			m_operator = operatorString;
			m_value = valueString;
			m_isSubstituted = true;
			m_valueType = SqlDbType.Variant;
		}

		public override string DisplayString
		{
			get
			{
				return Value;
			}
		}

		public string FilterValue
		{
			get { return m_value; }
			set { m_value = value; }
		}

		public override string Value
		{
			get
			{
				// Identifiers are bracket-quoted with "]" doubled, so a table named a]b becomes
				// [a]]b]. Missing parts become empty strings.
				string tableName = m_table == null ? string.Empty : QuoteIdentifier(m_table);
				string fieldName = m_field == null ? string.Empty : QuoteIdentifier(m_field);
				string operatorString = m_operator == null ? string.Empty : m_operator;
				string valueString = m_value == null ? string.Empty : m_value;

				if ( operatorString.ToLower().Trim() == "like" ||
					operatorString.ToLower().Trim() == "not like")
				{
					// A LIKE value without "%" is wrapped, so abc becomes %abc%. A value that
					// already contains "%" is used as given. LIKE values are always quoted as
					// NVarChar, whatever m_filterValueType is.
					if ( valueString.IndexOf('%') == -1)
					{
						valueString = '%'+valueString+'%'; 
					}

					valueString = FixQuotesForSub(valueString, SqlDbType.NVarChar);

				}
				else if ( operatorString.ToLower().Trim() == "in" ||
					operatorString.ToLower().Trim() == "not in")
				{
					// For IN and NOT IN, the whole value string is quoted as one item of
					// m_filterValueType and then wrapped in parentheses.
					valueString = "(" + FixQuotesForSub(valueString, m_filterValueType) + ")";
				}
				else
				{
					valueString = FixQuotesForSub(valueString, m_filterValueType);
				}

				string returnString = m_template;
				// The bracketed placeholders are replaced first. Otherwise "[%table%]" would
				// become "[[t]]", because tableName already carries brackets.
				returnString = returnString.Replace("[%table%]", tableName);
				returnString = returnString.Replace("%table%", tableName);
				returnString = returnString.Replace("[%field%]", fieldName);
				returnString = returnString.Replace("%field%", fieldName);
				returnString = returnString.Replace("%operator%", operatorString);

				// Operators containing "null", such as "is null" or "is not null", leave %value%
				// empty.
				if ( operatorString.ToLower().IndexOf("null") != -1 )
					valueString = string.Empty;

				returnString = returnString.Replace("%value%", valueString);
				return returnString;
			}
		}

		private static string QuoteIdentifier( string name )
		{
			return "[" + (name == null ? string.Empty : name.Replace("]", "]]")) + "]";
		}

		public override string SubstituteValue( string input ) 
		{
			if( !Enabled ) return input;

			// Every occurrence of SubstituteName gets the marker appended before the base
			// substitution. Any marker still present in the base result is turned back into
			// SubstituteName. When the parameter is disabled, the input is returned unchanged.
			string delim = "<<%FILTERPARAMETERMARKER%>>";
			input = input.Replace( SubstituteName, SubstituteName + delim );

			string retVal = base.SubstituteValue( input );

			return retVal.Replace( delim, SubstituteName );
		}

		//This function will check for 'and' or 'or' at the beginning of the template.
		//If it exists then the user supplied 'prefixOperator' will replace it.
		// it should be 'and', 'or' or 'where'
		public string SubstituteValue( string input, string prefixOperator ) 
		{
			string templateSave = m_template;

			// TrimStart(null) removes leading whitespace, and the checks are case-sensitive. For
			// example, the template "and [%field%] = %value%" with prefix "where" becomes "where
			// [%field%] = %value%", and the leading space after "and" is kept.
			m_template = m_template.TrimStart(null);
			if( m_template.StartsWith("and") ) 
			{
				m_template = prefixOperator + m_template.Remove(0,3);
			}
			else if( m_template.StartsWith("or") ) 
			{
				m_template = prefixOperator + m_template.Remove(0,2);
			}

			string retVal = SubstituteValue(input);


			// The original template is restored, so the prefix change affects only this one call.
			m_template = templateSave;
			return retVal;
		}

		/// <summary>
		/// Unlike SubstituteValue, this removes every occurrence of the parameter's name and
		/// inserts nothing.
		/// </summary>
		public string Strip( string input ) 
		{
			return input.Replace( SubstituteName, string.Empty );
		}


		public string Operator
		{
			get { return m_operator; }
			set { m_operator = value; }
		}

		public override string ParameterType { get { return "filter"; } }

		public string Table
		{
			get { return m_table; }
			set { m_table = value; }
		}

		public string Template
		{
			get { return m_template; }
			set { m_template = value; }
		}

		/// <summary>
		/// A filter contributes nothing to the query string.
		/// </summary>
		public override string ToQueryString(bool IsGlobal)
		{
			return string.Empty;
		}
		// Xml Serializer

		public override void ToXml(System.Xml.XmlWriter xw) 
		{
			xw.WriteStartElement("parameter");
			xw.WriteAttributeString("type","filter");
			ToXmlContent( xw );
			xw.WriteEndElement();
		}

		override protected void ToXmlContent(System.Xml.XmlWriter xw) 
		{
			base.ToXmlContent( xw );
			if (m_template == null) throw new BrireRenException("Template can not be null in  a FilterParameter");

			xw.WriteStartElement("template");
			xw.WriteCData(m_template);
			xw.WriteEndElement();

			if (m_table != null)
			{
				xw.WriteStartElement("table");
				xw.WriteCData(m_table);
				xw.WriteEndElement();
			}

			if (m_field != null)
			{
				xw.WriteStartElement("field");
				xw.WriteCData(m_field);
				xw.WriteEndElement();
			}

			if (m_operator != null)
			{
				xw.WriteStartElement("operator");
				xw.WriteCData(m_operator);
				xw.WriteEndElement();
			}

			if (m_value != null)
			{
				xw.WriteStartElement("value");
				xw.WriteCData(m_value);
				xw.WriteEndElement();
			}

			// Formatting with "g" writes the enum name, for example "Int", which Enum.Parse in
			// FromXml reads back.
			if (m_filterValueType != SqlDbType.Variant)
			{
				xw.WriteStartElement("filterValueType");
				xw.WriteCData(m_filterValueType.ToString("g"));
				xw.WriteEndElement();
			}
		
		}

		public override void FromXml(System.Xml.XmlNode xml) 
		{
			base.FromXml( xml );

			// Only the template is required. Absent table, field, operator or value elements
			// become null.
			XmlNode nd = xml.SelectSingleNode("template");
			if ( nd != null ) m_template = nd.InnerText;
			else throw new BrireRenException("FilterParameter missing template node in Xml.");

			XmlNode tableNode = xml.SelectSingleNode("table");
			m_table = tableNode != null ? tableNode.InnerText : null ;

			XmlNode fieldNode = xml.SelectSingleNode("field");
			m_field = fieldNode != null ? fieldNode.InnerText : null;

			XmlNode operatorNode = xml.SelectSingleNode("operator");
			m_operator = operatorNode != null ? operatorNode.InnerText : null;

			XmlNode valueNode = xml.SelectSingleNode("value");
			m_value = valueNode != null ? valueNode.InnerText : null;

			XmlNode filterValueTypeNode = xml.SelectSingleNode("filterValueType");
			// When the element is absent the type becomes Variant rather than the constructor
			// default NVarChar, which matches ToXmlContent omitting it only for Variant.
			m_filterValueType = (filterValueTypeNode != null) ? (SqlDbType)Enum.Parse(typeof(SqlDbType), filterValueTypeNode.InnerText) : SqlDbType.Variant;
		}

	}
}

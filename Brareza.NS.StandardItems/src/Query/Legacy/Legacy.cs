using System;
using System.Xml;
using System.Xml.Serialization;

using Brareza.NS.Logging;
using System.Data;

using Brareza.NS.StandardItems.Query;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.Utilities;
using Brareza.NS.Exceptions;

namespace Brareza.NS.StandardItems.Query.Legacy
{
	[ Obsolete("Legacy reporting.") ]
	public class Param
	{
		#region simple data members
		[ XmlAttribute( "name" ) ]
		public string name;

		[ XmlAttribute( "description" ) ]
		public string description;

		[ XmlAttribute( "src" ) ]
		public string src;

		[ XmlAttribute( "template" ) ]
		public string template;

		[ XmlAttribute( "key" ) ]
		public string key;

		[ XmlAttribute( "table" ) ]
		public string table;

		[ XmlAttribute( "field" ) ]
		public string field;

		[ XmlAttribute( "operator" ) ]
		public string op;

		[ XmlAttribute( "value" ) ]
		public string val;

		[ XmlAttribute( "query" ) ]
		public string query;

		[ XmlAttribute( "fieldType" ) ]
		public string fieldType;

		[ XmlAttribute ( "promptLabel" ) ]
		public string prompt;

		[ XmlAttribute( "label" ) ]
		public string label;

		[ XmlAttribute( "default" ) ]
		public string defaultValue;

		[ XmlAttribute( "validation" ) ]
		public string validation;

		[ XmlAttribute( "type" ) ]
		public string type;

		[ XmlAttribute( "valueName" ) ]
		public string valueName;

		[ XmlAttribute( "select" ) ]
		public string select;

		[ XmlAttribute( "guid" ) ]
		public string guid;

		[ XmlAttribute( "controlType" ) ]
		public string controltype2;

		[ XmlAttribute( "controltype" ) ]
		public string controlType;

		[ XmlAttribute( "dropdowntype" ) ]
		public string dropdownType;

		[ XmlAttribute( "controldata" ) ]
		public string controlData;

		[ XmlAttribute( "index" ) ]
		public string index;

		[ XmlAttribute( "enabled" ) ]
		public string s_isEnabled = "true";

		[ XmlAttribute( "prompt" ) ]
		public string s_isPrompt = "true";

		[ XmlElement( "TableQuery" ) ]
		public TableQuery m_tableQuery;

		[ XmlElement( "Table" ) ]
		public ParameterTable[] paramTables;

		[XmlRoot( "TableQuery" )]
		[Obsolete("Legacy reporting.")]
		public class TableQuery
		{
			[ XmlAttribute( "method" ) ]
			public string method;
		}

		[Obsolete("Legacy reporting.")]
		public class ParameterTable
		{
			[XmlAttribute]
			public string name;

			[XmlAttribute]
			public string label;

			[XmlAttribute]
			public string src;
		}

		public bool isEnabled
		{
			get
			{
				if ( s_isEnabled == null )
					return false;

				string trimmed = s_isEnabled.Trim().ToLower();
				return ( trimmed == "true" || trimmed == "yes" || trimmed == "1" );
			}
			set { s_isEnabled = value.ToString(); }
		}

		public bool isPrompt
		{
			get
			{
				if ( s_isPrompt == null )
					return false;

				string trimmed = s_isPrompt.Trim().ToLower();
				return ( trimmed == "true" || trimmed == "yes" || trimmed == "1" );
			}
			set { s_isPrompt = value.ToString(); }
		}
		#endregion simple data members

		#region conversion methods
		/// <summary>
		/// Convert the source of this parameter from hard coded referencing of items to topXnode.
		/// Invalid.
		/// </summary>
		/// <returns></returns>
		private Parameter ToXmlItemParameter()
		{
			if ( select != null
				&& select.ToLower() == "/report/guid"
				&& guid != null )
			{
				if ( guid.ToLower() == "report" )
				{
					return new SpecialParameter( name, SpecialParameter.Type.MyGuid );
				}
				else
				{
					Guid itemId;

					try
					{
						itemId = new Guid( guid );
					}
					catch ( System.FormatException )
					{
						throw new BrireRenException( "Unexpected XmlItemParameter guid value. Value = " + guid );
					}

					return new ConstParameter( name, itemId.ToString() );
				}
			}
			else
			{
				throw new ParameterParsingException( 
					string.Format( "Unknown XmlItem for rowlink parameter: Name={0} select={1}", 
					name, select ) );
			}
		}

		/// <summary>
		/// Generate a Query parameter.
		/// </summary>
		/// <returns></returns>
		private QueryParameter ToQueryParameter()
		{
			QueryParameter newParam = null;
			if ( query == null )
				throw new ParameterParsingException( "Invalid query string in Query Parameter." );

			if ( prompt == null || prompt.Trim().Length == 0 )
				prompt = label;

			if ( prompt == null || prompt.Trim().Length == 0 )
				isPrompt = false;

			if ( DataTableParameter.IsDataTableParameter( query ) )
			{
				newParam = DataTableParameter.CreateFrom5xQueryString( name, query );
				newParam.Prompt = this.isPrompt;
				newParam.PromptValue = this.prompt;
				return newParam;
			}
			else
			{
				string modified = SqlQueryType.ReplaceHDParam( query );
				newParam = new QueryParameter( name, modified );
				newParam.Prompt = this.isPrompt;
				newParam.PromptValue = this.prompt;
				return newParam;
			}
		}

		/// <summary>
		/// Generate a Registry parameter.
		/// </summary>
		/// <returns></returns>
		private RegParameter ToRegParameter()
		{
			if ( string.IsNullOrEmpty( key ) )
			{
				throw new BrireRenException( "Registry parameter with missing or empty key. Name=" + name );
			}

			if ( prompt == null || prompt.Trim().Length == 0 )
				prompt = label;

			if ( prompt == null || prompt.Trim().Length == 0 )
				isPrompt = false;

			if ( string.IsNullOrEmpty( valueName ) )
				valueName = type;

			if ( string.IsNullOrEmpty( valueName ) )
			{
				throw new BrireRenException( "Registry parameter with missing or empty valueName. Name=" + name );
			}

			RegParameter newParam = new RegParameter( this.name, this.key, this.valueName, this.defaultValue );

			Console.WriteLine( "RegValue {0}", newParam.Value );

			return newParam;
		}

		private Parameter ToTokenParameter()
		{
			// Defines to shorten code.
			bool isPromptDropdownList = false;
			bool isSQL = false;
			bool isControl = false;
			// Value by default through the constructor I belive we also need to note wheather or not they prompt.
			if ( this.val == null )
				this.val = defaultValue;

			// Make sure that if they are prompting or contolling the the prompting string was set.
			if ( prompt == null )
				this.prompt = this.label;

			if ( isPrompt && prompt == null )
				throw new ParameterParsingException( "Missing promptlable node." );
			if ( !isPrompt && val == null )
				throw new ParameterParsingException( "Constant(prompt=false) token type must have a default value." );

			controlType = controlType == null ? controltype2 : controlType;
			// Control section
			if ( controlType != null )
			{
				isControl = true;
				isPromptDropdownList = ( controlType == "dropdown" );
				if ( dropdownType != null )
					isSQL = ( dropdownType == "sql" );

				if ( controlData == null )
					throw new ParameterParsingException( "Missing controldata for controlType node node." );
			}

			Parameter tokenParam = null;
			if ( isPrompt )
			{
				if ( isControl )
				{
					// create the straight parameter then restore the control fields and wrap with whatever dropControl type was specified.
					if ( isSQL )
					{
						string query = SqlQueryType.ReplaceHDParam( controlData );
						tokenParam = new DropdownParameter( name, prompt, DropdownType.SqlQuery, "", query );
					}
					else
						tokenParam = new DropdownParameter( name, prompt, DropdownType.FixedList, controlData, "" );

					// no need to store the id back on the underlying DataParam object because it was not the object that get serialized
					((DropdownParameter)tokenParam).Prompt = true;
				}
				else
				{
					// create the straight parameter then restore the control fields and wrap with whatever dropControl type was specified.
					TextParameter tempP = new TextParameter( name, prompt, val );
					tokenParam = tempP;
					switch ( validation != null ? validation.ToLower() : "" )
					{
						case "":
						case "undefined":
						case "none":
							tempP.ValueType = System.Data.SqlDbType.Variant;
							break;

						case "number":
							tempP.ValueType = System.Data.SqlDbType.Decimal;
							break;

						case "string":
							tempP.ValueType = System.Data.SqlDbType.NVarChar;
							break;

						default:
							throw new ParameterParsingException( "Unrecognised token parameter type validation. '" + validation + "'." );
					}
				}
			}
			else
			{
				tokenParam = new ConstParameter( name, val );
			}
			tokenParam.Enabled = this.isEnabled;
			tokenParam.Description = this.description;
			tokenParam.IsSubstituted = true;
			return tokenParam;
		}

		private Parameter ToFilterParameter()
		{
			FilterParameter filterParameter = new FilterParameter( name, this.template, this.table, this.field, this.op, this.val );
			return filterParameter;
		}

		/// <summary>
		/// This is just a giant switch function that determines what be the source of the data  soul parameter is selecting
		/// its value.
		/// 
		/// It has a number of micro functions that create separate Parameter objects.
		/// </summary>
		/// There are only a few supported source types so far:
		/// > sql
		/// > token
		/// > registry
		/// > PkgBuild
		/// > XmlItem
		/// > Const
		/// <returns></returns>
		public Parameter ToParameter()
		{
			if ( name == null )
				name = string.Empty;

			if ( val != null )
				val = val.Replace( "\\'", "'" );

			if ( src == null )
				src = string.Empty;

			Parameter parameter;
			switch ( src.ToLower() )
			{
				case "sql":
					parameter = ToQueryParameter();
					parameter.IsSubstituted = true;
					break;

				case "token":
					parameter = ToTokenParameter();
					break;

				case "registry":
					parameter = ToRegParameter();
					parameter.IsSubstituted = true;
					break;

				case "packagebuild":
					parameter = new PkgBuildParameter( this.name, this.key );
					break;

				case "user":
					parameter = ToFilterParameter();
					break;

				case "xmlitem":
					parameter = ToXmlItemParameter();
					break;

				case "const":
					parameter = new ConstParameter( this.name, this.val );
					break;

				case "":
					parameter = null; // src is an optional param
					return parameter; // src is an optional param

				default:
					throw new ParameterParsingException( "Unrecognised parameter src type. Src=" + src + "  Name=" + name );
			}

			if ( parameter != null )
			{
				if ( type != null )
				{
					switch ( type.ToLower() )
					{
						case "":
						case "none":
							parameter.ValueType = System.Data.SqlDbType.Variant;
							break;

						case "string":
						case "text":
							parameter.ValueType = System.Data.SqlDbType.NVarChar;
							break;

						case "number":
							parameter.ValueType = System.Data.SqlDbType.Decimal;
							break;

						case "linkedserver":
							parameter.ValueType = System.Data.SqlDbType.Variant;
							break;

						default:
							EventLog.ReportError( "Unknown displayType for parameter: " + type, "LegacyParameter/ToParameter" );
							break;
					}
				}
				if ( parameter is FilterParameter && fieldType != null )
				{
					FilterParameter theFilter = (FilterParameter)parameter;
					switch ( fieldType.ToLower() )
					{
						case "varchar":
							theFilter.FilterValueType = System.Data.SqlDbType.NVarChar;
							break;
						case "datetime":
							theFilter.FilterValueType = System.Data.SqlDbType.DateTime;
							break;
						default:
							theFilter.FilterValueType = System.Data.SqlDbType.Variant;
							break;
					}
				}
				parameter.Enabled = this.isEnabled;
			}
			return parameter;
		}
		#endregion conversion methods
	}

	/// <summary>
	/// Rowlink parameters are used to pass on parameter information to urls that caled from 
	/// within a reports. There should not be a restriction on the number of parameters that can
	/// get passed.
	/// 
	/// This class and its base really just wrapper around the Parameter class and all its 
	/// information.
	/// </summary>
	[Obsolete("Legacy reporting.")]
	public class RowLinkParam : Param
	{
		public RowLinkParam() : base()
		{
		}
	}
		
	/// <summary>
	/// This is a single object that a drilldown object can store.
	/// </summary>
	[Obsolete("Legacy reporting.")]
	public class RowLinkUrl
	{
		#region data members
		[ XmlText( typeof( string ) )]
		public string cdata;
		#endregion

		/// <summary>
		/// Return the cdata object, something that will be autoconvert to a string.
		/// </summary>
		[XmlIgnore]
		public string Text
		{
			get
			{
				return cdata != null ? cdata : null;
			}
		}
	}

	/// <summary>
	/// A serialization object for a drilldown. This is specifically based around how they are
	/// stored in Rxs.
	/// 
	/// This class also has to add the drilldown and all its parameters to the report (the final
	/// class is Drilldown), so perform a number of odd little tasks to extract all the
	/// information from the Rx.
	/// </summary>
	[ Obsolete("Legacy reporting.") ]
	public class LegacyRowLink
	{
		#region data members
		// This drilldown is on which query?
		[ XmlAttribute ]
		public int level;

		// Generate the output in whatever process the user wil see.
		[XmlAttribute]
		public string target;

		// What kind of element is it?  Known or legacy html drilldowns.
		[XmlAttribute]
		public string idref;

		// What is the image on the front end of this particular drilldown -- links, are special.
		[XmlAttribute]
		public string image;

		// Title of this drilldown, which tells the user what to expect from the destination.
		[XmlAttribute]
		public string title;

		// URL to call, it might or might not be among the 3 types of headers Javascript can open a
		// window for starting with, ://, https://, and http://.  The textnode data will be within
		// RowLink.cdata.
		public RowLinkUrl url;

		[XmlElement("Param", typeof(RowLinkParam))]
		public RowLinkParam[] Param;
		#endregion

		/// <summary>
		/// Perform the conversion steps of taking the data that was traditionally contained
		/// within Rowlinks, and place it in Drilldown items and add those items to reports.
		/// </summary>
		/// <param name="report"></param>
		public void AddToReport( Report report )
		{
			// Is this the correct query level?
			if ( level < 0 || level >= report.Queries.Count || report.Queries[ level ] == null )
			{
				EventLog.ReportWarning( "'" + report.Name + "' " + report.Guid.ToString( "D" ) +
					" Invalid query level for drilldown. level:" + level, "LegacyRowLink/AddToReport" );
			}
			else
			{
				HtmlDrilldown drilldown ;
				string drillID = string.Empty;
				string reqParameters = string.Empty;

				// Split out the drilldown url into both the url and its parameters, if it
				// includes any -- this is not a valid string:
				// "/spud/OneClick/custom.asp?browse.asp?itemtype=folder&id=hello_world"
				// We only parse the first string, *after* the first question mark.
				if ( url != null && !string.IsNullOrEmpty( url.Text ) )
				{
					string[] urlSplit = url.Text.Split( new char[] { '?' }, 2 );
					if ( urlSplit.Length == 0 )
					{
						drillID = url.Text;
						reqParameters = string.Empty;
					}
					else if ( urlSplit.Length == 1 )
					{
						drillID = urlSplit[ 0 ];
						reqParameters = string.Empty;
					}
					else
					{
						drillID = urlSplit[ 0 ];
						reqParameters = urlSplit[ 1 ];
					}
				}
				else if ( idref != null ) drillID = idref;

				if ( KnownDrilldown.IsKnownDrilldown( drillID ) )
				{
					drilldown = new KnownDrilldown( title, drillID, reqParameters );
				}
				else
				{
					drilldown = new HtmlDrilldown( title, drillID, reqParameters );
				}
				drilldown.IsNewWindow = ( target != "_self" );
				if ( Param != null )
				{
					foreach ( Brareza.NS.StandardItems.Query.Legacy.RowLinkParam rowParameter in this.Param )
					{
						drilldown.Parameters.Add( rowParameter.ToParameter() );
					}
				}

				// Add it to report.
				if ( report.Queries[ level ] != null )
				{
					report.Queries[ level ].Drilldowns.Add( drilldown );
				}
				else
				{
					throw new BrireRenException( "Tried to add a drilldown to a query level that did not exit." );
				}
			}
		}
	}

}

using System;
using System.Xml;

using Brareza.NS.Logging;
using Brareza.NS.ContextManagement;
using Brareza.NS.Utilities;
using Brareza.NS.Exceptions;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Resources;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// A query param to return data from an Event or Inventory table
	/// Extends the QueryParameter class.
	/// </summary>
	[Serializable, System.Runtime.InteropServices.Guid("6782FFD7-C906-4fc5-91F7-070BB2572D45"), Obsolete("6.0 reporting will be removed at some future date.")]
	public class DataTableParameter : QueryParameter
	{

		#region Inner Enums
		/// <summary>
		/// This enum defines the dfferent types of tables that this param can represent
		/// </summary>
		public enum TableType
		{
			Event,
			Inventory,
			DataBase,
			LegacyFallback,
		}
		#endregion

		#region Member Variables
		private string myDataTableName;
		private TableType myDataTableType;
		// query strings are from queries/brireren_base/prompted.rdl.  Queries contain string formatting.
		// Will be passed in to string.Format to replace {0} with the DataTableName. 
		// I would rather not depend on this inlined string remaining constant, but these are static from the BrirerenLib
		// anyway.
		private const string eventQuery		= "select 'BrireRen' + DataTableName as DataTableName from vEventClass where Name = '{0}'";
		private const string inventoryQuery	= "select 'BrireRen' + DataTableName as DataTableName from vInventoryClass where Name = '{0}'";
		private const string dbQuery		= "select name as DataTableName from sysobjects where name = '{0}'";
		private const string regexString	= "(.*)((?i)select)(.*)(DataTableName)(.*)((?i)from)(.*)(vEventClass|vInventoryClass)(.*)((?i)Name)([ \t\n\r]*)(=)(')(.*)(')";
		private static string[] queryStrings;
		#endregion

		#region Static Constructor
		static DataTableParameter()
		{
			queryStrings = null;
			queryStrings = new string[ 3 ];
			queryStrings[ ( int ) TableType.Event ]		= eventQuery;
			queryStrings[ ( int ) TableType.Inventory ] = inventoryQuery;
			queryStrings[ ( int ) TableType.DataBase ]	= dbQuery;
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Required public empty constructor
		/// </summary>
		public DataTableParameter()
		{}

		/// <summary>
		/// Gets the DataTableName.
		/// </summary>
		public string DataTableName
		{
			get { return myDataTableName; }
		}

		/// <summary>
		/// Gets the type of Data Table Parameter that this parameter represents
		/// </summary>
		public TableType DataTableType
		{
			get { return myDataTableType; }
		}

		/// <summary>
		/// Protected constructor needed to parse a legacy 5.x Rdl parameter.
		/// </summary>
		/// <param name="name">The parameter Name</param>
		/// <param name="queryString">The queryString in the 5.x rdl, as it appeared in a QueryParam node.</param>
		protected DataTableParameter( string name, string queryString ) : base( name, queryString )
		{
			m_isSubstituted = true;
			this.Prompt = false;
			this.PromptValue = "";
			myDataTableType = TableType.LegacyFallback;
			this.UpdateQuery();
		}

		/// <summary>
		/// Creates a new DataTableParameter
		/// </summary>
		/// <param name="name">The name of the parameter</param>
		/// <param name="dataTableName">The name of the dataTable to retrieve the value from</param>
		/// <param name="dataTableType">Whether the dataTable is an Event, Inventory, or at direct Database source</param>
		public DataTableParameter( string name, string dataTableName, TableType dataTableType ) : base( name, "" )
		{
			myDataTableName		= dataTableName;
			myDataTableType		= dataTableType;
			this.m_isSubstituted = true;
			this.Prompt = false;
			this.PromptValue = "";
		}

		#endregion

		#region static methods
		/// <summary>
		/// Attempts to parse a legacy 5.x query string.  First determines if it has the format of a DataTableParameter,
		/// then parses if it is.  If it can be parsed we create a 6.0 DataTableParameter.  If we cannot detect a known
		/// table type, we create a 6.0 DataTableParameter with a fallback query of type QueryType.  Also if we are
		/// prompting, then the promt value we pass to the param will be in the promptString and not the parameter name.
		/// </summary>
		/// <param name="name">The name of the parameter</param>
		/// <param name="queryString">The query string to parse</param>
		/// <returns></returns>
		public static DataTableParameter CreateFrom5xQueryString( string name, string queryString )
		{
			DataTableParameter returnParam = new DataTableParameter( name, queryString );

			// Get the name and type of the Data table, or set it to legacy.
			GetDataTableNameAndType( queryString, out returnParam.myDataTableName, out returnParam.myDataTableType );
			returnParam.UpdateQuery();
			return returnParam;
		}
		/// <summary>
		/// Determines if the the query that was passed onto this parameter was able to be converted into
		/// a native DataTableParameter.  If not, then the query must be converted into a generic SQL query.
		/// </summary>
		/// <param name="parameterQuery"></param>
		/// <returns></returns>
		public static bool IsDataTableParameter( string parameterQuery )
		{
			try
			{
				string dtName;
				TableType type;

				GetDataTableNameAndType( parameterQuery, out dtName, out type );
				return ( type != TableType.LegacyFallback );
			}
			catch ( Exception )
			{
				return false;
			}
		}
		#endregion

		#region Abstract methods of base
		/// <summary>
		/// DataTableParameter identification string
		/// </summary>
		public override string ParameterType
		{
			get
			{
				return "dataTable";
			}
		}

		/// <summary>
		/// DataTableParameter type description
		/// </summary>
		public override string ParameterTypeDescription
		{
			get
			{
				return "Data Table";
			}
		}

		/// <summary>
		/// Updates the query that we will run with the new table name.
		/// </summary>
		private void UpdateQuery()
		{
			if (myDataTableType != TableType.LegacyFallback)
			{
				string safeTableName = myDataTableName == null ? null : myDataTableName.Replace( "'", "''" );
				Query = string.Format( queryStrings[ ( int ) myDataTableType ], safeTableName );
			}
		}
	
		/// <summary>
		/// Overloads base run.  Adds the options of a data table exception if the query fails.
		/// </summary>
		public override void Run()
		{
			base.Run();
			// If the returned value is null we know need to determine the cause.
			if ( !this.IsFilled || string.IsNullOrEmpty( this.m_value ) )
			{
				throw new BrireRenMissingDataTableException( DataTableName, DataTableType.ToString() );
			}
		}

		/// <summary>
		/// Uses regular expressions to parse the source SQL to find the name of the table we should be creating our
		/// query from, and what type of table it is (Database, Inventory, Event).  If Regex fails because we cannot
		/// parse the string properly, the type will be set to legacy and we will have to just evaluate the query string
		/// itself as the query when we run.
		/// 
		/// The expression tolerates a varying amount of white space, and strings with the inline '%' wildcard
		/// character.
		/// </summary>
		/// <param name="query">The query to parse</param>
		/// <param name="name">The table name, will be null if execption occurs</param>
		/// <param name="type">The table type, will be legacy exception occurs</param>
		protected static void GetDataTableNameAndType( string query, out string name, out TableType type )
		{
			Regex typedRegEx = new Regex( regexString );
			Match typedQuery = typedRegEx.Match( query );
			name = typedQuery.Groups[ 14 ].Value;
			string typeName = typedQuery.Groups[ 8 ].Value;
			// Translate to local names.
			ResourceManager rm = BrarezaResourceManager.GetResourceManager();
			typeName = rm.GetString( typeName );
			try
			{
				type = ( TableType )( System.Enum.Parse( typeof( TableType ), typeName, true ) );
			}
			catch ( Exception )
			{
				type = TableType.LegacyFallback;
			}
		}

		/// <summary>
		/// Provides the XML representation of this parameter, which contains:
		/// -name
		/// -dataTableName
		/// -dataTableType
		/// </summary>
		/// <param name="xw">An XmlWriter attached to an XmlTextWriter with the indentation level desired.</param>
		public override void ToXml(System.Xml.XmlWriter xw)
		{
			xw.WriteStartElement( "parameter" );
			xw.WriteAttributeString( "type", "dataTable" );
			this.ToXmlContent( xw );
			xw.WriteEndElement(); // Done with parameter
		}

		/// <summary>
		/// Represent the field part of this item as Xml
		/// </summary>
		/// <param name="xw">An Xml Writer</param>
		/// <usage>This function should be called by the To Xml function of
		/// the derived classes</usage>
		protected override void ToXmlContent( XmlWriter xw )
		{
			xw.WriteAttributeString( "name", this.Name );
			xw.WriteAttributeString( "dataTableName", this.DataTableName );
			xw.WriteAttributeString( "dataTableType", this.DataTableType.ToString( "g" ) );
			if ( this.DataTableType == DataTableParameter.TableType.LegacyFallback )
			{
				xw.WriteElementString( "query", this.Query );
			}
		}
		
		/// <summary>
		/// FromXml is called by the ParameterFactory method which reads a report item's rdl.
		/// It initialises a DataTableParameter from the information in the parameter's rdl node.
		/// The assumption is that it has been serialized as an IXmlSerializable, not as a Query
		/// if the Rx did not preserve the serialization code.
		/// </summary>
		/// <param name="xml">The xmlNode that comes from the rdl</param>
		public override void FromXml( XmlNode xml )
		{
			// From the xml we can determine all that we need again...
			XmlAttribute nameAtt			= xml.Attributes[ "name" ];
			XmlAttribute tableNameAtt		= xml.Attributes[ "dataTableName" ];
			XmlAttribute tableTypeAtt		= xml.Attributes[ "dataTableType" ];
			if ( nameAtt != null &&
				 tableNameAtt != null &&
				 tableTypeAtt != null )
			{
				this.m_name				= nameAtt.Value;
				myDataTableName			= tableNameAtt.Value;
				if ( tableTypeAtt == null || string.IsNullOrEmpty( tableTypeAtt.Value ) )
				{
					myDataTableType = TableType.LegacyFallback;
				}
				else
				{
					myDataTableType = ( TableType )( System.Enum.Parse( typeof( TableType ), tableTypeAtt.Value, true ) );
				}
				if ( myDataTableType == TableType.LegacyFallback )
				{
					Query = xml.SelectSingleNode("query").InnerText;
				}
			}
			else
			{
 				throw new BrireRenException("Malformed XML, DataTableParameter must have dataTableName and dataTableType attribute.");
			}

			this.UpdateQuery();
		}
		#endregion
	}
}

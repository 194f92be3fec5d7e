using System;
using System.Xml;

using Brareza.NS.Logging;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using System.Data;
using System.Text.RegularExpressions;
using Brareza.NS.Utilities;
using System.Resources;

namespace Brareza.NS.StandardItems.Query
{
	///<summary>
	/// The QueryParameter class contains a query that is run in order to retrieve 
	/// a single value for the parameter.
	///</summary>
	[Serializable]
	[ System.Runtime.InteropServices.Guid("9C545499-096B-4f0c-B292-A792CF71C7E4") ]
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public class QueryParameter : PromptableParameter
	{
		// Type member variables
		/// <summary>
		/// The query to retrieve the value
		/// </summary>
		protected string m_query = "";
		/// <summary>
		/// Run the query only once
		/// </summary>
		protected bool m_haveRunQuery = false;
		/// <summary>
		/// If the query retuned a value, it is considered filled
		/// </summary>
		protected bool m_isFilled = false;
		/// <summary>
		/// Is the parameter used in a CollectionParameter?
		/// </summary>
		private bool m_CollectionParameter = false;

		/// <summary>
		/// QueryParameter constructor
		/// </summary>
		/// <param name="name">Name of the parameter</param>
		/// <param name="queryString">Query that return the value</param>
		public QueryParameter( string name, string queryString)
			: base(name)
		{
			m_query = queryString;
		}

		/// <summary>
		/// QueryParameter constructor for base class
		/// </summary>
		/// <param name="name"></param>
		public QueryParameter( string name )
			: base( name )
		{
		}

		/// <summary>
		/// QueryParameter default constructor
		/// </summary>
		public QueryParameter()
		{
		}
		#region Properties
		/// <summary>
		/// Has the parameter been run (since the value may have been set
		/// manually at some point)
		/// </summary>
		public bool HaveRunQuery
		{
			get
			{
				return m_haveRunQuery;
			}
		}

		/// <summary>
		/// Is the queryParameter in a CollectionParameter?
		/// </summary>
		public bool ContainedWithinCollection
		{
			get
			{
				return m_CollectionParameter;
			}
			set
			{
				m_CollectionParameter = value;
			}
		}

		public override string Value
		{
			get
			{
				// See if we've ran yet
				if ( ( m_query != null ) && ( m_query != String.Empty ) )
				{
					if ( !m_haveRunQuery )
					{
						Run();
					}
					return m_value;
				}
				else
					return String.Empty;
			}
		} //eof method

		/// <summary>
		/// The query that returns the value.
		/// </summary>
		public string Query
		{
			get
			{
				return m_query;
			}
			set
			{
				m_query = value;
			}
		}

		/// <summary>
		/// QueryParameter identification string
		/// </summary>
		public override string ParameterType
		{
			get
			{
				return "query";
			}
		}

		/// <summary>
		/// QueryParameter type description
		/// </summary>
		public override string ParameterTypeDescription
		{
			get
			{
				return "Query";
			}
		}

		/// <summary>
		/// Whether the query is able to be run because all of its depedencies are completed
		/// </summary>
		public override bool IsFilled
		{
			get
			{
				return m_isFilled;
			}
		}
		#endregion //properties

		#region Type methods
		/// <summary>
		/// True when the p parameter appears in the query.
		/// </summary>
		/// <param name="p">a parameter</param>
		/// <returns>true if the p parameter is found</returns>
		protected override bool IsDependentOn( Parameter p )
		{
			if ( m_query != null && m_query.IndexOf( p.SubstituteName ) != -1 )
			{
				return true;
			} // eof if

			return false;
		} // eof method

		/// <summary>
		/// Runs the query, and strips out the results.  
		/// </summary>
		/// <exception cref="DBException"></exception>
		/// <exception cref="SQLException"></exception>
		public virtual void Run()
		{
			object returnResult = null;
			m_haveRunQuery = true;

			// Make SQL Replacement
			string query = m_query;
			foreach ( Parameter p in dependentParameters )
			{
				query = p.SubstituteValue( query );
			} // eof foreach
			// Run the query
			if ( this.m_CollectionParameter )
			{
				//Collection parameters needs a database context with the security context of the user
				//that is executing the report, regardless of what context the report is stored in. 
				//So if the report is stored in a folder with scoping (a collection), then we must
				//not generate a database context based on the report's security context. Instead
				//we must always generate database context based on the logged in user. 
				using ( DatabaseContext context = DatabaseContext.GetContext() )
				{
					IDbCommand reportCommand = context.CreateCommand( query );
					returnResult = reportCommand.ExecuteScalar();
				}
			}
			else
			{
				//If the report is in a scoping collection, we don't want to scope the report by 
				//that collection (which would be the case if we do not explicitly specify the context)
				using ( DatabaseContext context = DatabaseContext.GetContext( ContextIdentity.DatabaseServer ) )
				{
					IDbCommand reportCommand = context.CreateCommand( query );
					returnResult = reportCommand.ExecuteScalar();
				}
			}

			if ( returnResult == null )
			{
				// If the query return null, we consider the parameter filled but empty.
				m_isFilled = true;
				m_value = "";
				// Try to determine if the query failed due to a missing BrireRen data table.
				// The regex procedure is prone to breakage between versions.
				try
				{
					Regex tableSearchString = new Regex( @"from\s*(\[)?(vEventClass|vInventoryClass)(\])?" );
					Match tableSearchMatch = tableSearchString.Match( m_query );
					if ( tableSearchMatch.Success )
					{
						string tableType = tableSearchMatch.Groups[ 2 ].Value;
						// Get the name of the table.
						Regex nameSearchString = new Regex( @"Name\s*=\s*'(.*)'" );
						Match nameSearchMatch = nameSearchString.Match( m_query );
						string tableName = nameSearchMatch.Groups[ 1 ].Value;
						throw new BrireRenMissingDataTableException( tableName, tableType );
					}
				}
				catch ( BrireRenMissingDataTableException )
				{
					throw;
				}
				catch
				{
				}
			}
			else
			{
				m_value = returnResult.ToString();
				// We set this true if the command didn't produce
				// any errors.
				m_isFilled = true;
			}
		} // eof method

		/// <summary>
		/// The DisplayString is the query needed to run to return a value
		/// </summary>
		public override string DisplayString
		{
			get
			{
				return m_query;
			}
		}

		/// <summary>
		/// Represent the parameter part of this item as Xml
		/// </summary>
		/// <param name="xw">An Xml Writer</param>
		public override void ToXml( XmlWriter xw )
		{
			// Type
			xw.WriteStartElement( "parameter" );

			// Attributes: Type
			xw.WriteAttributeString( "type", "query" );

			// Content
			ToXmlContent( xw );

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
			base.ToXmlContent( xw );

			xw.WriteStartElement( "query" );
			xw.WriteCData( m_query );
			xw.WriteEndElement();
		}

		/// <summary>
		/// Initializer from xml
		/// </summary>
		/// <param name="xml">An Xml Node</param>
		public override void FromXml( XmlNode xml )
		{
			XmlNode queryNode = null;

			base.FromXml( xml );

			m_value = null;

			queryNode = xml.SelectSingleNode( "query" );
			if ( queryNode != null )
			{
				m_query = queryNode.InnerText;
			}
			else
			{
				throw new BrireRenException( "Malformed Query Parameter Xml, missing query: " + xml.InnerXml );
			}
		}
		#endregion //methods
	} // eof class
}

/*
 * Builds a SQL SELECT statement and two XML descriptions of a report query from a QueryTemplate's
 * link definitions. The constructors store the template and run Init, which caches the field,
 * additional-field, resource-type, condition and sort links and then collects the MetaObjects
 * those links refer to, giving each an alias. The SQL is put together from the Fields, Tables,
 * Conditionals, Grouping and Sorting properties, each of which rebuilds its text on every read.
 * AdvancedXML runs the Process* steps in a fixed order on one document, and ProcessJoins relies on
 * Tables having just refilled the joined-table list. QueryBuilderXML wraps the SQL and the
 * serialized template together.
 */
using System;
using System.Xml;
using System.Collections;
using System.Resources;
using Brareza.NS.Utilities;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;

namespace Brareza.NS.StandardItems.Query
{
	[System.Obsolete("6.0 reporting will be removed at some future date.", false)]
	[System.Runtime.InteropServices.GuidAttribute("e933761c-dc74-4c7c-9a6a-819c562ae956")]
	public abstract class QueryBuilderBase
	{
		#region Class Private Members

			/// <summary>
			/// Template all links and dialog data are read from; set by the constructors before
			/// Init runs.
			/// </summary>
			private QueryTemplate m_datasource  = null;
			/// <summary>
			/// MetaObjects found in the field and condition links, in discovery order; that order
			/// sets their T0, T1... aliases and the order in which Tables tries to join neighbours.
			/// </summary>
			private ArrayList m_MetaObjects = new ArrayList();

			/// <summary>
			/// Cached by Init; Fields reads its DialogData to choose which exception to throw when
			/// no fields are selected.
			/// </summary>
			private LinkDefinition m_ResourceTypesLink = null;
			/// <summary>
			/// First FieldSelector link of the template; Fields, Grouping, ProcessFields and
			/// ProcessGrouping all read it.
			/// </summary>
			private LinkDefinition m_FieldsLink = null;
			private LinkDefinition m_ConditionsLink = null;
			private LinkDefinition m_SortingLink = null;
			/// <summary>
			/// Second FieldSelector link, if the template has one; any third or later one is
			/// ignored.
			/// </summary>
			private LinkDefinition m_AdditionalFieldsLink = null;

			/// <summary>
			/// Rebuilt on every read of Tables: MetaObjects that took part in at least one INNER
			/// JOIN, later written out by ProcessJoins.
			/// </summary>
			private ArrayList m_JoinedTables = null;
			/// <summary>
			/// Rebuilt on every read of Tables: bracketed display names of tables that could not be
			/// joined to a neighbour, appended comma-separated.
			/// </summary>
			private ArrayList m_UnjoinedTables = null;

			/// <summary>
			/// Supplies the localized messages for the exceptions thrown when the datasource,
			/// resource types or fields are missing.
			/// </summary>
			BrarezaResourceManager rm = new BrarezaResourceManager( typeof( QueryBuilderBase ) );

		#endregion

		#region Class Private Methods

			/// <summary>
			/// Tests membership in m_MetaObjects with the == operator, skipping null entries; a
			/// null argument gives false, and any exception is logged and also gives false.
			/// </summary>
			protected bool ContainsMetaObject( MetaObject oObject )
			{
				try
				{
					if( oObject == null )
						return false;

					foreach( MetaObject o in m_MetaObjects )
					{
						if( o != null )
						{
							if( o == oObject )
							   return true;
						}
					}

					return false;
				}
				catch( Exception ex )
				{
					EventLog.ReportError( "Filed to search for corresponding metaobject. Exc: "
						+ ex.Message );
					
					return false;
				}
			}

			/// <summary>
			/// Same test as the single-argument overload, but over a caller-supplied list instead
			/// of m_MetaObjects.
			/// </summary>
			protected bool ContainsMetaObject( MetaObject oObject, ArrayList list )
			{
				try
				{
					if( oObject == null )
						return false;

					foreach( MetaObject o in list )
					{
						if( o != null )
						{
							if( o == oObject )
							   return true;
						}
					}

					return false;
				}
				catch( Exception ex )
				{
					EventLog.ReportError( "Filed to search for corresponding metaobject. Exc: "
						+ ex.Message );
					
					return false;
				}
			}

			/// <summary>
			/// Returns the first collected MetaObject whose ObjectName equals the argument, or null
			/// when there is no match, no list or an exception.
			/// </summary>
			protected MetaObject LocateMetaObject( string obj )
			{
				try
				{
					if( m_MetaObjects == null )
						return null;

					foreach( MetaObject o in m_MetaObjects )
					{
						if( o != null )
						{
							if( o.ObjectName == obj )
							   return o;
						}
					}

					return null;
				}
				catch( Exception ex )
				{
					EventLog.ReportError( "Filed to locate corresponding metaobject. Exc: "
						+ ex.Message );
					
					return null;
				}
			}

			/// <summary>
			/// Returns the first link of the template whose KnownLinkType matches, or null when
			/// there is no datasource, no match or an exception.
			/// </summary>
			protected LinkDefinition FindKnownLinkType( LinkType linktype )
			{
				try
				{
					if( Datasource == null )
						return null;

                    foreach ( LinkDefinition oLink in Datasource.Links )
					{
						if( oLink.KnownLinkType == linktype )
							return oLink;
					}

					return null;
				}
				catch( Exception ex )
				{
					EventLog.ReportError( "Failed to Find the known link type. Returned exception: "
						+ ex.Message );
					return null;
				}
			}

			/// <summary>
			/// Gathers every matching link in template order; returns an empty array when none
			/// match but null when there is no datasource or the scan throws.
			/// </summary>
			protected LinkDefinition[] FindKnownLinkTypeAll( LinkType linktype )
			{
				ArrayList list = new ArrayList();
				try
				{
					if( Datasource == null )
						return null;

					foreach( LinkDefinition oLink in Datasource.Links )
					{
						if( oLink.KnownLinkType == linktype )
							list.Add( oLink );
					}
				}
				catch( Exception ex )
				{
					EventLog.ReportError( "Failed to Find the known link type. Returned exception: "
						+ ex.Message );
					return null;
				}

				return ( LinkDefinition[] )list.ToArray( typeof( LinkDefinition ) );
			}

			/// <summary>
			/// Must run once the datasource is set; it fills the cached links that every SQL and
			/// XML property depends on, then extracts the metadata.
			/// </summary>
			private void Init()
			{	
				if( Datasource == null )
					throw new BrireRenException( rm.GetString( "InvalidDS" ) );


				// The first FieldSelector link holds the main field list and the second the
				// additional fields, so template order decides which is which.
				LinkDefinition[] oTemp  = FindKnownLinkTypeAll( LinkType.FieldSelector );
				if( oTemp.Length > 0 )
				   m_FieldsLink             = ( LinkDefinition )oTemp[0];

				if( oTemp.Length > 1 )
				   m_AdditionalFieldsLink   = ( LinkDefinition )oTemp[1];

				m_ResourceTypesLink      = FindKnownLinkType( LinkType.ResourceSelector );
				m_ConditionsLink         = FindKnownLinkType( LinkType.CriteriaSelector );
				m_SortingLink            = FindKnownLinkType( LinkType.SortSelector );


				// Runs after the links are cached because it reads m_FieldsLink and
				// m_ConditionsLink; as a virtual call from the constructor, a subclass override
				// runs before the subclass constructor body.
				ExtractMetadata();
			}

			/// <summary>
			/// Loads the field and condition dialog XML, resolves each referenced object through
			/// MetadataManager, adds new ones to m_MetaObjects and finally numbers them as aliases.
			/// </summary>
			protected virtual void ExtractMetadata()
			{
				ArrayList LocatedInstances = null;
				XmlDocument oDoc = null;
				XmlNodeList oNodes = null;
				XmlNode oNode = null;
				string[] values = null;

				oDoc = new XmlDocument();
				LocatedInstances = new ArrayList();

				if(m_FieldsLink != null)
				{
					if(!System.String.IsNullOrEmpty( m_FieldsLink.DialogData ))
					{
						oDoc.LoadXml( m_FieldsLink.DialogData );
						oNodes = oDoc.SelectNodes( "fields/field" );

						foreach( XmlNode oField in oNodes )
						{
							try
							{
								string value = oField.Attributes[ "value" ].Value;
								// A field value is split on dots; the first three parts name the
								// object and are passed to MetadataManager.Get in reverse order.
								values = value.Split( new[]{ '.' } );

								// The three-part key skips repeated lookups when several fields
								// come from the same object, e.g. two fields both starting "x.y.z"
								// cause one Get call.
								if( !LocatedInstances.Contains( values[ 0 ]
									+ "."
									+ values[ 1 ]
									+ "."
									+ values[ 2 ] ) )
								{
									LocatedInstances.Add( values[ 0 ]
										+ "."
										+ values[ 1 ]
										+ "."
										+ values[ 2 ] );

									MetaObject oObject = MetadataManager.Get( values[ 2 ]
										, values[ 1 ]
										, values[ 0 ] );

									if( oObject == null )
										continue;

									if(!ContainsMetaObject( oObject ))
										m_MetaObjects.Add( oObject );
								}
							}
							catch
							{
								EventLog.ReportWarning( "Failed to process field " + oField.OuterXml
									, "QueryBuilderBase::ExtractMetadata" );
							}
						}
					}
				}

				oDoc = null;
				// Condition fields can name objects absent from the field list, so those objects
				// are added here as well and will appear in FROM.
				if( m_ConditionsLink != null )
				{
					if(!System.String.IsNullOrEmpty( m_ConditionsLink.DialogData ))
					{
						oDoc = new XmlDocument();
						oDoc.LoadXml( m_ConditionsLink.DialogData );
						oNodes = oDoc.SelectNodes( "conditions/condition" );

						foreach( XmlNode oCondition in oNodes )
						{
							try
							{
								oNode = oCondition.SelectSingleNode( "field" );
								if( oNode == null )
									continue;

								values = null;

								// The condition's field text is split like field values, but only
								// its second and third parts are passed to MetadataManager.Get.
								values = oNode.FirstChild.InnerText.Split( new[]{ '.' } );

								MetaObject oObject = MetadataManager.Get( values[ 2 ] 
									, values[ 1 ] );

								if( oObject == null )
									continue;

								if(!ContainsMetaObject( oObject ))
									m_MetaObjects.Add( oObject );
							}
							catch
							{
								EventLog.ReportWarning( "Failed to locate additional tables within the xml node: "
									+ oCondition.OuterXml
									, "QueryBuilder::LocateAdditionalTablesWithinConditionals" );
							}
						}
					}
				}

				// Aliases follow list order, so with three collected objects they become T0, T1
				// and T2; changing the collection order changes every alias.
				int iIndex = 0;
				foreach( object m in m_MetaObjects )
				{
					MetaObject oObject = ( MetaObject )m;
					oObject.Alias = "T" + iIndex;
					iIndex++;
				}
			}

		#endregion

		#region Class Properties

			/// <summary>
			/// Setting this after construction does not rerun Init, so the cached links and
			/// metadata still describe the earlier template.
			/// </summary>
			public QueryTemplate Datasource
			{
				get
				{
					return m_datasource;
				}
				set
				{
					m_datasource = value;
				}
			}

			/// <summary>
			/// Exposes the live list, so callers that change it change what Tables and
			/// ProcessTables see.
			/// </summary>
			public ArrayList Metadata
			{
				get
				{
					return m_MetaObjects;
				}
			}

			/// <summary>
			/// Starting XML for both documents; a subclass can override it together with
			/// BaseNodeName to use another root element.
			/// </summary>
			protected virtual string BaseState
			{
				get
				{
					return "<queryBuilder></queryBuilder>";
				}
			}

			protected virtual string BaseNodeName
			{
				get
				{
					return "queryBuilder";
				}
			}

			public LinkDefinition FieldsLinkDefinition
			{
				get
				{
					return this.m_FieldsLink;
				}
			}

			public LinkDefinition ConditionsLinkDefinition
			{
				get
				{
					return this.m_ConditionsLink;
				}
			}

			public LinkDefinition SortingLinkDefinition
			{
				get
				{
					return this.m_SortingLink;
				}
			}

			public LinkDefinition AdditionalFieldsLinkDefinition
			{
				get
				{
					return this.m_AdditionalFieldsLink;
				}
			}

			/// <summary>
			/// Provides for internal processing use only.
			/// </summary>
			private string PrivateSQLQuery
			{
				get
				{
					string sSQL = "";

					// Fields is read before Tables, so a missing field list throws its field or
					// resource-type exception before the table check runs.
					sSQL = "SELECT " + this.Fields 
						+ " FROM " + this.Tables;

					// The resource selector's first resources/resource guid always restricts the
					// rows, whether or not user conditions exist.
					LinkDefinition resourceDefinition = this.FindKnownLinkType( LinkType.ResourceSelector );
					XmlDocument resourceDoc = new XmlDocument();
					resourceDoc.LoadXml( resourceDefinition.DialogData );
					string guid = resourceDoc.SelectSingleNode( "resources/resource" ).Attributes["guid"].Value;
					// Doubling single quotes keeps the guid inside the quoted SQL literal it is
					// placed in below.
					guid = guid.Replace( "'", "''" );


					if( this.Conditionals.Length > 0 )
					{
						sSQL += " WHERE " + this.Conditionals;

						sSQL += " AND [vResourceEx].[ResourceTypeGuid] = '" + guid + "'";
					}
					else
						sSQL += " WHERE [vResourceEx].[ResourceTypeGuid] = '" + guid + "'";

					// Grouping lists the same display expressions as the select list, so whenever
					// fields exist a GROUP BY over every selected expression is appended; e.g.
					// "SELECT x FROM [A] WHERE [vResourceEx].[ResourceTypeGuid] = 'g' GROUP BY x
					// ORDER BY x ASC".
					if( this.Grouping.Length > 0 )
						sSQL += " GROUP BY " + this.Grouping;

					if( this.Sorting.Length > 0 )
						sSQL += " ORDER BY " + this.Sorting;

					return sSQL;
				}
			}

			/// <summary>
			/// Overridable entry point for the SQL; QueryBuilderXML reads this, while
			/// ProcessDescription reads PrivateSQLQuery directly and so ignores an override.
			/// </summary>
			public virtual string SQLQuery
			{
				get
				{
					return PrivateSQLQuery;
				}
			}

			/// <summary>
			/// Builds the select list from each field's display attribute, adding an alias taken
			/// from the fourth dot-separated part of its value.
			/// </summary>
			protected virtual string Fields
			{
				get
				{
					string returnString = "";

					string sOne = "";
					string sTwo = "";
					string sThree = "";

					string[] sValues = null;

					bool bFirstFlag = true;

					XmlDocument oDoc = null;
					XmlNodeList oNodes = null;


					// Fields cannot be built without the main field link, so a template lacking
					// one is reported as an invalid datasource.
					if( this.m_FieldsLink == null )
						throw new BrireRenException( rm.GetString( "InvalidDS" ) );


					oDoc = new XmlDocument();
					// An empty string and the literal "<fields />" both count as no selection and
					// lead to the exceptions in the else branch.
					if(!System.String.IsNullOrEmpty( m_FieldsLink.DialogData )
						&& m_FieldsLink.DialogData != "<fields />" )
					{
						oDoc.LoadXml( m_FieldsLink.DialogData );
						oNodes = oDoc.SelectNodes( "fields/field" );

						foreach( XmlNode @field in oNodes )
						{
							try
							{
								sOne = @field.Attributes[ "value" ].Value;
								sTwo = @field.Attributes[ "display" ].Value;
								sValues = sOne.Split( new[]{ '.' } );
							}
							catch
							{
								EventLog.ReportWarning( "Failed to process field " + @field.OuterXml
									, "QueryBuilder::ProcessFields" );
							}

							try
							{
								// The alias drops the first and last characters of the fourth
								// part: value "a.b.c.[Name]" gives " AS 'Name'"; with fewer than
								// four parts the index fails and no alias is added.
								sThree = " AS '" + sValues[ 3 ].Substring( 1, sValues[ 3 ].Length - 2 ) + "'";
							}
							catch
							{
								sThree = "";
							}

							if(!bFirstFlag)
								returnString = returnString + ", ";

							bFirstFlag = false;

							// If the attribute read above threw, sTwo and sThree still hold the
							// previous field's text, so that text is appended again.
							returnString = returnString + sTwo + sThree;
						}
					}
					else
					{
						// No fields.  Display a message reflecting the precise error.
						if(System.String.IsNullOrEmpty( m_ResourceTypesLink.DialogData ))
							throw new InvalidResourceTypesException( rm.GetString( "InvalidResourceTypes" ) );
						else
							throw new InvalidFieldsException( rm.GetString( "InvalidFields" ) );
					}

					return returnString;
				}
			}

			/// <summary>
			/// Returns any additional field that has been specified.
			/// </summary>
			protected virtual string AdditionalFields
			{
				// Each field is prefixed with ", ", so the result is meant to follow a non-empty
				// field list directly; with no additional link it is empty.
				get
				{
					string returnString = "";

					string sOne = "";
					string sTwo = "";
					string sThree = "";

					string[] sValues = null;

					XmlDocument oDoc = null;
					XmlNodeList oNodes = null;

					if( this.m_FieldsLink == null )
						throw new BrireRenException( rm.GetString( "InvalidDS" ) );


					oDoc = new XmlDocument();
					if( m_AdditionalFieldsLink != null && !System.String.IsNullOrEmpty( m_AdditionalFieldsLink.DialogData ))
					{
						oDoc.LoadXml( m_AdditionalFieldsLink.DialogData );
						oNodes = oDoc.SelectNodes( "fields/field" );

						foreach( XmlNode @field in oNodes )
						{
							try
							{
								sOne = @field.Attributes[ "value" ].Value;
								sTwo = @field.Attributes[ "display" ].Value;
								sValues = sOne.Split( new[]{ '.' } );
							}
							catch
							{
								EventLog.ReportWarning( "Failed to process field " + @field.OuterXml
									, "QueryBuilder::ProcessFields" );
							}

							try
							{
								sThree = " AS '" + sValues[ 3 ].Substring( 1, sValues[ 3 ].Length - 2 ) + "'";
							}
							catch
							{
								sThree = "";
							}

							returnString = returnString + ", ";

							returnString = returnString + sTwo + sThree;
						}
					}

					return returnString;
				}
			}

			/// <summary>
			/// Joins neighbouring MetaObjects pairwise on the first pair of columns sharing a
			/// non-empty KeyType, nesting each new INNER JOIN around the previous text, and lists
			/// tables that could not be joined after it separated by commas.
			/// </summary>
			protected virtual string Tables
			{
				get
				{
					string sReturn = "";

					bool IsFirstTable = true;
					bool bJoined = false;					
					int counter = 0;
					
					MetaObject oCurrent = null;
					MetaObject oNext = null;

					// Both lists are reset here, so ProcessJoins must read m_JoinedTables only
					// after a fresh call to Tables.
					m_JoinedTables = null;
					m_JoinedTables = new ArrayList();
					m_UnjoinedTables = null;
					m_UnjoinedTables = new ArrayList();

					if( this.m_MetaObjects.Count > 1 )
					{
						// Only adjacent pairs are compared: for A, B, C the pairs are A-B and B-C,
						// so A and C are never matched directly.
						for( counter = 0; counter < this.m_MetaObjects.Count - 1; counter++ )
						{
							bJoined = false;
							try
							{
								oCurrent = ( MetaObject )this.m_MetaObjects[ counter ];
								oNext = ( MetaObject )this.m_MetaObjects[ counter + 1 ];

								foreach( MetaObjectColumn oColumn1 in oCurrent.Columns )
								{
									// bJoined stops the outer column scan once the inner loop has
									// found a match, so each pair joins on one column pair only.
									if( bJoined )
									   break;

									if( oColumn1.KeyType == System.Guid.Empty )
										continue;

									foreach( MetaObjectColumn oColumn2 in oNext.Columns )
									{
										if( oColumn2.KeyType == System.Guid.Empty )
											continue;

										if( oColumn1.KeyType == oColumn2.KeyType )
										{
											// Add to the list of joined tables.
											if(!m_JoinedTables.Contains( oCurrent ))
												this.m_JoinedTables.Add( oCurrent );

											if(!m_JoinedTables.Contains( oNext ))
												this.m_JoinedTables.Add( oNext );

											if( IsFirstTable )
											{
												// For A and B sharing a key on columns a1 and b1
												// this gives "[A] INNER JOIN [B] ON [A].[a1] =
												// [B].[b1]".
												sReturn = "[" + oCurrent.DisplayName + "]"
													+ " INNER JOIN "
													+ "[" + oNext.DisplayName + "]"
													+ " ON [" + oCurrent.DisplayName + "]."
													+ "[" + oColumn1.DisplayName + "] = "
													+ "[" + oNext.DisplayName + "]."
													+ "[" + oColumn2.DisplayName + "]";

												IsFirstTable = false;
											}
											else
											{
												// A later pair wraps the earlier text in
												// parentheses, e.g. "( [A] INNER JOIN [B] ON ... )
												// INNER JOIN [C] ON [B].[b2] = [C].[c2]".
												sReturn = "( " + sReturn + " ) "
													+ " INNER JOIN "
													+ "[" + oNext.DisplayName + "]"
													+ " ON [" + oCurrent.DisplayName + "]."
													+ "[" + oColumn1.DisplayName + "] = "
													+ "[" + oNext.DisplayName + "]."
													+ "[" + oColumn2.DisplayName + "]";
											}

											bJoined = true;
											break;
										}
									}
								}

								// The current table counts as unjoined only if no earlier pair
								// joined it; the next table is added only for the last pair, as it
								// has no later partner.
								if( !bJoined )
								{
									if( !m_JoinedTables.Contains( oCurrent ) )
										this.m_UnjoinedTables.Add( "[" + oCurrent.DisplayName + "]" );
									if( counter == this.m_MetaObjects.Count - 2 )
										this.m_UnjoinedTables.Add( "[" + oNext.DisplayName + "]" );
								}
							}
							catch
							{
							}
						}


						// Apply any unjoined tables.
						if( this.m_UnjoinedTables != null )
						{
							if( this.m_UnjoinedTables.Count > 0 )
							{
						
								// Unjoined tables are appended comma-separated after the join
								// text; the EndsWith check avoids a doubled separator.
								foreach( string unjoinedTable in this.m_UnjoinedTables )
								{
									if( System.String.IsNullOrEmpty( sReturn ) )
									   sReturn = unjoinedTable;
									else if( sReturn.EndsWith( ", " ) )
										sReturn += unjoinedTable;
									else
										sReturn += ", " + unjoinedTable;
								}
							}
						}
					}
					else
					{
						// With no collected objects there is nothing to select from, so this
						// throws instead of returning an empty FROM clause.
						if( this.m_MetaObjects.Count == 0 )
							throw new InsufficientDataException( "No metaobjects have been seelcted" );

						oCurrent = ( MetaObject )this.m_MetaObjects[ 0 ];
						sReturn += "[" + oCurrent.DisplayName + "]";
					}

					// Strips a leading separator so the FROM clause never starts with a comma.
					if( sReturn.StartsWith( ", " ) )
						sReturn = sReturn.Substring( 2 );

					return sReturn;
				}
			}

			/// <summary>
			/// Each condition entry is an object array of left operand, operator words and right
			/// operand, turned into "left op right" and joined with AND; e.g. {"[T0].[Age]",
			/// "greater than", "30"} gives "[T0].[Age] &gt; 30".
			/// </summary>
			protected virtual string Conditionals
			{
				get
				{
					string sReturn = "";

					bool bFirst = true;
					string sTemp = "";

					if( m_ConditionsLink == null )
						return sReturn;

					foreach( object[] temp in m_ConditionsLink.InternalStorage )
					{
						sTemp = temp[0].ToString();
						// Operator words outside this list add nothing, so the two operands are
						// then written next to each other with no operator.
						switch( temp[1].ToString() )
						{
							case "less than":
								sTemp += " < ";
								break;
							case "less than or equal to":
								sTemp += " <= ";
								break;
							case "equals":
								sTemp += " = ";
								break;
							case "greater than or equal to":
								sTemp += " >= ";
								break;
							case "greater than":
								sTemp += " > ";
								break;
							case "not equal to":
								sTemp += " <> ";
								break;
							case "like":
								sTemp += " like ";
								break;
						}

						// The right operand is inserted exactly as stored, without quoting, so any
						// quotes it needs must already be in the stored value.
						sTemp += temp[2].ToString();

						if( !bFirst )
							sReturn += " AND ";

						bFirst = false;

						sReturn += sTemp;
					}

					return sReturn;
				}		
			}

			/// <summary>
			/// Repeats each field's display expression so GROUP BY covers every selected column;
			/// unlike Fields it has no empty-selection check before LoadXml.
			/// </summary>
			protected virtual string Grouping
			{
				get
				{
					string returnString = "";

					string sOne = "";
					string sTwo = "";
					string[] sValues = null;
					bool bFirstFlag = true;

					XmlDocument oDoc = null;
					XmlNodeList oNodes = null;

					if( this.m_FieldsLink == null )
						throw new BrireRenException( rm.GetString( "InvalidDS" ) );

					oDoc = new XmlDocument();
					oDoc.LoadXml( m_FieldsLink.DialogData );
					oNodes = oDoc.SelectNodes( "fields/field" );

					foreach( XmlNode @field in oNodes )
					{
						try
						{
							sOne = @field.Attributes[ "value" ].Value;
							sTwo = @field.Attributes[ "display" ].Value;
							sValues = sOne.Split( new[]{ '.' } );
						}
						catch
						{
							EventLog.ReportWarning( "Failed to process field " + @field.OuterXml
								, "QueryBuilder::ProcessFields" );
						}

						if(!bFirstFlag)
							returnString = returnString + ", ";

						bFirstFlag = false;

						returnString = returnString + sTwo;
					}

					return returnString;
				}
			}

			/// <summary>
			/// Only the first sort entry is used: its first item is the direction and its second
			/// the column, e.g. {"Ascending", "[T0].[Name]"} gives "[T0].[Name] ASC".
			/// </summary>
			protected virtual string Sorting
			{
				get
				{
					string returnString = "";
					object[] values = null;

					if( m_SortingLink != null )
					{
						if( m_SortingLink.InternalStorage.Count > 0 )
						{
							values = ( object[] )m_SortingLink.InternalStorage[ 0 ];

							// "none" turns sorting off; any other value not starting with "asc",
							// in any case, sorts descending.
							if( values[ 0 ].ToString() != "none" )
							{
								if( values[ 0 ].ToString().ToLower().StartsWith( "asc" ) )
									returnString += values[ 1 ].ToString() + " ASC";
								else
									returnString += values[ 1 ].ToString() + " DESC";
							}
						}
					}

					return returnString;
				}
			}

			public virtual string AdvancedXML
			{
				// This xml is used to store within the AdvancedConfigurationDataProperty
				//  property.  As such it is valused by the SimpleReportControl for
				//  displaying data within the Advanced Screen.
				get
				{
					string sReturnValue = "";

					XmlDocument oDoc = null;
					XmlNode oRoot = null;

					// Any exception from the steps below is logged and turned into an empty string
					// rather than passed to the caller.
					try
					{
						oDoc = new XmlDocument();
						sReturnValue = BaseState;
						oDoc.LoadXml( sReturnValue );

						// Looked up from the document node, so this finds the root element when it
						// has the BaseNodeName name; otherwise an element is added under the root.
						oRoot = oDoc.SelectSingleNode( BaseNodeName );
						if( oRoot == null )
						{
							oRoot = oDoc.CreateElement( BaseNodeName );
							oDoc.DocumentElement.AppendChild( oRoot );
						}

						// ProcessJoins must follow a Tables read so m_JoinedTables is current, and
						// ProcessSorting clears miscellaneous, so grouping has to be written after
						// it.
						ProcessTables( oDoc );
						ProcessJoins( oDoc );
						ProcessFields( oDoc );
						ProcessConditionals( oDoc );
						ProcessSorting( oDoc );
						ProcessGrouping( oDoc );
						ProcessDescription( oDoc );

						return oDoc.OuterXml;
					}
					catch( Exception exc )
					{
						EventLog.ReportError( "Failed to generate a query builder document from the passed in datasource. Exception: "
							+ exc.Message );
						return "";
					}
				}
			}

			/// <summary>
			/// Wraps the generated SQL and the serialized template in one document; it looks up the
			/// literal queryBuilder element, so it relies on BaseState containing that element.
			/// </summary>
			public virtual string QueryBuilderXML
			{
				// This XML is stored within the DataSource
				get
				{
					XmlDocument oDoc = null;
					XmlDocument oDataSource = null;
					XmlNode oParent = null;

					oDoc = new XmlDocument();
					oDoc.LoadXml( BaseState );
					oParent = oDoc.SelectSingleNode( "queryBuilder" );


					oDataSource = new XmlDocument();
					// The template's own XML is loaded separately and imported, because nodes
					// cannot be appended across XmlDocument instances without ImportNode.
					oDataSource.LoadXml( this.m_datasource.ToXml() );


					System.Xml.XmlNode oDesc = oDoc.CreateElement( "description" );
					System.Xml.XmlCDataSection oTemp2 = oDoc.CreateCDataSection( SQLQuery );
					oDesc.AppendChild( oTemp2 );
					oParent.AppendChild( oDesc );
					oParent.AppendChild( oDoc.ImportNode( oDataSource.DocumentElement, true ) );

					return oDoc.OuterXml;
				}
			}

		#endregion

		#region Class Constructors

			/// <summary>
			/// Init throws when the template is null, so a valid QueryTemplate is required here.
			/// </summary>
			public QueryBuilderBase( QueryTemplate datasource )
			{
				// If this passed in as NULL, we have a problem.
				this.m_datasource = datasource;

				Init();
			}

			public QueryBuilderBase( XmlNode datasource )
			{
				// If this passed in as NULL, we have a problem.
				this.m_datasource = new QueryTemplate();
				// Rebuilds a template from the node's outer XML; a null node throws before Init is
				// reached.
				this.m_datasource.FromXml( datasource.OuterXml );

				Init();
			}

	#endregion

		#region Class Public Methods

			/// <summary>
			/// Writes each collected MetaObject's own XML under a selectedTables element; a failing
			/// object is logged and skipped.
			/// </summary>
			protected virtual void ProcessTables( XmlDocument oDoc )
			{	
				try
				{
					XmlDocument oMetaObject = null;

					XmlNode oParent = null;

					// Searched from the document node rather than the root, so unless the root
					// itself matches, a new selectedTables element is added under the root.
					oParent = oDoc.SelectSingleNode( "selectedTables" );
					if( oParent == null )
					{
						oParent = oDoc.CreateElement( "selectedTables" );
						oDoc.DocumentElement.AppendChild( oParent );
					}

					foreach( MetaObject table in m_MetaObjects )
					{
						try
						{
							if( table == null )
								continue;

							oMetaObject = new XmlDocument();
							oMetaObject.LoadXml( table.ToXml() );

							oParent.AppendChild( oDoc.ImportNode( oMetaObject.DocumentElement, true ) );
							oMetaObject = null;
						}
						catch
						{
							EventLog.ReportWarning( "Failed to add the selected metaobject "
								+ table.ObjectName + " to the advanced xml definition"
								, "QueryBuilderBase::ProcessTables" );
						}
					}
				}
				catch( Exception exc )
				{
					EventLog.ReportWarning( "Failed to process the query builder tables. Exception: "
						+ exc.Message
						, "QueryBuilderBase::ProcessTables" );
				}
			}

			/// <summary>
			/// Records the join text from Tables and the names of joined tables, but only when that
			/// text actually contains a JOIN.
			/// </summary>
			protected virtual void ProcessJoins( XmlDocument oDoc )
			{
				string sJoin = "";
				XmlNode oParent = null;
				XmlNode oJoins = null;
				XmlNode oJoin = null;
				XmlNode oElement1 = null;
				XmlNode oElement2 = null;
				XmlNode oJoinTables = null;
				XmlCDataSection oTemp1 = null;
				XmlCDataSection oTemp2 = null;
				XmlCDataSection oTemp3 = null;

				// Reading Tables here rebuilds m_JoinedTables, which the loop at the end of this
				// method lists.
				sJoin = Tables;

				oParent = oDoc.SelectSingleNode( BaseNodeName );

				if(!System.String.IsNullOrEmpty( sJoin ) 
					&& sJoin.IndexOf( "JOIN" ) >= 0 )
				{
					oJoins = oParent.SelectSingleNode( "joins" );
					if( oJoins == null )
					{
						oJoins = oDoc.CreateElement( "joins" );
						oParent.AppendChild( oJoins );
					}

					oJoins.RemoveAll();

					oJoin = oDoc.CreateElement( "join" );
					oJoins.AppendChild( oJoin );

					oElement1 = oDoc.CreateElement( "description" );
					oJoin.AppendChild( oElement1 );

					oElement2 = oDoc.CreateElement( "HTMLDescription" );
					oJoin.AppendChild( oElement2 );

					// The description and HTML description receive the same join text, each in its
					// own CDATA section so brackets and quotes need no escaping.
					oTemp1 = oDoc.CreateCDataSection( sJoin );
					oTemp2 = oDoc.CreateCDataSection( sJoin );
					oElement1.AppendChild( oTemp1 );
					oElement2.AppendChild( oTemp2 );

					oJoinTables = oParent.SelectSingleNode( BaseNodeName + "/joinedTables" );

					if( oJoinTables == null )
					{
						oJoinTables = oDoc.CreateElement( "joinedTables" );
						oParent.AppendChild( oJoinTables );
					}

					oJoinTables.RemoveAll();

					if( m_JoinedTables != null )
					{
						foreach( MetaObject t_object in m_JoinedTables )
						{
							oElement1 = oDoc.CreateElement( "table" );
							oTemp3 = oDoc.CreateCDataSection( t_object.DisplayName );
							oElement1.AppendChild( oTemp3 );
							oJoinTables.AppendChild( oElement1 );
						}
					}
				}
			}

			/// <summary>
			/// Each stored field string is split on dots and the second part, without its first and
			/// last character, becomes the alias; "[T0].[Name]" is written as "[T0].[Name] AS
			/// 'Name'".
			/// </summary>
			protected virtual void ProcessFields( XmlDocument oDoc )
			{
				try
				{
					XmlNode oFields = null;
					XmlNode oField = null;
					XmlNode oParent = null;
					XmlCDataSection oTemp1 = null;
					XmlAttribute oRequired = null;

					string[] values = null;
					string fieldValueDisplay = "";
                
					oParent = oDoc.SelectSingleNode( BaseNodeName );
					oFields = oParent.SelectSingleNode( "fields" );
					if( oFields == null )
					{
						oFields = oDoc.CreateElement( "fields" );
						oParent.AppendChild( oFields );
					}
					// RemoveAll clears earlier field entries and attributes, so the element
					// reflects only the current field link.
					oFields.RemoveAll();

					foreach( string field in this.m_FieldsLink.InternalStorage )
					{
						values = field.Split( new[]{ '.' } );
						fieldValueDisplay = values[ 1 ].Substring( 1, values[ 1 ].Length - 2 );

						oField = oDoc.CreateElement( "field" );
						oRequired = oDoc.CreateAttribute( "required" );
						oRequired.Value = "False";
						oField.Attributes.Append( oRequired );
						oTemp1 = oDoc.CreateCDataSection( field + " AS '" + fieldValueDisplay + "'" );

						oField.AppendChild( oTemp1 );
						oFields.AppendChild( oField );
					}
				}
				catch( Exception exc )
				{
					EventLog.ReportWarning( "Failed to process the simple report builder fields. Exception: "
						+ exc.Message
						, "QueryBuilder::ProcessSimpleReportBuilderFields" );
				}
			}

			/// <summary>
			/// Uses the same operator mapping as Conditionals, but stores each condition in its own
			/// element with negated set to False instead of joining them with AND.
			/// </summary>
			protected virtual void ProcessConditionals( XmlDocument oDoc )
			{
				XmlNode oConditions = null;
				XmlNode oCondition = null;
				XmlNode oParent = null;
				XmlAttribute oNegated = null;
				XmlCDataSection oTemp1 = null;

				string sCondition = "";

				try
				{
					oParent = oDoc.SelectSingleNode( BaseNodeName );
					oConditions = oParent.SelectSingleNode( "conditionals" );
					if( oConditions == null )
					{
						oConditions = oDoc.CreateElement( "conditionals" );
						oParent.AppendChild( oConditions );
					}
					oConditions.RemoveAll();

					// Without a conditions link this throws; the catch logs it, leaving an empty
					// conditionals element.
					foreach( object[] temp in this.m_ConditionsLink.InternalStorage )
					{
						sCondition = temp[ 0 ].ToString();

						switch( temp[ 1 ].ToString() )
						{
							case "less than":
								sCondition += " < ";
								break;
							case "less than or equal to":
								sCondition += " <= ";
								break;
							case "equals":
								sCondition += " = ";
								break;
							case "greater than or equal to":
								sCondition += " >= ";
								break;
							case "greater than":
								sCondition += " > ";
								break;
							case "not equal to":
								sCondition += " <> ";
								break;
							case "like":
								sCondition += " like ";
								break;
						}

						sCondition += temp[ 2 ].ToString();

						oCondition = oDoc.CreateElement( "condition" );
						oNegated = oDoc.CreateAttribute( "negated" );
						oNegated.Value = "False";
						oCondition.Attributes.Append( oNegated );
						oTemp1 = oDoc.CreateCDataSection( sCondition );

						oCondition.AppendChild( oTemp1 );
						oConditions.AppendChild( oCondition );
					}
				}
				catch( Exception exc )
				{
					EventLog.ReportWarning( "Failed to process the simple reports conditionals. Exception: "
						+ exc.Message
						, "QueryBuilder::ProcessSimpleReportBuilderConditionals" );
				}
			}

			/// <summary>
			/// Writes the first sort entry as a checked sorting element whose sortedColumn holds
			/// the direction, the full column text and a short reference name.
			/// </summary>
			protected virtual void ProcessSorting( XmlDocument oDoc )
			{
				XmlNode oSorting = null;
				XmlNode oParent = null;
				XmlNode oMiscellaneous = null;

				XmlAttribute oChecked = null;

				XmlNode oSortedColumn = null;
				XmlAttribute oDirection = null;

				XmlNode oName = null;
				XmlCDataSection oTemp1 = null;
				XmlNode oRefName = null;
				XmlCDataSection oTemp2 = null;

				string sValue = "";

				object[] values = null;

				try
				{
					oParent = oDoc.SelectSingleNode( BaseNodeName );
					oMiscellaneous = oParent.SelectSingleNode( "miscellaneous" );

					// A missing sort link throws here and is logged by the catch, leaving no
					// sorting information.
					if( m_SortingLink.InternalStorage.Count > 0 )
					{
						values = ( object[] )m_SortingLink.InternalStorage[ 0 ];
						if( values[ 0 ].ToString() != "none" )
						{
							oMiscellaneous = oParent.SelectSingleNode( "miscellaneous" );
							if( oMiscellaneous == null )
							{
								oMiscellaneous = oDoc.CreateElement( "miscellaneous" );
								oParent.AppendChild( oMiscellaneous );
							}
							// Clearing miscellaneous also removes anything written there earlier,
							// which is why ProcessGrouping runs after this step.
							oMiscellaneous.RemoveAll();

							// Sorting Checked
							oSorting = oDoc.CreateElement( "sorting" );
							oChecked = oDoc.CreateAttribute( "checked" );
							oChecked.Value = "True";
							oSorting.Attributes.Append( oChecked );
							oMiscellaneous.AppendChild( oSorting );

							// Sorted Column
							oSortedColumn = oDoc.CreateElement( "sortedColumn" );
							oDirection = oDoc.CreateAttribute( "direction" );
							if( values[ 0 ].ToString().ToLower().StartsWith( "asc" ) )
								oDirection.Value = "ASC";
							else
								oDirection.Value = "DESC";
							oSortedColumn.Attributes.Append( oDirection );
							oSorting.AppendChild( oSortedColumn );

							// Sorted Column Name Element
							oName = oDoc.CreateElement( "name" );
							oSortedColumn.AppendChild( oName );

							// Sorted Column Name Value
							oTemp1 = oDoc.CreateCDataSection( values[ 1 ].ToString() );
							oName.AppendChild( oTemp1 );

							// Let's parse out the name of the field before the string we've assigned above.
							// We're looking for the portion of the string enclosed within the last "[" and "]"
							// preceeded by a "." otherwise we're not interested.
							sValue = values[ 1 ].ToString().Substring( values[ 1 ].ToString().IndexOf( "].[" ) + 3 );
							sValue = sValue.Substring( 0, sValue.Length - 1 );

							// Sorted Column Reference Name Element
							oRefName = oDoc.CreateElement( "refName" );
							oSortedColumn.AppendChild( oRefName );

							// Sorted Column Reference Name Value
							oTemp2 = oDoc.CreateCDataSection( sValue );
							oRefName.AppendChild( oTemp2 );
						}
					}
				}
				catch( Exception exc )
				{
					EventLog.ReportWarning( "Failed to process the simple reports sorting data. Exception: "
						+ exc.Message
						, "QueryBuilder::ProcessSimpleReportBuilderSorting" );
				}
			}

			/// <summary>
			/// Ensures miscellaneous/groups exists, marks it checked and adds one group per stored
			/// field; it has no catch, so a failure here empties the whole AdvancedXML result.
			/// </summary>
			protected virtual void ProcessGrouping( XmlDocument oDoc )
			{
				XmlAttribute oChecked = null;
				XmlNode oParent = null;
				XmlNode oGrouping = null;
				XmlNode oGroup = null;
				XmlNode oMiscellaneous = null;
				XmlCDataSection oTemp1 = null;

                oParent = oDoc.SelectSingleNode( BaseNodeName );
				oMiscellaneous = oParent.SelectSingleNode( "miscellaneous" );
				if( oMiscellaneous == null )
				{
					oMiscellaneous = oDoc.CreateElement( "miscellaneous" );
					oParent.AppendChild( oMiscellaneous );
				}

				oGrouping = oMiscellaneous.SelectSingleNode( "groups" );
				if( oGrouping == null )
				{
					oGrouping = oDoc.CreateElement( "groups" );
					oMiscellaneous.AppendChild( oGrouping );
				}

				oChecked = oGrouping.Attributes[ "checked" ];
				if( oChecked == null )
				{
					oChecked = oDoc.CreateAttribute( "checked" );
					// true.ToString() yields "True", matching the capitalised values used for the
					// other flags in this document.
					oChecked.Value = true.ToString();
					oGrouping.Attributes.Append( oChecked );
				}
				else
				{
					// Compared case-insensitively, so an existing "true" is left as it is and any
					// other value is replaced with "True".
					if( oChecked.Value.ToLower() != true.ToString().ToLower() )
					   oChecked.Value = true.ToString();
				}

				foreach( string field in m_FieldsLink.InternalStorage )
				{
					oGroup = oDoc.CreateElement( "group" );
					oTemp1 = oDoc.CreateCDataSection( field );
					oGroup.AppendChild( oTemp1 );
					oGrouping.AppendChild( oGroup );
				}

			}

			/// <summary>
			/// Stores the SQL in a description element, creating it with an empty CDATA child first
			/// so FirstChild exists when the text is assigned.
			/// </summary>
			protected virtual void ProcessDescription( XmlDocument oDoc )
			{
				XmlNode oParent = null;
				XmlNode oDescription = null;
				XmlCDataSection oTemp1 = null;

				oParent = oDoc.SelectSingleNode( BaseNodeName );
				oDescription = oParent.SelectSingleNode( "description" );
				if( oDescription == null )
				{
					oDescription = oDoc.CreateElement( "description" );
					XmlCDataSection oTemp = oDoc.CreateCDataSection( "" );

					oDescription.AppendChild( oTemp );
					oParent.AppendChild( oDescription );
				}

				// Uses PrivateSQLQuery directly, so an override of SQLQuery has no effect on this
				// description.
				oDescription.FirstChild.InnerText = this.PrivateSQLQuery;
			}

		#endregion
		}
}

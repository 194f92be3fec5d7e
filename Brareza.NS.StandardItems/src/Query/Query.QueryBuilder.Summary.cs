/*
 * Builds a summary report query on top of QueryBuilderBase by adding a COUNT(*) AS 'Number' column
 * to the field list and to the saved field XML, and by always putting vResourceEx into the
 * metadata. It also builds a detailed drill-down query and a list of drill-down columns, which
 * QueryBuilderXML adds to the saved state. DetailedTables fills oNewList, and DetailedQuery later
 * uses that list for metadata substitution, so the table list has to be built before the
 * substitution runs.
 */
using System;
using System.Collections;
using System.Resources;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.Common;
using Brareza.DataSource;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.UI;
using Brareza.NS.Utilities;

namespace Brareza.NS.StandardItems.Query
{
	[Obsolete("6.0 reporting will be removed at some future date.")]
	[Guid("d916d03c-20ba-45ce-a8db-85b2068a2a50")]
	public class QueryBuilderSummary : QueryBuilderBase
	{
		private bool m_summaryGraph = false;
		/// <summary>
		/// Holds the current Metadata, plus objects named by the additional field definitions, plus
		/// vResourceEx. It stays null until DetailedTables runs, and DetailedQuery reads it
		/// afterwards.
		/// </summary>
		ArrayList oNewList = null;

		BrarezaResourceManager rm = new BrarezaResourceManager(typeof(QueryBuilderSummary));

		public QueryBuilderSummary(QueryTemplate datasource) : base(datasource)
		{
			m_summaryGraph = false;
		}

		/// <summary>
		/// Chains to the one-argument constructor so the base setup runs first, then replaces the
		/// flag that constructor set to false.
		/// </summary>
		public QueryBuilderSummary(QueryTemplate datasource, bool summaryGraph) : this(datasource)
		{
			m_summaryGraph = summaryGraph;
		}

		#region Properties Fields DetailedTables

		/// <summary>
		/// Returns the base fields followed by ", COUNT(*) AS 'Number'" when FieldsLinkDefinition
		/// has dialog data. It throws when that definition is null.
		/// </summary>
		protected override string Fields
		{
			get
			{
				string fields = "";
				string commaSeparator = "";
				XmlDocument oDoc = null;


				fields = base.Fields + ", ";

				if(this.FieldsLinkDefinition == null)
					throw new BrireRenException(rm.GetString("InvalidDS"));
				else
				{
					oDoc = new XmlDocument();

					if (!string.IsNullOrEmpty(this.FieldsLinkDefinition.DialogData))
					{
						commaSeparator = " AS 'Number'";
						fields = fields + "COUNT(*)" + commaSeparator;
					}
				}

				return fields;
			}
		}

		/// <summary>
		/// Adds vResourceEx to Metadata before the base extraction runs, unless it is already
		/// there.
		/// </summary>
		protected override void ExtractMetadata()
		{
			MetaObject currentMetaObject = null;

			currentMetaObject = MetadataManager.Get("vResourceEx", "");
			if (!this.ContainsMetaObject(currentMetaObject))
				this.Metadata.Add(currentMetaObject);

			base.ExtractMetadata ();
		}


		/// <summary>
		/// Builds the FROM clause by walking neighbouring pairs in oNewList and joining each pair
		/// on the first columns whose non-empty KeyType guids match. Objects that join nothing are
		/// added at the end as plain names separated by commas. For [A,B,C] where only B and C
		/// match, the result is "[B] INNER JOIN [C] ON [B].[x] = [C].[y], A".
		/// </summary>
		private string DetailedTables
		{
			get
			{
				string tables = "";
				bool firstJoin = true;
				bool match = false;
				bool prevMatch = false;
				int i = 0;
				MetaObject mo1 = null;
				MetaObject mo2 = null;
				ArrayList myNonMatches = null;
				XmlDocument oXMLDoc = null;
				XmlNodeList oNodeList = null;
				string[] nodes = null;
				
				this.oNewList = new ArrayList();
				myNonMatches = new ArrayList();

				foreach (MetaObject currentMetaObject in this.Metadata)
					this.oNewList.Add(currentMetaObject);

				oXMLDoc = new XmlDocument();

				MetaObject metaObjectCurrent;
				if (this.AdditionalFieldsLinkDefinition != null)
				{
					if (!string.IsNullOrEmpty(this.AdditionalFieldsLinkDefinition.DialogData))
					{
						oXMLDoc.LoadXml(this.AdditionalFieldsLinkDefinition.DialogData);

						oNodeList = oXMLDoc.SelectNodes("fields/field");

						foreach(XmlNode fieldNode in oNodeList)
						{
							try
							{
								// Splits the value attribute on dots and passes the first three
								// parts to MetadataManager.Get in reverse order. A value with
								// fewer than three parts throws, and the catch logs it.
								nodes = fieldNode.Attributes["value"].Value.Split('.');

								metaObjectCurrent = MetadataManager.Get(nodes[2], nodes[1], nodes[0]);
								if(metaObjectCurrent == null)
									continue;

								if (!this.ContainsMetaObject(metaObjectCurrent, this.oNewList))
									this.oNewList.Add(metaObjectCurrent);
							}
							catch
							{
								EventLog.ReportWarning("Failed to process field " + fieldNode.OuterXml, "QueryBuilderBase::ExtractMetadata");
							}
						}
					}
				}

				// Appends vResourceEx last if it is not already listed, so the list is never left
				// without it.
				MetaObject mynewMetaObject = MetadataManager.Get("vResourceEx");
				if (!this.ContainsMetaObject(mynewMetaObject, this.oNewList))
					this.oNewList.Add(mynewMetaObject);

				if(this.oNewList.Count > 1)
				{
					for(i=0;i<this.oNewList.Count-1;i++)
					{
						// An unmatched mo1 is listed as a non-match only when the pair before it
						// also failed, because a successful earlier join already includes it.
						prevMatch = match;
						match = false;
						try
						{
							mo1 = (MetaObject)oNewList[i];
							mo2 = (MetaObject)oNewList[i+1];

							//Find matching key columns between the metadata classes.
							foreach(MetaObjectColumn foreignKeyCloumn in mo1.Columns)
							{
								if (match)
									break;
								if(foreignKeyCloumn.KeyType == Guid.Empty)
								{}
								else
								{
									foreach(MetaObjectColumn primaryKeyColumn in mo2.Columns)
									{
										if(primaryKeyColumn.KeyType == Guid.Empty)
										{}
										else if(foreignKeyCloumn.KeyType == primaryKeyColumn.KeyType)
										{
											if(firstJoin)
											{
												// The first join names both tables. Each later join
												// wraps the text so far in parentheses and adds only
												// mo2, keyed on the mo1 column.
												tables = "[" + mo1.DisplayName + "] INNER JOIN [" + mo2.DisplayName + "] " +
													"ON [" + mo1.DisplayName + "].[" + foreignKeyCloumn.DisplayName + "] " +
													"= [" + mo2.DisplayName + "].[" + primaryKeyColumn.DisplayName + "]";
												firstJoin=false;

									
											}
											else
											{
												tables = "( " + tables + " ) INNER JOIN [" + mo2.DisplayName + "] " +
													"ON [" + mo1.DisplayName + "].[" + foreignKeyCloumn.DisplayName + "] " +
													"= [" + mo2.DisplayName + "].[" + primaryKeyColumn.DisplayName + "]";
											}
											match = true;
											break;
										}
									}
								}
							}
							if(!match)
							{
								if(!prevMatch)
									myNonMatches.Add(mo1.DisplayName);
								// The last object has no following pair, so it is listed only when
								// the final pair fails.
								if(i==this.oNewList.Count-2)
								{
									myNonMatches.Add(mo2.DisplayName);
								}
							}
						}
						catch{}
					}

					if(myNonMatches != null)
					{
						if(myNonMatches.Count > 0)
						{
							foreach(string nonMatch in myNonMatches)
							{
								if(tables.Length == 0)
								{
									tables = nonMatch;
								}
								else if(tables.EndsWith(", "))
								{
									tables = tables + nonMatch;
								}
								else
								{
									tables = tables + ", " + nonMatch;
								}

							}
						}
					}
				}
				else
				{
					// With a single object, the clause is just its bracketed name.
					mo1 = (MetaObject)oNewList[0];
					tables = tables + "[" + mo1.DisplayName + "]";
				}

				if (tables.StartsWith(", "))
					tables = tables.Substring(2);

				return tables;
			}
		}
		#endregion

		protected override void ProcessSorting(XmlDocument oDoc)
		{
			//no sorting supported at the moment
		}

		/// <summary>
		/// After the base processing, appends a field with required="False" and COUNT(*) AS
		/// 'Number' in CDATA under queryBuilder/fields. If that node is missing, the append throws
		/// and the catch only logs a warning.
		/// </summary>
		protected override void ProcessFields(XmlDocument oDoc)
		{
			base.ProcessFields (oDoc);

			try
			{
				XmlNode oParentNode = null;
				XmlNode oFieldNode = null;
				XmlCDataSection oCDATA = null;
				XmlAttribute oAttribute = null;

				oFieldNode = oDoc.CreateElement("field");
				oParentNode = oDoc.SelectSingleNode("queryBuilder/fields");
				oAttribute = oDoc.CreateAttribute("required");
				oAttribute.Value = "False";
				oFieldNode.Attributes.Append(oAttribute);
				oCDATA = oDoc.CreateCDataSection("COUNT(*) AS 'Number'");
				oFieldNode.AppendChild(oCDATA);
				oParentNode.AppendChild(oFieldNode);
			}
			catch(Exception e)
			{
				EventLog.ReportWarning("Failed to process the simple report builder fields. Exception: " + e.Message,
						"QueryBuilder::ProcessSimpleReportBuilderFields");
			}
		}

		/// <summary>
		/// Root element name that matches the queryBuilder paths used in ProcessFields and
		/// QueryBuilderXMLDetailLevel.
		/// </summary>
		protected override string BaseState
		{
			get
			{
				return @"<queryBuilder></queryBuilder>";
			}
		}

		protected override string BaseNodeName
		{
			get
			{
				return @"queryBuilder";
			}
		}

		#region Properties DetailedQuery DrilldownXML QueryBuilderXML SQLQuery

		/// <summary>
		/// Selects the base fields without the count column, plus AdditionalFields, from the joined
		/// tables. It then appends the Conditionals and one condition per InternalStorage entry,
		/// each joined with AND or WHERE, and substitutes metadata against oNewList.
		/// </summary>
		public string DetailedQuery
		{
			get
			{
				string sql = "";
				string fieldValue = "";
				string[] nodes = null;
				bool mustAnd = false;

				// The concatenation reads DetailedTables here, which fills oNewList before the
				// SubstituteMetadata call at the end uses it.
				sql = "SELECT " + base.Fields + this.AdditionalFields + " FROM " + this.DetailedTables;

				if(this.Conditionals.Length > 0)
				{
					sql = sql + " WHERE " + this.Conditionals;
					mustAnd = true;
				}
				
				foreach(string it in this.FieldsLinkDefinition.InternalStorage)
				{
					if (mustAnd)
						sql += " AND ";
					else
						sql += " WHERE ";
					nodes = it.Split('.');
					// Removes the first and last characters of the second dot part. For
					// "[T].[Col]" this gives "Col", so the condition is "[T].[Col] = '%Col%'". An
					// entry with no dot throws, and nothing here catches it.
					fieldValue = nodes[1].Substring(1, nodes[1].Length-2);
					sql = sql + it + " = '%" + fieldValue + "%'";
					mustAnd = true;
				}

				return QueryBuilder.SubstituteMetadata(sql, this.oNewList);
			}
		}

		/// <summary>
		/// Returns a drilldownColumns element with one column per fields/field entry in the dialog
		/// data. Each column holds the fourth dot part of its value with the outer characters
		/// removed, or an empty name when that part cannot be read. For example, "a.b.c.[Name]"
		/// gives "Name".
		/// </summary>
		public XmlNode DrilldownXML
		{
			get
			{
				XmlDocument oDoc = null;
				XmlDocument drilldownDoc = null;
				XmlNodeList nodes = null;
				string fieldValue = "";
				string displayText = "";
				string fieldName = "";
				string[] nodeProps = null;
				XmlNode drilldownNode = null;
				XmlCDataSection drilldownData = null;

				oDoc = new XmlDocument();
				drilldownDoc = new XmlDocument();

					oDoc.LoadXml(this.FieldsLinkDefinition.DialogData);
					drilldownDoc.LoadXml("<drilldownColumns></drilldownColumns>");

					nodes = oDoc.SelectNodes("fields/field");
	
					foreach(XmlNode fieldNode in nodes)
					{
						try
						{
							fieldValue = fieldNode.Attributes["value"].Value;
							displayText = fieldNode.Attributes["display"].Value;
							nodeProps = fieldValue.Split('.');
						}
						catch
						{
							EventLog.ReportWarning("Failed to process field " + fieldNode.OuterXml, "QueryBuilder::ProcessFields");
						}

						try
						{
							fieldName = nodeProps[3].Substring(1, nodeProps[3].Length-2);
						}
						catch
						{
							fieldName = "";
						}

						// The node is created in oDoc, so it must be imported before drilldownDoc
						// can take it.
						drilldownNode = oDoc.CreateElement("column");
						drilldownData = oDoc.CreateCDataSection(fieldName);

						drilldownNode.AppendChild(drilldownData);
						drilldownDoc.DocumentElement.AppendChild(drilldownDoc.ImportNode(drilldownNode, true));
					}
				return drilldownDoc.DocumentElement;
			}
		}

		/// <summary>
		/// Adds a detailedQuery CDATA element and the drill-down columns under the root of the base
		/// XML.
		/// </summary>
		public override string QueryBuilderXML
		{
			get
			{
				string oRetXML = "";
				XmlDocument oDoc = null;

				oRetXML = base.QueryBuilderXML;

				oDoc = new XmlDocument();
				oDoc.LoadXml(oRetXML);

				XmlNode node = oDoc.CreateElement("detailedQuery");
				XmlCDataSection dat = oDoc.CreateCDataSection(this.DetailedQuery);
				node.AppendChild(dat);

				oDoc.DocumentElement.AppendChild(node);
				oDoc.DocumentElement.AppendChild(oDoc.ImportNode(this.DrilldownXML, true));

				return oDoc.OuterXml;
			}
		}

		public override string SQLQuery
		{
			get
			{
				// Substitutes against Metadata rather than oNewList, so the objects added only for
				// the detailed query play no part here.
				return QueryBuilder.SubstituteMetadata(base.SQLQuery, this.Metadata);
			}
		}
		#endregion

		/// <summary>
		/// Puts DetailedQuery into the first child of queryBuilder/description. It throws if that
		/// node is missing or has no children.
		/// </summary>
		public string QueryBuilderXMLDetailLevel
		{
			get
			{
				string oRetXML = "";
				XmlDocument oDoc = null;
				XmlNode descriptionNode;

				oRetXML = base.QueryBuilderXML;

				oDoc = new XmlDocument();
				oDoc.LoadXml(oRetXML);

				descriptionNode = oDoc.SelectSingleNode("queryBuilder/description");
				descriptionNode.FirstChild.InnerText = this.DetailedQuery;

				return oDoc.OuterXml;
			}
		}
	}
}

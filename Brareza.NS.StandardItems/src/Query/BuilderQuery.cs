/*
 * Holds a report query defined by builder XML. FromXml or FromBuilderXml pulls out the SQL text,
 * an optional display text, optional included and excluded collection lists with a filter field,
 * and a default drilldown, and keeps the whole builder element for saving back. RunQuery fills a
 * DataSet once the parameters are filled, taking a collection-filtered path when both lists and a
 * filter field are present and a row-capped plain fill otherwise. ToXml writes the stored builder
 * XML back inside a query element with saved parameter values removed.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Runtime.InteropServices;

using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.Query;
using Brareza.NS.ContextManagement;
using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.Common;
using Brareza.NS.Exceptions;

#pragma warning disable 0618

namespace Brareza.NS.StandardItems.Query
{
	[Serializable]
	[System.Obsolete("6.0 reporting will be removed at some future date.")]
	[Guid("03cf1e3d-0f23-4885-b91c-e8b52a808826")]
	public class BuilderQuery : QueryBase
	{
		public const string XmlTypeString = "builderQuery";
		#region Private Data Members

		/// <summary>
		/// Outer XML of the builder element last loaded; ToXmlContent reparses it, so
		/// FromBuilderXml must have run before saving.
		/// </summary>
		protected string myXml;
		/// <summary>
		/// SQL text taken from the first of userCustomized, description or summaryQuery found under
		/// the builder element.
		/// </summary>
		protected string queryString;

		public string BuilderXmlString
		{
			get {return myXml;}
		}

		public override string Query
		{
			get {return queryString;}
		}
		public string DisplayQuery
		{
			get {return queryStringDisplay;}
		}
	
		#endregion

		#region Constructors
		public BuilderQuery() 
		{
			myParameters = new ParameterArray();
		}
		public BuilderQuery(XmlNode xmlNode)
		{
			FromXml(xmlNode);
		}

		#endregion

		#region Private Data Members
		protected string queryStringDisplay = "";
		/// <summary>
		/// Both lists stay null unless the builder XML contains them; RunQuery takes the filtered
		/// path only when both are non-null and filterField is non-empty.
		/// </summary>
		protected GuidCollection includedCollections = null;
		protected GuidCollection excludedCollections = null;
		protected string filterField = "";
		#endregion

		public override void ToXml(XmlWriter xw)
		{
			xw.WriteStartElement("query");
			xw.WriteAttributeString("type", GetXmlTypeString());
			
			ToXmlContent(xw);

			xw.WriteEndElement();
		}

		public string xml
		{
			get
			{
				return myXml;
			}
		}

		public override string ToString()
		{
			return queryString;
		}

		public override string ResolvedQueryString
		{
			get
			{
				// Parameters run their own queries first so that IsFilled and IsValid are checked
				// against current values.
				Parameters.RunQueries();
				if(Parameters.IsFilled && Parameters.IsValid)
				{
					string s = queryString;

					// Parameter values are substituted before filter values, both into a copy of
					// the stored SQL text.
					s = myParameters.SubstituteValue(s);
					s = myFilters.SubstituteValue(s);
		
					return s;
				}
				else
				{
					throw new BrireRenUnfilledParametersException(Parameters);
				}
			}
		}

		public override void RunQuery(DataSet ds)
		{
			myParameters.RunQueries();

			// Opens the context under the SYSTEM identity, unlike FillSchema, which takes the
			// default context.
			using (DatabaseContext context = DatabaseContext.GetContext(ContextIdentity.SYSTEM))
			{
				if(myParameters.IsFilled)
				{
					// Here parameters and filters are bound as command parameters rather than
					// substituted into the text as ResolvedQueryString does.
					SqlCommand cmd = (SqlCommand)context.CreateCommand(queryString);
					myParameters.AddParametersToCommand(cmd);
					myFilters.AddParametersToCommand(cmd);
					
					try
					{
						if (includedCollections != null && excludedCollections != null && !string.IsNullOrEmpty(filterField))
						{
							//run filtered query
							QueryBuilder queryBuilder = new QueryBuilder();

							// The ref argument is this method's own copy of the DataSet reference,
							// since RunQuery receives ds by value, so a replacement made by the
							// builder is not seen by the caller.
							queryBuilder.RunFilteredReportQueryLimited(cmd, includedCollections, excludedCollections, filterField, false, context, ref ds);
						}
						else
						{
							//run normal query
							QueryBase.SetMaxRowCount(cmd);

							// The plain path caps the row count on the command, binds it to the
							// context connection and fills through the context's adapter.
							cmd.Connection = (SqlConnection)context.Connection;
							SqlDataAdapter adapter = (SqlDataAdapter)context.CreateDataAdapter(cmd);

							adapter.Fill(ds);
							CheckIfResultsAreTruncated(ds);
						}
					}
					catch (SqlException x)
					{
						// SQL Server error 208 is "invalid object name", so it is reported as a
						// missing object instead of a general SQL error.
						if(x.Number == 208)
						{
							EventLog.ReportInfo("Query run with suspected missing table: " + x.ToString(), "SqlQueryBase/RunQuery");
							throw new BrireRenSqlMissingObjectException(x);
						}
						else
						{
							// The message joins every SQL error and then the command text before
							// it is logged and rethrown.
							SqlErrorCollection cols = x.Errors;
							string msgStr = "Sql error in query. Error: ";
							foreach (SqlError err in cols)
								msgStr += err.ToString();

							msgStr += "Sql CommandText: " + cmd.CommandText;

							EventLog.ReportError(msgStr, "SqlQueryBase/RunQuery");
							throw new BrireRenSqlException(msgStr, x);
						}
					}
				}
				else
				{
					ds = null;
					throw new BrireRenUnfilledParametersException(myParameters);
				}
			}
		}


		public override void FillSchema(out DataSet dataSet)
		{
			dataSet = null;

			myParameters.RunQueries();

			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				dataSet = new DataSet();
				SqlCommand cmd = (SqlCommand)context.CreateCommand(queryString);
				myParameters.AddParametersToCommand(cmd);
				myFilters.AddParametersToCommand(cmd);

				SqlDataAdapter adapter = new SqlDataAdapter(cmd);
				// No IsFilled check precedes this, unlike RunQuery; the adapter reads only the
				// result schema, mapped to the command's columns.
				adapter.FillSchema(dataSet, SchemaType.Mapped);
			}
		}
		protected string GetXmlTypeString()
		{
			return XmlTypeString;
		}

		public override void FromXml(XmlNode node)
		{
			base.FromXml(node);

			//this function should only need node to be the "query" node, but is sometimes passed
			//	something else more descriptive where it will find no xml and query will be "" :
			//	here try children, then try more specific children, then try uses query name is such, then
			//query summary name if all else failed, then give it on up and fail.
			XmlNode query = node.SelectSingleNode("queryBuilder");

			if(query == null)
			{
				query = node.SelectSingleNode("querybuilder");
			}

			if(query == null)
			{
				query = node.SelectSingleNode("queryBuilderSummary");
			}

			// Accepts the passed node itself when it is already a builder element and none of the
			// child lookups matched.
			if(query == null && (node.Name == "queryBuilder" || node.Name == "queryBuilderSummary"))
			{
				query = node;
			}
	
			if(query == null)
			{
				throw new BrireRenException("Missing queryBuilder node in BuilderQuery XML");
			}

			FromBuilderXml(query);
		}

		public void FromBuilderXml(string xml)
		{
			XmlDocument doc = new XmlDocument();
			// External entity resolution is switched off before parsing the string.
			doc.XmlResolver = null;
			doc.LoadXml(xml);

			FromBuilderXml(doc.DocumentElement);
		}
		public void FromBuilderXml(XmlNode builderNode)
		{
			// Stored whole so ToXmlContent can write the same element back.
			myXml = builderNode.OuterXml;
			XmlNode q = builderNode.SelectSingleNode("userCustomized");

			if(q == null)
			{
				q = builderNode.SelectSingleNode("description");
			}

			if(q == null)
			{
				q = builderNode.SelectSingleNode("summaryQuery");
			}

			if(q == null)
			{
				throw new BrireRenException("Can not have empty query in xml for BuilderQuery."); 
			}

			// InnerText flattens any markup inside the element into plain SQL text.
			queryString = q.InnerText;

			//try to get displayable version of the query
			XmlNode displayNode = builderNode.SelectSingleNode("descriptionDisplay");
			if(displayNode != null)
			{
				// descriptionDisplay is expected to hold a child node whose text is the display
				// query.
				queryStringDisplay = displayNode.FirstChild.InnerText;
			}

			XmlNode includeCollections = builderNode.SelectSingleNode("includedCollections");
			XmlNode excludeCollections = builderNode.SelectSingleNode("excludedCollections");
			XmlNode filterFieldNode = builderNode.SelectSingleNode("filterField");

			if (includeCollections != null)
			{
				// A list present in the XML replaces the previous one; when the element is absent
				// the earlier list, possibly from a prior load, is kept.
				includedCollections = new GuidCollection();
				foreach (XmlNode collection in includeCollections.ChildNodes)
				{
					// Each child must carry an id attribute in GUID format, otherwise parsing
					// throws.
					includedCollections.Add(new Guid(collection.Attributes["id"].Value));
				}
			}

			if (excludeCollections != null)
			{
				excludedCollections = new GuidCollection();
				foreach (XmlNode collection in excludeCollections.ChildNodes)
				{
					excludedCollections.Add(new Guid(collection.Attributes["id"].Value));
				}
			}

			if (filterFieldNode != null)
				filterField = filterFieldNode.FirstChild.InnerText;

			// Only when no drilldowns exist yet, one self-referencing drilldown is added if the
			// XML lists any drilldownColumns/column entries; it passes all columns through plus
			// ReportLevel set to 1.
			if(this.Drilldowns.Count == 0)
			{
				XmlNodeList drilldowns = builderNode.SelectNodes("drilldownColumns/column");
				
				if(drilldowns.Count > 0)
				{
					//If they have old drilldown columns set up but haven't opened 
					//the report in the 6.0 editor we add a drilldown node for them.
					RegisteredDrilldown.ReferenceDrilldown drilldown = new RegisteredDrilldown.ReferenceDrilldown("Core:Self");

					drilldown.Name = "To detailed report";
					drilldown.AdditionalParameters.Add(new ConstParameter("ReportLevel", "1"));
					drilldown.PassThroughAllColumns = true;
			
					this.Drilldowns.Add(drilldown);
				}
			}
		}

		public override void ToXmlContent(XmlWriter xw)
		{
			base.ToXmlContent(xw);

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;

			xmlDoc.LoadXml(myXml);

			// remove saved parameter values
			XmlNodeList paramNodeList = xmlDoc.SelectNodes("queryBuilder/parameters");
			// Only parameters elements directly under a queryBuilder root are removed; XML stored
			// under a queryBuilderSummary root keeps them.
			foreach (XmlNode paramNode in paramNodeList)
				paramNode.ParentNode.RemoveChild(paramNode);

			// Written raw, nested inside the query element that ToXml opens.
			xw.WriteRaw(xmlDoc.OuterXml);
		}
	}
}

#pragma warning restore 0618

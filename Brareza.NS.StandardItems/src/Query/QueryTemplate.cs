using System;
using System.Collections.Generic;
using System.Xml;
using Brareza.NS.Logging;

namespace Brareza.NS.StandardItems.Query
{
    /// <summary>
    /// QueryTemplate describes a SQL query with any predefined joins and where-clauses
    /// </summary>
    [Serializable()]
	[Obsolete("6.0 reporting will be removed at some future date.")]
    public class QueryTemplate
    {
		private string mSourceString = "";
		private QueryTemplateType mQueryTemplateType = QueryTemplateType.Simple;
		private LinkDefinitionCollection mLinks = new LinkDefinitionCollection();
		/// <summary>
		/// A query on the form select * from ... 
		/// </summary>
		public string SourceString { get { return mSourceString; } set { mSourceString = value; } }
		/// <summary>
		/// The type of query. 
		/// </summary>
		public QueryTemplateType TemplateType { get { return mQueryTemplateType; } set { mQueryTemplateType = value; } }
		/// <summary>
		/// List of joins.
		/// </summary>
		public LinkDefinitionCollection Links { get { return mLinks; } set { mLinks = value; } }

        /// <summary>
        /// Rehydrates the QueryTemplate object from Xml. 
        /// </summary>
        /// <param name="xml">Xml output of a previous ToXml</param>
        public void FromXml(string xml)
		{
			// Any load or parse failure is logged and then rethrown to the caller.
			try
			{
				XmlDocument doc = new XmlDocument();
				// A null resolver means no external entities or DTDs are fetched while loading.
				doc.XmlResolver = null;
				doc.LoadXml(xml);
				// The overload below looks for a simpleReport element under the root element.
				FromXml(doc.DocumentElement);
			}
			catch (Exception e)
			{
				EventLog.ReportException( "Failed to rehydrate the querytemplate object", e );
				throw;
			}
		}

        /// <summary>
        /// Rehydrates the QueryTemplate object from Xml. 
        /// As taking input a xmlnode, you can add the XmlQueryTemplate xmlnode to any other xml document or read the template from a sub section.
        /// </summary>
        /// <param name="node">The node object describing the query template</param>
        public void FromXml(XmlNode node)
		{
			// Accepts either the simpleReport element or a node that contains one.
			XmlNode test = node.SelectSingleNode("simpleReport");
			if (test != null) { node = test; }

			XmlNode sourceNode = node.SelectSingleNode("sourceString");
			if (sourceNode == null)
			{
				sourceNode = node.SelectSingleNode("simpleReport/sourceString");
			}
			// sourceString, type with an id attribute, and links are required; a missing one gives
			// a null reference exception. The source text is read from the first child of
			// sourceString.
			mSourceString = sourceNode.FirstChild.InnerText;
			XmlNode typeNode = node.SelectSingleNode("type");
			// The type is stored as its integer value, matching what ToXml writes.
			mQueryTemplateType = (QueryTemplateType)int.Parse(typeNode.Attributes["id"].Value);
			XmlNode linksNode = node.SelectSingleNode("links");
			LinkDefinition link;
			foreach (XmlNode linkNode in linksNode.ChildNodes)
			{
				link = new LinkDefinition();
				link.FromXml(linkNode);
				// Links are appended to the current collection, so calling this twice on one
				// instance duplicates them.
				this.Links.Add(link);
			}
		}

        /// <summary>
        /// Generates a Xml representation of this QueryTemplate instance. The inverse can be accomplished by calling: FromXml()
        /// </summary>
        public string ToXml()
		{
			XmlDocument doc = new XmlDocument();
			XmlNode curNode = null;
			XmlAttribute curAttr = null;
			XmlCDataSection curCData = null;
			try
			{
				doc.LoadXml("<simpleReport></simpleReport>");
				curNode = doc.CreateElement("sourceString");
				// The source SQL goes into a CDATA section so that characters like < and & are
				// written without escaping.
				curCData = doc.CreateCDataSection(mSourceString);
				curNode.AppendChild(curCData);
				doc.DocumentElement.AppendChild(curNode);
				curNode = doc.CreateElement("type");
				curAttr = doc.CreateAttribute("id");
				curAttr.Value = ((int)mQueryTemplateType).ToString();
				curNode.Attributes.Append(curAttr);
				doc.DocumentElement.AppendChild(curNode);
				//Links should never be null. Atleast 1 link is defined for a query.
				curNode = doc.CreateElement("links");
				foreach (LinkDefinition link in mLinks)
				{
					// Each link builds its XML against this document; ImportNode adds a deep copy
					// of it.
					curNode.AppendChild(doc.ImportNode(link.ToXml(doc), true));
				}
				doc.DocumentElement.AppendChild(curNode);
			}
			catch (Exception ex)
			{
				EventLog.ReportException("Failed to serialize the QueryTemplate to xml", ex);
				throw;
			}
			return doc.OuterXml;
		}
	}
}

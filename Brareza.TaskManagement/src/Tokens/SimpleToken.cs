/*
 * Holds a SQL statement, saves and loads it as the "baseSqlStatement" XML element after the base
 * token fields, and returns it from Parse; the base class's server-token replacement then expands
 * built-in tokens in it and runs it as a scalar query.
 */
using System;
using System.Xml;

using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.DotNetLib;
using Brareza.Common;

namespace Brareza.TaskManagement.Tokens
{
	[System.Runtime.InteropServices.Guid("269133d6-eab3-4656-ab55-8ebd97849813")]
	public class SimpleToken : BaseToken, IItemPresentation 
	{
		protected string m_sqlStatement;
		public string SqlStatement
		{
			get { return m_sqlStatement; }
			set { m_sqlStatement = value; }
		}

		public SimpleToken()
		{
		}

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);
			xmlBuilder.WriteElementString("baseSqlStatement",m_sqlStatement);
		}

		protected override void OnFromXml(System.Xml.XmlNode itemNode)
		{
			base.OnFromXml (itemNode);

			XmlNode sqlStatementNode = itemNode.SelectSingleNode("baseSqlStatement");
			// When the element is absent, the statement keeps its prior value, which is null on a
			// new instance.
			if (sqlStatementNode != null) 
			{
				m_sqlStatement = sqlStatementNode.InnerText;
			}
		}
		
		/// <summary>
		/// The token text and any parameters after ':' are ignored, so every use of this token runs
		/// the same statement.
		/// </summary>
		public override string Parse(string tokenText)
		{
			return m_sqlStatement;
		}
	}
}

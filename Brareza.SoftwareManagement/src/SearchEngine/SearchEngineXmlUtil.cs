/*
 * Collects SearchEntry values and serializes them into the SearchEntries XML that
 * SearchEngineBase.ParseSearchXML reads, escaping the text fields and writing no declaration, so
 * the root is the document's first child.
 */
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.Security;

namespace Brareza.SoftwareManagement.SearchEngine
{
	public class SearchEngineXmlUtil
	{
		private List<SearchEntry> m_lstEntries;
		
		public SearchEngineXmlUtil()
		{
			m_lstEntries= new List<SearchEntry>();
		}
		
		/// <summary>
		/// Uses condition AND and level 1, which puts the entry in the same group as the one before
		/// it.
		/// </summary>
		public void AddSearchEntryToXml(string strSearchOn, string strCriteria, string strValue)
		{
			AddSearchEntryToXml(strSearchOn, strCriteria, strValue, "AND", 1);
		}
		
		public void AddSearchEntryToXml(string strSearchOn, string strCriteria, string strValue, string strCondition, int iLevel)
		{
			SearchEntry sr = new SearchEntry();
			sr.SearchOn = strSearchOn;
			sr.Criteria = strCriteria;
			sr.Value = strValue;
			sr.Condition = strCondition;
			sr.Level = iLevel;
			m_lstEntries.Add(sr);
		}
		
		/// <summary>
		/// Level and CaseSensitive are written as numbers so the parser can convert them with
		/// Convert.ToInt16.
		/// </summary>
		public XmlDocument GetXmlDocument()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<SearchEntries>");
			for (int i = 0; i < m_lstEntries.Count; i++)
			{
				sb.Append("<SearchEntry>");
				sb.AppendFormat("<SearchOn>{0}</SearchOn>", SecurityElement.Escape(m_lstEntries[i].SearchOn));
				sb.AppendFormat("<Criteria>{0}</Criteria>", SecurityElement.Escape(m_lstEntries[i].Criteria));
				sb.AppendFormat("<Value>{0}</Value>", SecurityElement.Escape(m_lstEntries[i].Value));
				sb.AppendFormat("<Condition>{0}</Condition>", SecurityElement.Escape(m_lstEntries[i].Condition));
				sb.AppendFormat("<Level>{0}</Level>", m_lstEntries[i].Level.ToString());
				sb.AppendFormat("<CaseSensitive>{0}</CaseSensitive>", m_lstEntries[i].CaseSensitive.ToString());
				sb.Append("</SearchEntry>");
			}
			sb.Append("</SearchEntries>");

			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.LoadXml(sb.ToString());
			return xmlDocument;
		}
	}
}

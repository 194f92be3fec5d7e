using System;
using System.Data;
using System.Xml;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// The queries of a report, one of which is active (the one run and shown), with the
	/// parameters and filters the queries share.
	/// </summary>
	[Obsolete("6.0 reporting will be removed at some future date.")]
	[Serializable]
	public class ReportQueryArray : QueryArray
	{
		private int m_activeQueryIndex;

		public int ActiveQueryIndex
		{
			get { return m_activeQueryIndex; }
		}

		public void SetActiveQuery(int index)
		{
			if (index < 0 || index >= Count)
				throw new ArgumentOutOfRangeException("index", "The report has no query " + index + ".");
			m_activeQueryIndex = index;
		}

		public bool HaveActiveQuery
		{
			get { return m_activeQueryIndex < Count; }
		}

		public QueryBase ActiveQuery
		{
			get { return HaveActiveQuery ? this[m_activeQueryIndex] : null; }
		}

		public bool HaveActiveDrilldowns
		{
			get { return HaveActiveQuery && ActiveQuery.Drilldowns.Count > 0; }
		}

		public bool HaveActiveViews
		{
			get { return HaveActiveQuery && ActiveQuery.Views.Count > 0; }
		}

		public DrilldownArray ActiveDrilldowns
		{
			get { return HaveActiveQuery ? ActiveQuery.Drilldowns : new DrilldownArray(); }
		}

		public ParameterArray ActiveParameters
		{
			get { return HaveActiveQuery ? ActiveQuery.Parameters : CommonParameters; }
		}

		public void RunQuery(DataSet ds)
		{
			ActiveQuery.RunQuery(ds);
		}

		/// <summary>
		/// Writes a queries element: the shared parameters and filters, then each query.
		/// </summary>
		public void ToXml(XmlWriter xw)
		{
			xw.WriteStartElement("queries");
			xw.WriteAttributeString("activeQuery", m_activeQueryIndex.ToString());
			foreach (Parameter parameter in CommonParameters.LocalParameters)
				parameter.ToXml(xw);
			foreach (Parameter parameter in CommonFilters.LocalParameters)
				parameter.ToXml(xw);
			foreach (QueryBase query in this)
				query.ToXml(xw);
			xw.WriteEndElement();
		}

		public void FromXml(XmlNode queriesNode)
		{
			Clear();
			CommonParameters.Clear();
			CommonFilters.Clear();
			foreach (XmlNode node in queriesNode.SelectNodes("parameter"))
			{
				Parameter parameter = Parameter.XmlFactory(node);
				parameter.Scope = ParameterScope.Global;
				if (parameter is FilterParameter)
					CommonFilters.Add(parameter);
				else
					CommonParameters.Add(parameter);
			}
			foreach (XmlNode node in queriesNode.SelectNodes("query"))
				Add(QueryBase.XmlFactory(node));
			XmlAttribute active = queriesNode.Attributes["activeQuery"];
			m_activeQueryIndex = active == null ? 0 : int.Parse(active.Value);
		}
	}
}

using System;
using System.Collections;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// The drilldowns of a query.
	/// </summary>
	[Obsolete("6.0 reporting will be removed at some future date.")]
	[Serializable]
	public class DrilldownArray : IEnumerable
	{
		private readonly ArrayList m_drilldowns = new ArrayList();

		public int Add(Drilldown drilldown)
		{
			return m_drilldowns.Add(drilldown);
		}

		public void Clear()
		{
			m_drilldowns.Clear();
		}

		public Drilldown this[int index]
		{
			get { return (Drilldown)m_drilldowns[index]; }
		}

		public int Count
		{
			get { return m_drilldowns.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return m_drilldowns.GetEnumerator();
		}
	}
}

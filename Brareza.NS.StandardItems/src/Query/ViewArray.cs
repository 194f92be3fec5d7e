using System;
using System.Collections;

using Brareza.NS.Presentation;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// The views of a query, with the one shown now and the one shown by default.
	/// </summary>
	[Obsolete("6.0 reporting will be removed at some future date.")]
	[Serializable]
	public class ViewArray : IEnumerable
	{
		private readonly ArrayList m_views = new ArrayList();
		private int m_currentViewIndex;
		private int m_defaultViewIndex;

		public int Add(IView view)
		{
			return m_views.Add(view);
		}

		public ViewBase this[int index]
		{
			get { return (ViewBase)m_views[index]; }
		}

		public int Count
		{
			get { return m_views.Count; }
		}

		public int CurrentViewIndex
		{
			get { return m_currentViewIndex; }
			set { m_currentViewIndex = value; }
		}

		public int DefaultViewIndex
		{
			get { return m_defaultViewIndex; }
			set { m_defaultViewIndex = value; }
		}

		/// <summary>
		/// The default view, or null when there are no views.
		/// </summary>
		public ViewBase DefaultView
		{
			get { return m_defaultViewIndex < m_views.Count ? (ViewBase)m_views[m_defaultViewIndex] : null; }
		}

		/// <summary>
		/// The view shown now, or null when there is none.
		/// </summary>
		public ViewBase CurrentView
		{
			get { return m_currentViewIndex < m_views.Count ? (ViewBase)m_views[m_currentViewIndex] : null; }
		}

		public IEnumerator GetEnumerator()
		{
			return m_views.GetEnumerator();
		}
	}
}

/*
 * Holds a list of queries that share one set of common parameters and filters. Adding, inserting
 * or setting a query points its Parameters.GlobalParameters and Filters.GlobalParameters at this
 * array's CommonParameters and CommonFilters. Remove and RemoveAt set those links back to null. A
 * query whose links are already set throws, so a query can be linked into only one array at a
 * time.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Security.Cryptography.X509Certificates;

using Brareza.NS;
using Brareza.NS.Utilities;
using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;
using Brareza.NS.Exceptions;
using Brareza.NS.Caching;



namespace Brareza.NS.StandardItems.Query {
	/// <summary>
	/// A collection of queries.
	/// </summary>
	[Obsolete("6.0 reporting will be removed at some future date.")]
	[Serializable]
	public class QueryArray
	{

		protected System.Collections.ArrayList m_queries;
		protected ParameterArray m_commonParameters;
		protected FilterArray m_commonFilters;

		public QueryArray()
		{
			m_queries = new System.Collections.ArrayList();
			m_commonParameters = new ParameterArray();
			m_commonFilters = new FilterArray();
		}

		/// <summary>
		/// Null queries are skipped without an error.
		/// </summary>
		private void AddCommonFiltersAndParameters(QueryBase q)
		{
			if (q != null)
			{
				// A non-null GlobalParameters means the query is already linked to another array,
				// or linked twice to this one.
				if (q.Parameters.GlobalParameters != null)
				{
					throw new Brareza.NS.Exceptions.BrireRenException("Trying to add a query to a queryarray when the global parameters have already been set.");
				}
				q.Parameters.GlobalParameters = CommonParameters;

				if (q.Filters.GlobalParameters != null)
				{
					throw new Brareza.NS.Exceptions.BrireRenException("Trying to add a filter to a queryarray when the global filters have already been set.");
				}
				q.Filters.GlobalParameters = CommonFilters;
			}
		}

		private void RemoveCommonFiltersAndParameters(QueryBase q)
		{
			if (q != null)
			{
				// Both links are reset, so a removed query can be added to another array again.
				q.Parameters.GlobalParameters = null;
				q.Filters.GlobalParameters = null;
			}
		}

		virtual public int Add(QueryBase p)
		{

			int returnValue = m_queries.Add(p);

			AddCommonFiltersAndParameters(p);

			return returnValue;
		}

		virtual public void Insert(int index, QueryBase p)
		{
			m_queries.Insert(index, p);

			AddCommonFiltersAndParameters(p);
		}

		public void Remove(QueryBase q)
		{
			m_queries.Remove(q);
			RemoveCommonFiltersAndParameters(q);
		}

		public void RemoveAt(int index)
		{
			// The element is read by index and unlinked before it is removed, while the index
			// still points to it.
			RemoveCommonFiltersAndParameters((QueryBase)m_queries[index]);
			m_queries.RemoveAt(index);
		}

		public QueryBase this[int index]
		{
			get
			{
				return (QueryBase)m_queries[index];
			}

			set
			{
				// Null is rejected here, though Add and Insert accept it and only skip the
				// linking.
				if (value!=null)
				{
					m_queries[index] = value;

					AddCommonFiltersAndParameters(value);
				}
				else
					throw new System.ApplicationException("Attempt to store a null into QueryArray.");
			}
		}

		public void Clear()
		{
			// Only empties the list; the cleared queries keep their links to the common parameters
			// and filters.
			m_queries.Clear();
		}

		public int Count
		{
			get
			{
				return m_queries.Count;
			}
		}

		public void CopyTo(System.Array a, int count)
		{
			// The second argument is the start index in the target array.
			m_queries.CopyTo(a, count);
		}

		public bool IsSynchronized 
		{
			get
			{
				return m_queries.IsSynchronized;
			}
		}

		public object SyncRoot
		{
			get
			{
				return m_queries.SyncRoot;
			}
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			return m_queries.GetEnumerator();
		}

		public ParameterArray CommonParameters {
			get	{ return m_commonParameters; }
		}

		public FilterArray CommonFilters {
			get	{ return m_commonFilters;	 }
		}
	}
}

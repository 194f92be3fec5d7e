/*
 * Keeps ICondition items in an ArrayList and exposes the ICollection members over it. Add with a
 * single condition always appends, even a duplicate. Add with a collection, or with another
 * IConditionArray, skips conditions already present, as judged by ArrayList.Contains through
 * Equals.
 */
using System;
using System.Collections;

namespace Brareza.NS.StandardItems.Query
{
	[Obsolete("6.0 reporting will be removed at some future date.")]
	/// <summary>
	/// A collection of groups.
	/// </summary>
	[Serializable]
	public class IConditionArray : ICollection
	{
		private System.Collections.ArrayList conditions;

		public IConditionArray()
		{
			conditions = new System.Collections.ArrayList();
		}

		public void Add(ICondition g)
		{
			conditions.Add(g);
		}

		public void Add(ICollection coll)
		{
			// The foreach casts each element to ICondition, so any other element type throws
			// InvalidCastException.
			foreach(ICondition gr in coll)
			{
				if(!Contains(gr))
					Add(gr);
			}
		}

		public void Add(IConditionArray ga)
		{
			// The cast selects the ICollection overload, so merging another array also skips
			// duplicates.
			Add((System.Collections.ICollection) ga);
		}

		public void Remove(ICondition g)
		{
			conditions.Remove(g);
		}
		
		public ICondition this[int index]
		{
			get
			{
				return (ICondition)conditions[index];
			}

			set
			{
				conditions[index] = value;
			}
		}

		public int Count
		{
			get
			{
				return conditions.Count;
			}
		}

		public bool Contains(ICondition g)
		{
			return conditions.Contains(g);
		}

		// Methods that support the ICollection interface.
		public void CopyTo(System.Array a, int count)
		{
			// The second argument is the start index in the target array, not a count.
			conditions.CopyTo(a, count);
		}

		public void Clear()
		{
			conditions.Clear();
		}

		public bool IsSynchronized 
		{
			get
			{
				return conditions.IsSynchronized;
			}
		}

		public object SyncRoot
		{
			get
			{
				return conditions.SyncRoot;
			}
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			return conditions.GetEnumerator();
		}
	}
}

/*
 * Holds ICondition objects in an ArrayList and turns them into SQL text. ToSql wraps each
 * condition's own SQL in parentheses, joins them with OR, and passes a table-to-alias map through
 * to every condition. ToJoinedSql builds that map itself: vResource becomes w, and every other
 * table from Tables is joined on w.ResourceId to its WrkstaId column. It then appends the OR
 * clause after WHERE.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using Brareza.NS.StandardItems.Query;

namespace Brareza.NS.StandardItems.Collection
{
	/// <summary>
	/// A collection of conditions
	/// </summary>
	[Serializable]
	public class ConditionArray : IEnumerable, ICollection
	{
		private ArrayList conditions;

		public ConditionArray()
		{
			conditions = new ArrayList();
		}

		public int Add(ICondition g)
		{
			return conditions.Add(g);
		}
	
		/// <summary>
		/// Adds a collection of ICondition objects to the array.  If a condition
		/// already exists in the array, it is not added (no duplicates)
		/// </summary>
		/// <param name="coll">Any collection of ICondition objects</param>
		public void Add(ICollection coll)
		{
			// An element that does not implement ICondition throws an InvalidCastException here.
			// Duplicates are found through ArrayList.Contains, which compares with Equals.
			foreach(ICondition c in coll)
			{
				if(!this.Contains(c))
					Add(c);
			}
		}
	
		/// <summary>
		/// Add every condition of another ConditionArray to this array.
		/// </summary>
		/// <param name="ga">The array whose conditions are added.</param>
		public void Add(ConditionArray ga)
		{
			// Unlike the ICollection overload, this adds every condition, even ones already
			// present.
			foreach(ICondition g in ga)
			{
				Add(g);
			}
		}
		
		public void Remove(ICondition g)
		{
			conditions.Remove(g);
		}

		public void RemoveAt(int index)
		{
			conditions.RemoveAt(index);
		}

		public ICondition this[int index]
		{
			get{ return (ICondition)conditions[index]; }
			set{ conditions[index] = value; }
		}

		public int Count
		{
			get{ return conditions.Count; }
		}

		public bool Contains(ICondition g)
		{
			return conditions.Contains(g);
		}

		public void CopyTo(Array a, int count)
		{
			conditions.CopyTo(a,count);
		}

		public void Clear()
		{
			conditions.Clear();
		}

		public bool IsSynchronized
		{
			get{ return conditions.IsSynchronized; }
		}

		public object SyncRoot
		{
			get{ return conditions.SyncRoot; }
		}

		public IEnumerator GetEnumerator()
		{
			return conditions.GetEnumerator();
		}

		public StringCollection Tables
		{
			get
			{
				StringCollection tables = new StringCollection();

				// Table names keep first-seen order with no repeats, so join aliases follow
				// condition order.
				foreach(ICondition con in conditions)
				{
					foreach(string table in con.Tables)
					{
						if(!tables.Contains(table))
							tables.Add(table);
					}
				}

				return tables;
			}
		}

		public override string ToString()
		{
			NameValueCollection tableAliases = new NameValueCollection();

			foreach (string table in Tables)
			{
				tableAliases.Add(table,table);
			}

			return this.ToSql(tableAliases);
		}

		public string ToJoinedSql()
		{
			string sql = String.Empty;

			// With no conditions the result is an empty string, not a bare FROM.
			if(conditions.Count > 0)
			{

				sql += " FROM vResource w ";

				// generate necessary joins

				NameValueCollection tableAliases = new NameValueCollection();
				tableAliases.Add("vResource","w");
		
				int count = 1;
				string alias;

				foreach(string table in this.Tables)
				{
					if(table != "vResource")
					{
						// Aliases count from t1 and skip vResource: tables vResource, A, B give A
						// the alias t1 and B the alias t2.
						alias = "t" + (count++).ToString();
						tableAliases.Add(table,alias);

						// Doubling ']' keeps the table name a single bracketed identifier.
						sql += " JOIN [" + table.Replace("]", "]]") + "] " + alias + " ON " + "w.ResourceId=" + alias + ".WrkstaId";
					}
				}

				sql += " WHERE " + this.ToSql(tableAliases);

			}

			return sql;
		}

		public string ToSql(NameValueCollection tableAliases)
		{
			string sql = "";

			string glue = "(";

			foreach(ICondition con in conditions)
			{
				sql += glue + con.ToSql(tableAliases);
				// Two conditions c1 and c2 yield "(c1) OR (c2)"; the closing parenthesis is added
				// after the loop.
				glue = ") OR (";
			}

			if(conditions.Count>0)
				sql += ")";

			return sql;
		}

	}
}

/*
 * Holds an ordered list of Button controls on top of CollectionBase, with typed Add, Insert,
 * Remove and indexer members that pass through to its inner List. The nested Enumerator wraps the
 * base enumerator so that foreach over the collection yields Button items.
 */
using System;
using System.Web.UI.WebControls;
using System.Collections;

namespace Brareza.Common.UI.Controls
{
	public class ButtonCol : CollectionBase
	{

		public void Add(Button Value)
		{
			List.Add (Value);
		}

		public void Insert(int index, Button Value)
		{
			List.Insert (index, Value);
		}

		public virtual void Remove(Button value)
		{
			List.Remove (value);
		}


		public Button this[int Index]
		{
			// Return a property item:
			get
			{
				return (Button)List[Index];
			}

			set
			{
				// Set a property item:
				List[Index] = value;
			}
		}

		public virtual Enumerator GetEnumerator()
		{
			return new Enumerator(this);
		}

		public class Enumerator : IEnumerator
		{
			private IEnumerator wrapped;

			public Enumerator(ButtonCol collection)
			{
				// The cast makes this call reach CollectionBase's enumerator; calling
				// ButtonCol.GetEnumerator here would build another Enumerator and recurse without
				// end.
				wrapped = ((CollectionBase)collection).GetEnumerator();
			}

			public Button Current
			{
				get
				{
					return (Button)(wrapped.Current);
				}
			}

			object IEnumerator.Current
			{
				get
				{
					return (Button)(wrapped.Current);
				}
			}

			public bool MoveNext()
			{
				return wrapped.MoveNext();
			}
			public void Reset()
			{
				wrapped.Reset();
			}
		}
	}
}

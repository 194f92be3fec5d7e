/*
 * Holds Button controls in a CollectionBase list with typed add, insert, remove and indexer, plus
 * a nested enumerator wrapping the base one so foreach over a ButtonCol variable yields Button
 * values directly.
 */
using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.NS.UI.Controls.ButtonArray
{
	public class ButtonCol : CollectionBase
	{
		public ButtonCol()
			{
		}
		public void Add(Button Value)
		{
			List.Add (Value);
		}

		public void Insert (int index,Button Value)
		{
			List.Insert (index,Value);
		}

		public virtual void Remove(Button value)
		{
			List.Remove (value);
		}

		public Button this[int Index]
		{
			get
			{
				return (Button)List[Index];
			}
			set
			{
				List[Index] = value;
			}
		}

    /// <summary>
    /// This hides rather than overrides the base GetEnumerator, so it is chosen only when the
    /// static type is ButtonCol.
    /// </summary>
    public virtual Enumerator GetEnumerator()
    {
      return new Enumerator(this);
    }
    public class Enumerator : System.Collections.IEnumerator
    {
      private System.Collections.IEnumerator wrapped;

      public Enumerator(Brareza.NS.UI.Controls.ButtonArray.ButtonCol collection)
      {
        // The cast reaches the base enumerator; calling GetEnumerator on the collection itself
        // would pick the hiding method and recurse.
        this.wrapped = ((System.Collections.CollectionBase)(collection)).GetEnumerator();
      }

      public Button Current
      {
        get
        {
          return ((Button)(this.wrapped.Current));
        }
      }

      object System.Collections.IEnumerator.Current
      {
        get
        {
          return ((Button)(this.wrapped.Current));
        }
      }

      public bool MoveNext()
      {
        return this.wrapped.MoveNext();
      }

      public void Reset()
      {
        this.wrapped.Reset();
      }
    }
	}
}

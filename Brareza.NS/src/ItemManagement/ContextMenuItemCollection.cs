/*
 * Wraps a List of IContextMenuBase entries and exposes it through both the generic and the
 * non-generic list interfaces, adding guid-based lookup and removal. The public GetEnumerator
 * returns a ContextMenuItemEnumerator, so foreach over a variable of this type walks the list by
 * index, while enumeration through IEnumerable<IContextMenuBase> uses the List's own enumerator.
 * Equality and hashing compare membership without regard to order. Non-generic members cast their
 * object arguments to IContextMenuBase, so arguments of other types raise InvalidCastException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Brareza.NS.ItemManagement
{
    [Serializable]
    public class ContextMenuItemCollection : IList<IContextMenuBase>, IList
    {
        private readonly List<IContextMenuBase> _list;

        /// <summary>
        /// The default capacity is 4 entries.
        /// </summary>
        public ContextMenuItemCollection() : this(4) { }

        public ContextMenuItemCollection(int capacity)
        {
            _list = new List<IContextMenuBase>(capacity);
        }

        /// <summary>
        /// Copies the array's references; a null array makes the List constructor throw
        /// ArgumentNullException.
        /// </summary>
        public ContextMenuItemCollection(IContextMenuBase[] items)
        {
            _list = new List<IContextMenuBase>(items);
        }

        private ContextMenuItemCollection(ICollection<IContextMenuBase> items)
        {
            _list = new List<IContextMenuBase>(items);
        }

        #region IList<IContextMenuBase> Members

        public IContextMenuBase this[int index]
        {
            get { return _list[index]; }
            set { _list[index] = value; }
        }

        #endregion

        #region ICollection<IContextMenuBase> Members

        int IList.Add(object item)
        {
            // Returns the index where the item landed, which is the Count before the add.
            return Add((IContextMenuBase)item);
        }

        void ICollection<IContextMenuBase>.Add(IContextMenuBase item)
        {
            _list.Add(item);
        }

        public void Clear()
        {
            _list.Clear();
        }

        bool IList.Contains(object item)
        {
            return Contains((IContextMenuBase)item);
        }

        public void CopyTo(Array array, int index)
        {
            _list.ToArray().CopyTo(array, index);
        }

        bool ICollection<IContextMenuBase>.Remove(IContextMenuBase item)
        {
            return _list.Remove(item);
        }

        public int Count
        {
            get { return _list.Count; }
        }
        #endregion

        #region IEnumerable<IContextMenuBase> Members

        /// <summary>
        /// Chosen by foreach on this type, so the loops in ContextMenu get the index-based
        /// enumerator, which does not detect changes to the list.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return new ContextMenuItemEnumerator(this);
        }

        int IList.IndexOf(object item)
        {
            return IndexOf((IContextMenuBase)item);
        }

        void IList.Insert(int index, object item)
        {
            Insert(index, (IContextMenuBase)item);
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        void IList.Remove(object item)
        {
            Remove((IContextMenuBase)item);
        }

        public void RemoveAt(int index)
        {
            _list.RemoveAt(index);
        }

        public object SyncRoot
        {
            get { return this; }
        }

        object IList.this[int index]
        {
            get { return this[index]; }
            set { this[index] = (IContextMenuBase)value; }
        }
        #endregion

        public void Add(ContextMenuItemCollection collection)
        {
            // Appends every entry of the other collection in its order, read through that
            // collection's generic enumerator.
            _list.AddRange(collection);
        }

        public int Add(IContextMenuBase item)
        {
            int index = _list.Count;

            _list.Add(item);

            return index;
        }

        public bool Contains(IContextMenuBase item)
        {
            return _list.Contains(item);
        }

        public void CopyTo(IContextMenuBase[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        public ContextMenuItemCollection Copy()
        {
            // Shallow copy: a new list holding the same entry references, so a change to an entry
            // is seen by both collections, but adding or removing entries is not.
            return new ContextMenuItemCollection(this._list);
        }

        #region IEnumerable<IContextMenuBase> Members

        IEnumerator<IContextMenuBase> IEnumerable<IContextMenuBase>.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Requires equal counts plus mutual containment, with order ignored. For example, [A, A,
        /// B] equals [A, B, B], because both counts are 3 and every entry of each list is contained
        /// in the other.
        /// </summary>
        public override bool Equals(object obj)
        {
            ContextMenuItemCollection other = obj as ContextMenuItemCollection;

            if (other == null || this._list.Count != other.Count)
            {
                return false;
            }

            foreach (IContextMenuBase cmb in this._list)
            {
                if (!other.Contains(cmb))
                {
                    return false;
                }
            }

            foreach (IContextMenuBase cmb in other._list)
            {
                if (!this._list.Contains(cmb))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// XOR does not depend on order, which matches Equals. Each distinct entry is counted once,
        /// so [A, A] hashes like [A].
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;

            foreach (IContextMenuBase cmb in this._list.Distinct())
            {
                hashCode ^= cmb.GetHashCode();
            }

            return hashCode;
        }

        public int GetLength()
        {
            return _list.Count;
        }

        public int IndexOf(IContextMenuBase item)
        {
            return _list.IndexOf(item);
        }

        /// <summary>
        /// Linear scan for the first entry with that guid, returning -1 when there is none;
        /// reaching a null entry throws NullReferenceException.
        /// </summary>
        public int IndexOf(Guid guid)
        {
            for (int index = 0; index < _list.Count; index++)
            {
                if (guid == _list[index].Guid)
                {
                    return index;
                }
            }

            return -1;
        }

        public void Insert(int index, IContextMenuBase item)
        {
            _list.Insert(index, item);
        }

        public bool IsSubsetOf(ContextMenuItemCollection target)
        {
            // False for a null target; otherwise true when every entry, duplicates included, is
            // contained in target, so an empty collection is a subset of any non-null one.
            return target != null && this._list.All(target.Contains);
        }

        public void Remove(IContextMenuBase item)
        {
            _list.Remove(item);
        }

        /// <summary>
        /// Each entry in the sequence removes at most one equal occurrence; entries not present are
        /// ignored, and a null sequence does nothing.
        /// </summary>
        public void RemoveRange(IEnumerable<IContextMenuBase> items)
        {
            if (items == null)
            {
                return;
            }

            foreach (IContextMenuBase cmb in items)
            {
                _list.Remove(cmb);
            }
        }

        /// <summary>
        /// Removes only the first entry with the guid; nothing happens if no entry matches.
        /// </summary>
        public void Remove(Guid item)
        {
            int index = IndexOf(item);
            if (index >= 0)
            {
                _list.RemoveAt(index);
            }
        }

        public IContextMenuBase[] ToArray()
        {
            return _list.ToArray();
        }

        /// <summary>
        /// Adapts a non-generic IComparer so that List.Sort, which takes
        /// IComparer&lt;IContextMenuBase&gt;, can use it.
        /// </summary>
        private class Generic2BaseComparer : IComparer<IContextMenuBase>
        {
            private readonly IComparer _comparer;

            public Generic2BaseComparer(IComparer comparer)
            {
                _comparer = comparer;
            }

            public int Compare(IContextMenuBase x, IContextMenuBase y)
            {
                return _comparer.Compare(x, y);
            }
        }

        /// <summary>
        /// List.Sort is not stable, so entries that compare equal may change their relative order.
        /// </summary>
        public void Sort(IComparer<IContextMenuBase> iComparer)
        {
            _list.Sort(iComparer);
        }

        public void Sort(IComparer iComparer)
        {
            _list.Sort(new Generic2BaseComparer(iComparer));
        }
    }
}

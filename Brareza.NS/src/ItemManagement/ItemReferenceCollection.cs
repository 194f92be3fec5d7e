/*
 * Holds a set of item references and lets callers cut out a hint-filtered subset through the
 * string indexer. A subset keeps a link to the collection it came from, and adds, removes and
 * clears made through the subset are normally sent on to that parent too. A subset cannot itself
 * be subset again. GetAdded and GetRemoved compare the held set with another sequence to report
 * what differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;
using Brareza.Common;
using Brareza.Common.Collections.Generic;

namespace Brareza.NS.ItemManagement
{
	using Brareza.Common.Collections.Generic;
	[Serializable]
	public sealed class ItemReferenceCollection : ISet<ItemReference>
	{
		/// <summary>
		/// Backing store that every member reads or writes through.
		/// </summary>
		private readonly ISet<ItemReference> _set = new Set<ItemReference>();

		/// <summary>
		/// True only for collections built by the indexer getter; it blocks nested subsets and
		/// turns on forwarding to _parent.
		/// </summary>
		private readonly bool _isSubset;
		private readonly IItemReference _owner;
		/// <summary>
		/// Null for top-level collections and set only for subsets.
		/// </summary>
		private readonly ItemReferenceCollection _parent;

		public ItemReferenceCollection() : this(null)
		{

		}

		public ItemReferenceCollection(IItemReference owner)
		{
			_owner = owner;
			_isSubset = false;
			_parent = null;
		}

		/// <summary>
		/// Called only by the indexer getter; the subset shares its parent's owner.
		/// </summary>
		private ItemReferenceCollection(ItemReferenceCollection parentCollection, IItemReference owner)
		{
			_owner = owner;
			_isSubset = true;
			_parent = parentCollection;
		}

		public bool IsSubset
		{
			[TargetedPatchingOptOut("Performance critical")]
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get{ return _isSubset; }
		}

		/// <summary>
		/// The getter builds a subset of the references whose Hint matches ignoring case, so hint
		/// "photo" also picks up "Photo". The setter replaces this collection's references with
		/// that hint by the references in value that carry the same hint; the other references in
		/// value are skipped.
		/// </summary>
		public ItemReferenceCollection this[string hint]
		{
			get
			{
				if (_isSubset)
				{
					throw new InvalidOperationException("An subset of an existing subset of ItemReferenceCollection cannot be created");
				}

				ItemReferenceCollection collection = new ItemReferenceCollection(this, _owner);

				foreach (ItemReference refe in _set)
				{
					if(hint.Equals(refe.Hint, StringComparison.OrdinalIgnoreCase))
					{
						// Passes false because the parent already holds this reference.
						collection.AddReference(refe, false);
					}
				}

				return collection;
			}
			set
			{
				if (_isSubset)
				{
					throw new InvalidOperationException("An subset of an existing subset of ItemReferenceCollection cannot be created");
				}

				if (value == null)
				{
					throw new InvalidOperationException("The ItemReferenceCollection parameter cannot be null");
				}

				// Clearing first means a reference present both before and in value ends up held
				// once, since the set ignores duplicates.
				ClearReferences(hint);
				
				foreach (ItemReference refe in value)
				{
					if (hint.Equals(refe.Hint, StringComparison.OrdinalIgnoreCase))
					{
						Add(refe);
					}
				}
			}
		}

		[TargetedPatchingOptOut("Performance critical")]
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(ItemReference reference)
		{
			return _set.Contains(reference);
		}

		public void CopyTo(ItemReference[] array, int arrayIndex)
		{
			_set.CopyTo(array, arrayIndex);
		}

		bool ICollection<ItemReference>.Remove(ItemReference item)
		{
			return _set.Remove(item);
		}

		public int Count
		{
			get { return _set.Count; }
		}

		public bool IsReadOnly
		{
			get { return _set.IsReadOnly; }
		}

		public void Clear()
		{
			if (_set.Count == 0)
			{
				return;
			}
			// The parent is cleared by the hint of the first held reference, so this assumes the
			// subset's references share one hint, as the getter builds them. It must run before
			// _set.Clear, which would leave no element to read the hint from.
			if (_isSubset)
			{
				//clear parent first as we need the hints
				string hint = _set.First().Hint;
				_parent.ClearReferences(hint);
			}
			_set.Clear();
		}

		public IEnumerator<ItemReference> GetEnumerator()
		{
			return _set.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void AddRange(IEnumerable<ItemReference> other)
		{
			foreach (ItemReference item in other)
			{
				Add(item);
			}
		}

		public void RemoveRange(IEnumerable<ItemReference> other)
		{
			foreach (ItemReference item in other)
			{
				Remove(item);
			}
		}

		/// <summary>
		/// Items to drop are gathered first because removing them while enumerating this set would
		/// change it mid-loop. The list is created only when the first mismatch is found.
		/// </summary>
		public void Intersect(ICollection<ItemReference> other)
		{
			List<ItemReference> remove = null;

			foreach (ItemReference item in this)
			{
				if (other.Contains(item) == false)
				{
					if (remove == null)
					{
						remove = new List<ItemReference>(2);
					}
					remove.Add(item);
				}
			}

			if(remove != null)
			{
				RemoveRange(remove);
			}
		}

		public bool ContainsAll(IEnumerable<ItemReference> other)
		{
			return _set.ContainsAll(other);
		}

		public bool ContainsNone(IEnumerable<ItemReference> other)
		{
			return _set.ContainsNone(other);
		}

		/// <summary>
		/// Setting true adds and setting false removes, and both go through parent forwarding.
		/// </summary>
		bool ISet<ItemReference>.this[ItemReference item]
		{
			get { return _set.Contains(item); }
			set
			{
				if (value)
				{
					Add(item);
				}
				else
				{
					Remove(item);
				}
			}
		}

		[TargetedPatchingOptOut("Performance critical")]
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Add(Guid itemGuid, string hint, ItemReferenceType type)
		{
			Add(new ItemReference(itemGuid, hint, type), true);
		}

		public void Add(Guid itemGuid, string hint)
		{
			// Defaults the reference type to RelatedChild.
			Add(itemGuid, hint, ItemReferenceType.RelatedChild);
		}

		[TargetedPatchingOptOut("Performance critical")]
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Add(ItemReference reference)
		{
			Add(reference, true);
		}

		public void Add(ItemReference reference, bool addToParent)
		{
			AddReference(reference, addToParent);
		}

		private void AddReference(ItemReference reference, bool addToParent)
		{
			// On a subset the parent gets the reference first through Add; a top-level parent
			// simply adds it to its own set.
			if (addToParent && _isSubset)
			{
				_parent.Add(reference);
			}
			_set.Add(reference);
		}

		[TargetedPatchingOptOut("Performance critical")]
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(ItemReferenceCollection collection)
		{
			return Equals(collection._set);
		}

		[TargetedPatchingOptOut("Performance critical")]
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(ISet<ItemReference> set)
		{
			// The result is whatever the passed set's Equals decides when given the inner set.
			return set.Equals(_set);
		}

		public IEnumerable<ItemReference> AsEnumerable()
		{
			return _set;
		}

		public bool IsSubsetOf(ItemReferenceCollection target)
		{
			if(target == null)
			{
				return false;
			}
			// Every element must be found in target, so an empty collection yields true.
			return this.All(target.Contains);
		}

		public void Remove(ItemReference reference)
		{
			if (_isSubset)
			{
				// Removing through a subset also removes the reference from the parent.
				_parent.Remove(reference);
			}
			_set.Remove(reference);
		}

		[TargetedPatchingOptOut("Performance critical")]
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ItemReference GetSingleton(string hint)
		{
			// Returns the first reference with a matching hint that is also of type
			// SingletonChild, or the default value if there is none.
			return _set.FirstOrDefault(reference => hint.Equals(reference.Hint, StringComparison.OrdinalIgnoreCase) && reference.IsType(ItemReferenceType.SingletonChild));
		}

		[TargetedPatchingOptOut("Performance critical")]
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ItemReference GetFirst(string hint)
		{
			return _set.FirstOrDefault(reference => hint.Equals(reference.Hint, StringComparison.OrdinalIgnoreCase));
		}

		public GuidCollection ToGuidCollection()
		{
			GuidCollection gcItems = new GuidCollection(_set.Count);

			foreach (ItemReference refe in _set)
			{
				gcItems.Add(refe.ChildItemGuid);
			}

			return gcItems;
		}

		[TargetedPatchingOptOut("Performance critical")]
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void ClearReferences(string hint)
		{
			ClearReferences(ir => hint.Equals(ir.Hint, StringComparison.OrdinalIgnoreCase));
		}

		internal void ClearReferences(Func<ItemReference, bool> predicate)
		{
			// ToList takes a snapshot of the matches so that Remove can change _set during the
			// loop.
			foreach (ItemReference item in _set.Where(predicate).ToList())
			{
				Remove(item);
			}
		}

		public void FromGuidCollection(GuidCollection gcItems, string hint, ItemReferenceType refType)
		{
			// Empties every reference, not only those with this hint or type. On a subset it also
			// clears the parent's references that share the first element's hint.
			Clear();

			foreach (Guid guid in gcItems)
			{
				Add(guid, hint, refType);
			}
		}

		[TargetedPatchingOptOut("Performance critical")]
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal IEnumerable<ItemReference> GetAdded(IEnumerable<ItemReference> second)
		{
			// Yields the elements here that are not in second. For this {A,B} and second {B,C},
			// GetAdded gives A and GetRemoved gives C. Both are lazy and are evaluated only when
			// enumerated.
			return _set.Except(second);
		}

		[TargetedPatchingOptOut("Performance critical")]
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal IEnumerable<ItemReference> GetRemoved(IEnumerable<ItemReference> second)
		{
			return second.Except(_set);
		}
	}
}

using System;
using System.Runtime;
using System.Xml;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Represents a "reference" to another Brareza NS item from an item. References are
	/// properties of Brareza NS items that point to other Brareza NS items.
	/// A reference does not "know" the actual Brareza NS item that it refers to, but rather stores its ItemGuid.
	/// A reference also has a <see cref="Hint"/> property that further categorizes the reference.
	/// </summary>
	[Serializable]
	public class ItemReference : IComparable
	{
	    private readonly string _hint;
		private readonly ItemReferenceType _referenceType;
		private Guid _guid;

        /// <summary>
        /// Embedded items play no part in equality, hashing or ordering.
        /// </summary>
        private XmlNodeList _embeddedItems;

	    /// <summary>
		/// Constructs a new item reference.
		/// </summary>
		/// <param name="guid">The GUID of the item that this reference points to.</param>
		/// <param name="hint">The hint that further categorizes the referernce.</param>
		public ItemReference(Guid guid, string hint) : this(guid, hint, ItemReferenceType.RelatedChild)
		{
		}

		/// <summary>
		/// Constructs a new item reference.
		/// </summary>
		/// <param name="guid">The GUID of the item that this reference points to.</param>
		/// <param name="hint">The hint that further categorizes the referernce.</param>
		/// <param name="type">The reference type.</param>
		public ItemReference(Guid guid, string hint, ItemReferenceType type)
		{
			_guid = guid;
			// The hint is stored lowercased, which keeps GetHashCode consistent with the
			// case-insensitive Equals. A null hint throws here.
			_hint = hint.ToLowerInvariant();
			_referenceType = type;
		}

		/// <summary>
		/// Gets the unique identifier (GUID) of the item that this reference points to.
		/// </summary>
		public Guid ChildItemGuid
		{
			[TargetedPatchingOptOut("Performance critical")]
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			get { return _guid; }
		}

		/// <summary>
		/// Gets a hint of what "type" this reference represents.
		/// </summary>
		public string Hint
		{
			[TargetedPatchingOptOut("Performance critical")]
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			get { return _hint; }
		}

		/// <summary>
		/// Gets the <see cref="ItemReferenceType">reference type</see> of this reference, which
		/// determines how the reference and its target item will behave.
		/// </summary>
		public ItemReferenceType ReferenceType
		{
			[TargetedPatchingOptOut("Performance critical")]
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			get { return _referenceType; }
		}

	    internal XmlNodeList EmbeddedItems
	    {
			[TargetedPatchingOptOut("Performance critical")]
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	        get { return _embeddedItems; }
            set { _embeddedItems = value; }
	    }

		/// <summary>
		/// Returns true if this reference <em>is</em> the specified 
		/// <see cref="ItemReferenceType">reference type</see> or is <i>part</i> of
		/// the specified reference type if the reference type happens to be a combination
		/// of multiple referenece types using Or.
		/// </summary>
		/// <param name="refType">The reference type to check.</param>
		/// <returns>True if it is and false otherwise.</returns>
		[TargetedPatchingOptOut("Performance critical")]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public bool IsType(ItemReferenceType refType)
		{
			// Returns true only when every bit of refType is set on this reference. For a
			// combination of two types, both must be present.
			return ((this._referenceType & refType) == refType);
		}
		
		#region Overridden Methods
		public override bool Equals(object obj)
		{
			ItemReference r = obj as ItemReference;
			if (r == null)
			{
				return (false);
			}

			// Equality uses the hint and the GUID only; the reference type is ignored.
			return (((string.Compare(r._hint, this._hint, StringComparison.OrdinalIgnoreCase) == 0) && r._guid.Equals(this._guid)));
		}

		public override string ToString()
		{
			return ("child=" + _guid + ", Hint='" + _hint + "', type=" + _referenceType);
		}

		public override int GetHashCode()
		{
			return (Brareza.Common.HashCodeCombiner.Combine(_guid.GetHashCode(), this._hint.GetHashCode()));
		}
		#endregion

		#region IComparable Members

		public int CompareTo(object obj)
		{
			ItemReference r = (ItemReference) obj;
			// References sort by hint (ordinal comparison) and then by GUID. Passing an object
			// that is not an ItemReference throws InvalidCastException.
			int result = _hint != null ? string.Compare(_hint, r._hint, StringComparison.Ordinal) : 1;

			if (0 == result)
			{
    			result = _guid.CompareTo(r._guid);
			}

			return result;
		}	
		#endregion
	}
}
